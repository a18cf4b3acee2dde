/*
 * Models a ChannelGetInfo script line, a smaller sibling of ChannelGet with no Key or ValueType. A
 * successful IsGeneric match produces an options map, and the constructor turns the map into five
 * string properties. Those properties then drive script output, variable substitution and the
 * display list.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionChannelGetInfo : InstructionBase
    {
        public static string NAME { get; } = "ChannelGetInfo";
        protected override string GetCommand() { return COMMANDNEW; }
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        /// <summary>
        /// GetCommand and serialization emit "!channelgetinfo?". Recognition passes the form
        /// without the question mark to IsGeneric.
        /// </summary>
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        /// <summary>
        /// Is written once by the parsing constructor and read by ParseLine. Copies made by the
        /// copy constructor never get it.
        /// </summary>
        Dictionary<ChannelGetInfoE, string> _optionsMap;
        #region Static
        /// <summary>
        /// Leaves instruction null unless IsGeneric succeeds. The bool returned is just that null
        /// check.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionChannelGetInfo instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            Dictionary<ChannelGetInfoE, string> optionsMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string command, out optionsMap, optionStartMark, optionSeparator, optionEndMark))
                instruction = new InstructionChannelGetInfo(line, lineNr, optionsMap);
            return instruction != null;
        }

        #endregion

        #region Properties
        public string InstrumentKey { get; set; }
        public string Serial { get; set; }
        /// <summary>
        /// If the line omits these options, ShowErrors defaults to the text "false" and Variable
        /// and ActionFalse to empty. InstrumentKey and Serial remain null.
        /// </summary>
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion

        #region Constructor
        public InstructionChannelGetInfo(string line, int lineNr, Dictionary<ChannelGetInfoE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            // Must run after the map is assigned. fx is unused by ParseLine, hence the null.
            ParseLine(null);
        }

        /// <summary>
        /// Copies only the property values and the base identity. The options map is not carried
        /// over.
        /// </summary>
        public InstructionChannelGetInfo(InstructionChannelGetInfo origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            InstrumentKey = origin.InstrumentKey;
            Serial = origin.Serial;
            ShowErrors = origin.ShowErrors;
            Variable = origin.Variable;
            ActionFalse = origin.ActionFalse;
        }
        #endregion

        /// <summary>
        /// Assigns a property only for keys found in the map, leaving defaults untouched otherwise.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            // Map values to object parameters
            if (_optionsMap.ContainsKey(ChannelGetInfoE.InstrumentKey))
                InstrumentKey = _optionsMap[ChannelGetInfoE.InstrumentKey];
            if (_optionsMap.ContainsKey(ChannelGetInfoE.Serial))
                Serial = _optionsMap[ChannelGetInfoE.Serial];
            if (_optionsMap.ContainsKey(ChannelGetInfoE.ShowErrors))
                ShowErrors = _optionsMap[ChannelGetInfoE.ShowErrors];
            if (_optionsMap.ContainsKey(ChannelGetInfoE.Variable))
                Variable = _optionsMap[ChannelGetInfoE.Variable];
            if (_optionsMap.ContainsKey(ChannelGetInfoE.ActionFalse))
                ActionFalse = _optionsMap[ChannelGetInfoE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Five parameters follow the command. With ignoreEmpties true, a parameter is omitted
            // when it is null or "". For example, an unset InstrumentKey disappears, while
            // ShowErrors "false" is written.
            string s = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(InstrumentKey)) s += ToScriptParameter(ChannelGetInfoE.InstrumentKey.ToString(), InstrumentKey, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Serial)) s += ToScriptParameter(ChannelGetInfoE.Serial.ToString(), Serial, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) s += ToScriptParameter(ChannelGetInfoE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) s += ToScriptParameter(ChannelGetInfoE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) s += ToScriptParameter(ChannelGetInfoE.ActionFalse.ToString(), ActionFalse, multiline, tab);
            return s;
        }

        /// <summary>
        /// Overwrites each property with its resolved value, so calling it twice works on already
        /// resolved text.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            InstrumentKey = fx.ReplaceVariableKeyByVariableValue(InstrumentKey, false);
            Serial = fx.ReplaceVariableKeyByVariableValue(Serial, false);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        /// <summary>
        /// Adds the optional header first, then one "Name: value" line per property.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("InstrumentKey: " + InstrumentKey);
            l.Add("Serial: " + Serial);
            l.Add("ShowErrors: " + ShowErrors);
            l.Add("Variable: " + Variable);
            l.Add("ActionFalse: " + ActionFalse);
            return l;
        }
    }
}
