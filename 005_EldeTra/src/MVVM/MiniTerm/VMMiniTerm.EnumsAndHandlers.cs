/*
 * Declares the public enums of the MiniTerm view model, grouped per instruction kind, and the
 * helpers that run dialogs, PDF export and background logging. The message box helpers turn
 * parameter strings into WPF message box settings and store the chosen result in a variable
 * through UpdateVariableMap. The background reader works inside a BackgroundWorker keyed by alias.
 * It first asks each port for its serial number to build a header, then appends one timestamped,
 * semicolon-separated row per interval until cancellation. The completion handler then drops the
 * worker from _backgroundReaders.
 */
#region packages
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using FlowDocumentConverter;
using Gecko.Lib;
using EldeTra.DataView;
#endregion

namespace EldeTra.MVVM.MiniTerm
{
    public partial class VMMiniTerm : ObservableClass
    {
        #region public enums
        /// <summary>
        /// Members are numbered from 0 in declaration order, so reordering or inserting members
        /// changes the number of every member after them.
        /// </summary>
        public enum RS232E
        {
            Alias,
            ComPort,
            BaudRate,
            DataBits,
            StopBits,
            ReadTimeout,
            WriteTimeout
        }

        public enum DirectoryExistsE
        {
            DirectoryPath,
            CopyToPath,
            MoveToPath,
            Create,
            DeleteIfExistent,
            CreateIfNotExistent,
            Variable,
            ActionTrue,
            ActionFalse
        }

        public enum FileExistsE
        {
            FilePath,
            CopyToPath,
            MoveToPath,
            DeleteIfExistent,
            Variable,
            ActionTrue,
            ActionFalse
        }

        public enum FileWriteE
        {
            FilePath,
            Content,
            Append
        }

        public enum PdfWriteE
        {
            File
        }

        public enum WaitE
        {
            MSecs,
            Secs,
            Mins,
            Hours,
            TimeElapsedInSec,
            ActionSkipped,
            ActionFinished
        }

        public enum SetVariableE
        {
            Name,
            Value,
            Label,
            Group,
            SubGroup,
            Default,
            Description,
            Extension,
            Readonly,
            Control,
            ValueOptions,
            PersistencyPath,
            Preset,
            Const
        }

        public enum EchoE
        {
            FilePath,
            Content,
            Debug,
            Decoration,
            Foreground,
            Fontweight,
            Fontsize,
            Fontfamily,
            Fontstyle,
            SpaceSizeBefore,
            SpaceSizeAfter,
            Preset,
            Script,
            ScriptVersion,
            Components,
            TestName,
            TestID,
            TestDescription,
            UUT,
            ExpectedResult,
            TestResult,
            TestStatus,
            TestConditions,
            TestTimeStamp,
            TestDuration,
            TestDurationUnit,
            Tester,
            Remarks
        }

        public enum IfThenElseE
        {
            Expression,
            RegexPattern,
            RegexValue,
            ContainsGroup,
            ContainsMember,
            ActionTrue,
            ActionFalse,
            ActionException
        }

        public enum StopWatchE
        {
            Variable
        }

        public enum SwitchE
        {
            Value,
            Cases
        }

        public enum WriteAndReadE
        {
            Alias,
            Data,
            TxTermination,
            RxTermination,
            Variable
        }

        public enum SendE
        {
            Alias,
            Data
        }

        public enum BackgroundReadE
        {
            Alias,
            Stop,
            File,
            Channels,
            IntervalInSecs
        }

        public enum RunExecutableE
        {
            ExecutablePath,
            Arguments,
            WorkingDirectory,
            Hidden
        }

        public enum OpenUrlE
        {
            Url
        }
        #endregion public enums

        #region Helpers

        private void HandleUserInput(string title, string group, string showCollapseExpand, string showUnSelect)
        {
            // The dialog is modal, so the calling code waits until it closes. Both flags are read
            // from strings through IsTrue.
            new VMiniTermUserInput(this, title, group, IsTrue(showCollapseExpand), IsTrue(showUnSelect)).ShowDialog();
        }

