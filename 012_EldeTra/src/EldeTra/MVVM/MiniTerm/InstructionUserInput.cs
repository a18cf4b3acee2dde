/*
 * Defines the UserInput script instruction and its option keys, the nested UserInputE enum.
 * IsCommand recognises the "!userinput" prefix through IsGeneric and builds an instance. The
 * constructor keeps the resulting option map and calls ParseLine, which copies each present key
 * into the matching string property. Those properties are the single source for variable
 * resolution, serialisation back to a script line, and the display list, all of which walk them in
 * the enum's order.
 */
using ScriptNRunLib.MiniTerm.NotepadPlus;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionUserInput : InstructionBase
    {
        #region Command

        public static string NAME { get; } = "UserInput";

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
        /// Option keys for this instruction. Each member matches a property below and a parameter
        /// name written by ToScriptLineInternal.
        /// </summary>
        public enum UserInputE
        {
            Title,
            Group,
            ShowCollapseExpand,
            ShowUnselectSelectAll,
            Variable,
            ActionCancel,
            ActionOK,
        };

        /// <summary>
        /// Option values parsed from the script line, read only by ParseLine.
        /// </summary>
        private Dictionary<UserInputE, string> _optionsMap;

        /// <summary>
        /// Builds an instance only when IsGeneric accepts the line for the COMMAND prefix; the out
        /// value is null and the result false otherwise.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionUserInput instructionUserInput,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionUserInput = null;
            string cmd;
            Dictionary<UserInputE, string> optionMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionUserInput = new InstructionUserInput(line, lineNr, optionMap);
            }

            return instructionUserInput != null;
        }

        #endregion Command

        #region Properties

        /// <summary>
        /// Title, Group and Variable stay null if absent. The two Show flags default to the string
        /// "False", so even with ignoreEmpties they are always written. The actions default to
        /// empty and are dropped under ignoreEmpties.
        /// </summary>
        public string Title { get; set; }
        public string Group { get; set; }
        public string ShowCollapseExpand { get; set; } = "False";
        public string ShowUnselectSelectAll { get; set; } = "False";
        public string Variable { get; set; }
        public string ActionCancel { get; set; } = "";
        public string ActionOK { get; set; } = "";

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Stores the option map before ParseLine runs, since ParseLine reads it.
        /// </summary>
        public InstructionUserInput(string line, int lineNr, Dictionary<UserInputE, string> optionsMap)
            : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the base line data and all seven property values from origin.
        /// </summary>
        public InstructionUserInput(InstructionUserInput origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Title = origin.Title;
            Group = origin.Group;
            ShowCollapseExpand = origin.ShowCollapseExpand;
            ShowUnselectSelectAll = origin.ShowUnselectSelectAll;
            Variable = origin.Variable;
            ActionCancel = origin.ActionCancel;
            ActionOK = origin.ActionOK;
        }

        #endregion Constructors

        #region Protected methods

        /// <summary>
        /// Only keys present in the map overwrite the properties; the flags keep "False" when not
        /// given.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(UserInputE.Title)) Title = _optionsMap[UserInputE.Title];
            if (_optionsMap.ContainsKey(UserInputE.Group)) Group = _optionsMap[UserInputE.Group];
            if (_optionsMap.ContainsKey(UserInputE.ShowCollapseExpand)) ShowCollapseExpand = _optionsMap[UserInputE.ShowCollapseExpand];
            if (_optionsMap.ContainsKey(UserInputE.ShowUnselectSelectAll)) ShowUnselectSelectAll = _optionsMap[UserInputE.ShowUnselectSelectAll];
            if (_optionsMap.ContainsKey(UserInputE.Variable)) Variable = _optionsMap[UserInputE.Variable];
            if (_optionsMap.ContainsKey(UserInputE.ActionCancel)) ActionCancel = _optionsMap[UserInputE.ActionCancel];
            if (_optionsMap.ContainsKey(UserInputE.ActionOK)) ActionOK = _optionsMap[UserInputE.ActionOK];
        }

        /// <summary>
        /// Appends the seven parameters after the command text in enum order. Under ignoreEmpties,
        /// each null or empty value is skipped.
        /// </summary>
        protected override string ToScriptLineInternal(
            bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var res =
                ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !string.IsNullOrEmpty(Title))
                res += ToScriptParameter(UserInputE.Title.ToString(), Title, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Group))
                res += ToScriptParameter(UserInputE.Group.ToString(), Group, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowCollapseExpand))
                res += ToScriptParameter(UserInputE.ShowCollapseExpand.ToString(), ShowCollapseExpand, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ShowUnselectSelectAll))
                res += ToScriptParameter(UserInputE.ShowUnselectSelectAll.ToString(), ShowUnselectSelectAll, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
                res += ToScriptParameter(UserInputE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionCancel))
                res += ToScriptParameter(UserInputE.ActionCancel.ToString(), ActionCancel, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionOK))
                res += ToScriptParameter(UserInputE.ActionOK.ToString(), ActionOK, multiline, tab);

            return res;
        }

        /// <summary>
        /// Replacement also runs on the two flag strings, so a flag may be written as a variable
        /// reference; the result is still stored as a string.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Title = fx.ReplaceVariableKeyByVariableValue(Title);
            Group = fx.ReplaceVariableKeyByVariableValue(Group);
            ShowCollapseExpand = fx.ReplaceVariableKeyByVariableValue(ShowCollapseExpand);
            ShowUnselectSelectAll = fx.ReplaceVariableKeyByVariableValue(ShowUnselectSelectAll);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable);
            ActionCancel = fx.ReplaceVariableKeyByVariableValue(ActionCancel);
            ActionOK = fx.ReplaceVariableKeyByVariableValue(ActionOK);
        }

        /// <summary>
        /// Returns an optional header line followed by one labelled line per property.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> ls = new List<string>();

            if (withHeader) ls.Add(InstructionName + ": parameters");
            ls.Add("Title: " + Title);
            ls.Add("Group: " + Group);
            ls.Add("ShowCollapseExpand: " + ShowCollapseExpand);
            ls.Add("ShowUnselectSelectAll: " + ShowUnselectSelectAll);
            ls.Add("Variable: " + Variable);
            ls.Add("ActionCancel: " + ActionCancel);
            ls.Add("ActionOK: " + ActionOK);

            return ls;
        }

        #endregion Protected methods
    }
}
