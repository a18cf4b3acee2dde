/*
 * Defines the TCP script instruction with six string parameters: Alias, IP, Port, Variable,
 * ActionTrue and ActionFalse. IsCommand recognises the "!tcp" prefix through IsGeneric and builds
 * an instance. Its constructor stores the option map and calls ParseLine, which copies each
 * present option into its property. The other overrides apply variable replacement to all six
 * values, serialise them back to a script line in a fixed order, and list them for display.
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionTCP : InstructionBase
    {
        #region Fields

        /// <summary>
        /// Option values parsed from the script line, read only by ParseLine.
        /// </summary>
        private Dictionary<TCPE, string> _optionsMap;
        #endregion Fields

        #region Command

        public static string NAME { get; } = "TCP";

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
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionTCP instructionTCP,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionTCP = null;
            string cmd;
            Dictionary<TCPE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionTCP = new InstructionTCP(line, lineNr, optionMap);
            }

            return instructionTCP != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Alias, IP and Port have no initializer and stay null when their options are absent.
        /// Variable and the two actions start as empty strings.
        /// </summary>
        public string Alias { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        public string Variable { get; set; } = "";
        public string ActionTrue { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion Properties

        #region Constructors

        public InstructionTCP(string line, int lineNr, Dictionary<TCPE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base line data and all six parameter values from origin.
        /// </summary>
        public InstructionTCP(InstructionTCP origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Alias = origin.Alias;
            IP = origin.IP;
            Port = origin.Port;
            Variable = origin.Variable;
            ActionTrue = origin.ActionTrue;
            ActionFalse = origin.ActionFalse;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Copies each option present in the map into its property; absent keys keep the defaults
        /// declared above.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(TCPE.Alias)) Alias = _optionsMap[TCPE.Alias];
            if (_optionsMap.ContainsKey(TCPE.IP)) IP = _optionsMap[TCPE.IP];
            if (_optionsMap.ContainsKey(TCPE.Port)) Port = _optionsMap[TCPE.Port];
            if (_optionsMap.ContainsKey(TCPE.Variable)) Variable = _optionsMap[TCPE.Variable];
            if (_optionsMap.ContainsKey(TCPE.ActionTrue)) ActionTrue = _optionsMap[TCPE.ActionTrue];
            if (_optionsMap.ContainsKey(TCPE.ActionFalse)) ActionFalse = _optionsMap[TCPE.ActionFalse];
        }

        /// <summary>
        /// Appends the six parameters after the command text in a fixed order. With ignoreEmpties,
        /// each null or empty value is left out, e.g. setting only IP and Port gives just those
        /// two.
        /// </summary>
        protected override string ToScriptLineInternal(
            bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var res =
                ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !string.IsNullOrEmpty(Alias))
                res += ToScriptParameter(TCPE.Alias.ToString(), Alias, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(IP))
                res += ToScriptParameter(TCPE.IP.ToString(), IP, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Port))
                res += ToScriptParameter(TCPE.Port.ToString(), Port, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
                res += ToScriptParameter(TCPE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionTrue))
                res += ToScriptParameter(TCPE.ActionTrue.ToString(), ActionTrue, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse))
                res += ToScriptParameter(TCPE.ActionFalse.ToString(), ActionFalse, multiline, tab);

            return res;
        }

        /// <summary>
        /// Each value is replaced by the script context's result. Port remains a string, so no
        /// numeric parsing happens in this class.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Alias = fx.ReplaceVariableKeyByVariableValue(Alias);
            IP = fx.ReplaceVariableKeyByVariableValue(IP);
            Port = fx.ReplaceVariableKeyByVariableValue(Port);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
            ActionTrue = fx.ReplaceVariableKeyByVariableValue(ActionTrue);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse);
        }

        /// <summary>
        /// Returns an optional header line followed by one labelled line per parameter, in the same
        /// order as the script output.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> ls = new List<string>();

            if (withHeader) ls.Add(InstructionName + ": parameters");
            ls.Add("Alias: " + Alias);
            ls.Add("IP: " + IP);
            ls.Add("Port: " + Port);
            ls.Add("Variable: " + Variable);
            ls.Add("ActionTrue: " + ActionTrue);
            ls.Add("ActionFalse: " + ActionFalse);

            return ls;
        }

        #endregion Protected methods
    }
}
