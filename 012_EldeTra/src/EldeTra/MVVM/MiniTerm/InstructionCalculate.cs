/*
 * Parses a calculate script line into three Argument values, Expression, Variable and
 * DefaultResult, taken from the option map that IsGeneric returns. The constructor builds each
 * Argument from its raw option text with fx. ResolveVariables asks each Argument to solve itself,
 * and ToStringList shows the solved values. Writing the instruction back out uses the raw text
 * kept in the map rather than the solved arguments, so the script text comes back as it was
 * written.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm {
  public class InstructionCalculate : InstructionBase {

    /// <summary>
    /// Kept after parsing because ToScriptLineInternal rebuilds the script text from these raw
    /// strings.
    /// </summary>
    private Dictionary<CalculateE, string> _optionsMap;

    protected override string GetCommand() {
      return COMMANDNEW;
    }

    public static string COMMAND {
      get => "!" + NAME.ToLower();
    }

    public static string COMMANDNEW {
      get => "!" + NAME.ToLower() + "?";
    }


    public enum CalculateE { Expression, Variable, DefaultResult };
    public enum ModeE { RoundDecimal, RoundSigDig, Absolute };

    /// <summary>
    /// The line is tested against COMMAND, and fx is passed on to the constructor so the Argument
    /// objects can be built with it.
    /// </summary>
    public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionCalculate instructionCalculate, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}") {
      instructionCalculate = null;
      if(IsGeneric(fx, line, lineNr, COMMAND, out string parameterLine, out Dictionary<InstructionCalculate.CalculateE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
        instructionCalculate = new InstructionCalculate(fx, line, lineNr, optionsMap);
      }
      return instructionCalculate != null;
    }

    public static string NAME { get; } = "Calculate";

    /// <summary>
    /// Empty Argument objects are the defaults, so an option missing from the line still leaves a
    /// non-null value. ResolveVariables can call Solve on it and ToStringList can read it.
    /// </summary>
    public Argument Expression { get; private set; } = new Argument();
    public Argument Variable { get; private set; } = new Argument();
    public Argument DefaultResult { get; private set; } = new Argument();

    public InstructionCalculate(IScriptFx fx, string line, int lineNr, Dictionary<CalculateE, string> optionsMap) : base(NAME, line, lineNr) {
      _optionsMap = optionsMap;
      ParseLine(fx);
    }

    /// <summary>
    /// The copy shares the same Argument objects as origin, so solving one also affects the other;
    /// _optionsMap is shared with origin as well.
    /// </summary>
    public InstructionCalculate(InstructionCalculate origin) : base(origin.InstructionName, origin.Line, origin.LineNr) {
      _optionsMap = origin._optionsMap;
      Expression = origin.Expression;
      Variable = origin.Variable;
      DefaultResult = origin.DefaultResult;
    }

    protected override void ParseLine(IScriptFx fx) {
      if(_optionsMap.ContainsKey(CalculateE.Expression)) {
        Expression = new Argument(fx, _optionsMap[CalculateE.Expression]);
      }
      if(_optionsMap.ContainsKey(CalculateE.Variable)) {
        Variable = new Argument(fx, _optionsMap[CalculateE.Variable]);
      }
      if(_optionsMap.ContainsKey(CalculateE.DefaultResult)) {
        DefaultResult = new Argument(fx, _optionsMap[CalculateE.DefaultResult]);
      }
    }

    /// <summary>
    /// Emits the command followed by the three parameters in a fixed order. A missing option counts
    /// as empty text; with ignoreEmpties true it is left out, otherwise it is written with empty
    /// text. Example: a map holding only Expression "a+b" with ignoreEmpties true yields the
    /// command plus one Expression parameter. With false, Variable and DefaultResult are also
    /// written, both empty.
    /// </summary>
    protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false) {
      string line = ToScriptCommand(COMMANDNEW, multiline);
      string expression = _optionsMap.ContainsKey(CalculateE.Expression) ? _optionsMap[CalculateE.Expression] : "";
      if(!ignoreEmpties || !string.IsNullOrEmpty(expression)) {
        line += ToScriptParameter(CalculateE.Expression.ToString(), expression, multiline, tab);
      }
      string variable = _optionsMap.ContainsKey(CalculateE.Variable) ? _optionsMap[CalculateE.Variable] : "";
      if(!ignoreEmpties || !string.IsNullOrEmpty(variable)) {
        line += ToScriptParameter(CalculateE.Variable.ToString(), variable, multiline, tab);
      }
      string defaultResult = _optionsMap.ContainsKey(CalculateE.DefaultResult) ? _optionsMap[CalculateE.DefaultResult] : "";
      if(!ignoreEmpties || !string.IsNullOrEmpty(defaultResult)) {
        line += ToScriptParameter(CalculateE.DefaultResult.ToString(), defaultResult, multiline, tab);
      }
      return line;
    }

    protected override void ResolveVariables(IScriptFx fx) {
      // Solve runs on all three, including the default-constructed ones for absent options; fx is
      // not passed on here.
      Expression.Solve();
      Variable.Solve();
      DefaultResult.Solve();
    }

    public override List<string> ToStringList(bool withHeader = false) {
      List<string> result = new List<string>();
      if(withHeader) {
        result.Add(InstructionName + ": parameters");
      }
      // Reads Solved, so the listed values reflect the last ResolveVariables call.
      result.Add("Expression: " + Expression.Solved);
      result.Add("Variable: " + Variable.Solved);
      result.Add("DefaultResult: " + DefaultResult.Solved);
      return result;
    }

  }
}
