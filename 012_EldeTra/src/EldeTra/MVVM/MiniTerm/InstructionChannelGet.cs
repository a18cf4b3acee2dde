/*
 * Represents one ChannelGet script line as an object. IsCommand hands the line to the base
 * IsGeneric helper, and on success a new instance copies the parsed options into string
 * properties. Those properties are then the only source for writing the line back as script text,
 * for substituting script variables, and for listing values for display. The options dictionary
 * must be stored before ParseLine runs, because ParseLine reads it.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionChannelGet : InstructionBase
    {
        public static string NAME { get; } = "ChannelGet";
        protected override string GetCommand() { return COMMANDNEW; }
        /// <summary>
        /// COMMAND has no trailing question mark and is the text given to IsGeneric. COMMANDNEW
        /// adds the question mark and is what GetCommand and serialization emit: "!channelget"
        /// versus "!channelget?".
        /// </summary>
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        /// <summary>
        /// Holds the parsed option values keyed by enum. Only the parsing constructor sets it, and
        /// only ParseLine reads it.
        /// </summary>
        Dictionary<ChannelGetE, string> _optionsMap;
        #region Static
        /// <summary>
        /// Builds an instance only when IsGeneric returns true, so the result is true exactly when
        /// the out argument is non-null.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionChannelGet instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            Dictionary<ChannelGetE, string> optionsMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string command, out optionsMap, optionStartMark, optionSeparator, optionEndMark))
                instruction = new InstructionChannelGet(line, lineNr, optionsMap);
            return instruction != null;
        }

        #endregion

        #region Properties
        public string InstrumentKey { get; set; }
        public string Serial { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// These defaults survive when the option is absent: ValueType "Actual", ShowErrors the
        /// string "false", and Variable and ActionFalse empty. InstrumentKey, Serial and Key stay
        /// null.
        /// </summary>
        public string ValueType { get; set; } = "Actual";
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion

        #region Constructor
        public InstructionChannelGet(string line, int lineNr, Dictionary<ChannelGetE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            // Passes null because ParseLine here never touches fx. The map must be non-null, or
            // ContainsKey throws.
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base name, line, line number and the seven parameters. It does not copy
        /// _optionsMap.
        /// </summary>
        public InstructionChannelGet(InstructionChannelGet origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            InstrumentKey = origin.InstrumentKey;
            Serial = origin.Serial;
            Key = origin.Key;
            ValueType = origin.ValueType;
            ShowErrors = origin.ShowErrors;
            Variable = origin.Variable;
            ActionFalse = origin.ActionFalse;
        }
        #endregion

        /// <summary>
        /// Only keys present in the map overwrite a property, so a line without ValueType keeps
        /// "Actual".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            // Map values to object parameters
            if (_optionsMap.ContainsKey(ChannelGetE.InstrumentKey))
                InstrumentKey = _optionsMap[ChannelGetE.InstrumentKey];
            if (_optionsMap.ContainsKey(ChannelGetE.Serial))
                Serial = _optionsMap[ChannelGetE.Serial];
            if (_optionsMap.ContainsKey(ChannelGetE.Key))
                Key = _optionsMap[ChannelGetE.Key];
            if (_optionsMap.ContainsKey(ChannelGetE.ValueType))
                ValueType = _optionsMap[ChannelGetE.ValueType];
            if (_optionsMap.ContainsKey(ChannelGetE.ShowErrors))
                ShowErrors = _optionsMap[ChannelGetE.ShowErrors];
            if (_optionsMap.ContainsKey(ChannelGetE.Variable))
                Variable = _optionsMap[ChannelGetE.Variable];
            if (_optionsMap.ContainsKey(ChannelGetE.ActionFalse))
                ActionFalse = _optionsMap[ChannelGetE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Writes the parameters in a fixed order, named by the enum's ToString. If
            // ignoreEmpties is false, every parameter is written even when null or empty. If it is
            // true, null or empty ones are skipped: the default Variable "" is dropped, but
            // ShowErrors "false" stays.
            string s = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(InstrumentKey)) s += ToScriptParameter(ChannelGetE.InstrumentKey.ToString(), InstrumentKey, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Serial)) s += ToScriptParameter(ChannelGetE.Serial.ToString(), Serial, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Key)) s += ToScriptParameter(ChannelGetE.Key.ToString(), Key, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ValueType)) s += ToScriptParameter(ChannelGetE.ValueType.ToString(), ValueType, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) s += ToScriptParameter(ChannelGetE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) s += ToScriptParameter(ChannelGetE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) s += ToScriptParameter(ChannelGetE.ActionFalse.ToString(), ActionFalse, multiline, tab);
            return s;
        }

        /// <summary>
        /// Replaces each property in place with fx's result, so afterwards the object holds
        /// resolved text rather than variable keys.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            InstrumentKey = fx.ReplaceVariableKeyByVariableValue(InstrumentKey, false);
            Serial = fx.ReplaceVariableKeyByVariableValue(Serial, false);
            Key = fx.ReplaceVariableKeyByVariableValue(Key, false);
            ValueType = fx.ReplaceVariableKeyByVariableValue(ValueType, false);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        /// <summary>
        /// Lists the properties in the same order as the script output, after an optional header. A
        /// null value yields just "Name: ".
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("InstrumentKey: " + InstrumentKey);
            l.Add("Serial: " + Serial);
            l.Add("Key: " + Key);
            l.Add("ValueType: " + ValueType);
            l.Add("ShowErrors: " + ShowErrors);
            l.Add("Variable: " + Variable);
            l.Add("ActionFalse: " + ActionFalse);
            return l;
        }
    }
}