        private void HandleMessageBox(string buttonString, string imageString, string defaultResultString,
            string optionsString, string content, string title, string variable)
        {
            // These defaults apply when a string is empty or does not convert: OK button, asterisk
            // icon, OK as the default result, and no options.
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage image = MessageBoxImage.Asterisk;
            MessageBoxResult defaultResult = MessageBoxResult.OK;
            MessageBoxOptions options = MessageBoxOptions.None;

            if (!string.IsNullOrEmpty(buttonString))
            {
                var temp = InstructionMessageBox.ToButton(buttonString);
                // Only a converted value above zero replaces the default. A string that maps to a
                // zero member, such as MessageBoxImage.None, keeps the default.
                if (temp > 0)
                {
                    button = temp;
                }
            }
            if (!string.IsNullOrEmpty(imageString))
            {
                var temp = InstructionMessageBox.ToImage(imageString);
                if (temp > 0)
                {
                    image = temp;
                }
            }
            if (!string.IsNullOrEmpty(defaultResultString))
            {
                var temp = InstructionMessageBox.ToResult(defaultResultString);
                if (temp > 0)
                {
                    defaultResult = temp;
                }
            }
            if (!string.IsNullOrEmpty(optionsString))
            {
                var temp = InstructionMessageBox.ToOptions(optionsString);
                if (temp > 0)
                {
                    options = temp;
                }
            }

            var result = MessageBox.Show(content, title, button, image, defaultResult, options);

            // The result is stored by its enum name, for example "Yes" or "Cancel", and only when
            // a variable name is given.
            if (!string.IsNullOrEmpty(variable))
            {
                UpdateVariableMap(variable, result.ToString());
            }
        }

        private void HandleCustomMessageBox(string text, string buttonLeft, string buttonMiddle, string buttonRight,
            string variable)
        {
            VMCustomMessageBox model = new VMCustomMessageBox(this);
            model.Model.Setup(text, buttonLeft, buttonMiddle, buttonRight);
            new VCustomMessageBox(model).ShowDialog();
            // A null Result leaves the variable untouched.
            var result = model.Result;
            if (result != null && !string.IsNullOrEmpty(variable))
            {
                UpdateVariableMap(variable, result.ToString());
            }
        }

