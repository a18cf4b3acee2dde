/*
 * Turns script text into a list of instruction objects and defines the option-holding classes for
 * several statement kinds. ReadFile flattens a file into logical lines: it drops lines starting
 * with "///", inlines "#include" files recursively and joins lines that end in a backslash.
 * ParseFile passes each non-empty logical line to ParseLine. ParseLine tries a fixed sequence of
 * recognizers, appends the first match to the shared Instructions list, and falls back to a
 * generic command. Each instruction class keeps its options as raw strings taken from an
 * enum-keyed map, and each has a copy constructor that duplicates them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using EldeTra.DataView;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace EldeTra.MVVM.MiniTerm {
    public partial class VMMiniTerm : ObservableClass {
        #region instructions
        public partial class InstructionUserInput : InstructionBase {
            /// <summary>
            /// Stored as text rather than bool. "False" stands until the option map supplies
            /// another string, and whatever string the map holds is taken unchecked.
            /// </summary>
            public string ShowCollapseExpand { get; set; } = "False";

            /// <summary>
            /// Same rule as ShowCollapseExpand: the default is "False", and a supplied value
            /// replaces it as raw text.
            /// </summary>
            public string ShowUnselectSelectAll { get; set; } = "False";

            /// <summary>
            /// An option is copied only when the parser put its key into optionsMap, so an absent
            /// key leaves the property at its initializer or inherited value. No value is validated
            /// or converted here.
            /// </summary>
            public InstructionUserInput(string line, Dictionary<UserInputE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(UserInputE.Title))
                    Title = optionsMap[UserInputE.Title];
                if (optionsMap.ContainsKey(UserInputE.Group))
                    Group = optionsMap[UserInputE.Group];
                if (optionsMap.ContainsKey(UserInputE.ShowCollapseExpand))
                    ShowCollapseExpand = optionsMap[UserInputE.ShowCollapseExpand];
                if (optionsMap.ContainsKey(UserInputE.ShowUnselectSelectAll))
                    ShowUnselectSelectAll = optionsMap[UserInputE.ShowUnselectSelectAll];
            }

            /// <summary>
            /// Copy constructor that rebuilds the base from origin.Line and then copies each
            /// option. The options are immutable strings, so later assignments on one instance do
            /// not change the other.
            /// </summary>
            public InstructionUserInput(InstructionUserInput origin) :
                base(origin.Line) {
                Title = origin.Title;
                Group = origin.Group;
                ShowCollapseExpand = origin.ShowCollapseExpand;
                ShowUnselectSelectAll = origin.ShowUnselectSelectAll;
            }
        }

        /// <summary>
        /// Holds a messagebox statement's options as text. The static To* helpers turn Button,
        /// Image, DefaultResult and Options into WPF enums; on unparsable text they show a
        /// script-error box and return a fixed default instead of throwing.
        /// </summary>
        public class InstructionMessageBox : InstructionBase {
            public string Title { get; set; }

            public string Content { get; set; }

            public string Button { get; set; }

            public string Image { get; set; }

            public string DefaultResult { get; set; }

            public string Options { get; set; }

            public string Variable { get; set; }

            /// <summary>
            /// The MessageBoxE.Icon key fills Image and MessageBoxE.Option fills Options. Keys that
            /// are not present leave their property null, and passing a null to a To* helper ends
            /// in that helper's fallback.
            /// </summary>
            public InstructionMessageBox(string line, Dictionary<MessageBoxE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(MessageBoxE.Title))
                    Title = optionsMap[MessageBoxE.Title];
                if (optionsMap.ContainsKey(MessageBoxE.Content))
                    Content = optionsMap[MessageBoxE.Content];
                if (optionsMap.ContainsKey(MessageBoxE.Button))
                    Button = optionsMap[MessageBoxE.Button];
                if (optionsMap.ContainsKey(MessageBoxE.Icon))
                    Image = optionsMap[MessageBoxE.Icon];
                if (optionsMap.ContainsKey(MessageBoxE.DefaultResult))
                    DefaultResult = optionsMap[MessageBoxE.DefaultResult];
                if (optionsMap.ContainsKey(MessageBoxE.Option))
                    Options = optionsMap[MessageBoxE.Option];
                if (optionsMap.ContainsKey(MessageBoxE.Variable))
                    Variable = optionsMap[MessageBoxE.Variable];
            }

            /// <summary>
            /// Copies all seven option strings so the new instance can be changed independently of
            /// origin.
            /// </summary>
            public InstructionMessageBox(InstructionMessageBox origin) :
                base(origin.Line) {
                Title = origin.Title;
                Content = origin.Content;
                Button = origin.Button;
                Image = origin.Image;
                DefaultResult = origin.DefaultResult;
                Options = origin.Options;
                Variable = origin.Variable;
            }

            /// <summary>
            /// Enum.Parse with no ignoreCase flag is case-sensitive, so "YesNo" parses but "yesno"
            /// falls back to OK after an error box. Numeric text is accepted too: "4" gives YesNo,
            /// and an undefined number such as "9" parses without error. Null or empty input throws
            /// inside the try and also yields OK.
            /// </summary>
            public static MessageBoxButton ToButton(string buttonString) {
                var button = MessageBoxButton.OK;
                try {
                    button = (MessageBoxButton)Enum.Parse(typeof(MessageBoxButton),
                        buttonString);
                } catch (Exception) {
                    // The error box is modal, so the caller waits until it is dismissed before
                    // receiving the default assigned before the try.
                    MessageBox.Show(
                        "Invalid button: " + buttonString + ". Button ignored!",
                        "Script error 'messagebox'",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
                return button;
            }

            /// <summary>
            /// Follows the same parsing rules as ToButton, but falls back to Exclamation. Because
            /// Warning shares Exclamation's value in MessageBoxImage, either name yields the same
            /// result.
            /// </summary>
            public static MessageBoxImage ToImage(string imageString) {
                var image = MessageBoxImage.Exclamation;
                try {
                    image = (MessageBoxImage)Enum.Parse(typeof(MessageBoxImage), imageString);
                } catch (Exception) {
                    MessageBox.Show(
                        "Invalid image: " + imageString + ". Image ignored!",
                        "Script error 'messagebox'",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
                return image;
            }

            /// <summary>
            /// Parses a result name such as "Yes", "No" or "Cancel" for use as a default result.
            /// Bad, null or empty text gives OK and shows the error box.
            /// </summary>
            public static MessageBoxResult ToResult(string resultString) {
                var result = MessageBoxResult.OK;
                try {
                    result = (MessageBoxResult)Enum.Parse(typeof(MessageBoxResult), resultString);
                } catch (Exception) {
                    MessageBox.Show(
                        "Invalid result: " + resultString + ". Result ignored!",
                        "Script error 'messagebox'",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
                return result;
            }

            /// <summary>
            /// MessageBoxOptions is a flags enum, so Enum.Parse accepts comma-separated names such
            /// as "RightAlign, RtlReading" and combines them into one value. Failure returns None.
            /// </summary>
            public static MessageBoxOptions ToOptions(string optionsString) {
                var options = MessageBoxOptions.None;
                try {
                    options = (MessageBoxOptions)Enum.Parse(typeof(MessageBoxOptions),
                        optionsString);
                } catch (Exception) {
                    MessageBox.Show(
                        "Invalid options: " + optionsString + ". Options ignored!",
                        "Script error 'messagebox'",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
                return options;
            }
        }

        /// <summary>
        /// Holds a custom message box's title, text, three button captions and a variable name, all
        /// as raw text. Any caption missing from the map stays null.
        /// </summary>
        public class InstructionCustomMessageBox : InstructionBase {
            public string Title { get; set; }

            public string Text { get; set; }

            public string ButtonLeft { get; set; }

            public string ButtonMiddle { get; set; }

            public string ButtonRight { get; set; }

            public string Variable { get; set; }

            public InstructionCustomMessageBox(string line, Dictionary<CustomMessageBoxE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(CustomMessageBoxE.Title))
                    Title = optionsMap[CustomMessageBoxE.Title];
                if (optionsMap.ContainsKey(CustomMessageBoxE.Text))
                    Text = optionsMap[CustomMessageBoxE.Text];
                if (optionsMap.ContainsKey(CustomMessageBoxE.ButtonLeft))
                    ButtonLeft = optionsMap[CustomMessageBoxE.ButtonLeft];
                if (optionsMap.ContainsKey(CustomMessageBoxE.ButtonMiddle))
                    ButtonMiddle = optionsMap[CustomMessageBoxE.ButtonMiddle];
                if (optionsMap.ContainsKey(CustomMessageBoxE.ButtonRight))
                    ButtonRight = optionsMap[CustomMessageBoxE.ButtonRight];
                if (optionsMap.ContainsKey(CustomMessageBoxE.Variable))
                    Variable = optionsMap[CustomMessageBoxE.Variable];
            }

            public InstructionCustomMessageBox(InstructionCustomMessageBox origin) :
                base(origin.Line) {
                Title = origin.Title;
                Text = origin.Text;
                ButtonLeft = origin.ButtonLeft;
                ButtonMiddle = origin.ButtonMiddle;
                ButtonRight = origin.ButtonRight;
                Variable = origin.Variable;
            }
        }

        /// <summary>
        /// Carries only the target path from the File option, unchecked.
        /// </summary>
        public class InstructionPdfWrite : InstructionBase {
            public string File { get; set; }

            public InstructionPdfWrite(string line, Dictionary<PdfWriteE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(PdfWriteE.File))
                    File = optionsMap[PdfWriteE.File];
            }

            public InstructionPdfWrite(InstructionPdfWrite origin) :
                base(origin.Line) {
                File = origin.File;
            }
        }

        /// <summary>
        /// Carries only the Url option as given in the script.
        /// </summary>
        public class InstructionOpenUrl : InstructionBase {
            public string Url { get; set; }

            public InstructionOpenUrl(string line, Dictionary<OpenUrlE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(OpenUrlE.Url))
                    Url = optionsMap[OpenUrlE.Url];
            }

            public InstructionOpenUrl(InstructionOpenUrl origin) :
                base(origin.Line) {
                Url = origin.Url;
            }
        }

        /// <summary>
        /// Keeps the path, arguments, working directory and Hidden flag as raw strings. Hidden is
        /// text, not bool, and has no default, so it is null unless the map supplies it.
        /// </summary>
        public class InstructionRunExecutable : InstructionBase {
            public string ExecutablePath { get; set; }

            public string Arguments { get; set; }

            public string WorkingDirectory { get; set; }

            public string Hidden { get; set; }

            public InstructionRunExecutable(string line, Dictionary<RunExecutableE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(RunExecutableE.ExecutablePath))
                    ExecutablePath = optionsMap[RunExecutableE.ExecutablePath];
                if (optionsMap.ContainsKey(RunExecutableE.Arguments))
                    Arguments = optionsMap[RunExecutableE.Arguments];
                if (optionsMap.ContainsKey(RunExecutableE.WorkingDirectory))
                    WorkingDirectory = optionsMap[RunExecutableE.WorkingDirectory];
                if (optionsMap.ContainsKey(RunExecutableE.Hidden))
                    Hidden = optionsMap[RunExecutableE.Hidden];
            }

            public InstructionRunExecutable(InstructionRunExecutable origin) :
                base(origin.Line) {
                ExecutablePath = origin.ExecutablePath;
                Arguments = origin.Arguments;
                WorkingDirectory = origin.WorkingDirectory;
                Hidden = origin.Hidden;
            }
        }

        /// <summary>
        /// Options for a background read. IntervalInSecs defaults to the text "1.0" when the map
        /// has no entry, and Channels is a packed string that ConvertChannels unpacks.
        /// </summary>
        public class InstructionBackgroundRead : InstructionBase {
            public string Alias { get; set; }

            public string Stop { get; set; }

            public string File { get; set; }

            public string Channels { get; set; }

            public string IntervalInSecs { get; set; } = "1.0";

            /// <summary>
            /// Input is a series of "alias|labelAndCode|format" entries separated by ';'. Every
            /// entry needs at least one '|', otherwise the [1] index throws
            /// IndexOutOfRangeException. An empty entry, for example from a trailing ';', therefore
            /// throws as well. Example: "a|X?1|F2;a|Y" gives key "a" with two channels: Label "X1",
            /// Code "X?1", Format "F2"; and Label "Y", Code "Y", Format "".
            /// </summary>
            public Dictionary<string, List<Channel>> ConvertChannels(
                string convertedChannelString) {
                var channelMap = new Dictionary<string, List<Channel>>();
                var aliasChannelStrings = convertedChannelString.Split(';');
                foreach (var aliasChannelString in aliasChannelStrings) {
                    var aliasChannelArray = aliasChannelString.Split('|');
                    var alias = aliasChannelArray[0];
                    var labelAndCode = aliasChannelArray[1];
                    // The format field is optional and defaults to an empty string. Fields after
                    // the third are ignored.
                    var format = aliasChannelArray.Length > 2
                        ? aliasChannelArray[2]
                        : "";
                    // Channels are grouped by alias; a repeated alias appends to its existing
                    // list, keeping input order.
                    if (!channelMap.ContainsKey(alias))
                        channelMap.Add(alias, new List<Channel>());
                    // Label drops every '?' while Code keeps the text unchanged, so the two differ
                    // only when the entry contains a question mark.
                    var label = labelAndCode.Replace("?", "");
                    var code = labelAndCode;
                    var channel = new Channel() {
                        Alias = alias,
                        Label = label,
                        Code = code,
                        Format = format
                    };
                    channelMap[alias].Add(channel);
                }
                return channelMap;
            }

            public InstructionBackgroundRead(string line,
                Dictionary<BackgroundReadE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(BackgroundReadE.Alias))
                    Alias = optionsMap[BackgroundReadE.Alias];
                if (optionsMap.ContainsKey(BackgroundReadE.Stop))
                    Stop = optionsMap[BackgroundReadE.Stop];
                if (optionsMap.ContainsKey(BackgroundReadE.File))
                    File = optionsMap[BackgroundReadE.File];
                if (optionsMap.ContainsKey(BackgroundReadE.Channels))
                    Channels = optionsMap[BackgroundReadE.Channels];
                if (optionsMap.ContainsKey(BackgroundReadE.IntervalInSecs))
                    IntervalInSecs = optionsMap[BackgroundReadE.IntervalInSecs];
            }

            public InstructionBackgroundRead(InstructionBackgroundRead origin) :
                base(origin.Line) {
                Alias = origin.Alias;
                Stop = origin.Stop;
                File = origin.File;
                Channels = origin.Channels;
                IntervalInSecs = origin.IntervalInSecs;
            }

            /// <summary>
            /// Plain data for one unpacked channel, produced only by ConvertChannels.
            /// </summary>
            public class Channel {
                public string Alias { get; set; }

                public string Label { get; set; }

                public string Code { get; set; }

                public string Format { get; set; }
            }
        }

        /// <summary>
        /// Holds a conditional statement's expression, regex and group-membership test values, plus
        /// the action text for the true, false and exception outcomes. All are kept as raw strings.
        /// </summary>
        public class InstructionIfThenElse : InstructionBase {
            public string Expression { get; set; }

            public string RegexPattern { get; set; }

            public string RegexValue { get; set; }

            public string ContainsGroup { get; set; }

            public string ContainsMember { get; set; }

            public string ActionTrue { get; set; }

            public string ActionFalse { get; set; }

            public string ActionException { get; set; }

            public InstructionIfThenElse(string line, Dictionary<IfThenElseE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(IfThenElseE.Expression))
                    Expression = optionsMap[IfThenElseE.Expression];
                if (optionsMap.ContainsKey(IfThenElseE.RegexPattern))
                    RegexPattern = optionsMap[IfThenElseE.RegexPattern];
                if (optionsMap.ContainsKey(IfThenElseE.RegexValue))
                    RegexValue = optionsMap[IfThenElseE.RegexValue];
                if (optionsMap.ContainsKey(IfThenElseE.ContainsGroup))
                    ContainsGroup = optionsMap[IfThenElseE.ContainsGroup];
                if (optionsMap.ContainsKey(IfThenElseE.ContainsMember))
                    ContainsMember = optionsMap[IfThenElseE.ContainsMember];
                if (optionsMap.ContainsKey(IfThenElseE.ActionTrue))
                    ActionTrue = optionsMap[IfThenElseE.ActionTrue];
                if (optionsMap.ContainsKey(IfThenElseE.ActionFalse))
                    ActionFalse = optionsMap[IfThenElseE.ActionFalse];
                if (optionsMap.ContainsKey(IfThenElseE.ActionException))
                    ActionException = optionsMap[IfThenElseE.ActionException];
            }

            /// <summary>
            /// Copies all eight condition and action strings from origin.
            /// </summary>
            public InstructionIfThenElse(InstructionIfThenElse origin) :
                base(origin.Line) {
                Expression = origin.Expression;
                RegexPattern = origin.RegexPattern;
                RegexValue = origin.RegexValue;
                ContainsGroup = origin.ContainsGroup;
                ContainsMember = origin.ContainsMember;
                ActionTrue = origin.ActionTrue;
                ActionFalse = origin.ActionFalse;
                ActionException = origin.ActionException;
            }
        }

        /// <summary>
        /// Holds the value to switch on and the Cases text exactly as written in the script.
        /// </summary>
        public class InstructionSwitch : InstructionBase {
            public string Value { get; set; }

            public string Cases { get; set; }

            public InstructionSwitch(string line, Dictionary<SwitchE, string> optionsMap)
                : base(line) {
                if (optionsMap.ContainsKey(SwitchE.Value))
                    Value = optionsMap[SwitchE.Value];
                if (optionsMap.ContainsKey(SwitchE.Cases))
                    Cases = optionsMap[SwitchE.Cases];
            }

            public InstructionSwitch(InstructionSwitch origin) :
                base(origin.Line) {
                Value = origin.Value;
                Cases = origin.Cases;
            }
        }

        #endregion

        #region classes
        /// <summary>
        /// Accumulates parsed instructions across calls. Instructions starts null, ParseLine
        /// creates it on first use, and nothing here clears it, so parsing a second file appends to
        /// the first.
        /// </summary>
        public class Script {
            public List<InstructionBase> Instructions { get; set; }

            /// <summary>
            /// These initializers match the constructor defaults, which always overwrite them.
            /// </summary>
            private string _optionStartMark = "{";
            private string _optionEndMark = "}";
            private string _optionSeparator = ":";

            /// <summary>
            /// The marks given here reach only the generic command recognizer in ParseLine; every
            /// other recognizer is passed the literal "{", ":" and "}".
            /// </summary>
            public Script(string optionStartMark = "{",
                string optionEndMark = "}",
                string optionSeparator = ":") {
                _optionStartMark = optionStartMark;
                _optionEndMark = optionEndMark;
                _optionSeparator = optionSeparator;
            }


            /// <summary>
            /// Changes only the separator used by the command recognizer, and only for lines parsed
            /// after the call.
            /// </summary>
            public void SetSeparator(string separator) {
                this._optionSeparator = separator;
            }

            /// <summary>
            /// Skips empty logical lines, including those from blank source lines, and returns this
            /// so calls can be chained.
            /// </summary>
            public Script ParseFile(string filePath) {
                foreach (var line in ReadFile(filePath)) {
                    if (line.Length > 0) {
                        this.ParseLine(line);
                    }
                }
                return this;
            }

            /// <summary>
            /// Returns logical lines with include files expanded in place. Each physical line is
            /// trimmed before it is used. A missing file shows an error box and contributes no
            /// lines instead of throwing.
            /// </summary>
            public List<string> ReadFile(string filePath) {
                var fileStringList = new List<string>();
                if (!File.Exists(filePath)) {
                    MessageBox.Show("Could not read include file: " + filePath,
                        "Include file error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return fileStringList;
                }
                var file = new StreamReader(filePath);
                string line = "";
                var jointLine = "";
                while ((line = file.ReadLine()) != null) {
                    // The "///" test runs on the untrimmed line, so an indented "///" is not
                    // skipped and is treated as ordinary text.
                    if (!line.StartsWith("///")) {
                        jointLine += line.Trim();
                        // The test runs on the joined text, and Replace removes every "#include"
                        // occurrence before the rest is used as a path. A relative path resolves
                        // against the process's current directory, not the including file's
                        // folder.
                        if (jointLine.StartsWith("#include")) {
                            var subFilePath = jointLine.Trim().Replace("#include", "").Trim();
                            fileStringList.AddRange(this.ReadFile(subFilePath));
                            jointLine = "";
                        }
                        else if (jointLine.EndsWith("\\")) {
                            jointLine = jointLine.Substring(0, jointLine.Length - 1).Trim();
                            jointLine += " ";
                        }
                        else {
                            fileStringList.Add(jointLine);
                            jointLine = "";
                        }
                    }
                }
                // A continuation still open when the file ends is not added to the result.
                file.Close();
                return fileStringList;
            }

            /// <summary>
            /// Recognizers are tried in a fixed order and the first match wins, so moving a block
            /// changes which kind claims an ambiguous line. Unmatched text always becomes an
            /// InstructionCommand.
            /// </summary>
            public Script ParseLine(string line) {
                if (Instructions == null) {
                    Instructions = new List<InstructionBase>();
                }
                {
                    InstructionEcho instruction;
                    // Each block declares its own out variable inside a separate scope so the name
                    // "instruction" can be reused with a different type.
                    if (InstructionBase.IsEcho(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionDirectoryExists instruction;
                    if (InstructionBase.IsDirectoryExists(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionFileExists instruction;
                    if (InstructionBase.IsFileExists(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionFileWrite instruction;
                    if (InstructionBase.IsFileWrite(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionWait instruction;
                    if (InstructionBase.IsWait(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionStopWatch instruction;
                    if (InstructionBase.IsStopWatch(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    string label;
                    if (InstructionBase.IsGoto(line, out label)) {
                        var instruction = new InstructionGoto(line);
                        // The label is trimmed so that goto targets and label declarations compare
                        // without surrounding spaces.
                        instruction.Label = label.Trim();
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    string label;
                    if (InstructionBase.IsLabel(line, out label)) {
                        var instruction = new InstructionLabel(line);
                        instruction.Label = label.Trim();
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    string comment;
                    if (InstructionBase.IsAddToReport(line, out comment)) {
                        var instruction = new InstructionAddToReport(line);
                        // Unlike labels, the report comment is stored without trimming.
                        instruction.Comment = comment;
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    InstructionParameter.ParameterE parameter;
                    string value;
                    // Both the parameter kind and its text value come out of IsParameter; the
                    // instruction keeps the raw value string.
                    if (InstructionBase.IsParameter(line, out parameter, out value)) {
                        var instruction = new InstructionParameter(line);
                        instruction.Parameter = parameter;
                        instruction.Value = value;
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionSetVariable instruction;
                    if (InstructionBase.IsSetVariable(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionUserInput instruction;
                    if (InstructionBase.IsUserInput(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionMessageBox instruction;
                    if (InstructionBase.IsMessageBox(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionCustomMessageBox instruction;
                    if (InstructionBase.IsCustomMessageBox(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionPdfWrite instruction;
                    if (InstructionBase.IsPdfWrite(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionOpenUrl instruction;
                    if (InstructionBase.IsOpenUrl(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionRunExecutable instruction;
                    if (InstructionBase.IsRunExecutable(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionBackgroundRead instruction;
                    if (InstructionBase.IsBackgroundRead(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionIfThenElse instruction;
                    if (InstructionBase.IsIfThenElse(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionSwitch instruction;
                    if (InstructionBase.IsSwitch(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionCalculate instruction;
                    if (InstructionBase.IsCalculate(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionPolynomialFit instruction;
                    if (InstructionBase.IsPolynomialFit(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionRS232 instruction;
                    if (InstructionBase.IsRS232(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionSend instruction;
                    if (InstructionBase.IsSend(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }

                {
                    InstructionWriteAndRead instruction;
                    if (InstructionBase.IsWriteAndRead(line, out instruction, "{", ":", "}")) {
                        Instructions.Add(instruction);
                        return this;
                    }
                }
                {
                    MatchCollection matches;
                    // This is the only recognizer that uses the configurable marks and separator.
                    if (InstructionBase.IsCommand(line, _optionStartMark, _optionSeparator, _optionEndMark,
                        out matches)) {
                        var instruction = new InstructionCommand(line);
                        // Group 1 of the first match gives the command name, and groups 2 and 3 of
                        // each match give one key/value option. If the pattern reports success but
                        // yields zero matches, nothing is added and the raw fallback below is not
                        // reached.
                        if (matches.Count > 0) {
                            var commandString = matches[0].Groups[1].Value;
                            instruction.Command = commandString;
                            foreach (Match match in matches) {
                                var key = match.Groups[2].Value;
                                var value = match.Groups[3].Value;
                                var option = new InstructionCommand.Option() {
                                    Key = key,
                                    Value = value
                                };
                                // The list is created on the first option, so in this branch
                                // Options always ends up non-null.
                                if (instruction.Options == null) {
                                    instruction.Options = new List<InstructionCommand.Option>();
                                }
                                instruction.Options.Add(option);
                            }
                            Instructions.Add(instruction);
                        }
                        return this;
                    }
                }
                {
                    // Last resort: the whole line becomes the command text, and no options are set
                    // here.
                    var instruction = new InstructionCommand(line);
                    instruction.Command = line;
                    Instructions.Add(instruction);
                    return this;
                }
            }
        }

        /// <summary>
        /// A plain pair of strings with no behavior of its own.
        /// </summary>
        public class PersistenceVariable {
            public string Key { get; set; }

            public string Variable { get; set; }
        }
        #endregion
    }
}
