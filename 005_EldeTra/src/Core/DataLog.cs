/*
 * Builds report lines from the instruments in a shared dictionary and keeps a fixed-capacity ring
 * buffer of timestamped value sets. DataLog owns a LogFileWriter and passes it, the instrument
 * dictionary and its MReport to a DataLogScheduler, while a DataReportScheduler gets the
 * dictionary and the DataLog itself. The Set, Setup and Update methods forward intervals and the
 * log path to these schedulers. AddToReport walks every enabled channel and asks each instrument
 * for an average and a standard deviation, either over a fixed sample mode or over an explicit
 * time window. It then appends one semicolon-separated line and its header through the writer.
 * RingBufferValueDictionary keeps entries between a tail (oldest) and a head (newest) index,
 * overwrites the oldest entry when full, and answers newest-first queries that assume timestamps
 * rise from tail to head.
 */
using System;
using NLog;
using UserControls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EldeTra.Data;
using EldeTra.Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;
using EldeTra.instruments;
using System.Windows;
using UserControls.Report;

namespace EldeTra.Core
{
    /// <summary>
    /// Settings are read from Controller.Instance and MGeckoSettings.Instance on every call, so a
    /// changed format, mode or path applies to the next report without rebuilding this object.
    /// </summary>
    class DataLog : IDataReport
    {
        /// <summary>
        /// Averages or deviations at or below this value are written as the configured
        /// DataLogErrorValue text, unless that setting is "default" in any letter case, in which
        /// case the number itself is written.
        /// </summary>
        private const double VALUE_ERROR_INDICATOR = -900;
        /// <summary>
        /// Drives periodic log writing; its IntervalInSec also sizes the duration column of
        /// AddToAutoReport.
        /// </summary>
        private DataLogScheduler _scheduler;
        /// <summary>
        /// Drives periodic reports; HasReportParameterChanged compares only its interval.
        /// </summary>
        private DataReportScheduler _reportScheduler;
        /// <summary>
        /// Instruments whose channels supply the report columns; the column order follows this
        /// dictionary's enumeration order.
        /// </summary>
        private Dictionary<UniqueKey, MBasicInstrumentData> _basicInstrumentDatas;
        /// <summary>
        /// AddToReport uses this for the newest record in window mode, where the stamp must name
        /// that record rather than the current time.
        /// </summary>
        public string GetTimeStamp(DateTime dt)
        {
            return dt.ToString(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogTimeStampFormat);
        }
        /// <summary>
        /// Human readable time stamp used in Log and ReportFile
        /// </summary>
        public string TimeStampNow
        {
            get
            {
                // Local time, with the format read from settings on each access.
                return DateTime.Now.ToString(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogTimeStampFormat);
            }
        }
        /// <summary>
        /// Elapsed time since app has been started in MilliSeconds (helps to identify laging application) used in Log and ReportFile
        /// </summary>
        public string ElapsedTimeSinceAppStart
        {
            get
            {
                // Process.StartTime is local time like DateTime.Now; the double is formatted with
                // the current culture, so its decimal separator follows the machine settings.
                return (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds.ToString();
            }
        }
        /// <summary>
        /// Its Comments collection goes to the log scheduler at construction and is written with
        /// each manual report; it is cleared only after a successful report whose confirmation
        /// dialog is shown.
        /// </summary>
        public MReport Report { get; set; } = new MReport();

        public string LogFileText { get; set; } = "";

        /// <summary>
        /// The same writer object is handed to the log scheduler, so path changes made here reach
        /// the writer the scheduler holds.
        /// </summary>
        private LogFileWriter _logFileWriter = new LogFileWriter();
       
        /// <summary>
        /// The same dictionary is stored here and handed to both schedulers; the report scheduler
        /// also receives this object as its IDataReport.
        /// </summary>
        public DataLog(Dictionary<UniqueKey, MBasicInstrumentData> basicInstrumentDatas)
        {
            _basicInstrumentDatas = basicInstrumentDatas;
            // Report and _logFileWriter are set by their initializers before this body runs, so
            // the scheduler receives live instances.
            _scheduler = new DataLogScheduler(_logFileWriter, basicInstrumentDatas, Report);
            _reportScheduler = new DataReportScheduler(basicInstrumentDatas, this);
        }

        public void SetLogInterval(int intervalInSec)
        {
            _scheduler.SetInterval(intervalInSec, true);
        }

        public void SetLogPath(string logPath)
        {
            // A null or empty path leaves the writer's current path as it is.
            if (!string.IsNullOrEmpty(logPath))
            {
                _logFileWriter.InitPath(logPath);
            }
        }

        public string GetLogPath()
        {
            return _logFileWriter.LogPath;
        }

        public void SetReportInterval(int reportIntervalInSec)
        {
            _reportScheduler.SetInterval(reportIntervalInSec, true);
        }

        /// <summary>
        /// The defaults pass -1 as the interval and null as the path; SetLogPath ignores the null
        /// path, while the interval reaches the scheduler unchanged.
        /// </summary>
        public void Setup(int intervalInSec = -1, string logPath = null)
        {
            SetLogPath(logPath);
            SetLogInterval(intervalInSec);
        }

        public void SetupReport(int reportIntervalInSec = -1)
        {
            SetReportInterval(reportIntervalInSec);
        }

        /// <summary>
        /// Stops both schedulers, whereas Pause and PauseReport each reach only one.
        /// </summary>
        public void Shutdown()
        {
            _scheduler.Shutdown();
            _reportScheduler.Shutdown();
        }

        public void Pause()
        {
            _scheduler.Pause();
        }
        public void PauseReport()
        {
            _reportScheduler.Pause();
        }

        /// <summary>
        /// Reapplies both settings when either differs; because SetLogPath ignores null or empty, a
        /// null path that differs from the current one only reapplies the interval.
        /// </summary>
        public void UpdateIfParameterHasChanged(int intervalSeconds, string logPath)
        {
            if (HasLogParameterChanged(intervalSeconds, logPath))
            {
                Setup(intervalSeconds, logPath);
            }
        }

        public void UpdateIfReportParameterHasChanged(int intervalSeconds)
        {
            if (HasReportParameterChanged(intervalSeconds))
            {
                SetupReport(intervalSeconds);
            }
        }

        private bool HasLogParameterChanged(int intervalSeconds, string logPath)
        {
            // String != compares ordinally and case-sensitively, so a path that differs only in
            // letter case counts as a change.
            return intervalSeconds != _scheduler.IntervalInSec ||
                    logPath != _logFileWriter.LogPath;
        }

        private bool HasReportParameterChanged(int intervalSeconds)
        {
            return intervalSeconds != _reportScheduler.IntervalInSec;
        }


        /// <summary>
        /// Logs current instrument value to log and report file.
        /// </summary>
        public bool AddToReport()
        {
            // Resolves to the (string, bool) overload: no comment, no time window and no
            // confirmation dialog.
            return AddToReport(null, true);
        }

        /// <summary>
        /// Logs current instrument value to log and report file.
        /// </summary>
        /// <param name="comment">Additional comment to add to the report file.</param>
        /// <param name="suppressConfirmDialog">If false, a message dialog <see cref="System.Windows.MessageBox"/> to confirm sucess of the operation will be displayed</param>
        public bool AddToReport(string comment, bool suppressConfirmDialog, out string header, out string line)
        {
            // Passes no time window, so the fixed sample mode from settings applies.
            return AddToReport(out header, out line, comment, null, null, suppressConfirmDialog);
        }

        /// <summary>
        /// Logs current instrument value to log and report file.
        /// </summary>
        /// <param name="comment">Additional comment to add to the report file.</param>
        /// <param name="suppressConfirmDialog">If false, a message dialog <see cref="System.Windows.MessageBox"/> to confirm sucess of the operation will be displayed</param>
        public bool AddToReport(string comment, bool suppressConfirmDialog)
        {
            // Forwards with min and max null, so the fixed sample mode applies.
            return AddToReport(comment, null, null, suppressConfirmDialog);
        }

        /// <summary>
        /// Logs current instrument value to log and report file.
        /// </summary>
        /// <param name="comment">Additional comment to add to the report file.</param>
        /// <param name="min">Timestamp of the oldest record</param>
        /// <param name="max">Timestamp of the newest record</param>
        /// <param name="suppressConfirmDialog">If false, a message dialog <see cref="System.Windows.MessageBox"/> to confirm sucess of the operation will be displayed</param>
        public bool AddToReport(string comment, DateTime? min = null, DateTime? max = null, bool suppressConfirmDialog = false)
        {
            string header, line;
            // The header and line that the full overload produces are discarded here.
            return AddToReport(out header, out line, comment, min, max, suppressConfirmDialog);
        }

        /// <summary>
        /// Logs current instrument value to log and report file.
        /// </summary>
        /// <param name="comment">Additional comment to add to the report file.</param>
        /// <param name="min">Timestamp of the oldest record</param>
        /// <param name="max">Timestamp of the newest record</param>
        /// <param name="suppressConfirmDialog">If false, a message dialog <see cref="System.Windows.MessageBox"/> to confirm sucess of the operation will be displayed</param>
        public bool AddToReport(out string header, out string line, string comment = null, DateTime? min = null, DateTime? max = null, bool suppressConfirmDialog = false)
        {
            // Any non-null comment, even an empty one, goes to the log scheduler; only a non-empty
            // one reaches the report line and the comment file below.
            if (comment != null)
            {
                // Add to log file
                _scheduler.AddLogFileText(comment);
            }
            int size = MGeckoSettings.Instance.MSettingsData.Common.Size;
            // Window mode needs both bounds; if only one is given, it is ignored and the fixed
            // mode from settings applies.
            var overrideWithCustomSettings = min != null && max != null;
            string channelsHeader = "";
            string valuesString = "";
            // Smallest sample count over every average and deviation query; it stays int.MaxValue,
            // and is written so, when no enabled channel exists.
            int minSize = int.MaxValue;
            // Latest of the per-channel oldest-sample times, which is the start of the span that
            // every channel covers; oldest samples 20 and 15 minutes ago give a fixed-mode
            // duration of 15 minutes.
            DateTime? oldestRecord = null;
            // These two track the earliest oldest record and the latest newest record over all
            // channels; only window mode uses them, for the duration, the mode text and the
            // timestamp.
            var oldestAll = DateTime.MaxValue;
            var newestAll = DateTime.MinValue;
            foreach (var basicInstrument in _basicInstrumentDatas)
            {
                var serial = basicInstrument.Value.Serial;
                var b = basicInstrument.Value;
                foreach (var channel in b.Channels)
                {
                    // A disabled channel adds neither header columns nor values, so the header and
                    // the line stay aligned.
                    if (channel.IsEnabled == false)
                    {
                        continue;
                    }
                    // Two columns per channel, average then deviation, each named by serial and
                    // channel description.
                    channelsHeader = channelsHeader
                            + serial + " "
                            + b.Channels.FirstOrDefault(c => c.Key == channel.Key).Description
                            + " Avg;"
                            + serial + " "
                            + b.Channels.FirstOrDefault(c => c.Key == channel.Key).Description
                            + " StDev;";
                    MBasicInstrumentData.StatisticResult avg;
                    if (overrideWithCustomSettings)
                    {
                        // Window mode: the instrument averages the samples between min and max and
                        // reports the oldest and newest record it used.
                        avg = b.GetValueAVGInUnitUser(channel.Key, min.Value, max.Value);
                        oldestAll = oldestAll > avg.OldestRecord ? avg.OldestRecord : oldestAll;
                        newestAll = newestAll < avg.NewestRecord ? avg.NewestRecord : newestAll;
                    }
                    else
                    {
                        // Fixed mode: the window comes from AverageStddevMode, with Size passed
                        // alongside.
                        avg = b.GetValueAVGInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, size);
                    }

                    if(avg.NumOfSamples < minSize)
                    {
                        minSize = avg.NumOfSamples;
                    }
                    // A result whose OldestRecord is DateTime.MaxValue does not move oldestRecord;
                    // otherwise the later time is kept.
                    if(avg.OldestRecord != DateTime.MaxValue)
                    {
                        if (oldestRecord == null || avg.OldestRecord > oldestRecord)
                        {
                            oldestRecord = avg.OldestRecord;
                        }
                    }

                    // For example, with DataLogErrorValue set to text other than "default", an
                    // average of -950 is written as that text; with "default" it is written as
                    // -950.
                    if (avg.Value <= VALUE_ERROR_INDICATOR && string.Compare(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue, "default", true) != 0)
                    {
                        valuesString = valuesString
                                + Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue
                                + ";";
                    }
                    else
                    {
                        valuesString = valuesString
                                + avg.Value.ToString()
                                + ";";
                    }
                    // Any exception from the deviation query or its bookkeeping writes -999 into
                    // the deviation column only; the average is already appended, so the line
                    // keeps two fields per channel.
                    try
                    {
                        MBasicInstrumentData.StatisticResult stdDev = null;
                        if (overrideWithCustomSettings)
                        {
                            stdDev = b.GetValueStdDevInUnitUser(channel.Key, min.Value, max.Value);
                        }
                        else
                        {
                            stdDev = b.GetValueStdDevInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, size);
                        }

                        if (stdDev.NumOfSamples < minSize)
                        {
                            minSize = stdDev.NumOfSamples;
                        }
                        if (stdDev.OldestRecord != DateTime.MaxValue)
                        {
                            if (oldestRecord == null || stdDev.OldestRecord > oldestRecord)
                            {
                                oldestRecord = stdDev.OldestRecord;
                            }
                        }
                        if (stdDev.Value <= VALUE_ERROR_INDICATOR && string.Compare(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue, "default", true) != 0)
                        {
                            valuesString = valuesString
                                    + Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue
                                    + ";";
                        }
                        else
                        {
                            valuesString = valuesString
                                    + stdDev.Value.ToString()
                                    + ";";
                        }
                    }
                    catch (Exception)
                    {
                        //Don't support std dev
                        valuesString = valuesString + "-999" + ";";
                    }
                }
            }

