/*
 * Turns the option map of an echo script command into string properties, writes those properties
 * back as script text, and substitutes script variables into them. It also offers static
 * converters that turn those strings into WPF brushes, text decorations and font settings. The
 * constructor and Initialize both hand the map to ParseLine. ParseLine copies each key that is
 * present into its property and leaves the property's default when the key is absent. Each
 * converter catches any exception from parsing, reports the bad value in a modal message box and
 * returns a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// One instance per echo line; its public string properties are the state that the serializing,
    /// resolving and listing methods read.
    /// </summary>
    public class InstructionEcho : InstructionBase
    {
        /// <summary>
        /// Source of both command strings: COMMAND becomes "!echo" and is used to recognise a line,
        /// while COMMANDNEW becomes "!echo?" and is what GetCommand and ToScriptLineInternal emit.
        /// </summary>
        public static string NAME { get; } = "Echo";

        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        public string FilePath { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// These defaults ("False", "1", "Normal") survive whenever the map lacks their key,
        /// because ParseLine only assigns keys that are present. Since they are not empty,
        /// ToScriptLineInternal writes them even when ignoreEmpties is true.
        /// </summary>
        public string Debug { get; set; } = "False";
        public string Decoration { get; private set; }
        public string Foreground { get; private set; }
        public string Fontweight { get; private set; }
        public string Fontsize { get; private set; } = "1";
        public string Fontfamily { get; private set; }
        public string Fontstyle { get; private set; } = "Normal";
        public string SpaceSizeBefore { get; private set; }
        public string SpaceSizeAfter { get; private set; }
        public string ReplaceLastNParagraphs { get; private set; }
        public string Preset { get; private set; }

        public Dictionary<string, string> Options { get; private set; }
        /// <summary>
        /// The fields from Script to Remarks are filled only by ParseLine. ToScriptLineInternal,
        /// ResolveVariables and ToStringList do not touch them, so they keep the raw text from the
        /// map, with no variables substituted.
        /// </summary>
        public string Script { get; private set; }
        public string ScriptVersion { get; private set; }
        public string Components { get; private set; }
        public string TestName { get; private set; }
        public string TestID { get; private set; }
        public string TestDescription { get; private set; }
        public string UUT { get; private set; }
        public string ExpectedResult { get; private set; }
        public string TestResult { get; private set; }
        public string TestStatus { get; private set; }
        public string TestConditions { get; private set; }
        public string TestTimeStamp { get; private set; }
        public string TestDuration { get; private set; }
        public string TestDurationUnit { get; private set; }
        public string Tester { get; private set; }
        public string Remarks { get; private set; }

        /// <summary>
        /// Both separators start as ";" and "|" and change only when the map carries
        /// SemicolonSeparator or PipeSeparator. The copy constructor carries them over.
        /// </summary>
        public string SemicolonSeparator { get; private set; } = ";";
        public string PipeSeparator { get; private set; } = "|";

        /// <summary>
        /// Held so that ParseLine, which receives no map, can read it; Initialize replaces it.
        /// ParseLine calls ContainsKey on it, so it must not be null when ParseLine runs.
        /// </summary>
        private Dictionary<EchoE, string> _optionsMap = null;

        /// <summary>
        /// Parses immediately, so every property reflects optionsMap once construction finishes. A
        /// null optionsMap makes that first ParseLine call throw a NullReferenceException.
        /// </summary>
        public InstructionEcho(string line, int lineNr, Dictionary<EchoE, string> optionsMap, Dictionary<EchoE, string> presetOptionsMap) : base(InstructionEcho.NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the values property by property, including the report fields and separators, but
        /// leaves _optionsMap unset. The copy therefore holds its state only in properties until
        /// Initialize gives it a map.
        /// </summary>
        public InstructionEcho(InstructionEcho origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.FilePath = origin.FilePath;
            this.Content = origin.Content;
            this.Debug = origin.Debug;
            this.Decoration = origin.Decoration;
            this.Foreground = origin.Foreground;
            this.Fontweight = origin.Fontweight;
            this.Fontsize = origin.Fontsize;
            this.Fontfamily = origin.Fontfamily;
            this.Fontstyle = origin.Fontstyle;
            this.SpaceSizeBefore = origin.SpaceSizeBefore;
            this.SpaceSizeAfter = origin.SpaceSizeAfter;
            this.ReplaceLastNParagraphs = origin.ReplaceLastNParagraphs;
            this.Preset = origin.Preset;

            this.Script = origin.Script;
            this.ScriptVersion = origin.ScriptVersion;
            this.Components = origin.Components;
            this.TestName = origin.TestName;
            this.TestID = origin.TestID;
            this.TestDescription = origin.TestDescription;
            this.UUT = origin.UUT;
            this.ExpectedResult = origin.ExpectedResult;
            this.TestResult = origin.TestResult;
            this.TestStatus = origin.TestStatus;
            this.TestConditions = origin.TestConditions;
            this.TestTimeStamp = origin.TestTimeStamp;
            this.TestDuration = origin.TestDuration;
            this.TestDurationUnit = origin.TestDurationUnit;
            this.Tester = origin.Tester;
            this.Remarks = origin.Remarks;

            this.SemicolonSeparator = origin.SemicolonSeparator;
            this.PipeSeparator = origin.PipeSeparator;
        }

        /// <summary>
        /// Returns the "!echo?" form, not the "!echo" form that IsCommand matches against.
        /// </summary>
        protected override string GetCommand()
        {
            return InstructionEcho.COMMANDNEW;
        }

        /// <summary>
        /// Sets the out value to null first, so a failed match always yields null. When IsGeneric
        /// accepts the line for "!echo", the option map it produces builds the instance, and the
        /// return value just reports whether one was made. The three marks are passed through to
        /// IsGeneric unchanged.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionEcho instructionEcho, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionEcho = null;

            if (IsGeneric(fx, line, lineNr, InstructionEcho.COMMAND, out string _, out Dictionary<EchoE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionEcho = new InstructionEcho(line, lineNr, optionsMap, null);
            }
            return instructionEcho != null;
        }

        /// <summary>
        /// Swaps in a new map and reparses it without resetting anything first. Keys missing from
        /// the new map keep their old values. For example, Content "A" followed by Initialize with
        /// a map holding only Foreground leaves Content as "A".
        /// </summary>
        public void Initialize(Dictionary<EchoE, string> optionsMap)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// The fx argument is not used. A key that is present with an empty value still overwrites
        /// its default, so {Fontsize:} turns "1" into "".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (this._optionsMap.ContainsKey(EchoE.FilePath)) { this.FilePath = this._optionsMap[EchoE.FilePath]; }
            if (this._optionsMap.ContainsKey(EchoE.Content)) { this.Content = this._optionsMap[EchoE.Content]; }
            if (this._optionsMap.ContainsKey(EchoE.Debug)) { this.Debug = this._optionsMap[EchoE.Debug]; }
            if (this._optionsMap.ContainsKey(EchoE.Decoration)) { this.Decoration = this._optionsMap[EchoE.Decoration]; }
            if (this._optionsMap.ContainsKey(EchoE.Foreground)) { this.Foreground = this._optionsMap[EchoE.Foreground]; }
            if (this._optionsMap.ContainsKey(EchoE.Fontweight)) { this.Fontweight = this._optionsMap[EchoE.Fontweight]; }
            if (this._optionsMap.ContainsKey(EchoE.Fontsize)) { this.Fontsize = this._optionsMap[EchoE.Fontsize]; }
            if (this._optionsMap.ContainsKey(EchoE.Fontfamily)) { this.Fontfamily = this._optionsMap[EchoE.Fontfamily]; }
            if (this._optionsMap.ContainsKey(EchoE.Fontstyle)) { this.Fontstyle = this._optionsMap[EchoE.Fontstyle]; }
            if (this._optionsMap.ContainsKey(EchoE.SpaceSizeBefore)) { this.SpaceSizeBefore = this._optionsMap[EchoE.SpaceSizeBefore]; }
            if (this._optionsMap.ContainsKey(EchoE.SpaceSizeAfter)) { this.SpaceSizeAfter = this._optionsMap[EchoE.SpaceSizeAfter]; }
            if (this._optionsMap.ContainsKey(EchoE.ReplaceLastNParagraphs)) { this.ReplaceLastNParagraphs = this._optionsMap[EchoE.ReplaceLastNParagraphs]; }
            if (this._optionsMap.ContainsKey(EchoE.Preset)) { this.Preset = this._optionsMap[EchoE.Preset]; }

            if (this._optionsMap.ContainsKey(EchoE.Script)) { this.Script = this._optionsMap[EchoE.Script]; }
            if (this._optionsMap.ContainsKey(EchoE.ScriptVersion)) { this.ScriptVersion = this._optionsMap[EchoE.ScriptVersion]; }
            if (this._optionsMap.ContainsKey(EchoE.Components)) { this.Components = this._optionsMap[EchoE.Components]; }
            if (this._optionsMap.ContainsKey(EchoE.TestName)) { this.TestName = this._optionsMap[EchoE.TestName]; }
            if (this._optionsMap.ContainsKey(EchoE.TestID)) { this.TestID = this._optionsMap[EchoE.TestID]; }
            if (this._optionsMap.ContainsKey(EchoE.TestDescription)) { this.TestDescription = this._optionsMap[EchoE.TestDescription]; }
            if (this._optionsMap.ContainsKey(EchoE.UUT)) { this.UUT = this._optionsMap[EchoE.UUT]; }
            if (this._optionsMap.ContainsKey(EchoE.ExpectedResult)) { this.ExpectedResult = this._optionsMap[EchoE.ExpectedResult]; }
            if (this._optionsMap.ContainsKey(EchoE.TestResult)) { this.TestResult = this._optionsMap[EchoE.TestResult]; }
            if (this._optionsMap.ContainsKey(EchoE.TestStatus)) { this.TestStatus = this._optionsMap[EchoE.TestStatus]; }
            if (this._optionsMap.ContainsKey(EchoE.TestConditions)) { this.TestConditions = this._optionsMap[EchoE.TestConditions]; }
            if (this._optionsMap.ContainsKey(EchoE.TestTimeStamp)) { this.TestTimeStamp = this._optionsMap[EchoE.TestTimeStamp]; }
            if (this._optionsMap.ContainsKey(EchoE.TestDuration)) { this.TestDuration = this._optionsMap[EchoE.TestDuration]; }
            if (this._optionsMap.ContainsKey(EchoE.TestDurationUnit)) { this.TestDurationUnit = this._optionsMap[EchoE.TestDurationUnit]; }
            if (this._optionsMap.ContainsKey(EchoE.Tester)) { this.Tester = this._optionsMap[EchoE.Tester]; }
            if (this._optionsMap.ContainsKey(EchoE.Remarks)) { this.Remarks = this._optionsMap[EchoE.Remarks]; }

            if (this._optionsMap.ContainsKey(EchoE.SemicolonSeparator)) { this.SemicolonSeparator = this._optionsMap[EchoE.SemicolonSeparator]; }
            if (this._optionsMap.ContainsKey(EchoE.PipeSeparator)) { this.PipeSeparator = this._optionsMap[EchoE.PipeSeparator]; }
        }

        /// <summary>
        /// Starts with the command text, then appends one parameter per display option in a fixed
        /// order from FilePath to Preset. With ignoreEmpties false, all thirteen are written,
        /// including null ones. With it true, only non-empty values are written, which still
        /// includes the defaults Debug, Fontsize and Fontstyle. The multiline and tab flags are
        /// passed on unchanged to each helper.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string line = ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !String.IsNullOrEmpty(FilePath)) { line += ToScriptParameter(EchoE.FilePath.ToString(), FilePath, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Content)) { line += ToScriptParameter(EchoE.Content.ToString(), Content, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Debug)) { line += ToScriptParameter(EchoE.Debug.ToString(), Debug, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Decoration)) { line += ToScriptParameter(EchoE.Decoration.ToString(), Decoration, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Foreground)) { line += ToScriptParameter(EchoE.Foreground.ToString(), Foreground, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Fontweight)) { line += ToScriptParameter(EchoE.Fontweight.ToString(), Fontweight, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Fontsize)) { line += ToScriptParameter(EchoE.Fontsize.ToString(), Fontsize, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Fontfamily)) { line += ToScriptParameter(EchoE.Fontfamily.ToString(), Fontfamily, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Fontstyle)) { line += ToScriptParameter(EchoE.Fontstyle.ToString(), Fontstyle, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(SpaceSizeBefore)) { line += ToScriptParameter(EchoE.SpaceSizeBefore.ToString(), SpaceSizeBefore, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(SpaceSizeAfter)) { line += ToScriptParameter(EchoE.SpaceSizeAfter.ToString(), SpaceSizeAfter, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(ReplaceLastNParagraphs)) { line += ToScriptParameter(EchoE.ReplaceLastNParagraphs.ToString(), ReplaceLastNParagraphs, multiline, tab); }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Preset)) { line += ToScriptParameter(EchoE.Preset.ToString(), Preset, multiline, tab); }

            return line;
        }

        /// <summary>
        /// Only FilePath also goes through AdaptFilePath against fx.ScriptDirectory. The other
        /// twelve display options get variable substitution only, always with false as the second
        /// argument. The report fields and separators are not resolved here.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            FilePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(FilePath, false), fx.ScriptDirectory);
            Content = fx.ReplaceVariableKeyByVariableValue(Content, false);
            Debug = fx.ReplaceVariableKeyByVariableValue(Debug, false);
            Decoration = fx.ReplaceVariableKeyByVariableValue(Decoration, false);
            Foreground = fx.ReplaceVariableKeyByVariableValue(Foreground, false);
            Fontweight = fx.ReplaceVariableKeyByVariableValue(Fontweight, false);
            Fontsize = fx.ReplaceVariableKeyByVariableValue(Fontsize, false);
            Fontfamily = fx.ReplaceVariableKeyByVariableValue(Fontfamily, false);
            Fontstyle = fx.ReplaceVariableKeyByVariableValue(Fontstyle, false);
            SpaceSizeBefore = fx.ReplaceVariableKeyByVariableValue(SpaceSizeBefore, false);
            SpaceSizeAfter = fx.ReplaceVariableKeyByVariableValue(SpaceSizeAfter, false);
            ReplaceLastNParagraphs = fx.ReplaceVariableKeyByVariableValue(ReplaceLastNParagraphs, false);
            Preset = fx.ReplaceVariableKeyByVariableValue(Preset, false);
        }

        /// <summary>
        /// Gives one "Name: value" line per display option, optionally preceded by a header line. A
        /// null property prints as its label alone, because concatenating null with a string adds
        /// nothing; for example, null Content gives "Content: ".
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> list = new List<string>();
            if (withHeader) { list.Add(this.InstructionName + ": parameters"); }
            list.Add("FilePath: " + FilePath);
            list.Add("Content: " + Content);
            list.Add("Debug: " + Debug);
            list.Add("Decoration: " + Decoration);
            list.Add("Foreground: " + Foreground);
            list.Add("Fontweight: " + Fontweight);
            list.Add("Fontsize: " + Fontsize);
            list.Add("Fontfamily: " + Fontfamily);
            list.Add("Fontstyle: " + Fontstyle);
            list.Add("SpaceSizeBefore: " + SpaceSizeBefore);
            list.Add("SpaceSizeAfter: " + SpaceSizeAfter);
            list.Add("ReplaceLastNParagraphs: " + ReplaceLastNParagraphs);
            list.Add("Preset: " + Preset);
            return list;
        }

        /// <summary>
        /// Accepts whatever BrushConverter parses, such as "Red" or "#FF0000". On any exception,
        /// including a failed cast, it shows the message and returns null, so callers must treat
        /// null as "no colour".
        /// </summary>
        public static SolidColorBrush ToSolidColorBrush(string colorString)
        {
            SolidColorBrush scf = null;
            try { scf = (SolidColorBrush)new BrushConverter().ConvertFromString(colorString); }
            catch (Exception) { MessageBox.Show("Invalid foreground color: " + colorString + ". Color ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return scf;
        }
        /// <summary>
        /// Uses the static TextDecorationCollectionConverter.ConvertFromString, for input such as
        /// "Underline". On failure the result is null, not an empty collection.
        /// </summary>
        public static TextDecorationCollection ToTextDecorationCollection(string decorationString)
        {
            TextDecorationCollection tdc = null;
            try { tdc = TextDecorationCollectionConverter.ConvertFromString(decorationString); }
            catch (Exception) { MessageBox.Show("Invalid decoration: " + decorationString + ". Decoration ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return tdc;
        }
        /// <summary>
        /// Starts from FontWeights.Normal, so a rejected string such as "heavyish" yields Normal
        /// after the message box.
        /// </summary>
        public static FontWeight ToFontWeight(string fontweightString)
        {
            FontWeight fw = FontWeights.Normal;
            try { fw = (FontWeight)new FontWeightConverter().ConvertFromString(fontweightString); }
            catch (Exception) { MessageBox.Show("Invalid fontweight: " + fontweightString + ". Fontweight ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return fw;
        }
        /// <summary>
        /// Parses with double.Parse under the current culture, so "12" gives 12.0, while "12.5"
        /// depends on the culture's decimal separator. Any failure returns -1, which callers must
        /// treat as "no size".
        /// </summary>
        public static double ToFontSize(string fontsizeString)
        {
            double fs = -1;
            try { fs = double.Parse(fontsizeString); }
            catch (Exception) { MessageBox.Show("Invalid fontsize: " + fontsizeString + ". Fontsize ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return fs;
        }
        /// <summary>
        /// The meaning text only fills the message, as in "Invalid &lt;meaning&gt;: x". Failure
        /// returns -1, which cannot be told apart from a genuine input of "-1".
        /// </summary>
        public static int ToInteger(string value, string meaning)
        {
            int fs = -1;
            try { fs = int.Parse(value); }
            catch (Exception) { MessageBox.Show("Invalid " + meaning + ": " + value + ". Value ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return fs;
        }
        /// <summary>
        /// Passes the string to FontFamilyConverter and returns null on failure, so callers must
        /// check before applying the result.
        /// </summary>
        public static FontFamily ToFontFamily(string fontfamilyString)
        {
            FontFamily ff = null;
            try { ff = (FontFamily)new FontFamilyConverter().ConvertFromString(fontfamilyString); }
            catch (Exception) { MessageBox.Show("Invalid fontfamily: " + fontfamilyString + ". Fontfamily ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return ff;
        }
        /// <summary>
        /// Accepts the names FontStyleConverter knows, such as Normal, Italic and Oblique; anything
        /// else falls back to FontStyles.Normal.
        /// </summary>
        public static FontStyle ToFontStyle(string fontstyleString)
        {
            FontStyle fs = FontStyles.Normal;
            try { fs = (FontStyle)new FontStyleConverter().ConvertFromString(fontstyleString); }
            catch (Exception) { MessageBox.Show("Invalid fontstyle: " + fontstyleString + ". Fontstyle ignored!", "Script error 'filewrite'", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            return fs;
        }

    }
}
