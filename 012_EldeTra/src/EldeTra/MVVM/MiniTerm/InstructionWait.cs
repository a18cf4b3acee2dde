/*
 * Defines the Wait script instruction, whose four time parts, elapsed-time value and two actions
 * are all kept as strings. IsCommand recognises the "!wait" prefix through IsGeneric and builds an
 * instance. The constructor stores the option map and calls ParseLine to copy present options over
 * the defaults. ResolveVariables applies variable replacement to each value. ToScriptLineInternal
 * and ToStringList render the same seven values in a fixed order.
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionWait : InstructionBase
    {
        #region Fields

        /// <summary>
        /// Option values parsed from the script line, read only by ParseLine.
        /// </summary>
        private Dictionary<WaitE, string> _optionsMap;
        #endregion Fields

        #region Command

        public static string NAME { get; } = "Wait";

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
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionWait instructionWait,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionWait = null;
            string cmd;
            Dictionary<WaitE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionWait = new InstructionWait(line, lineNr, optionMap);
            }

            return instructionWait != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Timing values default to the string "0", and the two actions default to empty. Because
        /// "0" is not empty, ignoreEmpties never drops a timing parameter left at its default.
        /// </summary>
        public string MSecs { get; set; } = "0";
        public string Secs { get; set; } = "0";
        public string Mins { get; set; } = "0";
        public string Hours { get; set; } = "0";
        public string TimeElapsedInSec { get; set; } = "0";
        public string ActionSkipped { get; set; } = "";
        public string ActionFinished { get; set; } = "";

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the option map before ParseLine runs, since ParseLine reads it.
        /// </summary>
        public InstructionWait(string line, int lineNr, Dictionary<WaitE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base line data and all seven values from origin.
        /// </summary>
        public InstructionWait(InstructionWait origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            MSecs = origin.MSecs;
            Secs = origin.Secs;
            Mins = origin.Mins;
            Hours = origin.Hours;
            TimeElapsedInSec = origin.TimeElapsedInSec;
            ActionSkipped = origin.ActionSkipped;
            ActionFinished = origin.ActionFinished;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Only keys present in the map overwrite the defaults, e.g. options holding just Secs "5"
        /// leave MSecs, Mins and Hours at "0".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(WaitE.MSecs)) MSecs = _optionsMap[WaitE.MSecs];
            if (_optionsMap.ContainsKey(WaitE.Secs)) Secs = _optionsMap[WaitE.Secs];
            if (_optionsMap.ContainsKey(WaitE.Mins)) Mins = _optionsMap[WaitE.Mins];
            if (_optionsMap.ContainsKey(WaitE.Hours)) Hours = _optionsMap[WaitE.Hours];
            if (_optionsMap.ContainsKey(WaitE.TimeElapsedInSec)) TimeElapsedInSec = _optionsMap[WaitE.TimeElapsedInSec];
            if (_optionsMap.ContainsKey(WaitE.ActionSkipped)) ActionSkipped = _optionsMap[WaitE.ActionSkipped];
            if (_optionsMap.ContainsKey(WaitE.ActionFinished)) ActionFinished = _optionsMap[WaitE.ActionFinished];
        }

        /// <summary>
        /// Appends the seven parameters after the command text in a fixed order. Under
        /// ignoreEmpties, only a null or empty value is skipped.
        /// </summary>
        protected override string ToScriptLineInternal(
            bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var res =
                ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !string.IsNullOrEmpty(MSecs))
                res += ToScriptParameter(WaitE.MSecs.ToString(), MSecs, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Secs))
                res += ToScriptParameter(WaitE.Secs.ToString(), Secs, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Mins))
                res += ToScriptParameter(WaitE.Mins.ToString(), Mins, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Hours))
                res += ToScriptParameter(WaitE.Hours.ToString(), Hours, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(TimeElapsedInSec))
                res += ToScriptParameter(WaitE.TimeElapsedInSec.ToString(), TimeElapsedInSec, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionSkipped))
                res += ToScriptParameter(WaitE.ActionSkipped.ToString(), ActionSkipped, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFinished))
                res += ToScriptParameter(WaitE.ActionFinished.ToString(), ActionFinished, multiline, tab);

            return res;
        }

        /// <summary>
        /// Each value is replaced by the script context's result, so MSecs given as a variable key
        /// becomes that variable's text. No conversion to numbers happens in this class.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            MSecs = fx.ReplaceVariableKeyByVariableValue(MSecs);
            Secs = fx.ReplaceVariableKeyByVariableValue(Secs);
            Mins = fx.ReplaceVariableKeyByVariableValue(Mins);
            Hours = fx.ReplaceVariableKeyByVariableValue(Hours);
            TimeElapsedInSec = fx.ReplaceVariableKeyByVariableValue(TimeElapsedInSec);
            ActionSkipped = fx.ReplaceVariableKeyByVariableValue(ActionSkipped);
            ActionFinished = fx.ReplaceVariableKeyByVariableValue(ActionFinished);
        }

        /// <summary>
        /// Returns an optional header line followed by one labelled line per value, in the same
        /// order as the script output.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> ls = new List<string>();

            if (withHeader) ls.Add(InstructionName + ": parameters");
            ls.Add("MSecs: " + MSecs);
            ls.Add("Secs: " + Secs);
            ls.Add("Mins: " + Mins);
            ls.Add("Hours: " + Hours);
            ls.Add("TimeElapsedInSec: " + TimeElapsedInSec);
            ls.Add("ActionSkipped: " + ActionSkipped);
            ls.Add("ActionFinished: " + ActionFinished);

            return ls;
        }

        #endregion Protected methods
    }
}