            // The header always ends with a Comment column.
            channelsHeader = channelsHeader
                + "Comment;";

            // The comment also goes to a separate comment file under LogPathExtended, stamped with
            // the window's newest record in window mode or with the current time otherwise.
            if (!string.IsNullOrEmpty(comment))
            {
                valuesString = valuesString
                    + comment
                    + ";";
                _logFileWriter.AppendToCommentFile(MGeckoSettings.Instance.MSettingsData.Common.LogPathExtended, overrideWithCustomSettings ? GetTimeStamp(newestAll) : TimeStampNow, comment);
            }

            header = "Datetime;TimeSinceAppStartInMs;Sample mode;Sample size;Sample duration [min]; "
                + channelsHeader;
            // With no recorded sample the start falls back to DateTime.MinValue, so the fixed-mode
            // duration is then measured from that value.
            oldestRecord = oldestRecord == null ? DateTime.MinValue : oldestRecord;
            // In window mode the mode text, duration and timestamp all come from oldestAll and
            // newestAll; fixed mode uses the settings mode, the current time minus oldestRecord,
            // and the current time.
            var sampleMode = overrideWithCustomSettings ? GetMode(oldestAll, newestAll) : GetMode(MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode);
            var duration = overrideWithCustomSettings ? newestAll - oldestAll : DateTime.Now - (DateTime)oldestRecord;
            var time = overrideWithCustomSettings ? GetTimeStamp(newestAll) : TimeStampNow ;
            // Field order matches the header: time, elapsed ms, mode, smallest sample count,
            // duration in minutes, then the channel values and the optional comment.
            line = $"{time};{ElapsedTimeSinceAppStart};{sampleMode};{minSize};{duration.TotalMinutes};{valuesString}";

