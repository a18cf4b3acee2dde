/*
 * Reads one script line into an instruction that carries a channel name, a channel type ID and an
 * equipment ID for EquipmentChannels.Create, and writes it back out as script text. IsCommand
 * passes the line to IsGeneric with the COMMAND form. The constructor keeps the resulting option
 * map and calls ParseLine, which fills the string properties from the map. ResolveVariables then
 * substitutes script variables in place, ToScriptLineInternal and ToStringList render the
 * properties, and Execute forwards typed values. The seven option keys must be listed the same way
 * in every one of these methods.
 */
using EldeTra.MVVM.MiniTerm;
using BriraBex;
using BriraBex.Command;
using BriraBex.Custom;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{

    public class InstructionDBCreateEquipmentChannels : InstructionBase
    {
        #region properties

        #region static properties

        /// <summary>
        /// Source of both command strings: COMMAND is "!dbcreateequipmentchannels" and COMMANDNEW
        /// is that text followed by "?".
        /// </summary>
        public static string NAME { get; } = "DBCreateEquipmentChannels";

        #endregion static properties

        #region public properties

        public string ApiServerUrl { get; set; }
        public string EquipmentChannelName { get; set; }
        public string EquipmentChannelTypeID { get; set; }
        public string EquipmentID { get; set; }
        /// <summary>
        /// ParseLine keeps these defaults when the line lacks the option. ApiServerUrl and the
        /// three identity fields stay null instead.
        /// </summary>
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion public properties

        #region private properties

        /// <summary>
        /// Set only by the parsing constructor. The copy constructor leaves it null, so ParseLine
        /// must not be run on a copy.
        /// </summary>
        private Dictionary<DBCreateEquipmentChannelsE, string> _optionsMap;

        #endregion private properties

        #endregion properties

        #region methods

        #region static methods

        /// <summary>
        /// Written output uses the "?" form, while IsCommand hands IsGeneric the form without it.
        /// </summary>
        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND
        {
            get { return "!" + NAME.ToLower(); }
        }

        public static string COMMANDNEW
        {
            get { return "!" + NAME.ToLower() + "?"; }
        }

        /// <summary>
        /// The out instance is non-null exactly when the method returns true. The option marks are
        /// passed to IsGeneric unchanged.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBCreateEquipmentChannels instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            if (IsGeneric<DBCreateEquipmentChannelsE>(fx, line, lineNr, COMMAND, out string currentCommand, out Dictionary<DBCreateEquipmentChannelsE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBCreateEquipmentChannels(line, lineNr, optionsMap);
            }
            return instruction != null;
        }

        #endregion static methods

        #region public methods

        /// <summary>
        /// Declares one filter: COMMAND with the seven option keys that ParseLine reads.
        /// </summary>
        public static List<CommandFilter<DBCreateEquipmentChannelsE>> GetAllowedCommands()
        {
            return new List<CommandFilter<DBCreateEquipmentChannelsE>>()
            {
                new CommandFilter<DBCreateEquipmentChannelsE>()
                {
                    Command = COMMAND,
                    AllowedOptions = new List<DBCreateEquipmentChannelsE>()
                    {
                        DBCreateEquipmentChannelsE.ApiServerUrl,
                        DBCreateEquipmentChannelsE.EquipmentChannelName,
                        DBCreateEquipmentChannelsE.EquipmentChannelTypeID,
                        DBCreateEquipmentChannelsE.EquipmentID,
                        DBCreateEquipmentChannelsE.ShowErrors,
                        DBCreateEquipmentChannelsE.Variable,
                        DBCreateEquipmentChannelsE.ActionFalse
                    }
                }
            };
        }

        /// <summary>
        /// The map is stored before ParseLine because ParseLine reads it immediately. A null map
        /// throws NullReferenceException there. Passing null for fx is harmless because this
        /// override ignores it.
        /// </summary>
        public InstructionDBCreateEquipmentChannels(string line, int lineNr, Dictionary<DBCreateEquipmentChannelsE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the seven properties and the base line data, but not the option map.
        /// </summary>
        public InstructionDBCreateEquipmentChannels(InstructionDBCreateEquipmentChannels origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.ApiServerUrl = origin.ApiServerUrl;
            this.EquipmentChannelName = origin.EquipmentChannelName;
            this.EquipmentChannelTypeID = origin.EquipmentChannelTypeID;
            this.EquipmentID = origin.EquipmentID;
            this.ShowErrors = origin.ShowErrors;
            this.Variable = origin.Variable;
            this.ActionFalse = origin.ActionFalse;
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// Only keys that are present overwrite a property. IDs are kept as text here, and
        /// conversion to int? happens before Execute is called.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.ApiServerUrl)) ApiServerUrl = _optionsMap[DBCreateEquipmentChannelsE.ApiServerUrl];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.EquipmentChannelName)) EquipmentChannelName = _optionsMap[DBCreateEquipmentChannelsE.EquipmentChannelName];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.EquipmentChannelTypeID)) EquipmentChannelTypeID = _optionsMap[DBCreateEquipmentChannelsE.EquipmentChannelTypeID];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.EquipmentID)) EquipmentID = _optionsMap[DBCreateEquipmentChannelsE.EquipmentID];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.ShowErrors)) ShowErrors = _optionsMap[DBCreateEquipmentChannelsE.ShowErrors];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.Variable)) Variable = _optionsMap[DBCreateEquipmentChannelsE.Variable];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelsE.ActionFalse)) ActionFalse = _optionsMap[DBCreateEquipmentChannelsE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string sLine = ToScriptCommand(COMMANDNEW, multiline);

            // When ignoreEmpties is true, a null or empty value is left out. Example: EquipmentID
            // null is skipped, while ShowErrors "false" is still written. When it is false, all
            // seven parameters are emitted in this fixed order, with names taken from the enum
            // ToString.
            if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(EquipmentChannelName)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.EquipmentChannelName.ToString(), EquipmentChannelName, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(EquipmentChannelTypeID)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.EquipmentChannelTypeID.ToString(), EquipmentChannelTypeID, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(EquipmentID)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.EquipmentID.ToString(), EquipmentID, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) sLine += ToScriptParameter(DBCreateEquipmentChannelsE.ActionFalse.ToString(), ActionFalse, multiline, tab);

            return sLine;
        }

        /// <summary>
        /// Replaces each property with the context's substituted text. From then on, the raw
        /// variable keys are gone from this instance.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl);
            EquipmentChannelName = fx.ReplaceVariableKeyByVariableValue(EquipmentChannelName);
            EquipmentChannelTypeID = fx.ReplaceVariableKeyByVariableValue(EquipmentChannelTypeID);
            EquipmentID = fx.ReplaceVariableKeyByVariableValue(EquipmentID);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse);
        }

        /// <summary>
        /// Seven "Name: value" lines, or eight with the header placed first. Null properties print
        /// as an empty value.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<String> lines = new List<String>();

            if (withHeader) lines.Add(InstructionName + ": parameters");

            lines.Add("ApiServerUrl: " + ApiServerUrl);
            lines.Add("EquipmentChannelName: " + EquipmentChannelName);
            lines.Add("EquipmentChannelTypeID: " + EquipmentChannelTypeID);
            lines.Add("EquipmentID: " + EquipmentID);
            lines.Add("ShowErrors: " + ShowErrors);
            lines.Add("Variable: " + Variable);
            lines.Add("ActionFalse: " + ActionFalse);

            return lines;
        }

        /// <summary>
        /// Uses only its arguments, not the properties. It returns whatever
        /// EquipmentChannels.Create returns, and errors is passed by ref so that call can append to
        /// it.
        /// </summary>
        public int Execute(string apiServerUrl, string equipmentChannelName, int? equipmentChannelTypeID, int? equipmentID, ref List<string> errors)
        {
            return EquipmentChannels.Create(apiServerUrl, new POSTEquipmentChannelsDataReq(equipmentChannelName, equipmentChannelTypeID, equipmentID), ref errors);
        }

        #endregion protected methods

        #endregion methods
    }
}
