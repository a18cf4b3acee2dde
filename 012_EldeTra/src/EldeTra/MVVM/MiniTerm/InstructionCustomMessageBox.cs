/*
 * Models a CustomMessageBox script line that describes a dialog: title, text, up to three buttons,
 * a variable and one action per button. IsCommand asks IsGeneric to parse the line into a
 * CustomMessageBoxE-keyed map and, on success, constructs an instance. The constructor stores that
 * map and immediately runs ParseLine, which copies entries into the nine string properties. Those
 * properties are what script output, variable substitution and the display list read, always in
 * the enum's declaration order.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionCustomMessageBox : InstructionBase
    {
        public static string NAME { get; } = "CustomMessageBox";
        protected override string GetCommand() { return COMMANDNEW; }
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        /// <summary>
        /// "!custommessagebox?" is emitted by GetCommand and ToScriptLineInternal. The shorter
        /// "!custommessagebox" is the form passed to IsGeneric for matching.
        /// </summary>
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        /// <summary>
        /// Filled only via the parsing constructor and consumed by ParseLine. The copy constructor
        /// does not set it.
        /// </summary>
        Dictionary<CustomMessageBoxE, string> _optionsMap;
        #region Static
        /// <summary>
        /// Assigns the out instance only when IsGeneric reports a match. The bool result mirrors
        /// whether that instance exists.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionCustomMessageBox instructionCustomMessageBox, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionCustomMessageBox = null;
            Dictionary<CustomMessageBoxE, string> optionsMap;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string command, out optionsMap, optionStartMark, optionSeparator, optionEndMark))
                instructionCustomMessageBox = new InstructionCustomMessageBox(line, lineNr, optionsMap);
            return instructionCustomMessageBox != null;
        }

        #endregion

        #region Properties
        /// <summary>
        /// None of the nine properties has an initializer, so any option absent from the line
        /// leaves its property null.
        /// </summary>
        public string Title { get; set; }
        public string Text { get; set; }
        public string ButtonLeft { get; set; }
        public string ButtonMiddle { get; set; }
        public string ButtonRight { get; set; }
        public string Variable { get; set; }
        public string ActionLeft { get; set; }
        public string ActionMiddle { get; set; }
        public string ActionRight { get; set; }

        /// <summary>
        /// Nested inside the class, unlike the enums of the other instructions. Its member names
        /// double as parameter names when writing the line, and their order matches the property
        /// order used throughout.
        /// </summary>
        public enum CustomMessageBoxE { Title, Text, ButtonLeft, ButtonMiddle, ButtonRight, Variable, ActionLeft, ActionMiddle, ActionRight }
        #endregion

        #region Constructor
        public InstructionCustomMessageBox(string line, int lineNr, Dictionary<CustomMessageBoxE, string> optionsMap) : base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            // The map must be assigned first because ParseLine reads it. fx is not needed, so null
            // is passed.
            ParseLine(null);
        }

        /// <summary>
        /// Copies the nine dialog values and the base name, line and line number. The options map
        /// is not copied.
        /// </summary>
        public InstructionCustomMessageBox(InstructionCustomMessageBox origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Title = origin.Title;
            Text = origin.Text;
            ButtonLeft = origin.ButtonLeft;
            ButtonMiddle = origin.ButtonMiddle;
            ButtonRight = origin.ButtonRight;
            Variable = origin.Variable;
            ActionLeft = origin.ActionLeft;
            ActionMiddle = origin.ActionMiddle;
            ActionRight = origin.ActionRight;
        }
        #endregion

        /// <summary>
        /// Copies an entry only when its key is present, so a dialog line giving just Title and
        /// Text leaves all button and action properties null.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            // Map values to object parameters
            if (_optionsMap.ContainsKey(CustomMessageBoxE.Title))
                Title = _optionsMap[CustomMessageBoxE.Title];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.Text))
                Text = _optionsMap[CustomMessageBoxE.Text];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ButtonLeft))
                ButtonLeft = _optionsMap[CustomMessageBoxE.ButtonLeft];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ButtonMiddle))
                ButtonMiddle = _optionsMap[CustomMessageBoxE.ButtonMiddle];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ButtonRight))
                ButtonRight = _optionsMap[CustomMessageBoxE.ButtonRight];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.Variable))
                Variable = _optionsMap[CustomMessageBoxE.Variable];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ActionLeft))
                ActionLeft = _optionsMap[CustomMessageBoxE.ActionLeft];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ActionMiddle))
                ActionMiddle = _optionsMap[CustomMessageBoxE.ActionMiddle];
            if (_optionsMap.ContainsKey(CustomMessageBoxE.ActionRight))
                ActionRight = _optionsMap[CustomMessageBoxE.ActionRight];
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Appends the nine parameters after the command in enum order. If ignoreEmpties is
            // false, null buttons or actions are still written. If it is true, a line with only
            // Title and Text set produces just those two parameters.
            string s = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Title)) s += ToScriptParameter(CustomMessageBoxE.Title.ToString(), Title, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Text)) s += ToScriptParameter(CustomMessageBoxE.Text.ToString(), Text, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ButtonLeft)) s += ToScriptParameter(CustomMessageBoxE.ButtonLeft.ToString(), ButtonLeft, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ButtonMiddle)) s += ToScriptParameter(CustomMessageBoxE.ButtonMiddle.ToString(), ButtonMiddle, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ButtonRight)) s += ToScriptParameter(CustomMessageBoxE.ButtonRight.ToString(), ButtonRight, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable)) s += ToScriptParameter(CustomMessageBoxE.Variable.ToString(), Variable, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionLeft)) s += ToScriptParameter(CustomMessageBoxE.ActionLeft.ToString(), ActionLeft, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionMiddle)) s += ToScriptParameter(CustomMessageBoxE.ActionMiddle.ToString(), ActionMiddle, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionRight)) s += ToScriptParameter(CustomMessageBoxE.ActionRight.ToString(), ActionRight, multiline, tab);
            return s;
        }

        /// <summary>
        /// Substitutes variables in all nine properties, replacing their script text in place. Null
        /// values are passed to fx as they are.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Title = fx.ReplaceVariableKeyByVariableValue(Title, false);
            Text = fx.ReplaceVariableKeyByVariableValue(Text, false);
            ButtonLeft = fx.ReplaceVariableKeyByVariableValue(ButtonLeft, false);
            ButtonMiddle = fx.ReplaceVariableKeyByVariableValue(ButtonMiddle, false);
            ButtonRight = fx.ReplaceVariableKeyByVariableValue(ButtonRight, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionLeft = fx.ReplaceVariableKeyByVariableValue(ActionLeft, false);
            ActionMiddle = fx.ReplaceVariableKeyByVariableValue(ActionMiddle, false);
            ActionRight = fx.ReplaceVariableKeyByVariableValue(ActionRight, false);
        }

        /// <summary>
        /// Lists all nine values, even null ones, which appear as "Name: ". A header line comes
        /// first when requested.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("Title: " + Title);
            l.Add("Text: " + Text);
            l.Add("ButtonLeft: " + ButtonLeft);
            l.Add("ButtonMiddle: " + ButtonMiddle);
            l.Add("ButtonRight: " + ButtonRight);
            l.Add("Variable: " + Variable);
            l.Add("ActionLeft: " + ActionLeft);
            l.Add("ActionMiddle: " + ActionMiddle);
            l.Add("ActionRight: " + ActionRight);
            return l;
        }
    }
}