            // Pending Report.Comments are passed with the line; the writer's result is returned
            // unchanged.
            bool ret = _logFileWriter.AppendToReportFile(MGeckoSettings.Instance.MSettingsData.Common.LogPathExtended, header, line, Report.Comments);
            // With suppressConfirmDialog true the comments are not cleared, so the next report
            // passes them again.
            if(ret == true && !suppressConfirmDialog)
            {
                Report.Comments.Clear();
                ShowReportConfirmation();
            }
            return ret;
        }

        /// <summary>
        /// The dialog is shown by a method of its own, so AddToReport also runs where WPF is absent
        /// (the tests).
        /// </summary>
        private static void ShowReportConfirmation()
        {
            MessageBox.Show("Successfully added to report.", "Add to report", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// TotalMinutes rounded to a whole number, followed by the seconds component of the span; a
        /// span of 2 min 20 s gives "Manual (2 min 20 sec)".
        /// </summary>
        private string GetMode(DateTime oldest, DateTime newest)
        {
            var span = newest - oldest;
            var min = Math.Round(span.TotalMinutes, 0);
            return $"Manual ({min} min {span.Seconds} sec)";
        }

        /// <summary>
        /// Mode values without a case here give an empty string.
        /// </summary>
        private string GetMode(MSettingsData.CommonParameters.AverageStddevModeE mode)
        {
            var result = "";
            switch (mode)
            {
                case MSettingsData.CommonParameters.AverageStddevModeE.UseNumOfSamples:
                    result = "Fix (NumOfSamples)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use1Minute:
                    result = "Fix (1 min)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes:
                    result = "Fix (5 min)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use10Minutes:
                    result = "Fix (10 min)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use15Minutes:
                    result = "Fix (15 min)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use30Minutes:
                    result = "Fix (30 min)";
                    break;
                case MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes:
                    result = "Fix (60 min)";
                    break;
            }
            return result;
        }

        /// <summary>
        /// Logs current instrument value to auto report file.
        /// </summary>
        public bool AddToAutoReport()
        {
            // Unlike AddToReport, this covers only channels whose key is the ch12temp name,
            // enabled or not. It always uses the fixed sample mode and writes raw values with no
            // error-value substitution or -999 fallback. An exception from a deviation query
            // therefore reaches the caller.
            int size = MGeckoSettings.Instance.MSettingsData.Common.Size;
            // IntervalInSec times Size divided by 60; for example, 5 and 12 give 1.00. The
            // decimal casts keep the division from truncating, and the result is printed with two
            // decimals.
            decimal _DurationInMin = (decimal)_scheduler.IntervalInSec * (decimal)size / 60;
            string header = "Datetime;TimeSinceAppStartInMs;Sample size;Duration [min];";
            string valueStr = TimeStampNow + ";"
                + ElapsedTimeSinceAppStart + ";"
                + size.ToString() + ";"
                + _DurationInMin.ToString("0.00") + ";";
            foreach (var basicInstrument in _basicInstrumentDatas)
            {
                var serial = basicInstrument.Value.Serial;
                var b = basicInstrument.Value;
                foreach (var channel in b.Channels)
                {
                    // Compares against the enum member's name as a string.
                    if (channel.Key == InstrumentT12Key.ch12temp.ToString())
                    {
                        header = header
                                + serial + " "
                                + b.Channels.FirstOrDefault(c => c.Key == channel.Key).Description
                                + " Avg;"
                                + serial + " "
                                + b.Channels.FirstOrDefault(c => c.Key == channel.Key).Description
                                + " StDev;";
                        valueStr = valueStr
                                + b.GetValueAVGInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, size).Value
                                + ";";
                        valueStr = valueStr
                                + b.GetValueStdDevInUnitUser(channel.Key, MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode, size).Value
                                + ";";
                    }
                }
            }
            // Passes "SteadyState.txt" along with the path, header and line, and null where
            // AddToReport passes Report.Comments.
            bool ret = _logFileWriter.AppendToReportFile(MGeckoSettings.Instance.MSettingsData.Common.LogPathExtended, "SteadyState.txt", header, valueStr, null);
            if(ret == true)
            {
                // Success is reported on the console instead of in a dialog.
                Console.WriteLine("Successfully added to auto report");
            }
            return ret;
        }
    }

