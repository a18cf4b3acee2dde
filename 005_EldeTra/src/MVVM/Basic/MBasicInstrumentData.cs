/*
 * Holds one instrument's latest readings in SI units, keyed by channel key, and converts them on
 * read or write to each channel's machine or user unit through the physics unit manager. Once a
 * full set of readings has been written, DataSetComplete fills in the registered calculated
 * values, stamps the current dictionary, clones it into a ring-buffer history and raises
 * NewValues. Averages and standard deviations are computed over snapshots taken from that history,
 * picked by a time window, a sample count or an explicit time range. Values at or below -900 act
 * as error markers: -999 for a missing key, -993 for a failed calculation. The log row builder
 * writes these as a configured error text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using Gecko.Lib;

using EldeTra.Core;
using EldeTra.Data;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Settings;

using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;

using NLog;

namespace EldeTra.MVVM.Basic
{
    public class MBasicInstrumentData : ObservableClass, IBasicInstrumentData
    {
        /// <summary>
        /// Supplies the communication objects behind Company, Label and Serial; those properties
        /// dereference it without a null check, so Owner must be set before they are used.
        /// </summary>
        private MBasicInstrumentReader _owner;
        /// <summary>
        /// Current data set in SI units, locked for single reads and writes; it keeps only the
        /// latest value per key, and DataSetComplete clones it into history after each complete
        /// set.
        /// </summary>
        private ValueDictionary valueDictionary;
        /// <summary>
        /// Ring buffer of timestamped snapshots, sized in the constructor, from which every average
        /// and standard deviation is computed.
        /// </summary>
        private RingBufferValueDictionary history;

        /// <summary>
        /// Set once dummy history has been injected, so the debug dummy data is added on the first
        /// DataSetComplete only.
        /// </summary>
        private bool _dummyDataRead = false;

        /// <summary>
        /// Result of an average or standard deviation. The defaults (-999, zero samples, oldest at
        /// MaxValue, newest at MinValue) remain when no data or an error left them unset, so any
        /// real timestamp counts as both older and newer than them.
        /// </summary>
        public class StatisticResult
        {
            public double Value { get; set; } = -999.0;
            public int NumOfSamples { get; set; } = 0;
            public System.DateTime OldestRecord { get; set; } = System.DateTime.MaxValue; // Default to most recent.
            public System.DateTime NewestRecord { get; set; } = System.DateTime.MinValue; // Default to past.
        }

        public MBasicInstrumentReader Owner
        {
            get
            {
                return _owner;
            }

            set
            {
                _owner = value;
            }
        }

        /// <summary>
        /// Company, Label and Serial read and write straight through to the owner's communication
        /// objects and raise PropertyChanged only on set.
        /// </summary>
        public string Company
        {
            get
            {
                return _owner.ConcreteComm.Communication.Company;
            }

            set
            {
                _owner.ConcreteComm.Communication.Company = value;
                RaisePropertyChanged(nameof(Company));
            }
        }

        public string Label
        {
            get
            {
                return _owner.ConcreteComm.LabelExt;
            }

            set
            {
                _owner.ConcreteComm.LabelExt = value;
                RaisePropertyChanged(nameof(Label));
            }
        }

        public string Serial
        {
            get
            {
                return _owner.ConcreteComm.Serial;
            }

            set
            {
                _owner.ConcreteComm.Serial = value;
                RaisePropertyChanged(nameof(Serial));
            }
        }

        public RingBufferValueDictionary History
        {
            get
            {
                return history;
            }

            set
            {

            }
        }

        public List<MBasicInstrumentCalculatedValue> CalculatedValues
        {
            get
            {
                return calculatedValues;
            }
        }

        /// <summary>
        /// Maps each key to its machine and user units, enabled flag and description; a key with no
        /// channel gets the default unit and is logged under its own key.
        /// </summary>
        public MBasicInstrumentChannels Channels = new MBasicInstrumentChannels();
        public enum UnitMode
        {
            Unknown,        // 0
            UnitMachine,    // 1
            UnitUser,       // 2
        }
        /// <summary>
        /// Evaluated in list order by DataSetComplete, each result stored under the entry's Key.
        /// </summary>
        private List<MBasicInstrumentCalculatedValue> calculatedValues = new List<MBasicInstrumentCalculatedValue>();
        public MBasicInstrumentData()
        {
            valueDictionary = new ValueDictionary();
            // History capacity is read once here from the workflow measurement settings.
            int n = Controller.Instance.FeatureSet.WorkflowSettings.Measurement.NumOfDataPoints;
            history = new RingBufferValueDictionary(n);    // Define maximum number of entries stored here.
        }

        public void AddCalculatedValue(MBasicInstrumentCalculatedValue calcValue)
        {
            calculatedValues.Add(calcValue);
        }

        /// <summary>
        /// Removes the last entry whose Key matches, so earlier duplicates stay; when nothing
        /// matches, null is passed to Remove, which finds nothing unless a null entry was added.
        /// </summary>
        internal void RemoveCalculatedValue(string key)
        {
            MBasicInstrumentCalculatedValue toRemove = null;
            foreach (MBasicInstrumentCalculatedValue calcValue in calculatedValues)
            {
                if (calcValue.Key == key)
                    toRemove = calcValue;
            }
            calculatedValues.Remove(toRemove);
        }
        #region Getter and Setter
        /// <summary>
        /// Returns the stored SI value unconverted, or -999 for a null, empty or unknown key; the
        /// lock keeps the lookup consistent with concurrent setters.
        /// </summary>
        public double GetValueInUnitSI(string key)
        {
            if (string.IsNullOrEmpty(key))
                return -999;

            lock (valueDictionary)
            {
                if (valueDictionary.ContainsKey(key))
                {
                    return valueDictionary[key];
                }
                else
                {
                    return -999;
                }
            }
        }
        public double GetValueInUnitMachine(string key)
        {
            double val = GetValueInUnitSI(key);
            return GetValueFromSI(key, UnitMode.UnitMachine, val);
        }

        /// <summary>
        /// Returns double value from data dictionary converted into UserUnit.
        /// </summary>
        /// <param name="key">Measurement parameter key</param>
        /// <returns>Value converted into UserUnit</returns>
        public double GetValueInUnitUser(string key)
        {
            double val = GetValueInUnitSI(key);
            return GetValueFromSI(key, UnitMode.UnitUser, val);
        }

        /// <summary>
        /// Converts double value from SI unit to the specified unit mode (UnitMachine or UnitUser).
        /// </summary>
        /// <param name="key">Measurement parameter key</param>
        /// <param name="unitMode">UnitMachine or UnitUser</param>
        /// <param name="value">Value in SI unit</param>
        /// <returns>Value converted into specified unit</returns>
        private double GetValueFromSI(string key, UnitMode unitMode, double value)
        {
            // An unknown key yields default(UnitE) from GetUnit, and FromSI then converts with
            // that default unit.
            Physics.UnitE unit = GetUnit(key, unitMode);
            return Physics.UnitMan.Instance.FromSI(value, unit);
        }


        /// <summary>
        /// Stores a value that is already in SI; any exception from the dictionary is written to
        /// the console and reported as false instead of thrown.
        /// </summary>
        public bool SetValueInUnitSI(string key, double value)
        {
            try
            {
                lock (valueDictionary)
                {
                    valueDictionary[key] = value;
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: SetValueInUnitSI with key " + key);
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses with the en-US culture, so "12.5" reads as 12.5 whatever the current culture; a
        /// null string converts to 0, and an unparsable one sends errorVal through
        /// SetValueInUnitSI.
        /// </summary>
        public bool SetValueInUnitMachine(string key, string value, double errorVal = -999)
        {
            // Error value shall not be converted like regular value so we return a suppositional error value.
            double d = errorVal;
            try
            {
                d = Convert.ToDouble(value, CultureInfo.CreateSpecificCulture("en-US"));
            }
            catch { return SetValueInUnitSI(key, errorVal); }

            return SetValue(key, d, UnitMode.UnitMachine);
        }

        public bool SetValueInUnitMachine(string key, double value)
        {
            return SetValue(key, value, UnitMode.UnitMachine);
        }

        public bool SetValueInUnitUser(string key, double value)
        {
            return SetValue(key, value, UnitMode.UnitUser);
        }

        /// <summary>
        /// Shared logic to convert and set value depending on which unit mode (Machine or User).
        /// </summary>
        /// <param name="key">Measurement parameter key</param>
        /// <param name="value">Value in the unit of the given unit mode</param>
        /// <returns>true if no errors occurred</returns>
        private bool SetValue(string key, double value, UnitMode unitMode)
        {
            try
            {
                lock (valueDictionary)
                {
                    Physics.UnitE unit = GetUnit(key, unitMode);
                    valueDictionary[key] = Physics.UnitMan.Instance.ToSI(value, unit);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Discards the oldest-record timestamp; unitTestNow lets tests fix the reference time, and
        /// its default value means DateTime.Now.
        /// </summary>
        public double[] GetDataHistoryRange(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int numberOfValues, DateTime unitTestNow = default)
        {
            DateTime dummy;
            return GetDataHistoryRange(key, mode, numberOfValues, out dummy, unitTestNow);
        }
        /// <summary>
        /// Turns the averaging mode into history limits. Time modes keep maxSamples unlimited and
        /// set oldest to now minus the window, e.g. Use5Minutes at 12:00 gives 11:55.
        /// UseNumOfSamples instead caps the count at numberOfValues with no time limit, and any
        /// other mode leaves both open, taking the whole history.
        /// </summary>
        private double[] GetDataHistoryRange(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int numberOfValues, out DateTime oldestRecord,  DateTime unitTestNow = default)
        {
            DateTime now = unitTestNow == default ? DateTime.Now : unitTestNow;
            double[] res = null;

            int maxSamples = int.MaxValue;
            DateTime oldest = DateTime.MinValue;

            switch (mode)
            {
                case MSettingsData.CommonParameters.AverageStddevModeE.Use1Minute:
                    oldest = now.AddMinutes(-1);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes:
                    oldest = now.AddMinutes(-5);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.Use10Minutes:
                    oldest = now.AddMinutes(-10);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.Use15Minutes:
                    oldest = now.AddMinutes(-15);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.Use30Minutes:
                    oldest = now.AddMinutes(-30);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes:
                    oldest = now.AddMinutes(-60);
                    break;

                case MSettingsData.CommonParameters.AverageStddevModeE.UseNumOfSamples:
                    maxSamples = numberOfValues;
                    break;
            }

            ValueDictionary[] arr = null;
            arr = history.GetRange(maxSamples, oldest);
            res = new double[arr.Length];

            // res has the same length as arr, so the index offset is zero and slot i takes
            // snapshot i; a snapshot without the key leaves its slot at 0.0.
            for (int i = 0; i < res.Length; i++)
            {
                if (arr[arr.Length - (res.Length) + i].ContainsKey(key))
                {
                    res[i] = arr[arr.Length - (res.Length) + i][key];
                }
            }
            // Takes the last snapshot's timestamp as the oldest record; an empty range reports
            // DateTime.MaxValue, matching StatisticResult's default.
            oldestRecord = arr.Length == 0 ? DateTime.MaxValue : arr.Last<ValueDictionary>().TimeStamp;

            return res;
        }

        public double[] GetDataHistoryRange(string key, DateTime oldest, DateTime newest)
        {
            DateTime dummy, dummy2;
            return GetDataHistoryRange(key, oldest, newest, out dummy, out dummy2);
        }
        /// <summary>
        /// Same extraction for an explicit time range, also taking the first snapshot's timestamp
        /// as the newest record; with no snapshots, oldest is MaxValue and newest MinValue.
        /// </summary>
        private double[] GetDataHistoryRange(string key, DateTime oldest, DateTime newest, out DateTime oldestRecord, out DateTime newestRecord)
        {
            double[] res = null;
            ValueDictionary[] arr = null;
            arr = history.GetRange(oldest, newest);
            res = new double[arr.Length];

            for (int i = 0; i < res.Length; i++)
            {
                if (arr[arr.Length - (res.Length) + i].ContainsKey(key))
                {
                    res[i] = arr[arr.Length - (res.Length) + i][key];
                }
            }
            oldestRecord = arr.Length == 0 ? DateTime.MaxValue : arr.Last<ValueDictionary>().TimeStamp;
            newestRecord = arr.Length == 0 ? DateTime.MinValue : arr.First<ValueDictionary>().TimeStamp;

            return res;
        }

        /// <summary>
        /// Averages the history range in SI. On any exception the console gets a message and the
        /// fresh StatisticResult is returned, since the mean is the last step that can throw, so
        /// callers see -999 and zero samples.
        /// </summary>
        public StatisticResult GetValueAVGInUnitSI(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int numberOfValues, DateTime unitTestNow = default)
        {
            StatisticResult statisticResult = new StatisticResult();
            try
            {
                DateTime oldestRecord;
                System.Double[] vals = GetDataHistoryRange(key, mode, numberOfValues, out oldestRecord, unitTestNow);
                statisticResult.Value = MathAndNumbers.ArithmeticMean(vals);
                statisticResult.NumOfSamples = vals.Length;
                statisticResult.OldestRecord = oldestRecord;
            }
            catch (System.Exception)
            {
                System.Console.WriteLine("GetValueAVGInUnitSI failed Key: " + key);
            }
            return statisticResult;
        }

        /// <summary>
        /// Like the mode overload, but also fills NewestRecord from the range.
        /// </summary>
        public StatisticResult GetValueAVGInUnitSI(string key, DateTime oldest, DateTime newest)
        {
            StatisticResult statisticResult = new StatisticResult();
            try
            {
                DateTime oldestRecord, newestRecord;
                System.Double[] vals = GetDataHistoryRange(key, oldest, newest, out oldestRecord, out newestRecord);
                statisticResult.Value = MathAndNumbers.ArithmeticMean(vals);
                statisticResult.NumOfSamples = vals.Length;
                statisticResult.OldestRecord = oldestRecord;
                statisticResult.NewestRecord = newestRecord;
            }
            catch (System.Exception)
            {
                System.Console.WriteLine("GetValueAVGInUnitSI failed Key: " + key);
            }
            return statisticResult;
        }
        /// <summary>
        /// Converts only the averaged Value; sample count and record timestamps come unchanged from
        /// the SI result, and the other machine and user average overloads follow the same pattern.
        /// </summary>
        public StatisticResult GetValueAVGInUnitMachine(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int sampleSize)
        {
            StatisticResult res = GetValueAVGInUnitSI(key, mode, sampleSize);
            res.Value = GetValueFromSI(key, UnitMode.UnitMachine, res.Value);
            return res;
        }
        public StatisticResult GetValueAVGInUnitMachine(string key, DateTime oldest, DateTime newest)
        {
            StatisticResult res = GetValueAVGInUnitSI(key, oldest, newest);
            res.Value = GetValueFromSI(key, UnitMode.UnitMachine, res.Value);
            return res;
        }

        /// <summary>
        /// Returns the average value in user unit of data in dictionary for given timespan.
        /// </summary>
        /// <param name="key">Measurement parameter key</param>
        /// <param name="mode">How to calculate averaging</param>
        /// <param name="sampleSize">Number of samples used when mode is UseNumOfSamples</param>
        /// <returns>Average value in user unit</returns>
        public StatisticResult GetValueAVGInUnitUser(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int sampleSize)
        {
            StatisticResult res = GetValueAVGInUnitSI(key, mode, sampleSize);
            res.Value = GetValueFromSI(key, UnitMode.UnitUser, res.Value);
            return res;
        }
        public StatisticResult GetValueAVGInUnitUser(string key, DateTime oldest, DateTime newest)
        {
            StatisticResult res = GetValueAVGInUnitSI(key, oldest, newest);
            res.Value = GetValueFromSI(key, UnitMode.UnitUser, res.Value);
            return res;
        }

        /// <summary>
        /// Has no try/catch, so errors from the range or the calculation reach the caller;
        /// OldestRecord and NewestRecord keep their defaults, and the reference time is
        /// DateTime.Now.
        /// </summary>
        public StatisticResult GetValueStdDevInUnitSI(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int numberOfValues)
        {
            double[] vals = GetDataHistoryRange(key, mode, numberOfValues);
            return new StatisticResult() { Value = MathAndNumbers.StandardDeviation(vals), NumOfSamples = vals.Length };
        }
        public StatisticResult GetValueStdDevInUnitSI(string key, DateTime oldest, DateTime newest)
        {
            double[] vals = GetDataHistoryRange(key, oldest, newest);
            return new StatisticResult() { Value = MathAndNumbers.StandardDeviation(vals), NumOfSamples = vals.Length };
        }
        /// <summary>
        /// Converts a spread (difference) from SI unit, so a unit offset does not apply.
        /// </summary>
        private double GetSpreadFromSI(string key, UnitMode unitMode, double spread)
        {
            // Subtracting the converted zero removes any offset: if a unit converted as x -
            // 273.15, a spread of 2 would give |-271.15 - (-273.15)| = 2 rather than -271.15, and
            // Math.Abs keeps the spread non-negative.
            return Math.Abs(GetValueFromSI(key, unitMode, spread) - GetValueFromSI(key, unitMode, 0.0));
        }
        /// <summary>
        /// Standard deviation is converted as a spread, so a unit offset does not apply.
        /// </summary>
        public StatisticResult GetValueStdDevInUnitMachine(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int sampleSize)
        {
            StatisticResult res = GetValueStdDevInUnitSI(key, mode, sampleSize);
            res.Value = GetSpreadFromSI(key, UnitMode.UnitMachine, res.Value);
            return res;
        }
        public StatisticResult GetValueStdDevInUnitMachine(string key, DateTime oldest, DateTime newest)
        {
            StatisticResult res = GetValueStdDevInUnitSI(key, oldest, newest);
            res.Value = GetSpreadFromSI(key, UnitMode.UnitMachine, res.Value);
            return res;
        }
        public StatisticResult GetValueStdDevInUnitUser(string key, MSettingsData.CommonParameters.AverageStddevModeE mode, int sampleSize)
        {
            StatisticResult res = GetValueStdDevInUnitSI(key, mode, sampleSize);
            res.Value = GetSpreadFromSI(key, UnitMode.UnitUser, res.Value);
            return res;
        }

        public StatisticResult GetValueStdDevInUnitUser(string key, DateTime oldest, DateTime newest)
        {
            StatisticResult res = GetValueStdDevInUnitSI(key, oldest, newest);
            res.Value = GetSpreadFromSI(key, UnitMode.UnitUser, res.Value);
            return res;
        }

        /// <summary>
        /// Fills one display line in user units: current value, average with its sample count and
        /// oldest timestamp, standard deviation and unit; average and deviation query the history
        /// separately with the same mode and sample limit.
        /// </summary>
        public void UpdateReadValuesSingleLine(ReadValuesSingleLine rv, MSettingsData.CommonParameters.AverageStddevModeE mode, int maxNumOfSamples)
        {
            rv.Actual = GetValueInUnitUser(rv.Key);

            var statisticResult = GetValueAVGInUnitUser(rv.Key, mode, maxNumOfSamples);
            rv.Avg = statisticResult.Value;
            rv.NumOfUsedSamplesForAvgAndStddev = statisticResult.NumOfSamples;
            rv.OldestRecord = statisticResult.OldestRecord;

            rv.Stddev = GetValueStdDevInUnitUser(rv.Key, mode, maxNumOfSamples).Value;
            rv.Unit = GetUnitUser(rv.Key);
        }

        public string GetStringUnitMachine(string key)
        {
            return GetString(key, UnitMode.UnitMachine);
        }

        public string GetStringUnitUser(string key)
        {
            return GetString(key, UnitMode.UnitUser);
        }

        private string GetString(string key, UnitMode unitMode)
        {
            Physics.UnitE unit = GetUnit(key, unitMode);
            return Physics.UnitMan.Instance.GetUnitString(unit);
        }

        /// <summary>
        /// Unknown keys and UnitMode.Unknown fall through to default(UnitE). In user mode, the
        /// channel's stored user unit and its category go to GetAssignedUserUnit, and that result
        /// replaces the stored unit.
        /// </summary>
        private Physics.UnitE GetUnit(string key, UnitMode unitMode)
        {
            MBasicInstrumentChannel channel = Channels.FirstOrDefault(c => c.Key == key);
            if (channel != null)
            {
                if (unitMode == UnitMode.UnitMachine)
                {
                    return channel.UnitMachine;
                }
                else if (unitMode == UnitMode.UnitUser)
                {
                    return Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.UnitMan.Instance.GetCategory(channel.UnitUser), channel.UnitUser);
                }
            }
            return default(Physics.UnitE);
        }
        public Physics.UnitE GetUnitUser(string key)
        {
            return GetUnit(key, UnitMode.UnitUser);
        }
        public Physics.UnitE GetUnitMachine(string key)
        {
            return GetUnit(key, UnitMode.UnitMachine);
        }

        /// <summary>
        /// Alle Fühler mit der selben unitCategory haben jetzt auch die selbe unit.
        /// </summary>
        public void SetUserUnit(Physics.UnitE unit)
        {
            // The category is compared with GetCategory on each channel's current user unit, so
            // channels whose unit lies in another category keep it.
            Physics.CategoryE cat = Physics.UnitMan.Instance.GetCategory(unit);

            foreach (MBasicInstrumentChannel channel in Channels)
            {
                Physics.CategoryE chCategory = Physics.UnitMan.Instance.GetCategory(channel.UnitUser);
                if (cat == chCategory)
                {
                    channel.UnitUser = unit;
                }
            }
        }
        #endregion
        /// <summary>
        /// Call only after all channel values of a cycle are written, because the snapshot captures
        /// the dictionary as it stands.
        /// </summary>
        public void DataSetComplete()
        {
            // Calculated values run before the snapshot, so their results land in the same history
            // entry as the measured values; one that throws stores -993, which the log row treats
            // as an error because it is below -900.
            foreach (MBasicInstrumentCalculatedValue calcValue in calculatedValues)
            {
                try
                {
                    SetValueInUnitSI(calcValue.Key, calcValue.GetCalculatedValue());
                }
                catch (System.Exception)
                {
                    SetValueInUnitSI(calcValue.Key, -993);
                }
            }

            // The timestamp is set before cloning so the snapshot carries it; a clone goes into
            // history because valueDictionary stays live and is overwritten in the next cycle.
            valueDictionary.TimeStamp = DateTime.Now;
            history.Add((ValueDictionary)valueDictionary.Clone());

            // Dummy history is added at most once, after the first real snapshot and only when the
            // debug setting is enabled, built from a clone of the current values.
            if ( _dummyDataRead == false )
            {
                if ( Controller.Instance.FeatureSet.DebugSettings.HistoryDummyData.Enable )
                {
                    FeatureSettings.Debug.DbgHistoryDummyData dummyData = Controller.Instance.FeatureSet.DebugSettings.HistoryDummyData;

                    history.AddDummyData(dummyData.NumOfValues, dummyData.ReadIntervalInS,  (ValueDictionary)valueDictionary.Clone(),
                                         RingBufferValueDictionary.CurveTypeE.Sinus, 360, 100, 0, 10);
                    _dummyDataRead = true;
                }
            }

            Console.WriteLine("inform listeners");
            // Subscribers run synchronously on this thread, after history already holds the new
            // snapshot.
            OnNewValues();
        }

        public delegate void NewValuesEventHandler(object sender, EventArgs args);

        public event NewValuesEventHandler NewValues;

        public void OnNewValues()
        {
            if (NewValues != null)
            {
                NewValues(this, new EventArgs());
            }
        }
        /// <summary>
        /// Prüft, ob das Ergebnis Dictionary alle angeschlossenen Kanäle enthält.
        /// </summary>
        public bool ValidateValueDictionary()
        {
            // Compares counts only, not keys; the logging debug flag accepts any non-empty
            // dictionary whatever its size.
            return
                (valueDictionary.Count > 0) && ((valueDictionary.Count == Channels.Count) || Controller.Instance.FeatureSet.DebugSettings.Logging.WriteLogEvenIfValueDictionaryIsIncomplete);
        }

        /// <summary>
        /// Prüft, ob alle angeschlossenen Kanäle im Ergebnis Dictionary vorhanden sind.
        /// In missingChannels werden die Channel zurückgegeben, die es noch nicht gibt.
        /// </summary>
        /// <param name="missingChannels"></param>
        public bool ValidateValueDictionary(ref List<string> missingChannels)
        {
            // missingChannels is replaced only when the check fails; on success the caller's list
            // is left as it was.
            bool res = (valueDictionary.Count > 0) && ((valueDictionary.Count == Channels.Count) || Controller.Instance.FeatureSet.DebugSettings.Logging.WriteLogEvenIfValueDictionaryIsIncomplete);

            if (!res)
                missingChannels = GetMissingChannels();

            return res;
        }

        private List<string> GetMissingChannels()
        {
            // With more values than channels it lists value keys that have no channel; with fewer
            // it lists channel keys without a value; equal counts give an empty list even if the
            // keys differ. E.g. values A, B, X with channels A, B yields [X].
            List<string> missingChannels = new List<string>();

            // der mehr
            if (valueDictionary.Count > Channels.Count)
            {
                foreach (KeyValuePair<string, double> value in valueDictionary)
                {
                    if (!Channels.Select(s => s.Key).Contains(value.Key))
                        missingChannels.Add(value.Key);
                }
            }
            // der fehlt
            else if (valueDictionary.Count < Channels.Count)
            {
                foreach (MBasicInstrumentChannel channel in Channels)
                {
                    if (!valueDictionary.Select(s => s.Key).Contains(channel.Key))
                        missingChannels.Add(channel.Key);
                }
            }
            return missingChannels;
        }
        /// <summary>
        /// Builds one semicolon-separated header and value row under the lock, skipping disabled
        /// channels. Keys without a channel are described by the key itself, and a non-empty sn
        /// prefixes each header entry, e.g. sn "S1" with description "Temp" gives "S1 Temp".
        /// Per-entry exceptions are swallowed and the method returns true regardless.
        /// </summary>
        public bool GetDataHeaderAndValues(string sn, out string header, out string values)
        {
            header = "";
            values = "";
            lock (valueDictionary)
            {
                try
                {
                    foreach (KeyValuePair<string, double> value in valueDictionary)
                    {
                        try
                        {
                            string desc = value.Key;
                            MBasicInstrumentChannel channel = Channels.FirstOrDefault(c => !String.IsNullOrEmpty(c.Key) && string.Compare(value.Key, c.Key) == 0);
                            if (channel != null)
                            {
                                // Zeigt der Kanal im Dictionary an?
                                if (!channel.IsEnabled)
                                    continue;

                                desc = channel.Description;
                            }
                            if (header != "") header += ";";
                            header += ((sn == "") ? "" : sn + " ") + desc;
                            if (values != "") values += ";";
                            // Values at or below -900 are written as the configured error text,
                            // unless that text is "default" in any letter case; then they are
                            // formatted like ordinary numbers.
                            if ( ( value.Value <= -900 ) && ( string.Compare(Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue, "default", true) != 0 ) )
                            {
                                values += Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogErrorValue;
                            }
                            else if (Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogUseSignificantDigits == true)
                            {
                                values += MathAndNumbers.FormatDouble(value.Value, Controller.Instance.FeatureSet.ExtendedSettings.Logging.DataLogNumOfSignificantDigits);
                            }
                            else
                            {
                                // Four decimals in the current culture's format, e.g. 1.5 becomes
                                // 1.5000.
                                values += value.Value.ToString("f4");
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