        private void HandlePDFExport(string file)
        {
            // Deleting the old file first means the new PDF never keeps trailing bytes from a
            // longer earlier file.
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            using (var docStream =
                    new FileStream(file, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
            {
                // Page settings are applied to the document returned by CloneContent rather than
                // to ResponseText.
                var doc = CloneContent(ResponseText);
                doc.PagePadding = new Thickness(50);
                doc.ColumnGap = 0;
                // Converts A4 millimetres into 96-per-inch device-independent units: 210 × 96 /
                // 25.4 ≈ 793.7 wide and 297 × 96 / 25.4 ≈ 1122.5 high.
                doc.PageWidth = 210.0 * 96.0 / 25.4;
                doc.PageHeight = 297.0 * 96.0 / 25.4;
                // Column width is taken from ResponseText's own page width and padding.
                doc.ColumnWidth = ResponseText.PageWidth -
                    ResponseText.PagePadding.Left -
                    ResponseText.PagePadding.Right;

                var data = PdfConverter.ConvertDoc(doc);
                docStream.Write(data, 0, data.Length);
            }
        }

        private bool IsBackgroundReader(KeyValuePair<string, BackgroundWorker> reader, string alias)
        {
            // Exact, case-sensitive comparison of the dictionary key with the alias.
            return reader.Key == alias;
        }

        private void HandleBackgroundReadCompleted(string alias, RunWorkerCompletedEventArgs argsCompl)
        {
            // The entry is removed only when the run ended without an error. After a failure it
            // stays in _backgroundReaders under its alias.
            if (argsCompl.Error == null)
            {
                _backgroundReaders.Remove(alias);
            }
        }

        private void HandleBackgroundRead(KeyValuePair<string, BackgroundWorker> worker,
            Dictionary<string, List<InstructionBackgroundRead.Channel>> channelsConverted, string file,
            string intervalInSecs)
        {
            // Build header
            Dictionary<string, string> sn = new Dictionary<string, string>();
            // Asks each distinct alias once for its serial number, holding the port lock for this
            // owner during the exchange. An empty reply falls back to the alias. An alias with no
            // port gets no entry, and its header column then shows the alias.
            foreach (var channel in channelsConverted)
            {
                foreach (var sub in channel.Value)
                {
                    if (!sn.ContainsKey(sub.Alias))
                    {
                        var sp = GetSerialPort(sub.Alias);
                        if (sp != null)
                        {
                            sp.Lock(GetOwner());
                            var result = sp.WriteAndRead("sn?", "\r\n", "\r\n", 3);
                            sp.Unlock(GetOwner());
                            if (!string.IsNullOrEmpty(result))
                            {
                                sn.Add(sub.Alias, result);
                            }
                            else
                            {
                                sn.Add(sub.Alias, sub.Alias);
                            }
                        }
                    }
                }
            }
            var header = "";
            // When the file already has content, two line breaks separate this run's header from
            // the earlier log.
            if (File.Exists(file) && !string.IsNullOrEmpty(File.ReadAllText(file)))
            {
                header += Environment.NewLine;
                header += Environment.NewLine;
            }
            header += "TimeStamp";
            foreach (var channel in channelsConverted)
            {
                foreach (var sub in channel.Value)
                {
                    // Each column is named by serial number (or alias) plus channel label. For
                    // example, a port answering X gives the column ";X Label".
                    header += ";" + (sn.ContainsKey(sub.Alias) ? sn[sub.Alias] : sub.Alias) + " " + sub.Label;
                }
            }
            // One line break ends the header, so all groups share one line, as in each data row.
            header += Environment.NewLine;
            File.AppendAllText(file, header);

            // Infinite Loop
            var isRunning = true;
            var nextRun = DateTime.Now;
            double sleep;
            // An interval that does not parse as a number in the current culture falls back to one
            // second.
            if (!double.TryParse(intervalInSecs, out sleep))
            {
                sleep = 1;
            }
            // The loop ends only through cancellation, which is checked after each row and after
            // each wait step.
            while (isRunning)
            {
                // time stamp
                var content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                // query all channels
                var atLeastOneChannel = false;
                // Values follow the same nested order as the header, so each value lines up under
                // its column. A channel with no port still adds an empty field.
                foreach (var channel in channelsConverted)
                {
                    foreach (var sub in channel.Value)
                    {
                        // query value
                        string value = "";
                        var sp = GetSerialPort(sub.Alias.ToLower());
                        if (sp != null)
                        {
                            sp.Lock(GetOwner());
                            value = sp.WriteAndRead(sub.Code);
                            if (!string.IsNullOrEmpty(value))
                            {
                                atLeastOneChannel = true;
                            }

                            // format value
                            double v;
                            // Only channels whose Format is exactly "double" and whose reply
                            // parses are reformatted. All other replies are written as received.
                            if (string.Compare(sub.Format, "double") == 0 && double.TryParse(value, out v))
                            {
                                value = v.FormatDouble(8).ToString();
                            }

                            sp.Unlock(GetOwner());
                        }
                        content += ";" + value;
                    }
                }
                content += Environment.NewLine;
                // A row is written only if at least one channel gave non-empty text, so a cycle in
                // which no channel answers adds no line.
                if (atLeastOneChannel)
                {
                    File.AppendAllText(file, content);
                }

                if (worker.Value.CancellationPending)
                {
                    break;
                }

                // i want to stop as soon as backgroundreader should stop, but still want to wait for the specified period
                var now = DateTime.Now;
                // nextRun is the start of this cycle plus the interval, so the wait covers only
                // the time left after querying. If the queries took longer than the interval,
                // there is no wait.
                nextRun = nextRun.AddSeconds(sleep);

                if (nextRun >= now)
                {
                    // Sleeps in 500 ms steps so cancellation is noticed within half a second. The
                    // wait rounds up to whole steps: 1,200 ms left gives three sleeps, or 1,500
                    // ms.
                    int increment = 500;
                    var remainingMs = (nextRun - now).TotalMilliseconds;
                    while (remainingMs > 0)
                    {
                        Thread.Sleep(increment);
                        remainingMs -= increment;
                        if (worker.Value.CancellationPending)
                        {
                            return;
                        }
                    }
                }
                // Restarting the schedule from the current time means a late or rounded-up cycle
                // does not shorten the next one.
                nextRun = DateTime.Now;
            }
        }

        #endregion
    }
}