    /// <summary>
    /// Fixed-capacity circular store: _tailIdx marks the oldest entry and _headIdx the newest, both
    /// are -1 when empty, and a full buffer overwrites its oldest entry on Add.
    /// </summary>
    public class RingBufferValueDictionary
    {
        /// <summary>
        /// Its length is the fixed capacity; slots outside tail..head may still hold old
        /// references.
        /// </summary>
        protected ValueDictionary[] _mBuffer;
        protected int _headIdx;
        protected int _tailIdx;

        public RingBufferValueDictionary(int capacity)
        {
            _mBuffer = new ValueDictionary[capacity];
            _headIdx = _tailIdx = -1;
        }

        /// <summary>
        /// Returns the lengths of the buffer
        /// </summary>
        public int Capacity { get { return _mBuffer.Length; } }

        /// <summary>
        /// Returns the number of elements currently stored in the buffer
        /// </summary>
        public int Count
        {
            get
            {
                if (_headIdx == -1)
                {
                    return 0;
                }
                // Unwrapped: tail 1 and head 3 give 3 entries.
                if (_headIdx > _tailIdx)
                {
                    return _headIdx - _tailIdx + 1;
                }
                // Wrapped, capacity 5: tail 3 and head 1 give 5 - 3 + 1 + 1 = 4 entries, in slots
                // 3, 4, 0 and 1.
                if (_tailIdx > _headIdx)
                {
                    return (_mBuffer.Length - _tailIdx) + _headIdx + 1;
                }
                // Equal indices that are not -1 mean exactly one entry.
                return 1;
            }
        }

