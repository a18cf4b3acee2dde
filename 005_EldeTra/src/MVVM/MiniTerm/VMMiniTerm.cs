/*
 * Runs a script file as a small interpreter over a flat list of parsed instructions. RunScriptFile
 * first resets the per-run maps for serial ports, background workers, extended variables and
 * stopwatches, then parses the file and walks the list with an index. Each instruction either
 * advances that index by one or moves it through Goto to a label. Instructions substitute script
 * variables into their string arguments with ReplaceVariableKeyByVariableValue and store results
 * with UpdateVariableMap, so later instructions see earlier results. Dialogs and progress-bar
 * changes go through the application dispatcher, text output goes through the optional IProgress
 * reporter, and RS232CloseAll runs when the loop ends.
 */
namespace EldeTra.MVVM.MiniTerm
{
	using EldeTra.DataView;
    using EldeTra.MVVM.Instruments._Shared.MiniTerm;
    using EldeTra.MVVM.Settings;
    using DRASATIX.WPF.Tools.Communication;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using DRASATIX.WPF.Tools.Environment;
    using Gecko.Lib;
    using System.Text.RegularExpressions;
    using EldeTra.Core;
    using static DRASATIX.WPF.Tools.Communication.CRC;
    using System.IO.Ports;

    public partial class VMMiniTerm : ObservableClass
    {
        /// <summary>
        /// Returns true when the loop runs past the last instruction or is stopped through _stop.
        /// Returns false when a branch breaks out after setting success to false, or when an
        /// exception reaches the outer catch. progress may be null; the guarded reports are then
        /// simply skipped.
        /// </summary>
        private bool RunScriptFile(IProgress<ReportInfoBase> progress)
        {
            // The alias-to-port map is rebuilt for each run, so aliases from an earlier run cannot
            // clash with rs232 instructions, which end the run on a duplicate alias. When the
            // instrument reader has a port, that port is registered under _geckoInstrument, so
            // send and writeandread can use it without an rs232 instruction.
            _serialPorts = new Dictionary<string, LockableSerialPort>();
            if (_reader != null && _reader.SerialPort != null)
            {
                _serialPorts.Add(_geckoInstrument, _reader.SerialPort);
            }
            // Background workers are kept by alias so a later backgroundread with stop set can
            // cancel the worker started earlier. The extended map keeps set-variable instructions
            // under their resolved names; the containsGroup test of ifthenelse searches this map.
            _backgroundReaders = new Dictionary<string, BackgroundWorker>();
            _extendedVariableMap = new Dictionary<string, InstructionSetVariable>();

            // Holds the first time each stopwatch variable was seen in this run; later stopwatch
            // instructions for the same name measure against that entry.
            _stopWatches = new Dictionary<string, DateTime>();

            // Runs before the three path variables below are written, so those entries are set
            // after whatever this call sets up.
            InitializeApplicationVariables();

            // These three delimiters are passed to the parser here and are used again when
            // set-variable instructions are re-parsed during the run, so the same strings must be
            // used in both places.
            const string ScriptOpenScopeString = "{";
            const string ScriptCloseScopeString = "}";
            const string ScriptLabelString = ":";
            Script script = new Script(ScriptOpenScopeString, ScriptCloseScopeString, ScriptLabelString);
            // After parsing, script.Instructions is the list that counter indexes for the rest of
            // the method.
            script.ParseFile(ScriptFilePath);

            // Substitution happens when each instruction runs, not at parse time, so scripts can
            // use these variables even though they are set after parsing. For a script at
            // C:\tests\a.txt, SCRIPTDIR becomes C:\tests.
            UpdateVariableMap("APPDIR", global::DRASATIX.WPF.Tools.Environment.Directories.StartupDirectory);
            string scriptfiledir = Path.GetDirectoryName(ScriptFilePath);
            UpdateVariableMap("SCRIPTDIR", scriptfiledir);
            UpdateVariableMap("SCRIPTFILEPATH", ScriptFilePath);

            // Dispatcher.Invoke is synchronous, so the property is already false on the UI thread
            // before the first instruction runs.
            Application.Current.Dispatcher.Invoke(new Action(() => SaveInProject = false));

            // commandIndex counts the command instructions executed so far. maxCountCommands
            // counts command and calculate instructions in the whole list and serves as the
            // denominator of the "[n/m]" label. For example, three commands and two calculates
            // give a denominator of 5.
            int commandIndex = 0;
            int maxCountCommands = script.Instructions.Count(i => i is InstructionCommand || i is InstructionCalculate);
            // This is passed by ref to every Goto call, so Goto can change it; once it is true,
            // the command label below falls back to "[?/?]".
            bool noInfiniteLooping = false;
            int counter = 0;
            // success is the return value. Only the branches that break out of the loop and the
            // outer catch set it to false.
            bool success = true;
            // _stop is checked before each instruction, so a stop request takes effect between
            // instructions, not inside a running wait or dialog. Moving counter past the end of
            // the list also ends the loop normally.
            for (; !_stop && counter < script.Instructions.Count;)
            {
                // Any exception that a branch does not catch itself lands in the catch at the end
                // of the loop body, which shows a message box and ends the run with false.
                try
                {
                    InstructionBase inst = script.Instructions[counter];
                    if (inst is InstructionEcho)
                    {
                        InstructionEcho echo = inst as InstructionEcho;

                        // When the preset resolves to text that parses as an echo option block,
                        // Initialize overwrites the echo's fields before they are read below. The
                        // change stays on the instruction object itself, so it also applies when a
                        // Goto reaches this echo again.
                        string sPreset = ReplaceVariableKeyByVariableValue(echo.Preset, false);
                        if (!string.IsNullOrEmpty(sPreset))
                        {
                            const string ScriptOpenScopeString_ = "{";
                            const string ScriptLabelString_ = ":";
                            const string ScriptCloseScopeString_ = "}";
                            string __commandName;
                            Dictionary<EchoE, string> __results;
                            if (InstructionBase.IsGeneric<EchoE>(sPreset, "", out __commandName, out __results, ScriptOpenScopeString_, ScriptLabelString_, ScriptCloseScopeString_))
                            {
                                echo.Initialize(__results);
                            }
                        }

                        // Debug is resolved first because IsTrue of its value is passed as the
                        // flag when substituting Content. Every other echo field is substituted
                        // with false.
                        string sDebug = ReplaceVariableKeyByVariableValue(echo.Debug, false);
                        string sContent = ReplaceVariableKeyByVariableValue(echo.Content, IsTrue(sDebug));
                        string sForeground = ReplaceVariableKeyByVariableValue(echo.Foreground, false);
                        string sDecoration = ReplaceVariableKeyByVariableValue(echo.Decoration, false);
                        string sFontweight = ReplaceVariableKeyByVariableValue(echo.Fontweight, false);
                        string sFontsize = ReplaceVariableKeyByVariableValue(echo.Fontsize, false);
                        string sFontfamily = ReplaceVariableKeyByVariableValue(echo.Fontfamily, false);
                        string sFontstyle = ReplaceVariableKeyByVariableValue(echo.Fontstyle, false);
                        string sSpaceSizeBefore = ReplaceVariableKeyByVariableValue(echo.SpaceSizeBefore, false);
                        string sSpaceSizeAfter = ReplaceVariableKeyByVariableValue(echo.SpaceSizeAfter, false);
                        string _sFilePath = ReplaceVariableKeyByVariableValue(echo.FilePath, false);
                        string _sScript = ReplaceVariableKeyByVariableValue(echo.Script, false);
                        string _sScriptVersion = ReplaceVariableKeyByVariableValue(echo.ScriptVersion, false);
                        string _sComponents = ReplaceVariableKeyByVariableValue(echo.Components, false);
                        string _sTestName = ReplaceVariableKeyByVariableValue(echo.TestName, false);
                        string _sTestID = ReplaceVariableKeyByVariableValue(echo.TestID, false);
                        string _sTestDescription = ReplaceVariableKeyByVariableValue(echo.TestDescription, false);
                        string _sUUT = ReplaceVariableKeyByVariableValue(echo.UUT, false);
                        string _sExpectedResult = ReplaceVariableKeyByVariableValue(echo.ExpectedResult, false);
                        string _sTestResult = ReplaceVariableKeyByVariableValue(echo.TestResult, false);
                        string _sTestStatus = ReplaceVariableKeyByVariableValue(echo.TestStatus, false);
                        string _sTestConditions = ReplaceVariableKeyByVariableValue(echo.TestConditions, false);
                        string _sTestTimeStamp = ReplaceVariableKeyByVariableValue(echo.TestTimeStamp, false);
                        string _sTestDuration = ReplaceVariableKeyByVariableValue(echo.TestDuration, false);
                        string _sTestDurationUnit = ReplaceVariableKeyByVariableValue(echo.TestDurationUnit, false);
                        string _sTester = ReplaceVariableKeyByVariableValue(echo.Tester, false);
                        string _sRemarks = ReplaceVariableKeyByVariableValue(echo.Remarks, false);
                        // A non-empty test name turns the echo into a test report. Content is
                        // replaced by a fixed block of labelled lines, the result is written to
                        // FilePath, and an HTML copy is produced. Any exception while building or
                        // writing the files is swallowed, and the block is still reported below.
                        if (!string.IsNullOrEmpty(_sTestName))
                        {
                            try
                            {
                                sContent = "File path: " + _sFilePath + Environment.NewLine;
                                sContent += "Script: " + _sScript + Environment.NewLine;
                                sContent += "Script version: " + _sScriptVersion + Environment.NewLine;
                                sContent += "Components: " + _sComponents + Environment.NewLine;
                                sContent += "Test name: " + _sTestName + Environment.NewLine;
                                sContent += "Test id: " + _sTestID + Environment.NewLine;
                                sContent += "Test description: " + _sTestDescription + Environment.NewLine;
                                sContent += "Test uut: " + _sUUT + Environment.NewLine;
                                sContent += "Expected result: " + _sExpectedResult + Environment.NewLine;
                                sContent += "Test result: " + _sTestResult + Environment.NewLine;
                                sContent += "Test status: " + _sTestStatus + Environment.NewLine;
                                sContent += "Test conditions: " + _sTestConditions + Environment.NewLine;
                                sContent += "Test timestamp: " + _sTestTimeStamp + Environment.NewLine;
                                // The duration line joins the value and the unit with a space and
                                // leaves a trailing space before the line break.
                                sContent += "Test duration: " + _sTestDuration + " " + _sTestDurationUnit + " " + Environment.NewLine;
                                sContent += "Test tester: " + _sTester + Environment.NewLine;
                                sContent += "Remarks: " + _sRemarks + Environment.NewLine;
                                // The expected and actual result texts are turned into result
                                // items together, and the component text is parsed separately. The
                                // ScriptResult object built next carries these lists, not the raw
                                // strings.
                                List<ScriptResult.Item> Results = ScriptResult.Parse(_sExpectedResult, _sTestResult);
                                List<ScriptResult.Component> Components = ScriptResult.Parse(_sComponents);
                                ScriptResults.ToFile(
                                    new ScriptResult
                                    {
                                        Script = _sScript,
                                        ScriptVersion = _sScriptVersion,
                                        Components = Components,
                                        TestName = _sTestName,
                                        TestID = _sTestID,
                                        TestDescription = _sTestDescription,
                                        UUT = _sUUT,
                                        Results = Results,
                                        TestStatus = _sTestStatus,
                                        TestConditions = _sTestConditions,
                                        TimeStamp = _sTestTimeStamp,
                                        Duration = _sTestDuration,
                                        DurationUnit = _sTestDurationUnit,
                                        Tester = _sTester,
                                        Remarks = _sRemarks
                                    },
                                    _sFilePath);
                                // The HTML file sits next to the result file and shares its name;
                                // C:\r\t1.xml gives C:\r\t1.html. The stylesheet is given as a
                                // relative path.
                                string path = Path.GetDirectoryName(_sFilePath);
                                string filename = Path.GetFileNameWithoutExtension(_sFilePath);
                                ScriptResults.ConvertToHtml(_sFilePath, Path.Combine(path, filename + ".html"), @".\xml2Html.xsl");
                            }
                            catch (System.Exception) { }
                        }

                        if (progress != null)
                        {
                            // The formatting strings are passed to ReportInfo as resolved text,
                            // and a line break is appended to the content.
                            progress.Report(new ReportInfo(sContent + Environment.NewLine, sForeground, sDecoration, sFontweight, sFontsize, sFontfamily, sFontstyle, sSpaceSizeBefore, sSpaceSizeAfter));
                        }
                        // Each branch that ends in continue advances counter itself, because
                        // continue skips the shared counter++ at the bottom of the loop body.
                        counter++;
                        continue;
                    }
                    if (inst is InstructionDirectoryExists)
                    {
                        InstructionDirectoryExists di = inst as InstructionDirectoryExists;
                        string directorypath = di.DirectoryPath;
                        // All fields, including the jump labels and the variable name, are
                        // resolved before use, so a script can choose a label or a target variable
                        // at run time.
                        directorypath = ReplaceVariableKeyByVariableValue(directorypath, false);
                        string copytopath = di.CopyToPath;
                        copytopath = ReplaceVariableKeyByVariableValue(copytopath, false);
                        string sCreate = di.Create;
                        sCreate = ReplaceVariableKeyByVariableValue(sCreate, false);
                        string sDeleteIfExistent = di.DeleteIfExistent;
                        sDeleteIfExistent = ReplaceVariableKeyByVariableValue(sDeleteIfExistent, false);
                        string sCreateIfNotExistent = di.CreateIfNotExistent;
                        sCreateIfNotExistent = ReplaceVariableKeyByVariableValue(sCreateIfNotExistent, false);
                        string smb = di.Variable;
                        smb = ReplaceVariableKeyByVariableValue(smb, false);
                        string sActionTrue = di.ActionTrue;
                        sActionTrue = ReplaceVariableKeyByVariableValue(sActionTrue, false);
                        string sActionFalse = di.ActionFalse;
                        sActionFalse = ReplaceVariableKeyByVariableValue(sActionFalse, false);
                        try
                        {
                            // These flags go through IsTrue, whereas fileexists uses bool.Parse
                            // for its delete flag.
                            bool deleteIfExistent = IsTrue(sDeleteIfExistent);
                            bool createIfNotExistent = IsTrue(sCreateIfNotExistent);
                            bool create = IsTrue(sCreate);
                            // ret starts as the existence test and is then narrowed by each
                            // optional step. A copy that fails, or whose target is missing
                            // afterwards, makes the result false even though the source exists.
                            bool ret = Directory.Exists(directorypath);
                            if (ret)
                            {
                                if (!string.IsNullOrEmpty(copytopath))
                                {
                                    try
                                    {
                                        DirectoryCopy(directorypath, copytopath, true);
                                        ret &= Directory.Exists(copytopath);
                                    }
                                    catch { ret = false; }
                                }
                            }
                            // The non-short-circuit & gives the same result as && here because
                            // both operands are plain bools. A successful delete leaves ret true
                            // only when the directory is gone afterwards.
                            if (ret & deleteIfExistent)
                            {
                                try
                                {
                                    Directory.Delete(directorypath, true);
                                    ret &= !Directory.Exists(directorypath);
                                }
                                catch { ret = false; }
                            }
                            // Create forces a create call. createifnotexistent only acts when ret
                            // is false at this point. For a missing directory with
                            // createifnotexistent set, ret is false, the directory is created, and
                            // ret becomes true, so the true action runs. After a successful
                            // delete, ret is still true, so createifnotexistent does not recreate
                            // the directory.
                            if (create || (!ret & createIfNotExistent))
                            {
                                try
                                {
                                    DirectoryInfo info = Directory.CreateDirectory(directorypath);
                                    ret = info.Exists;
                                }
                                catch { ret = false; }
                            }
                            // The result is stored as lowercase "true" or "false" before any jump,
                            // so the instruction reached by the jump can already read it.
                            UpdateVariableMap(smb, ret.ToString().ToLower());
                            if (ret)
                            {
                                if (!string.IsNullOrEmpty(sActionTrue))
                                {
                                    // Goto moves counter by ref. The counter++ at the end of this
                                    // branch still runs afterwards, so execution resumes one past
                                    // the index that Goto leaves.
                                    Goto(script.Instructions, sActionTrue, ref counter, ref noInfiniteLooping);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(sActionFalse))
                                {
                                    Goto(script.Instructions, sActionFalse, ref counter, ref noInfiniteLooping);
                                }
                            }
                        }
                        catch (System.Exception e)
                        {
                            // On an exception, the variable is set to "false" and no jump is made;
                            // the run continues with the next instruction.
                            UpdateVariableMap(smb, false.ToString().ToLower());
                            MessageBox.Show("Invalid value(s) directorypath: " + directorypath +
                                            "/ deleteifexistent: " + sDeleteIfExistent +
                                            "/ createifnotexistent: " + sCreateIfNotExistent +
                                            "/ variable: " + smb +
                                            "/ actiontrue: " + sActionTrue +
                                            "/ actionfalse: " + sActionFalse,
                                            "Error in command fileexists",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        if (progress != null)
                        {
                            // This report is sent whether the test succeeded, failed or raised an
                            // error, and it shows the resolved values.
                            progress.Report(new ReportInfoBase("Directory exists: directorypath: " + directorypath +
                                                    "/ deleteifexistent: " + sDeleteIfExistent +
                                                    "/ createifnotexistent: " + sCreateIfNotExistent +
                                                    "/ variable: " + smb +
                                                    "/ actiontrue: " + sActionTrue +
                                                    "/ actionfalse: " + sActionFalse + Environment.NewLine));
                        }
                        counter++;
                        continue;
                    }
                    if (inst is InstructionFileExists)
                    {
                        InstructionFileExists fe = inst as InstructionFileExists;
                        string filepath = fe.FilePath;
                        filepath = ReplaceVariableKeyByVariableValue(filepath, false);
                        string copytopath = fe.CopyToPath;
                        copytopath = ReplaceVariableKeyByVariableValue(copytopath, false);
                        string sDeleteIfExistent = fe.DeleteIfExistent;
                        sDeleteIfExistent = ReplaceVariableKeyByVariableValue(sDeleteIfExistent, false);
                        string smb = fe.Variable;
                        smb = ReplaceVariableKeyByVariableValue(smb, false);
                        string sActionTrue = fe.ActionTrue;
                        sActionTrue = ReplaceVariableKeyByVariableValue(sActionTrue, false);
                        string sActionFalse = fe.ActionFalse;
                        sActionFalse = ReplaceVariableKeyByVariableValue(sActionFalse, false);
                        try
                        {
                            // bool.Parse accepts only "true" or "false" (case-insensitive). Any
                            // other value, including an empty one, throws and takes the catch
                            // below, which sets the variable to "false" and shows a message.
                            bool deleteIfExistent = bool.Parse(sDeleteIfExistent);
                            bool ret = File.Exists(filepath);
                            if (ret)
                            {
                                if (!string.IsNullOrEmpty(copytopath))
                                {
                                    try
                                    {
                                        // The copy overwrites an existing target. ret stays true
                                        // only when the copy is present afterwards.
                                        File.Copy(filepath, copytopath, true);
                                        ret = ret && File.Exists(copytopath);
                                    }
                                    catch { ret = false; }
                                }
                            }
                            // The delete runs only when the file existed and any requested copy
                            // succeeded. Afterwards ret reports whether the file is really gone.
                            if (ret & deleteIfExistent)
                            {
                                try
                                {
                                    File.Delete(filepath);
                                    ret &= !File.Exists(filepath);
                                }
                                catch { ret = false; }
                            }
                            // The result is stored as lowercase "true" or "false" before jumping,
                            // as in directoryexists, and counter++ below runs after any Goto.
                            UpdateVariableMap(smb, ret.ToString().ToLower());
                            if (ret)
                            {
                                if (!string.IsNullOrEmpty(sActionTrue))
                                {
                                    Goto(script.Instructions, sActionTrue, ref counter, ref noInfiniteLooping);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(sActionFalse))
                                {
                                    Goto(script.Instructions, sActionFalse, ref counter, ref noInfiniteLooping);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            UpdateVariableMap(smb, false.ToString().ToLower());
                            // The error path reports the resolved values and leaves the run going,
                            // so the next instruction is the one after this one.
                            MessageBox.Show("Invalid value(s) filepath: " + filepath +
                                            "/ copytopath: " + copytopath +
                                            "/ deleteifexistent: " + sDeleteIfExistent +
                                            "/ variable: " + smb +
                                            "/ actiontrue: " + sActionTrue +
                                            "/ actionfalse: " + sActionFalse,
                                            "Error in command fileexists",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        if (progress != null)
                        {
                            progress.Report(new ReportInfoBase("File exists: filepath: " + filepath +
                                                    "/ copytopath: " + copytopath +
                                                    "/ deleteifexistent: " + sDeleteIfExistent +
                                                    "/ variable: " + smb +
                                                    "/ actiontrue: " + sActionTrue +
                                                    "/ actionfalse: " + sActionFalse + Environment.NewLine));
                        }
                        counter++;
                        continue;
                    }
                    if (inst is InstructionFileWrite)
                    {
                        string path = (inst as InstructionFileWrite).FilePath;
                        string content = (inst as InstructionFileWrite).Content;
                        string sAppend = (inst as InstructionFileWrite).Append;
                        path = ReplaceVariableKeyByVariableValue(path, false);
                        content = ReplaceVariableKeyByVariableValue(content, false);
                        sAppend = ReplaceVariableKeyByVariableValue(sAppend, false);
                        try
                        {
                            // Unless append resolves to true, an existing file is deleted first.
                            // The writer below is then opened in append mode, which creates a
                            // fresh file, so the same writer line serves both modes.
                            if (!IsTrue(sAppend))
                            {
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                            }
                            StreamWriter file = new StreamWriter(path, true);
                            // WriteLine appends a line break after the content, so repeated writes
                            // in append mode give one entry per line.
                            file.WriteLine(content);
                            file.Close();
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(path + ": " + content + Environment.NewLine));
                            }
                        }
                        catch (Exception e)
                        {
                            // A write failure is only reported. The run continues, and success is
                            // not changed.
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Could not write to file: " + path + Environment.NewLine + e.Message));
                            }
                        }
                        counter++;
                        continue;
                    }
                    if (inst is InstructionWait)
                    {
                        // vm is captured by the dispatcher lambdas below so they update this view
                        // model's progress properties.
                        VMMiniTerm vm = this;
                        string msecs = (inst as InstructionWait).MSecs;
                        string secs = (inst as InstructionWait).Secs;
                        string mins = (inst as InstructionWait).Mins;
                        string hours = (inst as InstructionWait).Hours;
                        string instructionTimeElapsedInSec = (inst as InstructionWait).TimeElapsedInSec;
                        string actionSkipped = (inst as InstructionWait).ActionSkipped;
                        string actionFinished = (inst as InstructionWait).ActionFinished;
                        // All seven fields are resolved before parsing. The elapsed-time variable
                        // name and both jump labels can therefore also come from variables.
                        msecs = ReplaceVariableKeyByVariableValue(msecs, false);
                        secs = ReplaceVariableKeyByVariableValue(secs, false);
                        mins = ReplaceVariableKeyByVariableValue(mins, false);
                        hours = ReplaceVariableKeyByVariableValue(hours, false);
                        instructionTimeElapsedInSec = ReplaceVariableKeyByVariableValue(instructionTimeElapsedInSec, false);
                        actionSkipped = ReplaceVariableKeyByVariableValue(actionSkipped, false);
                        actionFinished = ReplaceVariableKeyByVariableValue(actionFinished, false);
                        int imsecs = 0;
                        int isecs = 0;
                        int imins = 0;
                        int ihours = 0;
                        try
                        {
                            // The four values are parsed in order. If one fails, the values parsed
                            // before it are kept and the rest stay 0. For example, msecs "500"
                            // with secs "x" shows the message and then waits 500 ms. A null field
                            // also throws here.
                            imsecs = int.Parse(msecs);
                            isecs = int.Parse(secs);
                            imins = int.Parse(mins);
                            ihours = int.Parse(hours);
                        }
                        catch (System.Exception)
                        {
                            MessageBox.Show("Invalid value(s) hours: " + hours +
                                            "/ mins: " + mins +
                                            "/ secs: " + secs +
                                            "/ msecs: " + msecs,
                                            "Error in command wait",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        if (IsTraceEnabled())
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Wait for " + hours + "h " + mins + "min " + secs + "s " + msecs + "ms " + Environment.NewLine));
                            }
                        }

                        // The duration is in milliseconds. For 0 h, 1 min, 30 s and 250 ms it is
                        // 60000 + 30000 + 250 = 90250.
                        int duration = 3600 * 1000 * ihours + 60 * 1000 * imins + 1000 * isecs + imsecs;
                        // Waits over one second switch the progress bar to determinate and run in
                        // slices of at most one second, so _skipAction is checked between slices.
                        // A 2500 ms wait sleeps 1000, 1000 and then 500 ms.
                        if (duration > 1000)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(
                            () =>
                            {
                                ProgressIsIndeterminate = false;
                                ProgressValueMinimum = 0;
                                ProgressValueMaximum = duration;
                                vm.ProgressValue = 0;
                            }));
                            // Setting _skipAction ends the loop after the current slice; the
                            // remaining duration is then not waited.
                            while (!_skipAction && duration > 0)
                            {
                                int sleep = duration > 1000 ? 1000 : duration;
                                Thread.Sleep(sleep);
                                Application.Current.Dispatcher.Invoke(new Action(
                                () =>
                                {
                                    // Each slice adds its own length to ProgressValue and then
                                    // writes the elapsed whole seconds into the script variable.
                                    // In the 2500 ms example the variable holds 2 after the second
                                    // slice.
                                    vm.ProgressValue += sleep;
                                    UpdateVariableMap(instructionTimeElapsedInSec, Convert.ToInt32(vm.ProgressValue / 1000).ToString());
                                }));
                                duration = duration - sleep;
                            }
                            // After the wait, whether it finished or was skipped, the bar is
                            // filled and then reset to its indeterminate defaults.
                            Application.Current.Dispatcher.Invoke(new Action(
                            () =>
                            {
                                vm.ProgressValue = vm.ProgressValueMaximum;
                                ProgressIsIndeterminate = true;
                                ProgressValueMinimum = ProgressValueMinimumDefault;
                                ProgressValueMaximum = ProgressValueMaximumDefault;
                                ProgressValue = ProgressValueMinimumDefault;
                            }));
                        }
                        else
                        {
                            // Waits of one second or less are a single sleep that cannot be
                            // skipped midway. The elapsed variable is written from the current
                            // ProgressValue before sleeping, not from this wait.
                            UpdateVariableMap(instructionTimeElapsedInSec, Convert.ToInt32(ProgressValue / 1000).ToString());
                            Thread.Sleep(duration);
                        }

                        // A finished wait jumps to ActionFinished and a skipped wait jumps to
                        // ActionSkipped. With no label, the next instruction follows.
                        if (!_skipAction)
                        {
                            if (!string.IsNullOrEmpty(actionFinished))
                            {
                                Goto(script.Instructions, actionFinished, ref counter, ref noInfiniteLooping);
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(actionSkipped))
                            {
                                Goto(script.Instructions, actionSkipped, ref counter, ref noInfiniteLooping);
                            }
                        }
                        // Clearing the flag here limits a skip request to the wait during which it
                        // was made, so it does not cut short the next wait.
                        _skipAction = false;
                        counter++;
                        continue;
                    }
                    if (inst is InstructionStopWatch)
                    {
                        string variable = (inst as InstructionStopWatch).Variable;

                        variable = ReplaceVariableKeyByVariableValue(variable, false);
                        try
                        {
                            // The first use of a name stores the current time, so the variable
                            // reads 0. A later use stores the seconds since that first use; one
                            // 12.5 s later stores "12.5". The number is formatted with the current
                            // culture.
                            DateTime Start = DateTime.Now;
                            if (!_stopWatches.ContainsKey(variable))
                            {
                                _stopWatches.Add(variable, Start);
                            }
                            TimeSpan elapsed = Start - _stopWatches[variable];

                            UpdateVariableMap(variable, elapsed.TotalSeconds.ToString());
                        }
                        catch (System.Exception)
                        {
                            MessageBox.Show("Invalid variable: " + variable,
                                            "Error in command stopwatch",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                        if (IsTraceEnabled())
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Stopwatch " + variable + Environment.NewLine));
                            }
                        }
                        counter++;
                        continue;
                    }
                    if (inst is InstructionGoto)
                    {
                        string label = (inst as InstructionGoto).Label;
                        // Here counter is advanced before the jump, and the branch ends in
                        // continue without a further increment.
                        counter++;
                        Goto(script.Instructions, label, ref counter, ref noInfiniteLooping);
                        continue;
                    }
                    if (inst is InstructionLabel)
                    {
                        // Labels only mark jump targets; executing one just moves on.
                        counter++;
                        continue;
                    }
                    if (inst is InstructionAddToReport)
                    {
                        // The comment is passed as written, without variable substitution.
                        string comment = (inst as InstructionAddToReport).Comment;
                        if (progress != null)
                        {
                            progress.Report(new ReportInfoBase("Write comment \"" + comment + "\" to report file" + Environment.NewLine));
                        }
                        //count on DataLogger will call AddToReport
                        Controller.Instance.DataLogger.AddToReport(comment, true);
                        counter++;
                        continue;
                    }
                    if (inst is InstructionParameter)
                    {
                        InstructionParameter.ParameterE parameter = (inst as InstructionParameter).Parameter;
                        // Value is parsed outside the inner try, so a non-numeric value goes to
                        // the outer catch, which shows a message box and ends the run.
                        int value = int.Parse((inst as InstructionParameter).Value);
                        string err = "";
                        try
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Change parameter \"" + parameter.ToString() + "\" to value \"" + value.ToString() + "\" " + Environment.NewLine));
                            }

                            // Four settings can be changed. Any other parameter value only
                            // produces an error text; no setting is changed in that case.
                            switch (parameter)
                            {
                                case InstructionParameter.ParameterE.Size:
                                    MGeckoSettings.Instance.MSettingsData.Common.Size = value;
                                    break;
                                case InstructionParameter.ParameterE.WriteToLogInS:
                                    MGeckoSettings.Instance.MSettingsData.Common.WriteToLogInS = value;
                                    break;
                                case InstructionParameter.ParameterE.ReadFromInstrumentInS:
                                    MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS = value;
                                    break;
                                case InstructionParameter.ParameterE.ReadTimeLimitInS:
                                    MGeckoSettings.Instance.MSettingsData.Common.ReadTimeLimitInS = value;
                                    break;
                                default:
                                    err = "Parameter error: Parameter '" + parameter.ToString() + "' not supported'" + Environment.NewLine;
                                    break;
                            }

                            // The settings are serialized and the controller is notified with
                            // Reason.Apply only when no error text was set.
                            if (string.IsNullOrEmpty(err))
                            {
                                MGeckoSettings.Instance.Serialize();
                                Controller.Instance.SettingsChanged(null, global::EldeTra.MVVM.Settings.Reason.Apply);
                            }
                        }
                        catch (Exception)
                        {
                            err = "Parameter error: Parameter '" + parameter.ToString() + "' / Value '" + value.ToString() + "'" + Environment.NewLine;
                        }

                        // A parameter error ends the run with success false only when a reporter
                        // was given. Without one, the error is not shown and the run goes on.
                        if (progress != null && !string.IsNullOrEmpty(err))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(err));
                            }

