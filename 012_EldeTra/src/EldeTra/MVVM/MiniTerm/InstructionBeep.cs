/*
 * Recognizes a beep script line, takes its Frequency and Duration options from the option map that
 * IsGeneric returns, substitutes script variables into them, and lists them for display. IsCommand
 * creates an instance only when IsGeneric accepts the line. The constructor then copies the map
 * values into the properties, and ResolveVariables later rewrites those properties in place.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm {
  public class InstructionBeep : InstructionBase {

    /// <summary>
    /// Maps each option name to the raw text IsGeneric produced; an option missing from it leaves
    /// the matching property null.
    /// </summary>
    private Dictionary<BeepE, string> _optionsMap;

    protected override string GetCommand() {
      return COMMANDNEW;
    }

    public static string COMMAND {
      get => "!" + NAME.ToLower();
    }

    public static string COMMANDNEW {
      get => "!" + NAME.ToLower() + "?";
    }

    /// <summary>
    /// Returns true with a new instance only when IsGeneric matches the line against COMMAND, the
    /// form without the trailing question mark; otherwise the out value stays null.
    /// </summary>
    public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionBeep instructionBeep, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}") {
      instructionBeep = null;
      if(IsGeneric(fx, line, lineNr, COMMAND, out string parameterLine, out Dictionary<BeepE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
        instructionBeep = new InstructionBeep(line, lineNr, optionsMap);
      }
      return instructionBeep != null;
    }

    public static string NAME { get; } = "Beep";

    public string Frequency { get; set; }
    public string Duration { get; set; }

    public InstructionBeep(string line, int lineNr, Dictionary<BeepE, string> optionsMap) : base(NAME, line, lineNr) {
      _optionsMap = optionsMap;
      // Passing null is fine because this ParseLine reads only the stored map and never uses fx.
      ParseLine(null);
    }

    public InstructionBeep(InstructionBeep origin) : base(origin.InstructionName, origin.Line, origin.LineNr) {
      Frequency = origin.Frequency;
      Duration = origin.Duration;
    }

    protected override void ParseLine(IScriptFx fx) {
      if(_optionsMap.ContainsKey(BeepE.Frequency)) {
        Frequency = _optionsMap[BeepE.Frequency];
      }
      if(_optionsMap.ContainsKey(BeepE.Duration)) {
        Duration = _optionsMap[BeepE.Duration];
      }
    }

    protected override void ResolveVariables(IScriptFx fx) {
      // Overwrites the properties, so after this call the option text with its variable keys is no
      // longer held here.
      Frequency = fx.ReplaceVariableKeyByVariableValue(Frequency, false);
      Duration = fx.ReplaceVariableKeyByVariableValue(Duration, false);
    }

    public override List<string> ToStringList(bool withHeader = false) {
      List<string> result = new List<string>();
      if(withHeader) {
        result.Add(InstructionName + ": parameters");
      }
      result.Add("Frequency: " + Frequency);
      result.Add("Duration: " + Duration);
      return result;
    }

  }
}