        public bool IsEmpty { get { return (_headIdx == -1); } }

        public ValueDictionary this[int index]
        {
            get {
                // Index 0 is the oldest entry; the index is offset by the tail and wrapped once,
                // so with capacity 5 and tail 3, index 2 maps to slot 0.
                if((index >= Count) || (index < 0))
                {
                    throw new ArgumentOutOfRangeException();
                }
                index += _tailIdx;
                if(index >= _mBuffer.Length)
                {
                    index -= _mBuffer.Length;
                }
                return _mBuffer[index];
            }
            set {
                // Only replaces existing entries and never grows the buffer.
                if ((index >= Count) || (index < 0))
                {
                    throw new ArgumentOutOfRangeException();
                }
                index += _tailIdx;
                if (index >= _mBuffer.Length)
                {
                    index -= _mBuffer.Length;
                }
                _mBuffer[index] = value;
            }
        }

        /// <summary>
        /// Clears the buffer
        /// </summary>
        public void Clear()
        {
            // Only resets the indices; the array slots keep their references until overwritten.
            _headIdx = _tailIdx = -1;
        }

        /// <summary>
        /// Advances the head for a new entry; when the head reaches the tail the buffer is full and
        /// the tail moves on, dropping the oldest. With capacity 3 holding A, B, C (tail 0, head
        /// 2), adding D puts the head at 0, moves the tail to 1, and Count stays 3.
        /// </summary>
        private int GetNextIndex()
        {
            if (_headIdx == -1)
            {
                _tailIdx = _headIdx = 0;
            }
            else
            {
                if (++_headIdx == _mBuffer.Length)
                {
                    _headIdx = 0;
                }
                if (_headIdx == _tailIdx)
                {
                    if (++_tailIdx == _mBuffer.Length)
                    {
                        _tailIdx = 0;
                    }
                }
            }
            return _headIdx;
        }

