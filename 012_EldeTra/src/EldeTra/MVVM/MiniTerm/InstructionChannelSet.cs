/*
 * Models a ChannelSet script line, which carries a Value alongside the instrument, serial and key
 * fields used by the get instructions. IsCommand delegates matching to IsGeneric and builds an
 * instance from the resulting option map. The constructor copies map entries into seven string
 * properties, which ToScriptLineInternal, ResolveVariables and ToStringList all read in the same
 * fixed order. ParseLine depends on the map being assigned first.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionChannelSet : InstructionBase
    {
        public static string NAME { get; } = "ChannelSet";
        protected override string GetCommand() { return COMMANDNEW; }
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        /// <summary>
        /// Serialization uses the "!channelset?" form. The bare "!channelset" form is what
        /// IsCommand hands to IsGeneric.
        /// </summary>
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        /// <summary>
        /// Stores the option values parsed from the line, keyed by ChannelSetE. The copy
        /// constructor leaves it unset.
        /// </summary>
        Dictionary<ChannelSetE, string> _optionsMap;
        #region Static
        /// <summary>
        /// The out argument is assigned only on an IsGeneric match, so a false result always comes
        /// with a null instruction.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionChannelSet instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            Dictionary<ChannelSetE, string> optionsMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string command, out optionsMap, optionStartMark, optionSeparator, optionEndMark))
                instruction = new InstructionChannelSet(line, lineNr, optionsMap);
            return instruction != null;
        }

        #endregion

        #region Properties
        public string InstrumentKey { get; set; }
        public string Serial { get; set; }
        public string Key { get; set; }
        /// <summary>
        /// Has no default, so a line without a Value option leaves it null. InstrumentKey, Serial
        /// and Key behave the same way.
        /// </summary>
        public string Value { get; set; }
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion

        #region Constructor
        public InstructionChannelSet(string line, int lineNr, Dictionary<ChannelSetE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            // Runs once at construction to fill the properties. The argument is null because
            // ParseLine does not read fx.
            ParseLine(null);
        }

        /// <summary>
        /// Duplicates all seven parameter values plus the base name, line and line number, but not
        /// the options map.
        /// </summary>
        public InstructionChannelSet(InstructionChannelSet origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            InstrumentKey = origin.InstrumentKey;
            Serial = origin.Serial;
            Key = origin.Key;
            Value = origin.Value;
            ShowErrors = origin.ShowErrors;
            Variable = origin.Variable;
            ActionFalse = origin.ActionFalse;
        }
        #endregion

        /// <summary>
        /// Each present key overwrites its property, and a missing key keeps the initializer value,
        /// such as ShowErrors "false".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            // Map values to object parameters
            if (_optionsMap.ContainsKey(ChannelSetE.InstrumentKey))
                InstrumentKey = _optionsMap[ChannelSetE.InstrumentKey];
            if (_optionsMap.ContainsKey(ChannelSetE.Serial))
                Serial = _optionsMap[ChannelSetE.Serial];
            if (_optionsMap.ContainsKey(ChannelSetE.Key))
                Key = _optionsMap[ChannelSetE.Key];
            if (_optionsMap.ContainsKey(ChannelSetE.Value))
                Value = _optionsMap[ChannelSetE.Value];
            if (_optionsMap.ContainsKey(ChannelSetE.ShowErrors))
                ShowErrors = _optionsMap[ChannelSetE.ShowErrors];
            if (_optionsMap.ContainsKey(ChannelSetE.Variable))
                Variable = _optionsMap[ChannelSetE.Variable];
            if (_optionsMap.ContainsKey(ChannelSetE.ActionFalse))
                ActionFalse = _optionsMap[ChannelSetE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Writes the command, then the parameters in declaration order. When ignoreEmpties is
            // true, null or empty values such as an unset Value are left out. When it is false,
            // they are written regardless.
            string s = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(InstrumentKey)) s += ToScriptParameter(ChannelSetE.InstrumentKey.ToString(), InstrumentKey, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Serial)) s += ToScriptParameter(ChannelSetE.Serial.ToString(), Serial, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Key)) s += ToScriptParameter(ChannelSetE.Key.ToString(), Key, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Value)) s += ToScriptParameter(ChannelSetE.Value.ToString(), Value, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) s += ToScriptParameter(ChannelSetE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) s += ToScriptParameter(ChannelSetE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) s += ToScriptParameter(ChannelSetE.ActionFalse.ToString(), ActionFalse, multiline, tab);
            return s;
        }

        /// <summary>
        /// Replaces every property, Value included, with fx's substituted text, discarding the
        /// variable keys written in the script.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            InstrumentKey = fx.ReplaceVariableKeyByVariableValue(InstrumentKey, false);
            Serial = fx.ReplaceVariableKeyByVariableValue(Serial, false);
            Key = fx.ReplaceVariableKeyByVariableValue(Key, false);
            Value = fx.ReplaceVariableKeyByVariableValue(Value, false);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        /// <summary>
        /// Lists parameters in the same order the script line writes them, preceded by a header
        /// only when withHeader is true.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("InstrumentKey: " + InstrumentKey);
            l.Add("Serial: " + Serial);
            l.Add("Key: " + Key);
            l.Add("Value: " + Value);
            l.Add("ShowErrors: " + ShowErrors);
            l.Add("Variable: " + Variable);
            l.Add("ActionFalse: " + ActionFalse);
            return l;
        }
    }
}
