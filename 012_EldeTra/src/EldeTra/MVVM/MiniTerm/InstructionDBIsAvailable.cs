/*
 * Reads one script line into an instruction that names an API server URL together with a
 * ShowErrors flag, a variable and true/false actions, and writes it back out as script text.
 * IsCommand matches the line through the inherited IsGeneric. The constructor stores the option
 * map, and ParseLine fills the properties from it. ResolveVariables substitutes script variables
 * in place, and ToScriptLineInternal and ToStringList render the five properties in one fixed
 * order. This class defines no Execute, and the five option keys must stay aligned across these
 * methods.
 */
using EldeTra.MVVM.MiniTerm;
using Newtonsoft.Json.Linq;
using BriraBex.Custom;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{

    public class InstructionDBIsAvailable : InstructionBase
    {
        #region properties

        #region static properties

        /// <summary>
        /// COMMAND becomes "!dbisavailable" and COMMANDNEW becomes "!dbisavailable?".
        /// </summary>
        public static string NAME { get; } = "DBIsAvailable";

        #endregion static properties

        #region public properties

        /// <summary>
        /// Unlike the create instructions, every property here defaults to a non-null string.
        /// Missing options therefore never leave null values.
        /// </summary>
        public string ApiServerUrl { get; set; } = "";
        public string ShowErrors { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionTrue { get; set; } = "";
        public string ActionFalse { get; set; } = "";

        #endregion public properties

        #region private properties

        private Dictionary<DBIsAvailableE, string> _optionsMap;

        #endregion private properties

        #endregion properties

        #region methods

        #region static methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        /// <summary>
        /// The new modifier hides a same-named static member of the base. Code that reaches it
        /// through InstructionBase gets the base value, not this one.
        /// </summary>
        new public static string COMMAND
        {
            get { return "!" + NAME.ToLower(); }
        }

        new public static string COMMANDNEW
        {
            get { return "!" + NAME.ToLower() + "?"; }
        }

        /// <summary>
        /// Returns true only when IsGeneric matched COMMAND and an instance was created. Otherwise
        /// the out parameter stays null.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDBIsAvailable instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            GetAllowedCommands();
            if (IsGeneric<DBIsAvailableE>(fx, line, lineNr, COMMAND, out string currentCommand, out Dictionary<DBIsAvailableE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instruction = new InstructionDBIsAvailable(line, lineNr, optionsMap);
            }
            return instruction != null;
        }

        #endregion static methods

        #region public methods

        /// <summary>
        /// One filter allows COMMAND with ApiServerUrl, ShowErrors, Variable, ActionTrue and
        /// ActionFalse.
        /// </summary>
        public static List<CommandFilter<DBIsAvailableE>> GetAllowedCommands()
        {
            return new List<CommandFilter<DBIsAvailableE>>()
            {
                new CommandFilter<DBIsAvailableE>()
                {
                    Command = COMMAND,
                    AllowedOptions = new List<DBIsAvailableE>()
                    {
                        DBIsAvailableE.ApiServerUrl,
                        DBIsAvailableE.ShowErrors,
                        DBIsAvailableE.Variable,
                        DBIsAvailableE.ActionTrue,
                        DBIsAvailableE.ActionFalse
                    }
                }
            };
        }

        /// <summary>
        /// The map must be assigned before ParseLine reads it. fx is null because this ParseLine
        /// does not use it.
        /// </summary>
        public InstructionDBIsAvailable(string line, int lineNr, Dictionary<DBIsAvailableE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the five properties and the base data. The option map is left null, so the copy
        /// must not be re-parsed.
        /// </summary>
        public InstructionDBIsAvailable(InstructionDBIsAvailable origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.ApiServerUrl = origin.ApiServerUrl;
            this.ShowErrors = origin.ShowErrors;
            this.Variable = origin.Variable;
            this.ActionTrue = origin.ActionTrue;
            this.ActionFalse = origin.ActionFalse;
        }

        #endregion public methods

        #region protected methods

        /// <summary>
        /// Absent keys keep the constructor defaults, for example ActionTrue "".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DBIsAvailableE.ApiServerUrl)) ApiServerUrl = _optionsMap[DBIsAvailableE.ApiServerUrl];
            if (_optionsMap.ContainsKey(DBIsAvailableE.ShowErrors)) ShowErrors = _optionsMap[DBIsAvailableE.ShowErrors];
            if (_optionsMap.ContainsKey(DBIsAvailableE.Variable)) Variable = _optionsMap[DBIsAvailableE.Variable];
            if (_optionsMap.ContainsKey(DBIsAvailableE.ActionTrue)) ActionTrue = _optionsMap[DBIsAvailableE.ActionTrue];
            if (_optionsMap.ContainsKey(DBIsAvailableE.ActionFalse)) ActionFalse = _optionsMap[DBIsAvailableE.ActionFalse];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string sLine = ToScriptCommand(COMMANDNEW, multiline);

            // With ignoreEmpties true, the empty defaults are skipped but ShowErrors "false" still
            // appears. For example, an instance built only with ApiServerUrl writes two
            // parameters.
            if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl)) sLine += ToScriptParameter(DBIsAvailableE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors)) sLine += ToScriptParameter(DBIsAvailableE.ShowErrors.ToString(), ShowErrors, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) sLine += ToScriptParameter(DBIsAvailableE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionTrue)) sLine += ToScriptParameter(DBIsAvailableE.ActionTrue.ToString(), ActionTrue, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse)) sLine += ToScriptParameter(DBIsAvailableE.ActionFalse.ToString(), ActionFalse, multiline, tab);

            return sLine;
        }

        /// <summary>
        /// Overwrites all five properties with substituted values, so the raw variable keys are
        /// lost afterwards.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl);
            ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
            ActionTrue = fx.ReplaceVariableKeyByVariableValue(ActionTrue);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse);
        }

        /// <summary>
        /// Five "Name: value" lines, or six when the header is requested first.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<String> lines = new List<String>();

            if (withHeader) lines.Add(InstructionName + ": parameters");

            lines.Add("ApiServerUrl: " + ApiServerUrl);
            lines.Add("ShowErrors: " + ShowErrors);
            lines.Add("Variable: " + Variable);
            lines.Add("ActionTrue: " + ActionTrue);
            lines.Add("ActionFalse: " + ActionFalse);

            return lines;
        }

        #endregion protected methods

        #endregion methods
    }
}