        /// <summary>
        /// Adds an item to the buffer
        /// </summary>
        public void Add(ValueDictionary item)
        {
            _mBuffer[GetNextIndex()] = item;
        }

        public enum CurveTypeE
        {
            Sinus
        }

        public void AddDummyData(int numOfValues, double readIntervalInS, ValueDictionary item,
            CurveTypeE curve = CurveTypeE.Sinus, double freqFactor = 360, double amplitude = 100, double offset = 0, double deltaOffset = 10)
        {
            // The first dummy is stamped numOfValues intervals before item.TimeStamp and each next
            // one an interval later, so the last lands one interval before it; 3 values at 1 s
            // give T-3, T-2 and T-1 s.
            DateTime t = item.TimeStamp.AddSeconds((-1) * numOfValues * readIntervalInS);
            for (int i = 0; i < numOfValues; i++)
            {
                // The clone is used only to enumerate the keys; the values written are computed.
                ValueDictionary temp = (ValueDictionary)item.Clone();
                temp.TimeStamp = t;
                ValueDictionary dummy = new ValueDictionary();
                dummy.TimeStamp = t;
                int j = 0;
                foreach (var kvp in temp)
                {
                    // A sine with a period of freqFactor samples, raised by offset and by
                    // deltaOffset per key position; i 90, freqFactor 360, amplitude 100, key
                    // position 1 and deltaOffset 10 give 100 + 10 = 110.
                    dummy[kvp.Key] = amplitude * Math.Sin(2 * Math.PI * (i % freqFactor) / freqFactor)
                        + offset
                        + (j * deltaOffset);
                    j++;
                }
                // Goes through GetNextIndex like Add, so dummies beyond capacity overwrite the
                // oldest entries.
                _mBuffer[GetNextIndex()] = dummy;
                t = t.AddSeconds(readIntervalInS);
            }
        }

