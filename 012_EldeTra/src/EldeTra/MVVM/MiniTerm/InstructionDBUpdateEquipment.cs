/*
 * Represents one script instruction that updates an equipment record on an API server. IsCommand
 * recognises the line and builds an instance from the parsed option map, and the constructor
 * copies each option that is present into a string property through ParseLine. The properties stay
 * as raw text until Execute runs. Execute resolves variables in each one, parses the numeric and
 * date fields, packs them into a PUTEquipmentDataReq and sends it through Equipment.Update.
 * ToScriptLineInternal and ToStringList turn the same properties back into script text or a
 * readable list, and ResolveVariables rewrites them in place through the IScriptFx passed in.
 */
using System;
using System.Collections.Generic;
using EldeTra.MVVM.MiniTerm;
using BriraBex.Command;
using BriraBex.Custom;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionDBUpdateEquipment : InstructionBase
    {
        /// <summary>
        /// Option values keyed by DBUpdateEquipmentE, as handed to the constructor. ParseLine reads
        /// it, so it has to be set before that call, and a null map would make ParseLine throw. The
        /// copy constructor does not take it over.
        /// </summary>
        private Dictionary<DBUpdateEquipmentE, string> _optionsMap;

        #region Command String

        /// <summary>
        /// Script text is written back with COMMANDNEW, the form with the trailing "?", while
        /// IsCommand matches lines against COMMAND.
        /// </summary>
        protected override string GetCommand() => COMMANDNEW;

        /// <summary>
        /// Both are lower-cased from NAME, so COMMAND is "!dbupdateequipment" and COMMANDNEW is
        /// "!dbupdateequipment?".
        /// </summary>
        public static string COMMAND => "!" + NAME.ToLower();
        public static string COMMANDNEW => "!" + NAME.ToLower() + "?";

        #endregion
        /// <summary>
        /// Returns true and sets instruction only when InstructionBase.IsGeneric accepts the line
        /// for COMMAND; otherwise instruction stays null and the result is false. The option marks
        /// default to braces and a colon and are passed on unchanged. The contained command
        /// reported by IsGeneric is not used here.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBUpdateEquipment instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            // Check if the line is the DBUpdateEquipment
            string containedCommand;
            Dictionary<DBUpdateEquipmentE, string> options;
            if (InstructionBase.IsGeneric<DBUpdateEquipmentE>(fx, line, lineNr, COMMAND, out containedCommand, out options, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBUpdateEquipment(line, lineNr, options);
            }
            return instruction != null;
        }

        /// <summary>
        /// Lists the single command with the fifteen option keys it takes, in the same order as the
        /// properties and as ToScriptLineInternal writes them.
        /// </summary>
        public static List<CommandFilter<DBUpdateEquipmentE>> GetAllowedCommands()
        {
            return new List<CommandFilter<DBUpdateEquipmentE>>()
            {
                new CommandFilter<DBUpdateEquipmentE>() { Command = COMMAND, AllowedOptions = new List<DBUpdateEquipmentE>() { DBUpdateEquipmentE.ApiServerUrl, DBUpdateEquipmentE.EquipmentID, DBUpdateEquipmentE.ManufacturerSN, DBUpdateEquipmentE.SN, DBUpdateEquipmentE.LaborNr, DBUpdateEquipmentE.EquipmentModelID, DBUpdateEquipmentE.ParentEquipmentID, DBUpdateEquipmentE.ClientID, DBUpdateEquipmentE.CustomLabel, DBUpdateEquipmentE.ProductionDate, DBUpdateEquipmentE.HWVersion, DBUpdateEquipmentE.SWVersion, DBUpdateEquipmentE.ShowErrors, DBUpdateEquipmentE.Variable, DBUpdateEquipmentE.ActionFalse } },
            };
        }

        #region Properties

        /// <summary>
        /// Hosting server to use for requests
        /// </summary>
        public string ApiServerUrl
        {
            get;
            set;
        }
        /// <summary>
        /// The ID of the equipment to update
        /// </summary>
        public string EquipmentID
        {
            // Kept as text. Execute parses it to an integer and fails the whole instruction if
            // that is not possible; it has no initializer, so it is null unless the option was
            // given.
            get;
            set;
        }
        /// <summary>
        /// The id of the manufacturer
        /// </summary>
        public string ManufacturerSN
        {
            get;
            set;
        } = null;
        /// <summary>
        /// The iref (serial number) of the equipment
        /// </summary>
        public string SN
        {
            get;
            set;
        } = null;
        /// <summary>
        /// The attributed number
        /// </summary>
        public string LaborNr
        {
            get;
            set;
        } = null;
        /// <summary>
        /// The ID of the equipment model of this equipment
        /// </summary>
        public string EquipmentModelID
        {
            // Parsed to int? by Execute. Text that does not parse sends null in the request
            // instead of failing.
            get;
            set;
        } = null;
        /// <summary>
        /// The ID of this equipment parent
        /// </summary>
        public string ParentEquipmentID
        {
            get;
            set;
        } = null;
        /// <summary>
        /// The ID of the client owning this equipment
        /// </summary>
        public string ClientID
        {
            get;
            set;
        } = null;
        /// <summary>
        /// FR: Etiquette personnalisée; EN: Custom label
        /// </summary>
        public string CustomLabel
        {
            get;
            set;
        } = null;
        /// <summary>
        /// FR: Date de production; EN: Production date
        /// </summary>
        public string ProductionDate
        {
            // Parsed by Execute with DateTime.Parse; on failure the request carries null for the
            // production date.
            get;
            set;
        } = null;
        /// <summary>
        /// FR: Version hardware/électronique, à distinguer avec le champ hardware_version_label; EN: Hardware / electronic version, to distinguate with the hardware_version_label field
        /// </summary>
        public string HWVersion
        {
            get;
            set;
        } = null;
        /// <summary>
        /// FR: Version logiciel/firmware, à distinguer avec le champ software_version_label; EN: Software / firmware version, to distinguish with the software_version_label field
        /// </summary>
        public string SWVersion
        {
            get;
            set;
        } = null;
        /// <summary>
        /// Show errors
        /// </summary>
        public string ShowErrors
        {
            // Defaults to the text "false", which is non-empty, so ToScriptLineInternal writes it
            // even with ignoreEmpties set.
            get;
            set;
        } = "false";
        /// <summary>
        /// Variable to assign the result : succeeded or failed
        /// </summary>
        public string Variable
        {
            get;
            set;
        } = "";
        /// <summary>
        /// Action to execute if failed
        /// </summary>
        public string ActionFalse
        {
            get;
            set;
        } = "";

        public static string NAME => "DBUpdateEquipment";

        #endregion Properties

        /// <summary>
        /// Stores the map first because ParseLine reads it. fx is passed as null, which ParseLine
        /// here does not use.
        /// </summary>
        public InstructionDBUpdateEquipment(string line, int lineNr, Dictionary<DBUpdateEquipmentE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the fifteen option values and the base fields from origin. _optionsMap is not
        /// taken over and stays null on the copy.
        /// </summary>
        public InstructionDBUpdateEquipment(InstructionDBUpdateEquipment origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.ApiServerUrl = origin.ApiServerUrl;
            this.EquipmentID = origin.EquipmentID;
            this.ManufacturerSN = origin.ManufacturerSN;
            this.SN = origin.SN;
            this.LaborNr = origin.LaborNr;
            this.EquipmentModelID = origin.EquipmentModelID;
            this.ParentEquipmentID = origin.ParentEquipmentID;
            this.ClientID = origin.ClientID;
            this.CustomLabel = origin.CustomLabel;
            this.ProductionDate = origin.ProductionDate;
            this.HWVersion = origin.HWVersion;
            this.SWVersion = origin.SWVersion;
            this.ShowErrors = origin.ShowErrors;
            this.Variable = origin.Variable;
            this.ActionFalse = origin.ActionFalse;
        }

        /// <summary>
        /// Copies each option present in the map into its property. Keys absent from the map leave
        /// the property at its initial value: null for most, "false" for ShowErrors, and empty for
        /// Variable and ActionFalse. The map holds at most one entry per key, so no property is
        /// assigned twice.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ApiServerUrl))
            {
                ApiServerUrl = _optionsMap[DBUpdateEquipmentE.ApiServerUrl];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.EquipmentID))
            {
                EquipmentID = _optionsMap[DBUpdateEquipmentE.EquipmentID];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ManufacturerSN))
            {
                ManufacturerSN = _optionsMap[DBUpdateEquipmentE.ManufacturerSN];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.SN))
            {
                SN = _optionsMap[DBUpdateEquipmentE.SN];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.LaborNr))
            {
                LaborNr = _optionsMap[DBUpdateEquipmentE.LaborNr];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.EquipmentModelID))
            {
                EquipmentModelID = _optionsMap[DBUpdateEquipmentE.EquipmentModelID];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ParentEquipmentID))
            {
                ParentEquipmentID = _optionsMap[DBUpdateEquipmentE.ParentEquipmentID];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ClientID))
            {
                ClientID = _optionsMap[DBUpdateEquipmentE.ClientID];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.CustomLabel))
            {
                CustomLabel = _optionsMap[DBUpdateEquipmentE.CustomLabel];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ProductionDate))
            {
                ProductionDate = _optionsMap[DBUpdateEquipmentE.ProductionDate];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.HWVersion))
            {
                HWVersion = _optionsMap[DBUpdateEquipmentE.HWVersion];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.SWVersion))
            {
                SWVersion = _optionsMap[DBUpdateEquipmentE.SWVersion];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ShowErrors))
            {
                ShowErrors = _optionsMap[DBUpdateEquipmentE.ShowErrors];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.Variable))
            {
                Variable = _optionsMap[DBUpdateEquipmentE.Variable];
            }
            if (_optionsMap.ContainsKey(DBUpdateEquipmentE.ActionFalse))
            {
                ActionFalse = _optionsMap[DBUpdateEquipmentE.ActionFalse];
            }
        }

        /// <summary>
        /// Starts from COMMANDNEW and appends one parameter per property in a fixed order. With
        /// ignoreEmpties false every property is written, null or empty ones included; with it
        /// true, only those that are neither null nor empty are written. For example, an instance
        /// built from a line giving only EquipmentID 7 writes EquipmentID and ShowErrors when
        /// ignoreEmpties is true, because ShowErrors holds "false" by default.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string result = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !String.IsNullOrEmpty(ApiServerUrl)) { result += ToScriptParameter(DBUpdateEquipmentE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(EquipmentID)) { result += ToScriptParameter(DBUpdateEquipmentE.EquipmentID.ToString(), EquipmentID, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ManufacturerSN)) { result += ToScriptParameter(DBUpdateEquipmentE.ManufacturerSN.ToString(), ManufacturerSN, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(SN)) { result += ToScriptParameter(DBUpdateEquipmentE.SN.ToString(), SN, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(LaborNr)) { result += ToScriptParameter(DBUpdateEquipmentE.LaborNr.ToString(), LaborNr, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(EquipmentModelID)) { result += ToScriptParameter(DBUpdateEquipmentE.EquipmentModelID.ToString(), EquipmentModelID, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ParentEquipmentID)) { result += ToScriptParameter(DBUpdateEquipmentE.ParentEquipmentID.ToString(), ParentEquipmentID, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ClientID)) { result += ToScriptParameter(DBUpdateEquipmentE.ClientID.ToString(), ClientID, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(CustomLabel)) { result += ToScriptParameter(DBUpdateEquipmentE.CustomLabel.ToString(), CustomLabel, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ProductionDate)) { result += ToScriptParameter(DBUpdateEquipmentE.ProductionDate.ToString(), ProductionDate, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(HWVersion)) { result += ToScriptParameter(DBUpdateEquipmentE.HWVersion.ToString(), HWVersion, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(SWVersion)) { result += ToScriptParameter(DBUpdateEquipmentE.SWVersion.ToString(), SWVersion, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ShowErrors)) { result += ToScriptParameter(DBUpdateEquipmentE.ShowErrors.ToString(), ShowErrors, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(Variable)) { result += ToScriptParameter(DBUpdateEquipmentE.Variable.ToString(), Variable, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ActionFalse)) { result += ToScriptParameter(DBUpdateEquipmentE.ActionFalse.ToString(), ActionFalse, multiline, tab); };
            return result;
        }

        /// <summary>
        /// Replaces variable keys in the stored text through fx, changing this instance in place.
        /// Each property listed is passed with false as the second argument.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl, false);
            ManufacturerSN = fx.ReplaceVariableKeyByVariableValue(ManufacturerSN, false);
            SN = fx.ReplaceVariableKeyByVariableValue(SN, false);
            LaborNr = fx.ReplaceVariableKeyByVariableValue(LaborNr, false);
            EquipmentModelID = fx.ReplaceVariableKeyByVariableValue(EquipmentModelID, false);
            ParentEquipmentID = fx.ReplaceVariableKeyByVariableValue(ParentEquipmentID, false);
            ClientID = fx.ReplaceVariableKeyByVariableValue(ClientID, false);
            CustomLabel = fx.ReplaceVariableKeyByVariableValue(CustomLabel, false);
            ProductionDate = fx.ReplaceVariableKeyByVariableValue(ProductionDate, false);
            HWVersion = fx.ReplaceVariableKeyByVariableValue(HWVersion, false);
            SWVersion = fx.ReplaceVariableKeyByVariableValue(SWVersion, false);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        /// <summary>
        /// Builds one "Name: value" line per listed property, preceded by a header line taken from
        /// InstructionName when withHeader is true. Null values show as nothing after the colon,
        /// since string concatenation treats null as empty.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> result = new List<string>();
            if (withHeader)
            {
                result.Add(this.InstructionName + ": parameters");
            }
            result.Add("ApiServerUrl: " + ApiServerUrl);
            result.Add("ManufacturerSN: " + ManufacturerSN);
            result.Add("SN: " + SN);
            result.Add("LaborNr: " + LaborNr);
            result.Add("EquipmentModelID: " + EquipmentModelID);
            result.Add("ParentEquipmentID: " + ParentEquipmentID);
            result.Add("ClientID: " + ClientID);
            result.Add("CustomLabel: " + CustomLabel);
            result.Add("ProductionDate: " + ProductionDate);
            result.Add("HWVersion: " + HWVersion);
            result.Add("SWVersion: " + SWVersion);
            result.Add("ShowErrors: " + ShowErrors);
            result.Add("Variable: " + Variable);
            result.Add("ActionFalse: " + ActionFalse);
            return result;
        }

        /// <summary>
        /// Execute this dbupdateequipment instruction
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public bool Execute(IScriptFx scriptFx, ref List<string> errors)
        {
            // check numerical parameters
            int equipmentID = -1;
            // The optional numeric and date fields start as null and stay null when their text is
            // missing or does not parse, so the request then carries no value for them.
            int? equipmentModelID = null;
            int? parentEquipmentID = null;
            int? clientID = null;
            DateTime? productionDate = null;            
            // Every option is resolved through the four-argument ReplaceVariableKeyByVariableValue
            // just before use, always with the flags true, true, false. Execute keeps these
            // results in locals and does not change the properties.
            string _apiServerUrl = scriptFx.ReplaceVariableKeyByVariableValue(ApiServerUrl, true, true, false);
            // EquipmentID is the one required number. A null value, a non-integer or a value out
            // of Int32 range makes Int32.Parse throw; the catch then adds a message to errors and
            // returns false before any request is sent. For example, "42" gives 42, while "4a" or
            // "3000000000" fails.
            try { equipmentID = Int32.Parse(scriptFx.ReplaceVariableKeyByVariableValue(EquipmentID, true, true, false)); }
            catch (Exception) { errors.Add("DBUpdateEquipment: EquipmentID has to be an integer!"); return false; }
            string _manufacturerSN = scriptFx.ReplaceVariableKeyByVariableValue(ManufacturerSN, true, true, false);
            string _sN = scriptFx.ReplaceVariableKeyByVariableValue(SN, true, true, false);
            string _laborNr = scriptFx.ReplaceVariableKeyByVariableValue(LaborNr, true, true, false);
            // Failures here are swallowed. For example, "abc" for EquipmentModelID leaves it null
            // and the update still goes ahead without it.
            try { equipmentModelID = Int32.Parse(scriptFx.ReplaceVariableKeyByVariableValue(EquipmentModelID, true, true, false)); } catch { }
            try { parentEquipmentID = Int32.Parse(scriptFx.ReplaceVariableKeyByVariableValue(ParentEquipmentID, true, true, false)); } catch { }
            try { clientID = Int32.Parse(scriptFx.ReplaceVariableKeyByVariableValue(ClientID, true, true, false)); } catch { }
            string _customLabel = scriptFx.ReplaceVariableKeyByVariableValue(CustomLabel, true, true, false);
            // DateTime.Parse follows the current culture, so the same date text can parse
            // differently or fail under other culture settings. Any failure leaves productionDate
            // null.
            try { productionDate = DateTime.Parse(scriptFx.ReplaceVariableKeyByVariableValue(ProductionDate, true, true, false)); } catch { }
            string _hWVersion = scriptFx.ReplaceVariableKeyByVariableValue(HWVersion, true, true, false);
            string _sWVersion = scriptFx.ReplaceVariableKeyByVariableValue(SWVersion, true, true, false);

            // String fields go into the request as resolved, which may be null or empty. How they
            // are treated is up to PUTEquipmentDataReq and Equipment.Update.
            PUTEquipmentDataReq equipmentCmd = new PUTEquipmentDataReq() { ManufacturerSN = _manufacturerSN, SN = _sN, LaborNr = _laborNr, EquipmentModelID = equipmentModelID, ParentEquipmentID = parentEquipmentID, ClientID = clientID, CustomLabel = _customLabel, ProductionDate = productionDate, HWVersion = _hWVersion, SWVersion = _sWVersion };
            // errors is passed on by ref, so messages from the update go into the caller's list.
            PUTEquipment.DataResponse equipmentResponse = Equipment.Update(_apiServerUrl, equipmentID, equipmentCmd, ref errors);

            // Success needs both a response and a null Errors on it. A null response or any Errors
            // value gives false.
            if (equipmentResponse != null && equipmentResponse.Errors == null)
                return true;
            return false;
        }
    }
}
