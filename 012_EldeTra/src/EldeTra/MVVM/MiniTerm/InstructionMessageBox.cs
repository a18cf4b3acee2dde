/*
 * Holds the settings of a script instruction that describes a WPF message box, all as text: title,
 * content, button, image, default result, option names, a Variable value and five action values.
 * IsCommand has IsGeneric recognise a line starting with "!messagebox" and collect its options
 * keyed by MessageBoxE, then builds an instance whose constructor copies them into properties
 * through ParseLine. ResolveVariables later replaces variable keys in every property.
 * ToScriptLineInternal writes the properties back as a script line, and ToStringList lists them
 * for display. The static To* helpers turn the text into WPF enums, and when parsing fails they
 * show a warning box and fall back to a fixed value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using static System.Windows.MessageBoxButton;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionMessageBox : InstructionBase
    {
        #region enums

        /// <summary>
        /// Member names double as parameter keys, because ToScriptLineInternal writes
        /// MessageBoxE.X.ToString() as each key and the option map is keyed by these members.
        /// Renaming a member therefore changes the script text written for it.
        /// </summary>
        public enum MessageBoxE
        {
            Title,
            Content,
            Button, // Parameter 'button': Message window button types. {'OK'|'OKCancel'|'YesNo'|'YesNoCancel'}
            Image, // Parameter 'image': Message window image types. {'None'|'Error'|'Hand'|'Stop'|'Question'|'Information'|'Exclamation'|'Asterisk'|'Warning'}
            DefaultResult, // Parameter 'defaultResult': Message window default result type. {'None'|'OK'|'Yes'|'Cancel'|'No'}
            Option, // Parameter 'option': Message window option types. {'None'|'ServiceNotification'|'RightAlign'|'RtlReading'}
            Variable, // store user selected button type
            ActionCancel, // Message action code if Cancel button was selected
            ActionOK, // Message action code if OK button was selected
            ActionYes, // Message action code if Yes button was selected
            ActionNo, // Message action code if No button was selected
            ActionNone, // Message action code if none of the above buttons was selected
        };

        #endregion enums

        /// <summary>
        /// Option text keyed by MessageBoxE, set only by the first constructor and read by
        /// ParseLine. The copy constructor leaves it null, so ParseLine must not run on a copy.
        /// </summary>
        private Dictionary<MessageBoxE, string> _optionsMap;

        #region construction and destruction

        /// <summary>
        /// The map is stored before ParseLine runs because ParseLine reads every value from it.
        /// Null is passed for fx since this ParseLine does not use it.
        /// </summary>
        public InstructionMessageBox(string line, int lineNr, Dictionary<MessageBoxE, string> optionsMap) :
           base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies all twelve property values as they stand, so variable replacement already done on
        /// origin carries over. The option map is not copied and ParseLine is not called.
        /// </summary>
        public InstructionMessageBox(InstructionMessageBox origin) :
       base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Title = origin.Title;
            Content = origin.Content;
            Button = origin.Button;
            Image = origin.Image;
            DefaultResult = origin.DefaultResult;
            Options = origin.Options;
            Variable = origin.Variable;
            ActionCancel = origin.ActionCancel;
            ActionOK = origin.ActionOK;
            ActionYes = origin.ActionYes;
            ActionNo = origin.ActionNo;
            ActionNone = origin.ActionNone;
        }

        #endregion construction and destruction

        #region public and private methods

        /// <summary>
        /// Scripts are written with the question-mark form "!messagebox?", while IsCommand searches
        /// with COMMAND, which is "!messagebox".
        /// </summary>
        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        /// <summary>
        /// Built from "!" plus the lower-cased NAME on each access, giving "!messagebox".
        /// </summary>
        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "MessageBox";

        /// <summary>
        /// Returns true when IsGeneric accepts the line, and the out value then holds a new
        /// instance built from the collected options; otherwise it stays null and false is
        /// returned. The start, separator and end marks default to "{", ":" and "}" and are passed
        /// on unchanged.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionMessageBox instructionMessageBox, string optionStartMark = "{",
            string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionMessageBox = null;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string remainingLine, out Dictionary<MessageBoxE, string> optionsMap, optionStartMark, optionSeparator,
                optionEndMark))
            {
                instructionMessageBox = new InstructionMessageBox(line, lineNr, optionsMap);
            }
            return instructionMessageBox != null;
        }

        /// <summary>
        /// Each option present in the map is copied to its property. A missing option leaves the
        /// property unchanged, which for a new instance means null. The key MessageBoxE.Option
        /// fills the property Options.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(MessageBoxE.Title))
            {
                Title = _optionsMap[MessageBoxE.Title];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.Content))
            {
                Content = _optionsMap[MessageBoxE.Content];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.Button))
            {
                Button = _optionsMap[MessageBoxE.Button];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.Image))
            {
                Image = _optionsMap[MessageBoxE.Image];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.DefaultResult))
            {
                DefaultResult = _optionsMap[MessageBoxE.DefaultResult];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.Option))
            {
                Options = _optionsMap[MessageBoxE.Option];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.Variable))
            {
                Variable = _optionsMap[MessageBoxE.Variable];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.ActionCancel))
            {
                ActionCancel = _optionsMap[MessageBoxE.ActionCancel];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.ActionOK))
            {
                ActionOK = _optionsMap[MessageBoxE.ActionOK];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.ActionYes))
            {
                ActionYes = _optionsMap[MessageBoxE.ActionYes];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.ActionNo))
            {
                ActionNo = _optionsMap[MessageBoxE.ActionNo];
            }

            if (_optionsMap.ContainsKey(MessageBoxE.ActionNone))
            {
                ActionNone = _optionsMap[MessageBoxE.ActionNone];
            }
        }

        /// <summary>
        /// Every value goes through variable replacement. Image is an icon name, not a path, so
        /// it gets no path adaptation.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Title = fx.ReplaceVariableKeyByVariableValue(Title, false);
            Content = fx.ReplaceVariableKeyByVariableValue(Content, false);
            Button = fx.ReplaceVariableKeyByVariableValue(Button, false);
            Image = fx.ReplaceVariableKeyByVariableValue(Image, false);
            DefaultResult = fx.ReplaceVariableKeyByVariableValue(DefaultResult, false);
            Options = fx.ReplaceVariableKeyByVariableValue(Options, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionCancel = fx.ReplaceVariableKeyByVariableValue(ActionCancel, false);
            ActionOK = fx.ReplaceVariableKeyByVariableValue(ActionOK, false);
            ActionYes = fx.ReplaceVariableKeyByVariableValue(ActionYes, false);
            ActionNo = fx.ReplaceVariableKeyByVariableValue(ActionNo, false);
            ActionNone = fx.ReplaceVariableKeyByVariableValue(ActionNone, false);
        }

        /// <summary>
        /// Appends the parameters after the command in enum order. With ignoreEmpties false every
        /// property is written, null ones included. With true, null or empty ones are skipped, so
        /// an instance with only Title and Content set yields the command followed by those two
        /// parameters. Options is written under the key "Option", the same enum name ParseLine
        /// reads it from.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var line = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Title))
            {
                line += ToScriptParameter(MessageBoxE.Title.ToString(), Title, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Content))
            {
                line += ToScriptParameter(MessageBoxE.Content.ToString(), Content, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Button))
            {
                line += ToScriptParameter(MessageBoxE.Button.ToString(), Button, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Image))
            {
                line += ToScriptParameter(MessageBoxE.Image.ToString(), Image, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(DefaultResult))
            {
                line += ToScriptParameter(MessageBoxE.DefaultResult.ToString(), DefaultResult, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Options))
            {
                line += ToScriptParameter(MessageBoxE.Option.ToString(), Options, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                line += ToScriptParameter(MessageBoxE.Variable.ToString(), Variable, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionCancel))
            {
                line += ToScriptParameter(MessageBoxE.ActionCancel.ToString(), ActionCancel, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionOK))
            {
                line += ToScriptParameter(MessageBoxE.ActionOK.ToString(), ActionOK, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionYes))
            {
                line += ToScriptParameter(MessageBoxE.ActionYes.ToString(), ActionYes, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionNo))
            {
                line += ToScriptParameter(MessageBoxE.ActionNo.ToString(), ActionNo, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ActionNone))
            {
                line += ToScriptParameter(MessageBoxE.ActionNone.ToString(), ActionNone, multiline, tab);
            }
            return line;
        }

        /// <summary>
        /// Enum.Parse is case-sensitive here, so "YesNo" gives MessageBoxButton.YesNo. For "yesno",
        /// an unknown name, empty text or null, it throws; a modal warning box is then shown and OK
        /// is returned. Numeric text also parses, e.g. "1" gives OKCancel.
        /// </summary>
        public static MessageBoxButton ToButton(string buttonString)
        {
            // OK means MessageBoxButton.OK through the using static directive, and it is the
            // fallback value.
            var button = OK;
            try
            {
                button = (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton), buttonString);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid button: " + buttonString + ". Button ignored!", "Script error 'messagebox'", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return button;
        }

        /// <summary>
        /// Same pattern as ToButton, with Warning as the fallback. WPF gives some names the same
        /// value, so "Error", "Hand" and "Stop" all parse to one MessageBoxImage, as do "Warning"
        /// and "Exclamation".
        /// </summary>
        public static MessageBoxImage ToImage(string imageString)
        {
            var image = MessageBoxImage.Warning;
            try
            {
                image = (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), imageString);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid image: " + imageString + ". Image ignored!", "Script error 'messagebox'", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return image;
        }

        /// <summary>
        /// Accepts "None", "OK", "Cancel", "Yes" and "No". Anything that fails to parse yields OK
        /// after the warning.
        /// </summary>
        public static MessageBoxResult ToResult(string resultString)
        {
            var result = MessageBoxResult.OK;
            try
            {
                result = (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), resultString);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid result: " + resultString + ". Result ignored!", "Script error 'messagebox'", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return result;
        }

        /// <summary>
        /// MessageBoxOptions is a flags enum, so a comma-separated list such as "RightAlign,
        /// RtlReading" parses to the combined flags. Failure yields None after the warning.
        /// </summary>
        public static MessageBoxOptions ToOptions(string optionsString)
        {
            var options = MessageBoxOptions.None;
            try
            {
                options = (MessageBoxOptions)Enum.Parse(typeof(MessageBoxOptions), optionsString);
            }
            catch (Exception)
            {
                MessageBox.Show("Invalid options: " + optionsString + ". Options ignored!", "Script error 'messagebox'", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            return options;
        }
        #endregion public and private methods

        #region propeties

        /// <summary>
        /// Settings are kept as text so variable keys can still be replaced; the To* helpers
        /// convert them to WPF types.
        /// </summary>
        public string Title { get; set; }

        public string Content { get; set; }

        public string Button { get; set; }

        public string Image { get; set; }

        public string DefaultResult { get; set; }

        public string Options { get; set; }

        public string Variable { get; set; }

        public string ActionCancel { get; set; }

        public string ActionOK { get; set; }

        public string ActionYes { get; set; }

        public string ActionNo { get; set; }

        public string ActionNone { get; set; }

        #endregion propeties

        /// <summary>
        /// Lists one "Name: value" line per property in fixed order after an optional header. A
        /// null property shows as e.g. "Title: " with nothing after it, since concatenating null
        /// yields an empty string.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            stringList.Add("Title: " + Title);
            stringList.Add("Content: " + Content);
            stringList.Add("Button: " + Button);
            stringList.Add("Image: " + Image);
            stringList.Add("DefaultResult: " + DefaultResult);
            stringList.Add("Options: " + Options);
            stringList.Add("Variable: " + Variable);
            stringList.Add("ActionCancel: " + ActionCancel);
            stringList.Add("ActionOK: " + ActionOK);
            stringList.Add("ActionYes: " + ActionYes);
            stringList.Add("ActionNo: " + ActionNo);
            stringList.Add("ActionNone: " + ActionNone);
            return stringList;
        }
    }
}