        /// <summary>
        /// Removes and returns an item from the end of the buffer
        /// </summary>
        public ValueDictionary Remove()
        {
            // Takes the oldest entry at the tail; removing the last entry resets both indices to
            // -1.
            if (_tailIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            ValueDictionary ret = _mBuffer[_tailIdx];
            if (_tailIdx == _headIdx)
            {
                _headIdx = _tailIdx = -1;
                return ret;
            }
            if (++_tailIdx == _mBuffer.Length)
            {
                _tailIdx = 0;
            }
            return ret;
        }

        public void RemoveAt(int index)
        {
            int count = Count;
            if ((index >= count) || (index < 0))
            {
                throw new ArgumentOutOfRangeException();
            }
            // Shifts every entry after index one slot toward the tail, wrapping slot numbers, then
            // Pop drops the duplicated newest slot. With capacity 5, slots 3, 4, 0, 1 in use and
            // RemoveAt(1), slot 4 gets slot 0, slot 0 gets slot 1, and the head moves back to 0.
            for (int i = index + _tailIdx; i < _tailIdx + count - 1; i++)
            {
                int a = i;
                int b = i + 1;
                if (a >= _mBuffer.Length) { a -= _mBuffer.Length; }
                if (b >= _mBuffer.Length) { b -= _mBuffer.Length; }
                _mBuffer[a] = _mBuffer[b];
            }
            Pop();
        }

        public void RemoveRange(int index, int count)
        {
            int size = Count;
            if ((index >= size) || (index < 0) || (count < 0) || (count > size))
            {
                throw new ArgumentOutOfRangeException();
            }
            // Each RemoveAt rechecks against the shrinking count, so a range reaching past the end
            // removes the entries up to the end and then throws ArgumentOutOfRangeException.
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }

        /// <summary>
        /// Removes and returns an item from the top of the buffer
        /// </summary>
        public ValueDictionary Pop()
        {
            // Takes the newest entry at the head and moves the head back, wrapping from slot 0 to
            // the last slot.
            if (_tailIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            ValueDictionary ret = _mBuffer[_headIdx];
            if (_tailIdx == _headIdx)
            {
                _headIdx = _tailIdx = -1;
                return ret;
            }
            if (--_headIdx == -1)
            {
                _headIdx = _mBuffer.Length - 1;
            }
            return ret;
        }

        /// <summary>
        /// Returns the item from the top of the buffer
        /// </summary>
        public ValueDictionary Peek()
        {
            if (_headIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            return _mBuffer[_headIdx];
        }

        /// <summary>
        /// Returns a complete list of all buffer values
        /// </summary>
        public ValueDictionary[] GetAll()
        {
            if (_headIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            ValueDictionary[] ret;
            // With the tail at or below the head, the entries sit unwrapped in tail..head, oldest first.
            if (_tailIdx <= _headIdx)
            {
                ret = new ValueDictionary[_headIdx - _tailIdx + 1];
                for (int i = 0; i < ret.Length; i++)
                {
                    ret[i] = _mBuffer[i + _tailIdx];
                }
            }
            else
            {
                // Wrapped: copies the tail to the array end, then slot 0 to the head, keeping the
                // oldest entry first.
                ret = new ValueDictionary[Count];
                int j = 0;
                for (int i = _tailIdx; i < _mBuffer.Length; i++)
                {
                    ret[j] = _mBuffer[i];
                    j++;
                }
                for (int i = 0; i <= _headIdx; i++)
                {
                    ret[j] = _mBuffer[i];
                    j++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a filtered list of buffer values
        /// </summary>
        public ValueDictionary[] GetAll(DateTime notOlderThan)
        {
            // Results are newest first. The walk goes back from the head and stops at the first
            // entry older than notOlderThan, relying on timestamps rising from tail to head.
            List<ValueDictionary> ret = new List<ValueDictionary>();

            if (_headIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            if (_tailIdx <= _headIdx)
            {
                for (int i = _headIdx; i >= _tailIdx; i--)
                {
                    if (_mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
            }
            else
            {
                // Wrapped: slots from the head down to 0 first, then from the array end down to
                // the tail.
                for (int i = _headIdx; i >= 0; i--)
                {
                    if (_mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
                for (int i = _mBuffer.Length - 1; i >= _tailIdx; i--)
                {
                    if (_mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns a filtered list of buffer values
        /// </summary>
        /// <param name="numberOfValues">The number of values to return</param>
        /// <param name="notOlderThan">From this date to now</param>
        public ValueDictionary[] GetRange(int numberOfValues, DateTime notOlderThan)
        {
            List<ValueDictionary> ret = new List<ValueDictionary>();

            if (_headIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            if (_tailIdx <= _headIdx)
            {
                // Unwrapped: numberOfValues is clamped to Count so the walk stays inside
                // tail..head; zero or a negative number yields an empty array.
                if (numberOfValues > Count)
                {
                    numberOfValues = Count;
                }
                for (int i = _headIdx; i > (_headIdx - numberOfValues); i--)
                {
                    if (_mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
            }
            else
            {
                // Wrapped: the collected count limits the walk in place of a clamp, and both
                // segments stop at that count or at the first entry older than notOlderThan.
                for (int i = _headIdx; i >= 0; i--)
                {
                    if (ret.Count >= numberOfValues || _mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
                for (int i = _mBuffer.Length - 1; i >= _tailIdx; i--)
                {
                    if (ret.Count >= numberOfValues || _mBuffer[i].TimeStamp < notOlderThan)
                    {
                        break;
                    }
                    ret.Add(_mBuffer[i]);
                }
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Returns a filtered list of buffer values
        /// </summary>
        /// <param name="oldest">Timestamp of the oldest value to return</param>
        /// <param name="newest">Timestamp of the newest value to return</param>
        public ValueDictionary[] GetRange(DateTime oldest, DateTime newest)
        {
            List<ValueDictionary> ret = new List<ValueDictionary>();

            if (_headIdx == -1)
            {
                throw new InvalidOperationException("buffer is empty.");
            }
            // Newest first: entries newer than newest are skipped and the first entry older than
            // oldest ends the walk; the lower bound is the tail when unwrapped, otherwise slot 0.
            for (int i = _headIdx; i >= (_tailIdx <= _headIdx ? _tailIdx : 0); i--)
            {
                if (_mBuffer[i].TimeStamp >= oldest && _mBuffer[i].TimeStamp <= newest)
                {
                    ret.Add(_mBuffer[i]);
                }
                else if (_mBuffer[i].TimeStamp < oldest)
                {
                    break;
                }
            }
            // The segment from the array end down to the tail is read only when the entries wrap
            // past the array end.
            if(_tailIdx > _headIdx)
            {
                for (int i = _mBuffer.Length - 1; i >= _tailIdx; i--)
                {
                    if (_mBuffer[i].TimeStamp >= oldest && _mBuffer[i].TimeStamp <= newest)
                    {
                        ret.Add(_mBuffer[i]);
                    }
                    else if (_mBuffer[i].TimeStamp < oldest)
                    {
                        break;
                    }
                }
            }
            return ret.ToArray();
        }

    }
}
