/*
 * Describes the !dbcreateequipment script instruction: parses its delimited options into six
 * string properties, writes them back as script text and lists them for display. IsCommand passes
 * the line to IsGeneric, and on a match the constructor stores the option map and ParseLine copies
 * each present option onto its property. ResolveVariables substitutes variable values in all six
 * through the script host. Execute works apart from these properties: it builds a single
 * POSTEquipmentDataReq from its arguments and passes it to BriraBex.Custom.Equipment.Create.
 */
using BriraBex;
using BriraBex.Command;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionDBCreateEquipment : InstructionBase
    {
        #region Definition
        /// <summary>
        /// Lower-cased to form COMMAND "!dbcreateequipment" and COMMANDNEW "!dbcreateequipment?".
        /// </summary>
        public static string NAME { get; } = "DBCreateEquipment";
        /// <summary>
        /// Only the parsing constructor sets this; copies made with the copy constructor keep it
        /// null.
        /// </summary>
        private Dictionary<DBCreateEquipmentE, string> _optionsMap = null;
        #endregion
        #region Commands
        protected override string GetCommand()
        {
            // Script output carries the trailing "?", while IsCommand matches against COMMAND
            // without it.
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

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBCreateEquipment instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            // On no match the method returns false and leaves instruction null. The command string
            // IsGeneric returns is discarded.
            instruction = null;
            if (IsGeneric<DBCreateEquipmentE>(fx, line, lineNr, COMMAND, out string command, out Dictionary<DBCreateEquipmentE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBCreateEquipment(line, lineNr, optionsMap);
            }
            return instruction != null;
        }
        #endregion
        public string ApiServerUrl { get; set; } = null;
        public string ManufacturerSN { get; set; } = null;
        /// <summary>
        /// Held as text, like every option. Execute takes an int?, so this string has to become a
        /// number before that call.
        /// </summary>
        public string MBWNR { get; set; } = null;
        /// <summary>
        /// Defaults stay in effect for any option the line leaves out: ShowErrors "false", Variable
        /// and ActionFalse empty, the other three null.
        /// </summary>
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";
        public static List<CommandFilter<DBCreateEquipmentE>> GetAllowedCommands()
        {
            List<CommandFilter<DBCreateEquipmentE>> filters = new List<CommandFilter<DBCreateEquipmentE>>()
            {
                new CommandFilter<DBCreateEquipmentE>()
                {
                    // One filter listing the six options accepted for COMMAND.
                    Command = COMMAND,
                    AllowedOptions = new List<DBCreateEquipmentE>(){ DBCreateEquipmentE.ApiServerUrl, DBCreateEquipmentE.ManufacturerSN, DBCreateEquipmentE.MBWNR, DBCreateEquipmentE.ShowErrors, DBCreateEquipmentE.Variable, DBCreateEquipmentE.ActionFalse }
                }
            };
            return filters;
        }
        public InstructionDBCreateEquipment(string line, int lineNr, Dictionary<DBCreateEquipmentE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            // Assigned before ParseLine because ParseLine reads it. ParseLine is passed null for
            // fx and never touches it.
            _optionsMap = optionsMap;
            ParseLine(null);
        }
        public InstructionDBCreateEquipment(InstructionDBCreateEquipment origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            // Copies the six property values only, so the copy carries them whether or not
            // variables were already resolved.
            ApiServerUrl = origin.ApiServerUrl;
            ManufacturerSN = origin.ManufacturerSN;
            MBWNR = origin.MBWNR;
            ShowErrors = origin.ShowErrors;
            Variable = origin.Variable;
            ActionFalse = origin.ActionFalse;
        }
        #region Parse
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.ApiServerUrl))
            {
                ApiServerUrl = _optionsMap[DBCreateEquipmentE.ApiServerUrl];
            }
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.ManufacturerSN))
            {
                ManufacturerSN = _optionsMap[DBCreateEquipmentE.ManufacturerSN];
            }
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.MBWNR))
            {
                MBWNR = _optionsMap[DBCreateEquipmentE.MBWNR];
            }
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.ShowErrors))
            {
                ShowErrors = _optionsMap[DBCreateEquipmentE.ShowErrors];
            }
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.Variable))
            {
                Variable = _optionsMap[DBCreateEquipmentE.Variable];
            }
            if (_optionsMap.ContainsKey(DBCreateEquipmentE.ActionFalse))
            {
                ActionFalse = _optionsMap[DBCreateEquipmentE.ActionFalse];
            }
        }
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string newLine = ToScriptCommand(COMMANDNEW, multiline);
            // With ignoreEmpties true, a null or empty value leaves its parameter out. Example:
            // only ManufacturerSN and MBWNR set and the rest at defaults: output is the command,
            // ManufacturerSN, MBWNR and ShowErrors ("false"). With ignoreEmpties false, all six
            // are written.
            if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ManufacturerSN))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.ManufacturerSN.ToString(), ManufacturerSN, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(MBWNR))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.MBWNR.ToString(), MBWNR, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.Variable.ToString(), Variable, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse))
            {
                newLine += ToScriptParameter(DBCreateEquipmentE.ActionFalse.ToString(), ActionFalse, multiline, tab);
            }
            return newLine;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            // Every property goes through the same substitution. Unlike FilePath in
            // InstructionDBCreate, none is adapted as a path.
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl, false);
            ManufacturerSN = fx.ReplaceVariableKeyByVariableValue(ManufacturerSN, false);
            MBWNR = fx.ReplaceVariableKeyByVariableValue(MBWNR, false);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> output = new List<string>();
            if (withHeader)
            {
                output.Add(InstructionName + ": parameters");
            }
            // Null values appear as nothing after the colon.
            output.Add($"ApiServerUrl: {ApiServerUrl}");
            output.Add($"ManufacturerSN: {ManufacturerSN}");
            output.Add($"MBWNR: {MBWNR}");
            output.Add($"ShowErrors: {ShowErrors}");
            output.Add($"Variable: {Variable}");
            output.Add($"ActionFalse: {ActionFalse}");
            return output;
        }
        #endregion

        /// <summary>
        /// Uses only its arguments, not ManufacturerSN, MBWNR or ApiServerUrl on this instance.
        /// Returns Equipment.Create's result unchanged, and any error messages go into the caller's
        /// errors list.
        /// </summary>
        public int Execute(string apiServerUrl, string manufacturerSn, int? mbwnr, ref List<string> errors)
        {
            POSTEquipmentDataReq commandPost = new POSTEquipmentDataReq(manufacturerSn, mbwnr); 
            return BriraBex.Custom.Equipment.Create(apiServerUrl, commandPost, ref errors);
        }
    }
}
