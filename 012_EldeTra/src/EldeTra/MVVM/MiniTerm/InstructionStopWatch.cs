/*
 * Defines the StopWatch script instruction, which carries a single Variable parameter. IsCommand
 * builds an instance from a matching line. The constructor keeps the option map and has ParseLine
 * copy the Variable option into the property. The remaining overrides pass that value through the
 * script context, write it back as script text, and list it for display.
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionStopWatch : InstructionBase
    {
        #region Fields

        /// <summary>
        /// Option values parsed from the script line, read only by ParseLine.
        /// </summary>
        private Dictionary<StopWatchE, string> _optionsMap;
        #endregion Fields

        #region Command

        public static string NAME { get; } = "StopWatch";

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
        /// Builds an instance only when IsGeneric accepts the line for the "!stopwatch" prefix;
        /// otherwise the out value is null and the result is false.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionStopWatch instructionStopWatch,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionStopWatch = null;
            string cmd;
            Dictionary<StopWatchE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionStopWatch = new InstructionStopWatch(line, lineNr, optionMap);
            }

            return instructionStopWatch != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Stays an empty string unless the options contain Variable.
        /// </summary>
        public string Variable { get; set; } = "";

        #endregion Properties

        #region Constructors

        public InstructionStopWatch(string line, int lineNr, Dictionary<StopWatchE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base line data and the parsed Variable value from origin.
        /// </summary>
        public InstructionStopWatch(InstructionStopWatch origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Variable = origin.Variable;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Overwrites Variable only when the key is present, so a missing option keeps the empty
        /// default.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(StopWatchE.Variable)) Variable = _optionsMap[StopWatchE.Variable];
        }

        /// <summary>
        /// Starts with the COMMANDNEW text. Variable is appended unless ignoreEmpties is set and
        /// the value is null or empty.
        /// </summary>
        protected override string ToScriptLineInternal(
            bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var res =
                ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
                res += ToScriptParameter(StopWatchE.Variable.ToString(), Variable, multiline, tab);

            return res;
        }

        /// <summary>
        /// Stores the result of passing Variable through the script context's variable replacement.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
        }

        /// <summary>
        /// One display line for Variable, preceded by a header line when withHeader is true.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> ls = new List<string>();

            if (withHeader) ls.Add(InstructionName + ": parameters");
            ls.Add("Variable: " + Variable);

            return ls;
        }

        #endregion Protected methods
    }
}
