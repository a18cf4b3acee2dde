/*
 * Reads one script line into an instruction that carries the fields for
 * EquipmentChannelCoeffs.Create, and writes that instruction back out as script text. IsCommand
 * gives the line to the inherited IsGeneric using the COMMAND form. On a match, the constructor
 * stores the returned option map, and ParseLine copies each option that is present into a string
 * property. ResolveVariables later rewrites every property through the script context.
 * ToScriptLineInternal and ToStringList render the properties, and Execute passes already typed
 * values to EquipmentChannelCoeffs.Create. The option list must be kept the same in
 * GetAllowedCommands, ParseLine, ToScriptLineInternal, ResolveVariables, ToStringList and the copy
 * constructor.
 */
using EldeTra.MVVM.MiniTerm;
using BriraBex;
using BriraBex.Command;
using BriraBex.Custom;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{

    public class InstructionDBCreateEquipmentChannelCoeffs : InstructionBase
    {
        #region properties

        #region static properties

        /// <summary>
        /// Both command strings are built from NAME. Renaming it changes the text that scripts must
        /// contain and the text that serialization writes.
        /// </summary>
        public static string NAME { get; } = "DBCreateEquipmentChannelCoeffs";

        #endregion static properties

        #region public properties

        public string ApiServerUrl { get; set; }
        public string EquipmentChannelCoeffName { get; set; }
        public string EquipmentChannelID { get; set; }
        public string TimeStamp { get; set; }
        public string Coeff1 { get; set; }
        public string Coeff2 { get; set; }
        public string Coeff3 { get; set; }
        public string Coeff4 { get; set; }
        public string Coeff5 { get; set; }
        public string Coeff6 { get; set; }
        /// <summary>
        /// These three defaults survive whenever the line leaves out the option, because ParseLine
        /// only overwrites keys that are present. The other properties stay null in that case.
        /// </summary>
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion public properties

        #region private properties

        /// <summary>
        /// Filled only by the parsing constructor. The copy constructor leaves it null, so
        /// ParseLine must not be run on a copied instance.
        /// </summary>
        private Dictionary<DBCreateEquipmentChannelCoeffsE, string> _optionsMap;

        #endregion private properties

        #endregion properties

        #region methods

        #region static methods

        /// <summary>
        /// Serialization uses the form with the trailing "?", while IsCommand matches with COMMAND.
        /// The two differ by that one character.
        /// </summary>
        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        /// <summary>
        /// Example: NAME "DBCreateEquipmentChannelCoeffs" gives "!dbcreateequipmentchannelcoeffs",
        /// and COMMANDNEW appends "?" to this.
        /// </summary>
        public static string COMMAND
        {
            get { return "!" + NAME.ToLower(); }
        }

        public static string COMMANDNEW
        {
            get { return "!" + NAME.ToLower() + "?"; }
        }

        /// <summary>
        /// Returns true only when IsGeneric accepted the line and an instance was built. In every
        /// other case the out parameter is null. The mark parameters default to the "{", ":" and
        /// "}" option syntax and are passed through unchanged.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBCreateEquipmentChannelCoeffs instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            if (IsGeneric<DBCreateEquipmentChannelCoeffsE>(fx, line, lineNr, COMMAND, out string currentCommand, out Dictionary<DBCreateEquipmentChannelCoeffsE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBCreateEquipmentChannelCoeffs(line, lineNr, optionsMap);
            }
            return instruction != null;
        }

        #endregion static methods

        #region public methods

        /// <summary>
        /// Returns a single filter that ties COMMAND to the thirteen option keys this class reads.
        /// A key added to the enum but not added here is not listed as allowed.
        /// </summary>
        public static List<CommandFilter<DBCreateEquipmentChannelCoeffsE>> GetAllowedCommands()
        {
            return new List<CommandFilter<DBCreateEquipmentChannelCoeffsE>>()
            {
                new CommandFilter<DBCreateEquipmentChannelCoeffsE>()
                {
                    Command = COMMAND,
                    AllowedOptions = new List<DBCreateEquipmentChannelCoeffsE>()
                    {
                        DBCreateEquipmentChannelCoeffsE.ApiServerUrl,
                        DBCreateEquipmentChannelCoeffsE.EquipmentChannelCoeffName,
                        DBCreateEquipmentChannelCoeffsE.EquipmentChannelID,
                        DBCreateEquipmentChannelCoeffsE.TimeStamp,
                        DBCreateEquipmentChannelCoeffsE.Coeff1,
                        DBCreateEquipmentChannelCoeffsE.Coeff2,
                        DBCreateEquipmentChannelCoeffsE.Coeff3,
                        DBCreateEquipmentChannelCoeffsE.Coeff4,
                        DBCreateEquipmentChannelCoeffsE.Coeff5,
                        DBCreateEquipmentChannelCoeffsE.Coeff6,
                        DBCreateEquipmentChannelCoeffsE.ShowErrors,
                        DBCreateEquipmentChannelCoeffsE.Variable,
                        DBCreateEquipmentChannelCoeffsE.ActionFalse
                    }
                }
            };
        }

        /// <summary>
        /// _optionsMap must be assigned before ParseLine runs, because ParseLine reads it at once.
        /// Reversing the two lines, or passing a null map, throws NullReferenceException. ParseLine
        /// is given null because this override never uses fx.
        /// </summary>
        public InstructionDBCreateEquipmentChannelCoeffs(string line, int lineNr, Dictionary<DBCreateEquipmentChannelCoeffsE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the thirteen property values and the base name, line and line number, but not the
        /// option map.
        /// </summary>
        public InstructionDBCreateEquipmentChannelCoeffs(InstructionDBCreateEquipmentChannelCoeffs origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.ApiServerUrl = origin.ApiServerUrl;
            this.EquipmentChannelCoeffName = origin.EquipmentChannelCoeffName;
            this.EquipmentChannelID = origin.EquipmentChannelID;
            this.TimeStamp = origin.TimeStamp;
            this.Coeff1 = origin.Coeff1;
            this.Coeff2 = origin.Coeff2;
            this.Coeff3 = origin.Coeff3;
            this.Coeff4 = origin.Coeff4;
            this.Coeff5 = origin.Coeff5;
            this.Coeff6 = origin.Coeff6;
            this.ShowErrors = origin.ShowErrors;
            this.Variable = origin.Variable;
            this.ActionFalse = origin.ActionFalse;
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// Each property is taken from the map only if its key exists. A missing Coeff3, for
        /// example, leaves Coeff3 null, and a missing ShowErrors leaves it "false". Values are
        /// stored exactly as text; no number or date parsing happens here.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.ApiServerUrl)) ApiServerUrl = _optionsMap[DBCreateEquipmentChannelCoeffsE.ApiServerUrl];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.EquipmentChannelCoeffName)) EquipmentChannelCoeffName = _optionsMap[DBCreateEquipmentChannelCoeffsE.EquipmentChannelCoeffName];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.EquipmentChannelID)) EquipmentChannelID = _optionsMap[DBCreateEquipmentChannelCoeffsE.EquipmentChannelID];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.TimeStamp)) TimeStamp = _optionsMap[DBCreateEquipmentChannelCoeffsE.TimeStamp];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff1)) Coeff1 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff1];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff2)) Coeff2 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff2];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff3)) Coeff3 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff3];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff4)) Coeff4 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff4];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff5)) Coeff5 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff5];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Coeff6)) Coeff6 = _optionsMap[DBCreateEquipmentChannelCoeffsE.Coeff6];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.ShowErrors)) ShowErrors = _optionsMap[DBCreateEquipmentChannelCoeffsE.ShowErrors];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.Variable)) Variable = _optionsMap[DBCreateEquipmentChannelCoeffsE.Variable];
            if (_optionsMap.ContainsKey(DBCreateEquipmentChannelCoeffsE.ActionFalse)) ActionFalse = _optionsMap[DBCreateEquipmentChannelCoeffsE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // The output starts with the "?" command form, so a re-parsed line goes through the
            // same IsGeneric path as hand-written input.
            string sLine = ToScriptCommand(COMMANDNEW, multiline);

            // With ignoreEmpties false, every parameter is written, including null ones. With it
            // true, only non-empty values appear. Example: with only ApiServerUrl set and the
            // defaults in place, ApiServerUrl and ShowErrors "false" are emitted, while Variable
            // "" and ActionFalse "" are dropped. Parameter names come from the enum member's
            // ToString, so renaming an enum member changes the script text.
            if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(EquipmentChannelCoeffName)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.EquipmentChannelCoeffName.ToString(), EquipmentChannelCoeffName, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(EquipmentChannelID)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.EquipmentChannelID.ToString(), EquipmentChannelID, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(TimeStamp)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.TimeStamp.ToString(), TimeStamp, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff1)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff1.ToString(), Coeff1, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff2)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff2.ToString(), Coeff2, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff3)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff3.ToString(), Coeff3, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff4)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff4.ToString(), Coeff4, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff5)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff5.ToString(), Coeff5, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Coeff6)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Coeff6.ToString(), Coeff6, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) sLine += ToScriptParameter(DBCreateEquipmentChannelCoeffsE.ActionFalse.ToString(), ActionFalse, multiline, tab);

            return sLine;
        }

        /// <summary>
        /// Overwrites each property with the context's substituted value. After this call the
        /// instance no longer holds the raw script text, and a later ToScriptLineInternal writes
        /// the resolved values.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl);
            EquipmentChannelCoeffName = fx.ReplaceVariableKeyByVariableValue(EquipmentChannelCoeffName);
            EquipmentChannelID = fx.ReplaceVariableKeyByVariableValue(EquipmentChannelID);
            TimeStamp = fx.ReplaceVariableKeyByVariableValue(TimeStamp);
            Coeff1 = fx.ReplaceVariableKeyByVariableValue(Coeff1);
            Coeff2 = fx.ReplaceVariableKeyByVariableValue(Coeff2);
            Coeff3 = fx.ReplaceVariableKeyByVariableValue(Coeff3);
            Coeff4 = fx.ReplaceVariableKeyByVariableValue(Coeff4);
            Coeff5 = fx.ReplaceVariableKeyByVariableValue(Coeff5);
            Coeff6 = fx.ReplaceVariableKeyByVariableValue(Coeff6);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse);
        }

        /// <summary>
        /// Gives one "Name: value" line per property, in the same order as serialization: thirteen
        /// lines, or fourteen with the header first. A null property prints as nothing after the
        /// colon, because string concatenation treats null as empty.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<String> lines = new List<String>();

            if (withHeader) lines.Add(InstructionName + ": parameters");

            lines.Add("ApiServerUrl: " + ApiServerUrl);
            lines.Add("EquipmentChannelCoeffName: " + EquipmentChannelCoeffName);
            lines.Add("EquipmentChannelID: " + EquipmentChannelID);
            lines.Add("TimeStamp: " + TimeStamp);
            lines.Add("Coeff1: " + Coeff1);
            lines.Add("Coeff2: " + Coeff2);
            lines.Add("Coeff3: " + Coeff3);
            lines.Add("Coeff4: " + Coeff4);
            lines.Add("Coeff5: " + Coeff5);
            lines.Add("Coeff6: " + Coeff6);
            lines.Add("ShowErrors: " + ShowErrors);
            lines.Add("Variable: " + Variable);
            lines.Add("ActionFalse: " + ActionFalse);

            return lines;
        }

        /// <summary>
        /// Does not read the string properties. The caller must supply the already converted int,
        /// DateTime and double values. The result and any messages added to errors come directly
        /// from EquipmentChannelCoeffs.Create.
        /// </summary>
        public int Execute(string apiServerUrl, string equipmentChannelCoefName, int? equipmentChannelID, DateTime? timeStamp, double? coeff1, double? coeff2, double? coeff3, double? coeff4, double? coeff5, double? coeff6, ref List<string> errors)
        {
            return EquipmentChannelCoeffs.Create(apiServerUrl, new POSTEquipmentChannelCoeffsDataReq(equipmentChannelCoefName, equipmentChannelID, timeStamp, coeff1, coeff2, coeff3, coeff4, coeff5, coeff6), ref errors);
        }

        #endregion protected methods

        #endregion methods
    }
}
