/*
 * Turns a !dbcreate script line with delimited options into five string properties and writes the
 * instruction back as script text. IsCommand hands the line to IsGeneric; on a match, the
 * constructor stores the option map and ParseLine copies each present option onto its property,
 * keeping defaults for the rest. ResolveVariables replaces variable keys in every property through
 * the script host. ToStringList lists the values for display. GetAllowedCommands declares which
 * options the command accepts.
 */
using BriraBex;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using static EldeTra.MVVM.MiniTerm.InstructionDBCreateEquipment;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionDBCreate : InstructionBase
    {
        #region Definition
        /// <summary>
        /// Lower-cased to build COMMAND "!dbcreate" and COMMANDNEW "!dbcreate?".
        /// </summary>
        public static string NAME { get; } = "DBCreate";
        /// <summary>
        /// Filled only by the parsing constructor; the copy constructor leaves it null.
        /// </summary>
        private Dictionary<DBCreateE, string> _optionsMap = null;
        #endregion
        #region Commands
        protected override string GetCommand()
        {
            // Output uses the "?" form, while IsCommand matches against COMMAND.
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

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBCreate instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            // instruction stays null when IsGeneric rejects the line; the parsed command string is
            // not used.
            instruction = null;
            if (IsGeneric<DBCreateE>(fx, line, lineNr, COMMAND, out string command, out Dictionary<DBCreateE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBCreate(line, lineNr, optionsMap);
            }
            return instruction != null;
        }
        #endregion
        public string ApiServerUrl { get; set; } = null;
        public string FilePath { get; set; } = null;
        /// <summary>
        /// ShowErrors is kept as text and defaults to "false". Variable and ActionFalse default to
        /// empty, ApiServerUrl and FilePath to null, and these defaults stay when the line omits
        /// the option.
        /// </summary>
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionFalse { get; set; } = "";
        public static List<CommandFilter<DBCreateE>> GetAllowedCommands()
        {
            List<CommandFilter<DBCreateE>> filters = new List<CommandFilter<DBCreateE>>()
            {
                new CommandFilter<DBCreateE>()
                {
                    // The single filter ties COMMAND to exactly these five options.
                    Command = COMMAND,
                    AllowedOptions = new List<DBCreateE>(){ DBCreateE.ApiServerUrl, DBCreateE.FilePath, DBCreateE.ShowErrors, DBCreateE.Variable, DBCreateE.ActionFalse }
                }
            };
            return filters;
        }
        public InstructionDBCreate(string line, int lineNr, Dictionary<DBCreateE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            // Has to be set before ParseLine, which reads it. ParseLine receives null for fx and
            // does not use it.
            _optionsMap = optionsMap;
            ParseLine(null);
        }
        public InstructionDBCreate(InstructionDBCreate origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            // Only the five properties are carried over. The copy keeps whatever values the origin
            // holds, resolved or not.
            ApiServerUrl = origin.ApiServerUrl;
            FilePath = origin.FilePath;
            ShowErrors = origin.ShowErrors;
            Variable = origin.Variable;
            ActionFalse = origin.ActionFalse;
        }
        #region Parse
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBCreateE.ApiServerUrl))
            {
                ApiServerUrl = _optionsMap[DBCreateE.ApiServerUrl];
            }
            if (_optionsMap.ContainsKey(DBCreateE.FilePath))
            {
                FilePath = _optionsMap[DBCreateE.FilePath];
            }
            if (_optionsMap.ContainsKey(DBCreateE.ShowErrors))
            {
                ShowErrors = _optionsMap[DBCreateE.ShowErrors];
            }
            if (_optionsMap.ContainsKey(DBCreateE.Variable))
            {
                Variable = _optionsMap[DBCreateE.Variable];
            }
            if (_optionsMap.ContainsKey(DBCreateE.ActionFalse))
            {
                ActionFalse = _optionsMap[DBCreateE.ActionFalse];
            }
        }
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string newLine = ToScriptCommand(COMMANDNEW, multiline);
            // With ignoreEmpties false, all five parameters are written, nulls included; with
            // true, null or empty ones are dropped. Example: ApiServerUrl set, FilePath null, the
            // rest at defaults, ignoreEmpties true: output is the command plus ApiServerUrl and
            // ShowErrors ("false"), because Variable and ActionFalse are empty.
            if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl))
            {
                newLine += ToScriptParameter(DBCreateE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(FilePath))
            {
                newLine += ToScriptParameter(DBCreateE.FilePath.ToString(), FilePath, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors))
            {
                newLine += ToScriptParameter(DBCreateE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                newLine += ToScriptParameter(DBCreateE.Variable.ToString(), Variable, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse))
            {
                newLine += ToScriptParameter(DBCreateE.ActionFalse.ToString(), ActionFalse, multiline, tab);
            }
            return newLine;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl, false);
            // Variable replacement runs first, so AdaptFilePath receives the substituted path
            // together with the script's directory.
            FilePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(FilePath, false), fx.ScriptDirectory);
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
            // A null value prints as empty text after the colon.
            output.Add($"ApiServerUrl: {ApiServerUrl}");
            output.Add($"FilePath: {FilePath}");
            output.Add($"ShowErrors: {ShowErrors}");
            output.Add($"Variable: {Variable}");
            output.Add($"ActionFalse: {ActionFalse}");
            return output;
        }
        #endregion
    }
}
