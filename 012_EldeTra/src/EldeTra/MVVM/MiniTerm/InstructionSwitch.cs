/*
 * Defines the Switch script instruction with two string parameters, Value and Cases. IsCommand
 * recognises the "!switch" prefix via IsGeneric and builds an instance. The constructor keeps the
 * parsed option map for ParseLine, which fills the two properties. ToScriptLineInternal serialises
 * the properties back into script text. ResolveVariables replaces variable keys in both values
 * through the script context.
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionSwitch : InstructionBase
    {
        #region Fields

        /// <summary>
        /// Option values parsed from the script line, read only by ParseLine.
        /// </summary>
        private Dictionary<SwitchE, string> _optionsMap;
        #endregion Fields

        #region Command

        public static string NAME { get; } = "Switch";

        public static string COMMAND
        {
            get { return "!" + NAME.ToLower(); }
        }
        public static string COMMANDNEW
        {
            get { return "!" + NAME.ToLower() + "?"; }
        }

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        /// <summary>
        /// Builds an instance only when IsGeneric accepts the line for the COMMAND prefix; the out
        /// value is null and the result false otherwise.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionSwitch instructionSwitch,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionSwitch = null;
            string cmd;
            Dictionary<SwitchE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionSwitch = new InstructionSwitch(line, lineNr, optionMap);
            }
            return instructionSwitch != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Value and Cases have no initializer, so each stays null when its option is absent.
        /// ToScriptLineInternal still writes a null one unless ignoreEmpties is set.
        /// </summary>
        public string Value { get; set; }
        public string Cases { get; set; }

        #endregion Properties

        #region Constructors

        public InstructionSwitch(string line, int lineNr, Dictionary<SwitchE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base line data and both parsed values from origin.
        /// </summary>
        public InstructionSwitch(InstructionSwitch origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Value = origin.Value;
            Cases = origin.Cases;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Only keys present in the map overwrite the properties.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(SwitchE.Value)) Value = _optionsMap[SwitchE.Value];
            if (_optionsMap.ContainsKey(SwitchE.Cases)) Cases = _optionsMap[SwitchE.Cases];
        }

        /// <summary>
        /// Writes Value, then Cases, after the command text in that fixed order. With
        /// ignoreEmpties, a null or empty value is left out.
        /// </summary>
        protected override string ToScriptLineInternal(
            bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var res =
                ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !string.IsNullOrEmpty(Value))
                res += ToScriptParameter(SwitchE.Value.ToString(), Value, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Cases))
                res += ToScriptParameter(SwitchE.Cases.ToString(), Cases, multiline, tab);

            return res;
        }

        /// <summary>
        /// Both values are replaced in place with the result from the script context.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Value = fx.ReplaceVariableKeyByVariableValue(Value);
            Cases = fx.ReplaceVariableKeyByVariableValue(Cases);
        }

        /// <summary>
        /// Returns an optional header line followed by one parameter line.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> ls = new List<string>();

            if (withHeader) ls.Add(InstructionName + ": parameters");
            ls.Add("Cases: " + Value);

            return ls;
        }

        #endregion Protected methods
    }
}
