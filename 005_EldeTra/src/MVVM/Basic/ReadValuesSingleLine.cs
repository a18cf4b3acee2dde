/*
 * Holds the values shown for one measured channel on a single line and raises a change
 * notification whenever one changes, so bound views refresh. The line holds its key, description,
 * unit, latest reading, mean and standard deviation. Each numeric setter also notifies the
 * formatted-string property derived from it. The sample-count and oldest-record setters also
 * notify the tooltip and the sufficiency flag, because both are computed from those two fields.
 * Formatting digits, the statistics mode and the time limit are read from the shared settings
 * singleton on every get, so nothing is cached here.
 */
using System;
using System.Drawing;
using DRASATIX.WPF.Tools.Physics;
using Gecko.Lib;
using EldeTra.MVVM.Settings;

namespace EldeTra.MVVM.Basic
{
    public class ReadValuesSingleLine : DataView.ObservableClass
    {
        /// <summary>
        /// The text form of a line is its Key alone, so anything that renders the object as text
        /// shows only the key.
        /// </summary>
        public override String ToString()
        {
            return Key;
        }

        private String key;
        public String Key
        {
            get { return key; }
            set
            {
                key = value;
                RaisePropertyChanged("Key");
            }
        }

        private bool filter;
        public bool Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                RaisePropertyChanged("Filter");
            }
        }

        private String description;
        public String Description
        {
            get { return description; }
            set
            {
                description = value;
                RaisePropertyChanged("Description");
            }
        }

        private Physics.UnitE unit;
        public Physics.UnitE Unit
        {
            get { return unit; }
            set
            {
                unit = value;
                RaisePropertyChanged("Unit");
            }
        }

        private double actual;
        public double Actual
        {
            get { return actual; }
            // Notifying ActualString as well as Actual matters because ActualString has no setter
            // of its own and would otherwise keep showing the old number.
            set
            {
                actual = value;
                RaisePropertyChanged("Actual");
                RaisePropertyChanged("ActualString");
            }
        }
        /// <summary>
        /// Formatted on every read with the current significant-digit setting, so a changed setting
        /// appears only after the next Actual notification.
        /// </summary>
        public string ActualString
        {
            get
            {
                return MathAndNumbers.FormatDouble(actual, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual);
            }
        }

        /// <summary>
        /// DateTime.MinValue, which is the default, means no oldest record is known; the tooltip
        /// and HasEnoughSamples both test for that value.
        /// </summary>
        private DateTime _oldestRecord;
        public DateTime OldestRecord
        {
            get { return _oldestRecord; }
            set
            {
                _oldestRecord = value;
                RaisePropertyChanged("OldestRecord");
                RaisePropertyChanged("TooltipNumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("HasEnoughSamples");
            }
        }

        private int _numOfUsedSamplesForAvgAndStddev;
        public int NumOfUsedSamplesForAvgAndStddev
        {
            get { return _numOfUsedSamplesForAvgAndStddev; }
            set
            {
                _numOfUsedSamplesForAvgAndStddev = value;
                RaisePropertyChanged("NumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("TooltipNumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("HasEnoughSamples");
            }
        }

        /// <summary>
        /// The mode text is looked up through the language manager for the configured statistics
        /// mode. The line with the first-sample time appears only when OldestRecord has been set.
        /// </summary>
        public string TooltipNumOfUsedSamplesForAvgAndStddev
        {
            get
            {
                string mode = "-";
                mode = DRASATIX.WPF.Tools.Language.LanguageMan.Instance.GetText(MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode);

                if (OldestRecord > DateTime.MinValue)
                {
                    return "Statistic built over " + _numOfUsedSamplesForAvgAndStddev + " samples\r\nFirst sample at " + OldestRecord.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nSelected mode: " + mode;
                }
                else
                {
                    return "Statistic built over " + _numOfUsedSamplesForAvgAndStddev + " samples\r\nSelected mode: " + mode;
                }
            }
        }

        /// <summary>
        /// Reports whether the statistics cover enough data for the configured mode. The
        /// sample-count mode compares against the configured Size. The minute modes compare elapsed
        /// time against 60 times the minute count. Modes not listed in the switch leave the result
        /// true. The value depends on DateTime.Now, but no notification fires as time passes; only
        /// a setter refreshes it.
        /// </summary>
        public bool HasEnoughSamples
        {
            get
            {
                bool ret = true;
                DateTime now = DateTime.Now;
                TimeSpan span = new TimeSpan();

                // new DateTime() equals DateTime.MinValue, so with no oldest record the span stays
                // zero and every minute mode reports false.
                if (_oldestRecord > new DateTime())
                {
                    // Subtracting a negated limit adds ReadTimeLimitInS to the elapsed time. For
                    // example, an oldest record 50 s ago with a limit of 15 gives a span of 65 s,
                    // which passes the 1-minute check.
                    span = now - _oldestRecord.AddSeconds(MGeckoSettings.Instance.MSettingsData.Common.ReadTimeLimitInS * -1);
                }

                switch (MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode)
                {
                    case MSettingsData.CommonParameters.AverageStddevModeE.UseNumOfSamples:
                        ret = _numOfUsedSamplesForAvgAndStddev >= MGeckoSettings.Instance.MSettingsData.Common.Size;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use1Minute:
                        ret = span.TotalSeconds >= 60;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes:
                        ret = span.TotalSeconds >= (60 * 5);
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use10Minutes:
                        ret = span.TotalSeconds >= (60 * 10);
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use15Minutes:
                        ret = span.TotalSeconds >= (60 * 15);
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use30Minutes:
                        ret = span.TotalSeconds >= (60 * 30);
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes:
                        ret = span.TotalSeconds >= (60 * 60);
                        break;
                }

                return ret;
            }
        }

        private double avg;
        public double Avg
        {
            get { return avg; }
            set
            {
                avg = value;
                RaisePropertyChanged("Avg");
                RaisePropertyChanged("AvgString");
            }
        }
        /// <summary>
        /// AvgString and StddevString follow the same pattern as ActualString, each with its own
        /// significant-digit setting.
        /// </summary>
        public string AvgString
        {
            get
            {
                return MathAndNumbers.FormatDouble(avg, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsAverage);
            }
        }

        private double stddev;
        public double Stddev
        {
            get { return stddev; }
            set
            {
                stddev = value;
                RaisePropertyChanged("Stddev");
                RaisePropertyChanged("StddevString");
            }
        }
        public string StddevString
        {
            get
            {
                return MathAndNumbers.FormatDouble(stddev, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsStdDev);
            }
        }
    }
}