                            success = false;
                            break;
                        }

                        counter++;
                        continue;
                    }
                    if (inst is InstructionRS232)
                    {
                        string alias = (inst as InstructionRS232).Alias;
                        string comport = (inst as InstructionRS232).ComPort;
                        string baudrate = (inst as InstructionRS232).BaudRate;
                        string databits = (inst as InstructionRS232).DataBits;
                        string stopbits = (inst as InstructionRS232).StopBits;
                        string readtimeout = (inst as InstructionRS232).ReadTimeout;
                        string writetimeout = (inst as InstructionRS232).WriteTimeout;
                        // All port settings are resolved first so aliases, port names and numbers
                        // can come from script variables.
                        alias = ReplaceVariableKeyByVariableValue(alias, false);
                        comport = ReplaceVariableKeyByVariableValue(comport, false);
                        baudrate = ReplaceVariableKeyByVariableValue(baudrate, false);
                        databits = ReplaceVariableKeyByVariableValue(databits, false);
                        stopbits = ReplaceVariableKeyByVariableValue(stopbits, false);
                        readtimeout = ReplaceVariableKeyByVariableValue(readtimeout, false);
                        writetimeout = ReplaceVariableKeyByVariableValue(writetimeout, false);

                        // Each alias may be opened once per run. This includes the alias under
                        // which the reader's port was registered at the start.
                        if (_serialPorts.ContainsKey(alias))
                        {
                            MessageBox.Show("Serialport with alias " + alias + " exists already",
                                            "Error in command rs232",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                            success = false;
                            break;
                        }

                        try
                        {
                            // The baud rate, data bits, stop bits (when given) and timeouts are
                            // applied before Open. A parse or open failure is only reported, and
                            // the alias stays unregistered, so later sends to it end the run.
                            LockableSerialPort port = new LockableSerialPort(comport);
                            port.BaudRate = int.Parse(baudrate);
                            port.DataBits = int.Parse(databits);
                            if (!string.IsNullOrEmpty(stopbits))
                                port.StopBits = (StopBits)Enum.Parse(typeof(StopBits), stopbits, true);
							port.ReadTimeout = int.Parse(readtimeout);
							port.WriteTimeout = int.Parse(writetimeout);

                            // The same GetOwner value is used by send and writeandread to lock and
                            // unlock the port.
                            string owner = GetOwner();
                            port.Open(owner, true);

                            // The alias is registered only after Open has returned, so a port that
                            // failed to open is never in the map.
                            _serialPorts.Add(alias, port);
                            
                            if (IsTraceEnabled())
                            {
                                if (progress != null)
                                {
                                    progress.Report(new ReportInfoBase(comport + ": " + baudrate + Environment.NewLine));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The failure is only reported and the run continues; a later send to
                            // this alias then ends the run because the alias is missing.
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Could not write to rs232: " + comport + Environment.NewLine + e.Message));
                            }
                        }

                        counter++;
                        continue;
                    }
                    if (inst is InstructionSend)
                    {
                        string alias = (inst as InstructionSend).Alias;
                        string data = (inst as InstructionSend).Data;
                        alias = ReplaceVariableKeyByVariableValue(alias, false);
                        data = ReplaceVariableKeyByVariableValue(data, false);
                        // Escape sequences are replaced after variable substitution, so escapes
                        // that arrive through a variable's value are converted too.
                        data = ReplaceEscapeCharacters(data);

                        // An unknown alias ends the run with success false, unlike a failed send,
                        // which is only reported.
                        if (!_serialPorts.ContainsKey(alias))
                        {
                            MessageBox.Show("Interface with alias " + alias + " does not exist",
                                            "Error in command send",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                            success = false;
                            break;
                        }
                        try
                        {
                            LockableSerialPort port = _serialPorts[alias];
                            // The port is locked under this run's owner for the send and unlocked
                            // afterwards.
                            port.Lock(GetOwner());
                            port.Send(data);
                            port.Unlock(GetOwner());

                            if (IsTraceEnabled())
                            {
                                if (progress != null)
                                {
                                    progress.Report(new ReportInfoBase(alias + ": " + data + Environment.NewLine));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A send failure is only reported; success is not changed and the next
                            // instruction runs.
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Could not send data to " + alias + Environment.NewLine));
                            }
                        }

                        counter++;
                        continue;
                    }

                    if (inst is InstructionWriteAndRead)
                    {
                        string alias = (inst as InstructionWriteAndRead).Alias;
                        string data = (inst as InstructionWriteAndRead).Data;
                        string txtermination = (inst as InstructionWriteAndRead).TxTermination;
                        string rxtermination = (inst as InstructionWriteAndRead).RxTermination;
                        string variable = (inst as InstructionWriteAndRead).Variable;
                        // The data and both terminations are resolved and then have escape
                        // sequences replaced, so a script can write a line-ending escape for them.
                        // The target variable name is used as written.
                        alias = ReplaceVariableKeyByVariableValue(alias, false);
                        data = ReplaceVariableKeyByVariableValue(data, false);
                        data = ReplaceEscapeCharacters(data);
                        txtermination = ReplaceVariableKeyByVariableValue(txtermination, false);
                        txtermination = ReplaceEscapeCharacters(txtermination);
                        rxtermination = ReplaceVariableKeyByVariableValue(rxtermination, false);
                        rxtermination = ReplaceEscapeCharacters(rxtermination);

                        // As with send, an unknown alias ends the run with success false.
                        if (!_serialPorts.ContainsKey(alias))
                        {
                            MessageBox.Show("Interface with alias " + alias + " does not exist",
                                            "Error in command writeandread",
                                                  MessageBoxButton.OK, MessageBoxImage.Hand);
                            success = false;
                            break;
                        }
                        try
                        {
                            LockableSerialPort port = _serialPorts[alias];
                            port.Lock(GetOwner());
                            // WriteAndRead is given the transmit and receive terminations, and its
                            // returned text is stored under the variable right after the port is
                            // unlocked.
                            string response = port.WriteAndRead(data, txtermination, rxtermination);
                            port.Unlock(GetOwner());

                            UpdateVariableMap(variable, response);

                            if (IsTraceEnabled())
                            {
                                if (progress != null)
                                {
                                    // The trace line shows the data that was sent, not the
                                    // response.
                                    progress.Report(new ReportInfoBase(alias + ": " + data + Environment.NewLine));
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure is only reported, and the variable keeps its previous
                            // value.
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase("Could not send data to " + alias + Environment.NewLine));
                            }
                        }

                        counter++;
                        continue;
                    }

                    if (inst is InstructionCommand)//no 'continue' at the end of this block, because the loop ends with 'counter++'
                    {
                        InstructionCommand com = inst as InstructionCommand;
                        // commandIndex counts commands as they execute, so after jumps it can
                        // exceed maxCountCommands.
                        commandIndex++;
								// padlength is the difference in digit counts. With 120 commands
								// and index 7, it is 3 − 1 = 2, PadLeft(2) turns "7" into " 7",
								// and the label reads "[ 7/120]". At index 50 the pad is 1, which
								// leaves "50" unchanged.
								int padlength = (int)(Math.Floor(Math.Log10(maxCountCommands) + 1) - Math.Floor(Math.Log10(commandIndex) + 1));
								string commandindex = "[?/?]";
                        if (!noInfiniteLooping)
                        {
								commandindex = "[" + commandIndex.ToString().PadLeft(padlength, ' ') + "/" + maxCountCommands.ToString() + "]";
                        }
                        // Defaults apply when an option is missing or empty: failures end the run,
                        // the wait is 10 ms, no variable is set, and no validation is done.
                        bool CONTINUE = false;
                        int txrxwaitms = 10;
                        string VARIABLE = null;
                        string VALIDATIONLESS = null;
                        string VALIDATIONLESSOREQUAL = null;
                        string VALIDATION = null;
                        string VALIDATIONEQUAL = null;
                        string VALIDATIONGREATEROREQUAL = null;
                        string VALIDATIONGREATER = null;
                        if (com.Options != null)
                        {
                            {
                                // Option keys are matched after lowercasing, with the first
                                // matching option winning. continue is read as an integer, and any
                                // non-zero value lets the script go on after a failed validation.
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("continue") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        CONTINUE = int.Parse(opt.Value) != 0;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("txrxwaitms") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        txrxwaitms = int.Parse(opt.Value);
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("variable") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VARIABLE = opt.Value;
                                    }
                                }
                            }
                            {
                                // Each validation key is an exact match, so "validation<" and
                                // "validation<=" are different options. Option values are used as
                                // written, without variable substitution.
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation<") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATIONLESS = opt.Value;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation<=") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATIONLESSOREQUAL = opt.Value;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATION = opt.Value;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation=") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATIONEQUAL = opt.Value;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation>=") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATIONGREATEROREQUAL = opt.Value;
                                    }
                                }
                            }
                            {
                                InstructionCommand.Option opt = com.Options.FirstOrDefault(o => o.Key.ToLower().CompareTo("validation>") == 0);
                                if (opt != null)
                                {
                                    if (!string.IsNullOrEmpty(opt.Value))
                                    {
                                        VALIDATIONGREATER = opt.Value;
                                    }
                                }
                            }
                        }

                        string response = "";
                        string command = com.Command;
                        // Only the command text is substituted. WriteToCOM fills response by ref
                        // and returns the log text that is reported below.
                        command = ReplaceVariableKeyByVariableValue(command, false);
                        string log = WriteToCOM(command, false, false, ref response, commandindex, txrxwaitms);

                        // The raw response is stored before validation, so the variable is set
                        // even when a validation then fails.
                        if (!string.IsNullOrEmpty(VARIABLE))
                        {
                            UpdateVariableMap(VARIABLE, response);
                        }

                        // The numeric checks run only when both the limit and the response parse
                        // as double (current culture); otherwise the check is skipped. With
                        // validation< 5 and response 7.2, 7.2 >= 5 fails.
                        if (VALIDATIONLESS != null)
                        {
                            double ivalidation; double iresponse;
                            if (double.TryParse(VALIDATIONLESS, out ivalidation))
                            {
                                if (double.TryParse(response, out iresponse))
                                {
                                    // A failure reports the log plus the reason, then either moves
                                    // on or ends the run with success false. Failures act only
                                    // when a reporter exists.
                                    if (iresponse >= ivalidation)
                                    {
                                        if (progress != null)
                                        {
                                            string reportstring = log;
                                            reportstring += "Validation error: '" + response + "' (response) is not less '" + VALIDATIONLESS + "' (validation)" + Environment.NewLine;
                                            if (progress != null)
                                            {
                                                progress.Report(new ReportInfoBase(reportstring));
                                            }
                                            if (CONTINUE)
                                            {
                                                // Continuing here skips the remaining validations,
                                                // the normal log report and the delay between
                                                // commands.
                                                counter++;
                                                continue;
                                            }
                                            else
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (VALIDATIONLESSOREQUAL != null)
                        {
                            double ivalidation; double iresponse;
                            if (double.TryParse(VALIDATIONLESSOREQUAL, out ivalidation))
                            {
                                if (double.TryParse(response, out iresponse))
                                {
                                    // Less-or-equal fails only when the response is strictly
                                    // greater; a response equal to the limit passes.
                                    if (iresponse > ivalidation)
                                    {
                                        if (progress != null)
                                        {
                                            string reportstring = log;
                                            reportstring += "Validation error: '" + response + "' (response) is not less or equal '" + VALIDATIONLESSOREQUAL + "' (validation)" + Environment.NewLine;
                                            if (progress != null)
                                            {
                                                progress.Report(new ReportInfoBase(reportstring));
                                            }
                                            if (CONTINUE)
                                            {
                                                counter++;
                                                continue;
                                            }
                                            else
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (VALIDATION != null)
                        {
                            // This is a text comparison with string.CompareTo, which is
                            // culture-sensitive. The response must match the option text as
                            // written, so "5.0" does not equal "5".
                            if (VALIDATION.CompareTo(response) != 0)
                            {
                                if (progress != null)
                                {
                                    string reportstring = log;
                                    reportstring += "Validation error: '" + response + "' (response) is not equal '" + VALIDATION + "' (validation)" + Environment.NewLine;
                                    if (progress != null)
                                    {
                                        progress.Report(new ReportInfoBase(reportstring));
                                    }
                                    if (CONTINUE)
                                    {
                                        counter++;
                                        continue;
                                    }
                                    else
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (VALIDATIONEQUAL != null)
                        {
                            double ivalidation; double iresponse;
                            if (double.TryParse(VALIDATIONEQUAL, out ivalidation))
                            {
                                if (double.TryParse(response, out iresponse))
                                {
                                    // This is a numeric equality test on the parsed doubles, so
                                    // "5.0" and "5" are equal here, unlike the text comparison of
                                    // the validation option.
                                    if (iresponse != ivalidation)
                                    {
                                        if (progress != null)
                                        {
                                            string reportstring = log;
                                            reportstring += "Validation error: '" + response + "' (response) is not equal '" + VALIDATIONEQUAL + "' (validation)" + Environment.NewLine;
                                            if (progress != null)
                                            {
                                                progress.Report(new ReportInfoBase(reportstring));
                                            }
                                            if (CONTINUE)
                                            {
                                                counter++;
                                                continue;
                                            }
                                            else
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (VALIDATIONGREATEROREQUAL != null)
                        {
                            double ivalidation; double iresponse;
                            if (double.TryParse(VALIDATIONGREATEROREQUAL, out ivalidation))
                            {
                                if (double.TryParse(response, out iresponse))
                                {
                                    // Greater-or-equal fails only when the response is strictly
                                    // below the limit.
                                    if (iresponse < ivalidation)
                                    {
                                        if (progress != null)
                                        {
                                            string reportstring = log;
                                            reportstring += "Validation error: '" + response + "' (response) is not greater or equal '" + VALIDATIONGREATEROREQUAL + "' (validation)" + Environment.NewLine;
                                            if (progress != null)
                                            {
                                                progress.Report(new ReportInfoBase(reportstring));
                                            }
                                            if (CONTINUE)
                                            {
                                                counter++;
                                                continue;
                                            }
                                            else
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (VALIDATIONGREATER != null)
                        {
                            double ivalidation; double iresponse;
                            if (double.TryParse(VALIDATIONGREATER, out ivalidation))
                            {
                                if (double.TryParse(response, out iresponse))
                                {
                                    // Greater fails when the response is equal to or below the
                                    // limit; a response of exactly 5 fails validation> 5.
                                    if (iresponse <= ivalidation)
                                    {
                                        if (progress != null)
                                        {
                                            string reportstring = log;
                                            reportstring += "Validation error: '" + response + "' (response) is not greater '" + VALIDATIONGREATER + "' (validation)" + Environment.NewLine;
                                            if (progress != null)
                                            {
                                                progress.Report(new ReportInfoBase(reportstring));
                                            }
                                            if (CONTINUE)
                                            {
                                                counter++;
                                                continue;
                                            }
                                            else
                                            {
                                                success = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // When all validations pass, the log is reported and the command delay is
                        // applied; counter is then advanced by the shared increment at the end of
                        // the loop body.
                        if (progress != null)
                        {
                            progress.Report(new ReportInfoBase(log));
                        }
                        Thread.Sleep(DelayBetweenCommandsInMs);
                    }
                    else if (inst is InstructionCalculate)
                    {
                        string expressionstr = (inst as InstructionCalculate).Expression;
                        string variable = (inst as InstructionCalculate).Variable;
                        string _variable = variable;
                        // The expression and the target name are resolved, and the default result
                        // is resolved too, for use when evaluation fails.
                        expressionstr = ReplaceVariableKeyByVariableValue(expressionstr, false);
                        _variable = ReplaceVariableKeyByVariableValue(_variable, false);
                        string sDefaultResult = ReplaceVariableKeyByVariableValue((inst as InstructionCalculate).DefaultResult, false);
                        string error = "";
                        try
                        {
                            // The check for the two functions is case-insensitive, but the
                            // patterns below match only the upper-case forms ROUND and ABSOLUTE,
                            // with Dec or SigDig spelled as shown.
                            if (expressionstr.ToLower().Contains("round(") ||
                                expressionstr.ToLower().Contains("absolute("))
                            {
                                Dictionary<InstructionCalculate.ModeE, string> m = new Dictionary<InstructionCalculate.ModeE, string>();
                                // In ROUND(3.14159,2,Dec), group 1 is "3.14159" and group 2 is
                                // "2", so Math.Round gives 3.14. Named groups are numbered in
                                // pattern order, which is what Groups[1] and Groups[2] rely on.
                                m.Add(InstructionCalculate.ModeE.RoundDecimal, "ROUND\\((?<variable>.*),(?<value>\\d*),Dec\\)");
                                m.Add(InstructionCalculate.ModeE.RoundSigDig, "ROUND\\((?<variable>.*),(?<value>\\d*),SigDig\\)");
                                m.Add(InstructionCalculate.ModeE.Absolute, "ABSOLUTE\\((?<variable>.*)\\)");

                                foreach (KeyValuePair<InstructionCalculate.ModeE, string> item in m)
                                {
                                    Regex re = new Regex(item.Value);
                                    Match ma = re.Match(expressionstr);
                                    if (ma.Success)
                                    {
                                        switch (item.Key)
                                        {
                                            case InstructionCalculate.ModeE.RoundDecimal:
                                                {
                                                    string _str = ma.Groups[1].Value;
                                                    // The captured operand is resolved a second time,
                                                    // after the whole expression was already resolved
                                                    // above.
                                                    string str = ReplaceVariableKeyByVariableValue(_str, false);
                                                    int decimals = int.Parse(ma.Groups[2].Value);
                                                    _variable = Math.Round(double.Parse(str), decimals).ToString();
                                                    // In these function modes, the result is stored
                                                    // under the name as written in the instruction, and
                                                    // _variable is reused to hold the result text.
                                                    UpdateVariableMap(variable, _variable);
                                                }
                                                break;
                                            case InstructionCalculate.ModeE.RoundSigDig:
                                                {
                                                    string _str = ma.Groups[1].Value;
                                                    string str = ReplaceVariableKeyByVariableValue(_str, false);
                                                    int decimals = int.Parse(ma.Groups[2].Value);
                                                    // SigDig mode passes the digit count to
                                                    // MathAndNumbers.FormatDouble instead of Math.Round.
                                                    _variable = MathAndNumbers.FormatDouble(double.Parse(str), decimals).ToString();
                                                    UpdateVariableMap(variable, _variable);
                                                }
                                                break;
                                            case InstructionCalculate.ModeE.Absolute:
                                                {
                                                    string _str = ma.Groups[1].Value;
                                                    _variable = Math.Abs(double.Parse(ReplaceVariableKeyByVariableValue(_str, false))).ToString();
                                                    UpdateVariableMap(variable, _variable);
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                DataTable table = new DataTable();
                                // Other expressions are evaluated by DataTable.Compute; for
                                // example, "2*(3+4)" gives 14, stored as its string form.
                                object o = table.Compute(expressionstr, string.Empty);
                                if (!string.IsNullOrEmpty(_variable))
                                {
                                    UpdateVariableMap(_variable, o.ToString());
                                }
                                else
                                {
                                    // With an empty target name, the default result, or else the
                                    // expression text itself, is stored under the empty name.
                                    UpdateVariableMap(_variable, string.IsNullOrEmpty(sDefaultResult) ? expressionstr : sDefaultResult);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            // If parsing or evaluation throws, the default result is stored, or
                            // the resolved expression text when no default is given. The run
                            // continues, so "abc+1" with no default stores "abc+1".
                            UpdateVariableMap(_variable, string.IsNullOrEmpty(sDefaultResult) ? expressionstr : sDefaultResult);
                        }

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;
                    }
                    else if (inst is InstructionPolynomialFit)
                    {
                        InstructionPolynomialFit pf = inst as InstructionPolynomialFit;

                        string csvfilepath = pf.CsvFilePath;
                        string xcolumn = pf.XColumn;
                        string ycolumn = pf.YColumn;
                        string delimiter = pf.Delimiter;
                        string polyorder = pf.PolyOrder;
                        string variables = pf.Variable;

                        csvfilepath = ReplaceVariableKeyByVariableValue(csvfilepath, false);
                        xcolumn = ReplaceVariableKeyByVariableValue(xcolumn, false);
                        ycolumn = ReplaceVariableKeyByVariableValue(ycolumn, false);
                        delimiter = ReplaceVariableKeyByVariableValue(delimiter, false);
                        polyorder = ReplaceVariableKeyByVariableValue(polyorder, false);
                        variables = ReplaceVariableKeyByVariableValue(variables, false);

                        string error = "";
                        try
                        {
                            EldeTra.MVVM.Instruments._Shared.MiniTerm.CSV csv = new EldeTra.MVVM.Instruments._Shared.MiniTerm.CSV();
                            List<string> headers = new List<string>();
                            headers.Add(xcolumn);
                            headers.Add(ycolumn);
                            // Only the first character of the delimiter is used. The two requested
                            // headers are passed to the CSV reader, and the first two entries of
                            // csv.Columns are taken as x and y.
                            csv.ReadCSV(csvfilepath, delimiter[0], headers);
                            var xcsvcolumn = csv.Columns.ElementAt(0);
                            double[] xvalues = CSV.ToDoubleArray(xcsvcolumn.Value);
                            var ycsvcolumn = csv.Columns.ElementAt(1);
                            double[] yvalues = CSV.ToDoubleArray(ycsvcolumn.Value);

                            double yintercept;
                            // The order is parsed here, so a non-numeric order throws into the
                            // catch below, which marks every named variable as "NotDefined".
                            double[] coeff = Fit.Polyfit(xvalues, yvalues, int.Parse(polyorder), out yintercept);

                            // Every name in the semicolon list is first set to "NotDefined", so
                            // names that receive no value in the fit are left with that marker.
                            string[] varray = variables.Split(';');
                            foreach (string str in varray)
                            {
                                UpdateVariableMap(str, "NotDefined");
                            }
                            // The first name receives the intercept, and each following name
                            // receives one coefficient in order. With "a;b;c", the fit may return
                            // at most two coefficients; with more, the message is shown and all
                            // three names stay "NotDefined".
                            if (varray.Count() - 1 >= coeff.Count())
                            {
                                string value = MathAndNumbers.FormatDouble(yintercept, 8).ToString();
                                UpdateVariableMap(varray[0], value);
                                int counter_ = 1;
                                foreach (double r in coeff)
                                {
                                    value = MathAndNumbers.FormatDouble(r, 8).ToString();
                                    UpdateVariableMap(varray[counter_], value);
                                    counter_++;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Polyorder " + polyorder + " needs the same amout of variables to write", "PolynomialFit: Error",
                                                    MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                        catch (System.Exception)
                        {
                            string[] varray = variables.Split(';');
                            foreach (string str in varray)
                            {
                                UpdateVariableMap(str, "NotDefined");
                            }
                        }

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionSetVariable)
                    {
                        InstructionSetVariable sv = inst as InstructionSetVariable;

                        if (sv != null)
                        {
                            // sv is reassigned from the out parameter of IsSetVariable, which
                            // re-parses sv.Line with the script's own delimiters before the preset
                            // handling below.
                            if (InstructionBase.IsSetVariable(sv.Line, out sv, ScriptOpenScopeString, ScriptLabelString, ScriptCloseScopeString))
                            {
                                sv = sv;
                            }
                        }

                        // As with echo, a preset that parses as a set-variable option block
                        // overwrites the instruction's fields through Initialize before the value
                        // is read.
                        string sPreset = ReplaceVariableKeyByVariableValue(sv.Preset, false);
                        if (!string.IsNullOrEmpty(sPreset))
                        {
                            const string ScriptOpenScopeString_ = "{";
                            const string ScriptLabelString_ = ":";
                            const string ScriptCloseScopeString_ = "}";
                            string __commandName;
                            Dictionary<SetVariableE, string> __results;
                            if (InstructionBase.IsGeneric<SetVariableE>(sPreset, "", out __commandName, out __results, ScriptOpenScopeString_, ScriptLabelString_, ScriptCloseScopeString_))
                            {
                                sv.Initialize(__results);
                            }
                        }

                        string _sValue = ReplaceVariableKeyByVariableValue(sv.Value, false);
                        string _sConst = ReplaceVariableKeyByVariableValue(sv.Const, false);
                        // With const set, the value is resolved now and stored back, so later
                        // reads use this snapshot instead of resolving the variables again.
                        if (IsTrue(_sConst))
                        {
                            sv.Value = _sValue;
                        }
                        string _sName = ReplaceVariableKeyByVariableValue(sv.Name, false);

                        //check if set variable is within a dead loop and if yes do not add it
                        string error = "";
                        // The dead-loop check uses the name as written, while the entry is stored
                        // under the resolved name. A rejected variable is neither stored nor
                        // loaded, and the run continues.
                        if (!HasDeadLoop(sv.Name, sv.Value, true))
                        {
                            _extendedVariableMap[_sName] = sv;
                            LoadVariableMap(sv);
                        }

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }
                        counter++;
                        continue;

                    }
                    else if (inst is InstructionUserInput)
                    {
                        // vm is captured so the dialog can be sized from the view model inside the
                        // dispatcher lambda.
                        VMMiniTerm vm = this;
                        InstructionUserInput ui = inst as InstructionUserInput;

                        string _sTitle = ui.Title;
                        _sTitle = ReplaceVariableKeyByVariableValue(_sTitle, false);
                        string _sGroup = ui.Group;
                        _sGroup = ReplaceVariableKeyByVariableValue(_sGroup, false);
                        string _sShowCollapseExpand = ui.ShowCollapseExpand;
                        _sShowCollapseExpand = ReplaceVariableKeyByVariableValue(_sShowCollapseExpand, false);
                        string _sShowUnSelect = ui.ShowUnselectSelectAll;
                        _sShowUnSelect = ReplaceVariableKeyByVariableValue(_sShowUnSelect, false);

                        string error = "";

                        // The dialog is built and shown on the UI thread, and Invoke blocks the
                        // script until it is closed.
                        Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            UserInput.UserControlUI userInput = new UserInput.UserControlUI();

                            userInput.ShowCollapseExpand = IsTrue(_sShowCollapseExpand);
                            userInput.ShowUnSelectAll = IsTrue(_sShowUnSelect);

                            userInput.Title = _sTitle;
                            userInput.Group = _sGroup;

                            UserInput.UserInputControl window = new UserInput.UserInputControl((int)vm.Size.Width, (int)vm.Size.Height, userInput);
                            window.Owner = Application.Current.MainWindow;

                            // The dialog result is stored as bool text, "True" or "False",
                            // capitalised unlike the lowercase results of fileexists and
                            // directoryexists.
                            UpdateVariableMap("lastwindowdialogresult", window.ShowDialog().Value.ToString());

                            // The title variable holds ListSelectedAll. With a group, group +
                            // Delimiter + title holds the same value, and each option is stored as
                            // group + Delimiter + title + Delimiter + option key, with the value
                            // being its selected flag + Delimiter + its text. Without a group, the
                            // option keys start at the title.
                            UpdateVariableMap(_sTitle, userInput.ListSelectedAll.ToString());
                            if (!string.IsNullOrEmpty(_sGroup))
                            {
                                UpdateVariableMap(_sGroup + Delimiter + _sTitle, userInput.ListSelectedAll.ToString());
                                foreach (KeyValuePair<string, Tuple<bool, string>> kv in userInput.ListOptions)
                                {
                                    UpdateVariableMap(_sGroup + Delimiter + _sTitle + Delimiter + kv.Key, kv.Value.Item1.ToString() + Delimiter + kv.Value.Item2);
                                }
                            }
                            else
                            {
                                foreach (KeyValuePair<string, Tuple<bool, string>> kv in userInput.ListOptions)
                                {
                                    UpdateVariableMap(_sTitle + Delimiter + kv.Key, kv.Value.Item1.ToString()+ Delimiter + kv.Value.Item2);
                                }
                            }
                        }));

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionMessageBox)
                    {
                        VMMiniTerm vm = this;
                        InstructionMessageBox mb = inst as InstructionMessageBox;

                        // Content gets escape replacement after substitution, so line breaks can
                        // be written as escapes; the other fields are only substituted.
                        string content = ReplaceVariableKeyByVariableValue(mb.Content, false);
                        content = ReplaceEscapeCharacters(content);
                        string title = ReplaceVariableKeyByVariableValue(mb.Title, false);
                        string buttonString = ReplaceVariableKeyByVariableValue(mb.Button, false);
                        string imageString = ReplaceVariableKeyByVariableValue(mb.Image, false);
                        string defaultResultString = ReplaceVariableKeyByVariableValue(mb.DefaultResult, false);
                        string optionsString = ReplaceVariableKeyByVariableValue(mb.Options, false);
                        string variable = ReplaceVariableKeyByVariableValue(mb.Variable, false);

                        string error = "";
                        // The message box runs on the UI thread. Because Invoke is synchronous,
                        // the error text set inside the lambda is visible to the check that
                        // follows.
                        Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            const string s = "Yes|No|OK|Cancel|OKCancel|YesNo|YesNoCancel";
                            // The button pattern is not anchored, so any text containing one of
                            // the names passes. A value such as "OKAY" passes the check, matches
                            // no case below, and keeps the YesNo default.
                            if (new Regex(s).Match(buttonString).Success)
                            {
                                UserInput.MessageBoxButton buttonOption = UserInput.MessageBoxButton.YesNo;
                                switch (buttonString)
                                {
                                    case "Yes":
                                        buttonOption = UserInput.MessageBoxButton.Yes;
                                        break;
                                    case "No":
                                        buttonOption = UserInput.MessageBoxButton.No;
                                        break;
                                    case "OK":
                                        buttonOption = UserInput.MessageBoxButton.OK;
                                        break;
                                    case "Cancel":
                                        buttonOption = UserInput.MessageBoxButton.Cancel;
                                        break;
                                    case "OKCancel":
                                        buttonOption = UserInput.MessageBoxButton.OKCancel;
                                        break;
                                    case "YesNo":
                                        buttonOption = UserInput.MessageBoxButton.YesNo;
                                        break;
                                    case "YesNoCancel":
                                        buttonOption = UserInput.MessageBoxButton.YesNoCancel;
                                        break;
                                }
                                UserInput.MessageBoxResult defaultResultOption = UserInput.MessageBoxResult.None;
                                // Unknown or empty default-result and image names fall back to
                                // None.
                                switch (defaultResultString)
                                {
                                    case "Yes":
                                        defaultResultOption = UserInput.MessageBoxResult.Yes;
                                        break;
                                    case "No":
                                        defaultResultOption = UserInput.MessageBoxResult.No;
                                        break;
                                    case "OK":
                                        defaultResultOption = UserInput.MessageBoxResult.OK;
                                        break;
                                    case "None":
                                        defaultResultOption = UserInput.MessageBoxResult.None;
                                        break;
                                    case "Cancel":
                                        defaultResultOption = UserInput.MessageBoxResult.Cancel;
                                        break;
                                    default:
                                        defaultResultOption = UserInput.MessageBoxResult.None;
                                        break;
                                }
                                UserInput.MessageBoxImage imageOption = UserInput.MessageBoxImage.None;
                                switch (imageString)
                                {
                                    case "Error":
                                        imageOption = UserInput.MessageBoxImage.Error;
                                        break;
                                    case "Stop":
                                        imageOption = UserInput.MessageBoxImage.Stop;
                                        break;
                                    case "Hand":
                                        imageOption = UserInput.MessageBoxImage.Hand;
                                        break;
                                    case "Information":
                                        imageOption = UserInput.MessageBoxImage.Information;
                                        break;
                                    case "Asterisk":
                                        imageOption = UserInput.MessageBoxImage.Asterisk;
                                        break;
                                    case "None":
                                        imageOption = UserInput.MessageBoxImage.None;
                                        break;
                                    case "Question":
                                        imageOption = UserInput.MessageBoxImage.Question;
                                        break;
                                    case "Exclamation":
                                        imageOption = UserInput.MessageBoxImage.Exclamation;
                                        break;
                                    case "Warning":
                                        imageOption = UserInput.MessageBoxImage.Warning;
                                        break;
                                    default:
                                        imageOption = UserInput.MessageBoxImage.None;
                                        break;
                                }
                                // The check box is removed only when the instruction has neither
                                // options nor a target variable.
                                bool delCheckbox = string.IsNullOrEmpty(optionsString) && string.IsNullOrEmpty(variable);
                                UserInput.MessageBoxMessage boxDI = new UserInput.MessageBoxMessage(vm.Size, content, title, defaultResultOption, delCheckbox, buttonOption);
                                boxDI.image.Source = UserInput.MessageBoxMessage.ConvertBitmapToBitmapSource(imageOption.Icon());
                                if (!string.IsNullOrEmpty(optionsString))
                                {
                                    // Each semicolon-separated entry becomes one option in the
                                    // box.
                                    string[] options = optionsString.Split(';');
                                    if (options.Length >= 0)
                                    {
                                        foreach (string option in options)
                                        {
                                            boxDI.AddOption(option);
                                        }
                                    }
                                }
                                boxDI.Owner = Application.Current.MainWindow;
                                // The chosen button is stored under the fixed names
                                // messageboxresult and messageboxviewcheckbox. When a variable is
                                // given, it is also stored under that name and under name +
                                // ".checkbox", with the check box state in lowercase.
                                UpdateVariableMap("lastwindowdialogresult", boxDI.ShowDialog().Value.ToString());
                                UpdateVariableMap("messageboxresult", Enum.GetName(typeof(UserInput.MessageBoxResult), boxDI.boxResult));
                                UpdateVariableMap("messageboxviewcheckbox", boxDI.viewChecked.ToString().ToLower());
                                if (!string.IsNullOrEmpty(variable))
                                {
                                    UpdateVariableMap(variable, Enum.GetName(typeof(UserInput.MessageBoxResult), boxDI.boxResult));
                                    UpdateVariableMap(variable + ".checkbox", boxDI.viewChecked.ToString().ToLower());
                                }
                            }
                            else
                            {
                                // Only an unsupported button value sets the error text. After
                                // Invoke returns, that error ends the run when a reporter exists.
                                error = "Unsopported argument for Buttons ( " + s + " )";
                            }
                        }));

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionCustomMessageBox)
                    {
                        VMMiniTerm vm = this;
                        InstructionCustomMessageBox mbc = inst as InstructionCustomMessageBox;

                        string title = ReplaceVariableKeyByVariableValue(mbc.Title, false);
                        string text = ReplaceVariableKeyByVariableValue(mbc.Text, false);
                        string buttonLeft = ReplaceVariableKeyByVariableValue(mbc.ButtonLeft, false);
                        string buttonMiddle = ReplaceVariableKeyByVariableValue(mbc.ButtonMiddle, false);
                        string buttonRight = ReplaceVariableKeyByVariableValue(mbc.ButtonRight, false);
                        string variable = ReplaceVariableKeyByVariableValue(mbc.Variable, false);

                        string error = "";
                        Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            // The three texts label the left, middle and right buttons. Without a
                            // target variable, the result goes to the fixed variable
                            // msgboxcresult.
                            UserInput.CustomMessageBox boxDI = new UserInput.CustomMessageBox(vm.Size, text, buttonLeft, buttonMiddle, buttonRight);
                            boxDI.Owner = Application.Current.MainWindow;
                            UpdateVariableMap("lastwindowdialogresult", boxDI.ShowDialog().Value.ToString());

                            if (!string.IsNullOrEmpty(variable))
                            {
                                UpdateVariableMap(variable, boxDI.result.ToString());
                            }
                            else
                            {
                                UpdateVariableMap("msgboxcresult", boxDI.result.ToString());
                            }
                        }));

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionPdfWrite)
                    {
                        VMMiniTerm vm = this;
                        InstructionPdfWrite ft = inst as InstructionPdfWrite;

                        string file = ReplaceVariableKeyByVariableValue(ft.File, false);

                        string error = "";
                        // Both conversion steps run on the UI thread with a fresh converter each.
                        // The source file is first turned into XAML, and the XAML is then turned
                        // into PDF bytes.
                        Application.Current.Dispatcher.Invoke(new Action(
                        () =>
                        {
                            DocumentConverter.Converter converter = new DocumentConverter.Converter(vm.AppDispatcher, vm.ProgressLogValue.AppendAndAdvanceLine);
                            string xaml = converter.Convert(file, DocumentConverter.Format.Xaml);

                            converter = new DocumentConverter.Converter(vm.AppDispatcher, vm.ProgressLogValue.AppendAndAdvanceLine);
                            byte[] pdf = converter.Convert(xaml, DocumentConverter.Format.Xaml, DocumentConverter.Format.Pdf);
                            // The PDF is written next to the source with its extension changed;
                            // report.docx gives report.pdf and overwrites any existing file of
                            // that name.
                            File.WriteAllBytes(Path.ChangeExtension(file, "pdf"), pdf);
                        }));

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionOpenUrl)
                    {
                        InstructionOpenUrl opurl = inst as InstructionOpenUrl;

                        string url = ReplaceVariableKeyByVariableValue(opurl.Url, false);

                        string error = "";

                        // The resolved address is passed straight to Process.Start. A failure to
                        // start throws into the outer catch, which ends the run.
                        System.Diagnostics.Process.Start(url);

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionRunExecutable)
                    {
                        InstructionRunExecutable runex = inst as InstructionRunExecutable;

                        string path = ReplaceVariableKeyByVariableValue(runex.ExecutablePath, false);
                        string arguments = ReplaceVariableKeyByVariableValue(runex.Arguments, false);
                        string workingDirectory = ReplaceVariableKeyByVariableValue(runex.WorkingDirectory, false);
                        string hidden = ReplaceVariableKeyByVariableValue(runex.Hidden, false);

                        string error = "";

                        // The executable is started and not waited for, so the script continues at
                        // once. Arguments and working directory are set only when they are not
                        // empty.
                        System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(path);
                        if (!string.IsNullOrEmpty(arguments))
                        {
                            info.Arguments = arguments;
                        }
                        if (!string.IsNullOrEmpty(workingDirectory))
                        {
                            info.WorkingDirectory = workingDirectory;
                        }
                        // Hidden sets UseShellExecute to false together with CreateNoWindow, so
                        // the process starts without the shell and without a console window.
                        if (IsTrue(hidden))
                        {
                            info.UseShellExecute = false;
                            info.CreateNoWindow = true;
                        }
                        System.Diagnostics.Process.Start(info);

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;

                    }
                    else if (inst is InstructionBackgroundRead)
                    {
                        InstructionBackgroundRead bc = inst as InstructionBackgroundRead;

                        string alias = ReplaceVariableKeyByVariableValue(bc.Alias, false);
                        string stop = ReplaceVariableKeyByVariableValue(bc.Stop, false);
                        string file = ReplaceVariableKeyByVariableValue(bc.File, false);
                        string channels = ReplaceVariableKeyByVariableValue(bc.Channels, false);
                        string intervalInSecs = ReplaceVariableKeyByVariableValue(bc.IntervalInSecs, false);

                        string error = "";
                        // An empty alias makes this instruction do nothing. Otherwise a worker is
                        // created on first use of an alias and reused on every later use in the
                        // run.
                        if (!string.IsNullOrEmpty(alias))
                        {
                            if (!_backgroundReaders.ContainsKey(alias))
                                _backgroundReaders.Add(alias, new BackgroundWorker { WorkerSupportsCancellation = true });

                            BackgroundWorker backgroundWorker = _backgroundReaders.FirstOrDefault(v => string.Compare(v.Key, alias) == 0).Value;
                            if (IsTrue(stop))
                            {
                                // CancelAsync only requests cancellation; the running read must
                                // notice the request and stop by itself.
                                backgroundWorker.CancelAsync();
                            }
                            else
                            {
                                Dictionary<string, ushort> channelsConverted = bc.ConvertChannels(channels);

                                // The handlers are added each time a start is requested for the
                                // alias and removed again when that run completes, so only the
                                // current handlers run when that worker starts.
                                DoWorkEventHandler doWork =
                                (BackgroundContext, BackgroundArgs) =>
                                {
                                    Dictionary<string, Gecko.Lib.communication.IPDevice> devices = new Dictionary<string, Gecko.Lib.communication.IPDevice>();
                                    // The read uses the COM settings from the controller and gets
                                    // the worker's event arguments, the interval and the file as
                                    // resolved at start time.
                                    EldeTra.MVVM.Instruments._Shared.MiniTerm.Background.ReadFromInstrument(Controller.Instance.Settings.Instruments.COM, BackgroundArgs, intervalInSecs, file);
                                };
                                RunWorkerCompletedEventHandler completed = null;
                                completed =
                                (BackgroundContext, BackgroundArgs) =>
                                {
                                    // The completion handler detaches both handlers before looking
                                    // at the result, so the next start of this alias attaches a
                                    // fresh pair.
                                    backgroundWorker.DoWork -= doWork;
                                    backgroundWorker.RunWorkerCompleted -= completed;
                                    if (BackgroundArgs.Error != null)  // if an exception occurred during DoWork,
                                    {
                                        progress.Report(new ReportInfoBase(BackgroundArgs.Error.ToString()));
                                    }
                                };
                                backgroundWorker.DoWork += doWork;
                                backgroundWorker.RunWorkerCompleted += completed;
                                try
                                {
                                    // RunWorkerAsync throws while the worker is still busy. The
                                    // handlers just added are then removed and the exception is
                                    // rethrown to the outer catch, which ends the run.
                                    backgroundWorker.RunWorkerAsync();
                                }
                                catch
                                {
                                    backgroundWorker.DoWork -= doWork;
                                    backgroundWorker.RunWorkerCompleted -= completed;
                                    throw;
                                }
                            }
                        }

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }

                        counter++;
                        continue;
                    }
                    else if (inst is InstructionIfThenElse)
                    {
                        string expression = (inst as InstructionIfThenElse).Expression;
                        string regexpattern = (inst as InstructionIfThenElse).RegexPattern;
                        string regexvalue = (inst as InstructionIfThenElse).RegexValue;
                        string containsGroup = (inst as InstructionIfThenElse).ContainsGroup;
                        string containsMember = (inst as InstructionIfThenElse).ContainsMember;
                        string actionTrue = (inst as InstructionIfThenElse).ActionTrue;
                        string actionFalse = (inst as InstructionIfThenElse).ActionFalse;
                        string actionException = (inst as InstructionIfThenElse).ActionException;
                        expression = ReplaceVariableKeyByVariableValue(expression, false);
                        regexpattern = ReplaceVariableKeyByVariableValue(regexpattern, false);
                        regexvalue = ReplaceVariableKeyByVariableValue(regexvalue, false);
                        containsGroup = ReplaceVariableKeyByVariableValue(containsGroup, false);
                        containsMember = ReplaceVariableKeyByVariableValue(containsMember, false);
                        actionTrue = ReplaceVariableKeyByVariableValue(actionTrue, false);
                        actionFalse = ReplaceVariableKeyByVariableValue(actionFalse, false);
                        actionException = ReplaceVariableKeyByVariableValue(actionException, false);

                        string error = "";

                        // counter is advanced before the test, so with no matching action the run
                        // goes on with the next instruction, and a Goto starts from the
                        // incremented value.
                        counter++;
                        try
                        {
                            bool test = false;
                            // Only one test is used, in this order: expression, then regex, then
                            // group membership. With none of them given, the test is false.
                            if (!string.IsNullOrEmpty(expression))
                            {
                                DataTable table = new DataTable();
                                // The computed result must print as "True" or "False". "5 > 3"
                                // gives True, while a numeric result such as "2+2" makes
                                // bool.Parse throw, which selects the exception action.
                                test = bool.Parse(table.Compute(expression, string.Empty).ToString());
                            }
                            else if (!string.IsNullOrEmpty(regexpattern) &&
                                    !string.IsNullOrEmpty(regexvalue))
                            {
                                Regex re = new Regex(regexpattern);
                                // The pattern is not anchored, so a match anywhere in the value
                                // counts.
                                test = re.Match(regexvalue).Success;
                            }
                            else if (!string.IsNullOrEmpty(containsGroup) &&
                                    !string.IsNullOrEmpty(containsMember))
                            {
                                // The test passes when some stored set-variable instruction has
                                // exactly this group and name. With no match, FirstOrDefault
                                // returns a pair whose key is null.
                                var variable = _extendedVariableMap.FirstOrDefault(v => (string.Compare(v.Value.Group, containsGroup) == 0) && (string.Compare(v.Value.Name, containsMember) == 0));
                                test = variable.Key != null;
                            }

                            if (test)
                            {
                                if (!string.IsNullOrEmpty(actionTrue))
                                {
                                    Goto(script.Instructions, actionTrue, ref counter, ref noInfiniteLooping);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(actionFalse))
                                {
                                    Goto(script.Instructions, actionFalse, ref counter, ref noInfiniteLooping);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            // Any exception in the test selects the exception label. Without one,
                            // execution continues at the next instruction.
                            if (!string.IsNullOrEmpty(actionException))
                            {
                                Goto(script.Instructions, actionException, ref counter, ref noInfiniteLooping);
                            }
                        }
                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }
                        continue;
                    }
                    else if (inst is InstructionSwitch)
                    {
                        string value = (inst as InstructionSwitch).Value;
                        string cases = (inst as InstructionSwitch).Cases;
                        value = ReplaceVariableKeyByVariableValue(value, false);
                        cases = ReplaceVariableKeyByVariableValue(cases, false);
                        List<Tuple<string, string, string>> mccases = new List<Tuple<string, string, string>>();
                        // Cases are written as {mode;condition;action}. The lazy groups stop at
                        // the first ';' and the first '}', so a condition cannot contain ';' and
                        // an action cannot contain '}'. "{expr;5>3;L1}{regex;^ab;L2}" yields two
                        // cases.
                        Regex re = new Regex(@"\s*{\s*(?<mode>.*?)\s*;\s*(?<condition>.*?)\s*;\s*(?<action>.*?)\s*}\s*");
                        MatchCollection mas = re.Matches(cases);
                        if (mas != null && mas.Count > 0)
                        {
                            foreach (Match ma in mas)
                            {
                                mccases.Add(new Tuple<string, string, string>(ma.Groups[1].Value, ma.Groups[2].Value, ma.Groups[3].Value));
                            }
                        }

                        string error = "";

                        // As in ifthenelse, counter is advanced first, so when no case fires the
                        // run continues with the next instruction.
                        counter++;
                        try
                        {
                            foreach (var _case in mccases)
                            {
                                try
                                {
                                    // The mode name is compared in lowercase. expr evaluates the
                                    // condition as a DataTable expression. regex matches the
                                    // condition against the switch value and requires that value
                                    // to be non-empty. Any other mode never fires.
                                    string expression = (string.Compare(_case.Item1.ToLower(), "expr") == 0) ? _case.Item2 : "";
                                    string regexpattern = (string.Compare(_case.Item1.ToLower(), "regex") == 0) ? _case.Item2 : "";
                                    string action = _case.Item3;
                                    bool test = false;
                                    if (!string.IsNullOrEmpty(expression))
                                    {
                                        DataTable table = new DataTable();
                                        test = bool.Parse(table.Compute(expression, string.Empty).ToString());
                                    }
                                    else if (!string.IsNullOrEmpty(regexpattern) &&
                                            !string.IsNullOrEmpty(value))
                                    {
                                        Regex rex = new Regex(regexpattern);
                                        test = rex.Match(value).Success;
                                    }

                                    // The first case that is true and has an action jumps, and the
                                    // remaining cases are not tested. A case that throws is
                                    // skipped silently.
                                    if (test && !string.IsNullOrEmpty(action))
                                    {
                                        Goto(script.Instructions, action, ref counter, ref noInfiniteLooping);
                                        break;
                                    }
                                }
                                catch (System.Exception)
                                {
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }

                        if (progress != null && !string.IsNullOrEmpty(error))
                        {
                            if (progress != null)
                            {
                                progress.Report(new ReportInfoBase(error));
                            }
                            success = false;
                            break;
                        }
                        continue;
                    }

                    // Command instructions and instruction types that no branch handles reach this
                    // shared increment; the other branches use continue and advance counter
                    // themselves.
                    counter++;
                }
                catch (System.Exception e)
                {
                    // Exceptions from any instruction end up here. The message shows only the
                    // exception text, and the run ends with success false.
                    MessageBox.Show("Exception occurred!" + Environment.NewLine + e.Message,
                                    "MiniTerm: Script",
                                          MessageBoxButton.OK, MessageBoxImage.Hand);
                    success = false;
                    break;
                }
            }
            // This runs after the loop however it ended, whether it reached the end, was stopped,
            // or broke out on an error.
            RS232CloseAll();

            return success;
        }
    }
}
