/*
 * Provides the shared base for MiniTerm script instructions, which read and write script lines of
 * the form "!Command {Key:Value} ... content". A derived instruction supplies its command text, a
 * display name and a typed parameter collection (ParamsBaseT over an enum of keys). The
 * constructors build and fill that collection and then the Notepad++ auto-complete entry in
 * KeyWord. At run time the public ResolveVariables parses the line into the parameters, reports
 * them before and after variable resolution, and ToScriptLine writes them back out. The static
 * IsGeneric overloads split a raw line into its option map and trailing content, escaping nested
 * braces so that values may themselves contain "{…:…}".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using ScriptNRunLib.MiniTerm.NotepadPlus;
using static EldeTra.MVVM.MiniTerm.VMMiniTerm;

namespace EldeTra.MVVM.MiniTerm
{
    public abstract class InstructionBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Placeholders that EscapeEmbeddedBraces puts in place of '{', ':' and '}' found below the
        /// first brace level. UnescapeEmbeddedBraces later turns them into the caller's option
        /// marks, so the option regexes never cut a value at a nested brace or colon.
        /// </summary>
        private static String EscapeStartMark = "[ESM]";
        private static String EscapeSeparator = "[ES]";
        private static String EscapeEndMark = "[EEM]";

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A script error: logged, and shown in a dialog where the main window is. The dialog is
        /// shown by a method of its own, so scripts also run where WPF is absent.
        /// </summary>
        public static void ShowError(string text, string caption)
        {
            // The error is logged in every case; the dialog is only added when a main window
            // exists.
            Logger.Error(caption + ": " + text);
            if (EldeTra.Core.Controller.Instance.HasMainWindow)
            {
                ShowErrorDialog(text, caption);
            }
        }

        private static void ShowErrorDialog(string text, string caption)
        {
            MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        /// <summary>
        /// One named parameter: an enum key, a string value that starts as "", and a description
        /// that is computed on each read from the key by the derived class.
        /// </summary>
        public abstract class ParamInfoBase : INotifyPropertyChanged
        {
            protected Enum _key;
            public Enum Key
            {
                get => _key;
                set 
                {
                    _key = value;
                    OnPropertyChanged("Key");
                }
            }

            String _value = "";
            public String Value
            {
                get => _value;
                set 
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
            public String Description => GetDescription(_key);

            protected abstract ParamInfoBase Create(Enum key);
            protected abstract String GetDescription(Enum key);


            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public override String ToString()
            {
                return String.Format("{0} | {1} | {2}", Key, Value, Description);
            }
        }

        /// <summary>
        /// Narrows the key to the enum T. The typed Key hides the base Key, but both read and write
        /// the same _key field, so either view sees the same value.
        /// </summary>
        public abstract class ParamInfoBaseT<T> : ParamInfoBase
        where T : Enum
        {
            new public T Key
            {
                get => (T)_key;
                set
                {
                    _key = (T)value;
                    OnPropertyChanged("Key");
                }
            }
            protected override ParamInfoBase Create(Enum key)
            {
                // The cast throws InvalidCastException when the key is an enum of a different type
                // than T.
                return Create((T)key);
            }
            protected override string GetDescription(Enum key)
            {
                return GetDescription((T)key);
            }

            protected abstract ParamInfoBase Create(T key);
            protected abstract String GetDescription(T key);
        }

        /// <summary>
        /// A parameter set kept in insertion order. Lookups scan it linearly and return the first
        /// match, so duplicate keys hide every later entry.
        /// </summary>
        public abstract class ParamsBase : ObservableCollection<ParamInfoBase>
        {
            public abstract ParamInfoBase Create(Enum key);
            public abstract void Setup();

            public ParamInfoBase Get(Enum key)
            {
                // object.Equals on boxed enums is true only when both the enum type and the value
                // match, so a key of another enum type with the same number is not found.
                return this.FirstOrDefault(p => object.Equals(p.Key, key));
            }
            
            public ParamInfoBase Get(String key)
            {
                // Compares against the key's enum member name, ignoring case, so "path" finds a
                // key printed as "Path".
                return this.FirstOrDefault(p => String.Compare(p.Key.ToString(), key, true) == 0);
            }
            
            public String GetKeyAsString(Enum key)
            {
                var pi = Get(key);
                if (pi == null)
                    return "";
                // Returns the stored key's name, or "" when no parameter has that key.
                return pi.Key.ToString();
            }

            public String GetValue(Enum key)
            {
                var pi = Get(key);
                if (pi == null)
                    return "";
                return pi.Value; 
            }

            public String GetValue(String key)
            {
                var pi = Get(key);
                if (pi == null)
                    return "";
                return pi.Value;
            }
            
            public void SetValue(Enum key, String value)
            {
                // A key that is not in the set is ignored silently, and nothing is added.
                var pi = Get(key);
                if (pi != null)
                    pi.Value = value;
            }

            public String GetDescription(Enum key)
            {
                var pi = Get(key);
                if (pi == null)
                    return "";
                return pi.Description;
            }

            /// <summary>
            /// Maps each parameter, in collection order, to an auto-complete parameter that carries
            /// only the key name.
            /// </summary>
            public List<NotepadPlusAutoCompleteKeyWordOverloadParam> Convert()
            {
                var l = new List<NotepadPlusAutoCompleteKeyWordOverloadParam>();
                foreach(var v in this)
                {
                    l.Add(new NotepadPlusAutoCompleteKeyWordOverloadParam() { name = v.Key.ToString()});
                }
                return l;
            }
            /// <summary>
            /// Joins every parameter description in collection order; SetupHelpInternal passes
            /// Environment.NewLine to get one line per parameter.
            /// </summary>
            public String GetDescription(String delimiter)
            {
                return String.Join(delimiter, GetDescription());
            }
            public List<String> GetDescription()
            {
                var ss = new List<String>();
                foreach (var v in this)
                {
                    ss.Add(v.Description.ToString()); 
                }
                return ss;
            }
        }

        /// <summary>
        /// Gives typed wrappers over the Enum-based members. They hide the base methods with new
        /// rather than overriding them, and each one delegates, so calls through a ParamsBase
        /// reference behave the same way.
        /// </summary>
        public abstract class ParamsBaseT<T> : ParamsBase
        where T : Enum
        {
            public override ParamInfoBase Create(Enum key)
            {
                return Create((T)key);
            }
            public abstract ParamInfoBase Create(T key);


            new public ParamInfoBase Get(T key)
            {
                return base.Get(key);
            }

            new public String GetKeyAsString(T key)
            {
                return base.GetKeyAsString(key);
            }

            new public String GetValue(T key)
            {
                return base.GetValue(key);
            }

            new public void SetValue(T key, String value)
            {
                base.SetValue(key, value);
            }

            new public String GetDescription(T key)
            {
                return base.GetDescription(key);
            }
        }

        /// <summary>
        /// Auto-complete entry filled by SetupHelpInternal during construction.
        /// </summary>
        public NotepadPlusAutoCompleteKeyWord KeyWord { get; set; } = new NotepadPlusAutoCompleteKeyWord();
        
        public enum ParseResultE
        {
            Undefined,
            Detected,
            NotDetected,
            DetectedButErronous
        }

        public String InstructionName { get; protected set; }
        public String Line { get; private set; }
        public int LineNr { get; private set; }
        protected ParamsBase _params = null;
        
        /// <summary>
        /// Per-key values that ParseLine copies into the matching parameters.
        /// </summary>
        protected Dictionary<Enum, String> cb = new Dictionary<Enum, string>();

        /// <summary>
        /// Create, GetName, GetCommand and SetupHelp are virtual and are called from here. Their
        /// overrides therefore run before the derived constructor's body, and must not rely on
        /// state that body sets.
        /// </summary>
        public InstructionBase(String name, String line, int lineNr)
        {
            InstructionName = name;
            Line = line;
            LineNr = lineNr;

            // If derived class ignored call to base.Create(), do it here.
            CreateParameters();

            // Must run after CreateParameters, because the help entry is built from the parameter
            // descriptions.
            SetupHelpInternal();
        }
        /// <summary>
        /// Takes the instruction name from the line itself: the first entry of names found there,
        /// or "Undefined".
        /// </summary>
        public InstructionBase(List<String> names, String line, int lineNr)
        {
            String name = "";
            GetName(line, names, out name);
            InstructionName = name;
            Line = line;
            LineNr = lineNr;

            // If derived class ignored call to base.Create(), do it here.
            CreateParameters();

            SetupHelpInternal();
        }

        /// <summary>
        /// Tests each name in list order against "!name" followed by a space, tab, '{' or '?'. For
        /// example, "!Run {A:1}" matches "Run", but "!RunAll {" does not, because 'A' is not in
        /// that set. The pattern is not anchored, so the command may appear anywhere in the line.
        /// Each name is put into the regex as it stands.
        /// </summary>
        private static bool GetName(String line, List<String> names, out String name)
        {
            name = "Undefined";
            foreach (var n in names)
            {
                var r = new Regex(@"\s*!(" + n + @")[ \t{?]");
                var m = r.Match(line);
                if (m.Success)
                {
                    name = n;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the command as "!" plus the name as listed, e.g. "Run" becomes "!Run".
        /// </summary>
        private static bool GetCommand(String line, List<String> names, out String command)
        {
            command = "Undefined";
            // When no name matches, GetName has already set command to "Undefined", without the
            // "!".
            if (GetName(line, names, out command))
            {
                command = "!" + command;
                return true;
            }
            return false;
        }

        private static bool GetCommand(String line, List<String> names, bool newVersion, out String command)
        {
            if (GetCommand(line, names, out command))
            {
                // Adds the question-mark form, e.g. "!Run" becomes "!Run?".
                command = command + "?";
                return true;
            }
            return false;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Used as the help heading and as KeyWord.name, so derived classes are expected to
        /// override it.
        /// </summary>
        protected virtual String GetName()
        {
            return "To implement!";
        }

        protected abstract String GetCommand();

        protected virtual ParamsBase Create()
        {
            return null;
        }
        
        protected virtual void SetupHelp(ref List<NotepadPlusAutoCompleteKeyWordOverload> overloads)
        {
            return;
        }

        /// <summary>
        /// Builds one overload when parameters exist. Its description is the upper-cased name, then
        /// the command followed by the generic "{Key:Value}" pattern, then one description line per
        /// parameter. SetupHelp may then add to or change the list before it is stored in KeyWord.
        /// </summary>
        private void SetupHelpInternal()
        {
            const String additional = " {Key1:Value1} {Key2:Value2} {Key3:Value3} ...";

            var ols = new List<NotepadPlusAutoCompleteKeyWordOverload>();
            if (_params != null)
            {
                NotepadPlusAutoCompleteKeyWordOverload ol = new NotepadPlusAutoCompleteKeyWordOverload()
                {
                    descr = GetName().ToUpper() + Environment.NewLine + GetCommand() + " " + additional + Environment.NewLine + _params.GetDescription(Environment.NewLine),
                    Param = _params.Convert().ToArray()
                };
                ols.Add(ol);
            }
            SetupHelp(ref ols);
            KeyWord.name = GetName();
            KeyWord.func = "yes";
            KeyWord.Overload = ols.ToArray();
        }

        /// <summary>
        /// Create is called only when _params is still null, so a derived class that assigned it
        /// earlier keeps its instance. Setup is called only on an empty set, so entries are not
        /// added twice.
        /// </summary>
        private void CreateParameters() 
        {
            if (_params == null)
                _params = Create();
            if (_params != null && _params.Count == 0)
                _params.Setup();
        }
        
        
        /// <summary>
        /// In multiline mode a backslash plus newline is appended, which marks the script line as
        /// continued.
        /// </summary>
        public String ToScriptCommand(String command, bool multiline)
        {
            string instructionLine = command;
            if (multiline)
                instructionLine += "\\" + Environment.NewLine;
            return instructionLine;
        }

        /// <summary>
        /// Produces "{name:value}", e.g. ("Mode", "fast", false, false) gives "{Mode:fast}". The
        /// tab flag indents it by four spaces. The value is inserted unchanged.
        /// </summary>
        public String ToScriptParameter(String paramName, String paramValue, bool multiline, bool tab)
        {
            string parameter = tab ? @"    " : "";
            parameter += "{";
            parameter += paramName;
            parameter += ":";
            parameter += paramValue;
            parameter += "}";
            if (multiline)
                parameter += "\\" + Environment.NewLine;
            return parameter;
        }

        /// <summary>
        /// Pads to a fixed-width rule. ToTitle("Abc") gives "---", then " Abc ", then dashes up to
        /// 79 characters in total. A null or empty text gives 79 dashes. Text longer than the width
        /// is kept whole, so the result is longer than lengths.
        /// </summary>
        public static String ToTitle(String unformatedText, int prefixLengths = 3, int lengths = 79, char filler = '-')
        {
            String s = "";
            // Fill prefix
            for (; s.Length < prefixLengths; s += filler.ToString())
                { }
            // Add header
            if (!String.IsNullOrEmpty(unformatedText))
                s += " " + unformatedText + " ";
            // Fill rest of title
            for (; s.Length < lengths; s += filler.ToString())
            { }
            return s;
        }

        public String ToParameterOutput(bool withTitle = true)
        {
            String title = String.Format("{0} (Line {1}) - Arguments", InstructionName, LineNr);
            String txt = withTitle ? (ToTitle(title) ?? "") : "";

            // When there are no parameters, ToStringList returns a single placeholder line, so
            // that line is printed here.
            var ls = ToStringList(false);
            if (ls != null && ls.Count > 0)
                txt += Environment.NewLine + String.Join(Environment.NewLine, ls);

            return txt;
        }

        /// <summary>
        /// The order matters: the line is parsed into the parameters first, the raw values are
        /// reported, the derived class then resolves variables, and the resolved values are
        /// reported. A closing rule is written when either trace is on.
        /// </summary>
        public virtual void ResolveVariables(IScriptFx fx, IProgress<ReportInfoBase> progress)
        {
            // Convert input (src) text into managable items
            ParseLine(fx);
            
            // Log sript line parameter - debug output before variable replacement
            var txt = ToParameterOutput();
            fx.ReportDebug(fx.IsTraceEnabled(TraceE.VariableRaw), txt, progress);

            // Replace variable content
            ResolveVariables(fx);

            // Log sript line parameter - debug output after variable replacement
            txt = ToParameterOutput();
            fx.ReportDebug(fx.IsTraceEnabled(TraceE.VariableSolved), txt, progress);

            // Append title
            fx.ReportDebug(fx.IsTraceEnabled(TraceE.VariableRaw) || fx.IsTraceEnabled(TraceE.VariableSolved), ToTitle(null), progress);
        }

        protected abstract void ResolveVariables(IScriptFx fx);

        /// <summary>
        /// Only keys present in cb are overwritten. The other parameters keep their current values,
        /// which start as "".
        /// </summary>
        protected virtual void ParseLine(IScriptFx fx)
        {
            if (_params == null)
                return;
            foreach (var p in _params)
            {
                if (cb.ContainsKey(p.Key))
                    p.Value = cb[p.Key];
            }
        }

        /// <summary>
        /// A derived class may produce the whole line itself through ToScriptLineInternal.
        /// Otherwise, when parameters exist, the line is the command followed by each parameter.
        /// For example, "!Run" with A="1" and B="", using ignoreEmpties, gives "!Run{A:1}" plus a
        /// newline, with no space after the command.
        /// </summary>
        public String ToScriptLine(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string instructionLine = "";
            try
            {
                String lfMarker = @"\" + Environment.NewLine;
                // This call can be used by instructions which derives from base without using the params objects
                instructionLine = ToScriptLineInternal(multiline, tab, ignoreEmpties);

                if (String.IsNullOrEmpty(instructionLine) && _params != null && _params.Count > 0)
                {
                    instructionLine = ToScriptCommand(GetCommand(), multiline);

                    foreach (var p in _params)
                    {
                        if (!ignoreEmpties || !String.IsNullOrEmpty(p.Value))
                            instructionLine += ToScriptParameter(p.Key.ToString(), p.Value, multiline, tab);
                    }
                }

                // Removes the continuation marker after the last parameter, so the final line does
                // not claim that another line follows.
                if (multiline && instructionLine.EndsWith(lfMarker))
                    instructionLine = instructionLine.Substring(0, instructionLine.Length - lfMarker.Length);

                // The result always ends with exactly one trailing newline that this method adds,
                // unless one is already there.
                if (!instructionLine.EndsWith(Environment.NewLine))
                    instructionLine += Environment.NewLine;
            }
            catch (Exception)
            {
            }
            return instructionLine;
        }

        protected virtual String ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            return null;
        }

        public override string ToString()
        {
            return Line;
        }

        public virtual List<String> ToStringList(bool withHeader = false)
        {
            var l = new List<String>();

            if (_params != null && _params.Count > 0)
            {
                if (withHeader)
                    l.Add(InstructionName + ": parameters");
                foreach (ParamInfoBase p in _params)
                {
                    l.Add(String.Format("{0}: {1}", p.Key, p.Value));
                }
            }
            else
            {
                // With no parameters, the list is replaced by a single placeholder line rather
                // than left empty.
                l = new List<String> { "InstructionBase.ToString(...): Not implemented in derived class!" };
            }
            return l;
        }

        /// <summary>
        /// Pairs a command text with the option keys that command accepts.
        /// </summary>
        public class CommandFilter<T>
        {
            public String Command { get; set; }
            public List<T> AllowedOptions;
        }

        public static bool IsGeneric<T>(IScriptFx fx, String line, int lineNr, List<CommandFilter<T>> commands, out String content, out Dictionary<T, String> optionsMap, String optionStartMark, String optionSeparator, String optionEndMark)
        where T:struct
        {
            bool success = false;
            content = "";
            optionsMap = new Dictionary<T, String>();
            // Filters are tried in order, and the first command that parses decides the result. If
            // any option key it found is not in AllowedOptions, every such key and value is shown
            // in one error and false is returned. The outputs keep the values from the last
            // attempt.
            foreach (var c in commands)
            {
                success = IsGeneric<T>(fx, line, lineNr, c.Command, out content, out optionsMap, optionStartMark, optionSeparator, optionEndMark);
                if (success)
                {
                    var outliers = new Dictionary<T, String>();
                    foreach(var opt in optionsMap)
                    {
                        if (!c.AllowedOptions.Contains(opt.Key))
                            outliers.Add(opt.Key, opt.Value);
                    }
                    if (outliers.Count > 0)
                    {
                        String os = "";
                        foreach (var o in outliers)
                        {
                            if (!String.IsNullOrEmpty(os))
                                os += Environment.NewLine;
                            os += String.Format("{0}: {1}", o.Key, o.Value);
                        }
                        ShowError("Command: " + c.Command + Environment.NewLine + "Unsupported options:" + Environment.NewLine + os, "Command option error");
                        return false;
                    }
                    return true;
                }
            }
            return success;
        }


        public static bool IsGeneric<T>(IScriptFx fx, String line, int lineNr, List<String> names, out String content, out Dictionary<T, String> optionsMap, String optionStartMark, String optionSeparator, String optionEndMark)
        where T:struct
        {
            String command = "";
            // When no name matches, command becomes "Undefined", so the pattern then needs that
            // literal text at the start of the line.
            GetCommand(line, names, out command);
            return IsGeneric<T>(fx, line, lineNr, command, out content, out optionsMap, optionStartMark, optionSeparator, optionEndMark);
        }

        public static bool IsGeneric<T>(IScriptFx fx, String line, int lineNr, String command, out String content, out Dictionary<T, String> optionsMap, String optionStartMark, String optionSeparator, String optionEndMark)
        where T:struct
        {
            content = "";
            optionsMap = new Dictionary<T, String>();

            String key = "";
            String value = "";

            try
            {
                // Escape option characters within nested braces
                line = EscapeEmbeddedBraces(line, optionStartMark, optionSeparator, optionEndMark);

                // Detects a first token (starting with "!", without spaces or '{') that contains
                // '?'. Such lines must then match the command followed by "?".
                Regex specialRgx = new Regex(@"^![^\s{]*\?.*");

                Match match = specialRgx.Match(line);
                if (match.Success)
                {
                    // Handle command line with ?
                    var reg = new Regex(@"^" + command + @"\?\s*(?<options>(?:" + optionStartMark + "(?:.*))" + optionSeparator + "(?:.*)" + optionEndMark + ")?(?<content>.*)");
                    match = reg.Match(line);
                    if (!match.Success)
                        return false;

                }
                else
                {
                    // Handle command line without ?
                    var reg = new Regex(@"^" + command + @"\s*(?<options>(?:" + optionStartMark + "(?:.*))" + optionSeparator + "(?:.*)" + optionEndMark + ")?(?<content>.*)");
                    match = reg.Match(line);
                    if (!match.Success)
                        return false;

                }
                // Both groups are named, and there is no other capturing group, so number 1 is
                // options and number 2 is content.
                String options = match.Groups[1].Value;
                content = UnescapeEmbeddedBraces(match.Groups[2].Value, optionStartMark, optionSeparator, optionEndMark);

                if (!String.IsNullOrEmpty(options))
                {
                    // Lazy groups split "{A:1}{B:2}" into separate pairs. A colon that is still at
                    // the first level ends the key at the first colon, so in "{Path:C:\x}" the
                    // value is "C:\x".
                    Regex rgx = new Regex(optionStartMark + @"(?<option>.*?)" + optionSeparator + @"(?<value>.*?)" + optionEndMark);
                    MatchCollection ms = rgx.Matches(options);
                    if (ms != null && ms.Count > 0)
                    {
                        foreach (Match m in ms)
                        {
                            key = m.Groups[1].Value.Trim();
                            value = m.Groups[2].Value.Trim();

                            T k;
                            // Key names are matched ignoring case. Enum.TryParse also accepts
                            // numeric text such as "1".
                            if (Enum.TryParse<T>(key, true, out k))
                            {
                                // Add throws on a repeated key. The catch below then reports it
                                // and the method returns false, with the map filled up to that
                                // point.
                                optionsMap.Add(k, UnescapeEmbeddedBraces(value, optionStartMark, optionSeparator, optionEndMark));
                            }
                            else
                            {
                                // An unknown key is only reported through the debug output and
                                // then skipped; parsing continues and can still return true.
                                String msg = String.Format("Script parsing error (Line {0})", lineNr);
                                msg = ToTitle(msg) + Environment.NewLine;
                                msg = msg + "Unallowed command parameter. 'Key' does not exist. Check syntax or use example script as help." + Environment.NewLine;
                                msg = msg + "Key  : " + key + Environment.NewLine;
                                msg = msg + "Value: " + value + Environment.NewLine;
                                msg = msg + "Line : " + line + Environment.NewLine;
                                msg = msg + ToTitle(null);
                                fx.ReportDebug(true, msg, fx.Progress);
                            }
                        }
                    }
                }
                // True even when no options were given; the content may also be empty.
                return true;

            }
            catch (Exception e)
            {
                ShowError("Exception occurred" + Environment.NewLine + "Key: " + key + Environment.NewLine + "Value: " + value + Environment.NewLine + e.Message, "MiniTerm: IsGeneric");
            }

            return false;
        }

        /// <summary>
        /// Tracks brace depth. Only the outermost '{', '}' and ':' pass through unchanged; deeper
        /// ones become the escape placeholders. For example, "{a:{b:c}}" becomes
        /// "{a:[ESM]b[ES]c[EEM]}". A '}' at depth zero matches no branch and is copied unchanged,
        /// so the counter never drops below zero.
        /// </summary>
        private static string EscapeEmbeddedBraces(string text, String optionStartMark, String optionSeparator, String optionEndMark)
        {
            if (String.IsNullOrEmpty(text)) return text;
            int startBracketsCnt = 0;
            string newVal = "";
            for (int i=0;i<text.Length;i++)
            {
                if (text[i] == '{' && startBracketsCnt == 0) // instruction parameter begin
                {
                    startBracketsCnt++;
                    newVal += text[i];
                }
                else if (text[i] == '{' && startBracketsCnt > 0) // begin embedded brackets
                {
                    startBracketsCnt++;
                    newVal += EscapeStartMark;
                }
                else if (text[i] == ':' && startBracketsCnt == 1) // instruction parameter separator 
                {
                    newVal += text[i].ToString();
                }
                else if (text[i] == ':' && startBracketsCnt > 1) // escape embedded separator
                {
                    newVal += EscapeSeparator;
                }
                else if (text[i] == '}' && startBracketsCnt > 1) // end embedded brackets
                {
                    startBracketsCnt--;
                    newVal += EscapeEndMark;
                }
                else if (text[i] == '}' && startBracketsCnt == 1) // instruction parameter end
                {
                    startBracketsCnt--;
                    newVal += text[i];
                }
                else
                {
                    newVal += text[i];
                }
            }
            return newVal;
        }

        /// <summary>
        /// Turns the placeholders back into the caller's marks. With marks "{", ":" and "}",
        /// "[ESM]b[ES]c[EEM]" becomes "{b:c}".
        /// </summary>
        private static string UnescapeEmbeddedBraces(string text, String optionStartMark, String optionSeparator, String optionEndMark)
        {
            if (String.IsNullOrEmpty(text)) return text;
            while (text.Contains(EscapeStartMark))
            {
                text = text.Replace(EscapeStartMark, optionStartMark);
            }
            while (text.Contains(EscapeSeparator))
            {
                text = text.Replace(EscapeSeparator, optionSeparator);
            }
            while (text.Contains(EscapeEndMark))
            {
                text = text.Replace(EscapeEndMark, optionEndMark);
            }
            return text;
        }

        /// <summary>
        /// Finds every start, separator and end triple in the line. The lazy command group takes
        /// the text before each triple, and any run of '?' just before a start mark is dropped. The
        /// result is true when at least one triple exists.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, String line, String optionStartMark, String optionSeparator, String optionEndMark, out MatchCollection matchCollection)
        {
            matchCollection = null;
            Regex specialRgx = new Regex(@"(?<command>.*?)[?]*" + optionStartMark + @"(?<option>.*?)" + optionSeparator + @"(?<value>.*?)" + optionEndMark);

            MatchCollection ms = specialRgx.Matches(line); ;
            if (ms != null && ms.Count > 0)
            {
                matchCollection = ms;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A case-insensitive substring test, so it also succeeds when the command is only part of
        /// a longer word, e.g. "!Run" inside "!runall".
        /// </summary>
        protected bool ContainsCommand(String line, String command)
        {
            if (!line.ToLower().Contains(command.ToLower()))
                return false;
            return true;
        }

    }
}
