/*
 * Holds the observable rows a view shows for instrument channels. Each ReadValuesSingleLine
 * carries a channel with its latest value, average, standard deviation and sample statistics, and
 * ReadValuesSingleLines is the ObservableCollection of them. The extension methods keep such a
 * collection sorted by channel Order, then by CustomDescription. One set of overloads wraps
 * channels in new rows, skipping keys already present (case-insensitive); the other moves existing
 * row objects from a master collection into a subset, so both collections share the same instances
 * and value updates show in both. Property setters also raise notifications for the formatted and
 * derived properties that depend on them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.Language;
using static DRASATIX.WPF.Tools.Physics.Physics;
using Gecko.Lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;

namespace EldeTra.MVVM.Instruments.Basic
{
    public static class ObsColReadValuesSingleLineExtension
    {
        /// <summary>
        /// Skips channels whose key is already present, then inserts before the first row that
        /// sorts after the new one, which keeps an already sorted collection sorted. With rows
        /// (1,X),(3,B),(5,C) and a new (3,A): index 0 has a lower Order, while index 1 has an equal
        /// Order and B &gt; A, so the new row goes to index 1. Ties on both Order and description
        /// go after the existing rows.
        /// </summary>
        public static void InsertOrdered(this ReadValuesSingleLines collection, MBasicInstrumentChannel instrumentChannel)
        {
            if (collection != null && instrumentChannel != null)
            {
                var exists = collection.Any(x => string.Compare(x.Channel.Key, instrumentChannel.Key, true) == 0);

                if (!exists)
                {
                    var toInsert = new ReadValuesSingleLine(instrumentChannel);

                    for (int i = 0; i < collection.Count; i++)
                    {
                        if (collection[i].Channel.Order > toInsert.Channel.Order ||
                            (collection[i].Channel.Order == toInsert.Channel.Order &&
                             collection[i].Channel.CustomDescription.CompareTo(toInsert.Channel.CustomDescription) > 0))
                        {
                            collection.Insert(i, toInsert);
                            return;
                        }
                    }

                    collection.Add(toInsert);
                }
            }
        }

        /// <summary>
        /// Inserts each channel in turn; the single-channel overload skips duplicates.
        /// </summary>
        public static void InsertOrdered(this ReadValuesSingleLines collection,
            IList<MBasicInstrumentChannel> instrumentChannels)
        {
            foreach (var t in instrumentChannels)
            {
                InsertOrdered(collection, t);
            }
        }

        /// <summary>
        /// Creates no row; it looks up the channel's row in allValues by key and inserts that same
        /// object. Nothing happens if allValues has no such row or the collection already contains
        /// that instance.
        /// </summary>
        public static void InsertOrdered(this ReadValuesSingleLines collection, ReadValuesSingleLines allValues,
            MBasicInstrumentChannel instrumentChannel)
        {
            if (collection != null && allValues != null && instrumentChannel != null)
            {
                var iRead = allValues.FirstOrDefault(x =>
                    string.Compare(x.Channel.Key, instrumentChannel.Key, true) == 0);

                if (iRead != null)
                {
                    if (!collection.Contains(iRead))
                    {
                        for (int i = 0; i < collection.Count; i++)
                        {
                            if (collection[i].Channel.Order > iRead.Channel.Order ||
                                (collection[i].Channel.Order == iRead.Channel.Order &&
                                 collection[i].Channel.CustomDescription.CompareTo(iRead.Channel.CustomDescription) > 0))
                            {
                                collection.Insert(i, iRead);
                                return;
                            }
                        }

                        collection.Add(iRead);
                    }
                }
            }
        }

        public static void InsertOrdered(this ReadValuesSingleLines collection, ReadValuesSingleLines allValues,
            IList<MBasicInstrumentChannel> instrumentChannels)
        {
            foreach (var t in instrumentChannels)
            {
                InsertOrdered(collection, allValues, t);
            }
        }

        /// <summary>
        /// Removes only the first row whose key matches case-insensitively; with no match the
        /// collection is unchanged.
        /// </summary>
        public static void Remove(this ReadValuesSingleLines collection, MBasicInstrumentChannel instrumentChannel)
        {
            if (collection != null && instrumentChannel != null)
            {
                var toRemove = collection.FirstOrDefault(x => string.Compare(x.Channel.Key, instrumentChannel.Key, true) == 0);

                if (toRemove != null)
                {
                    collection.Remove(toRemove);
                    
                }
            }
        }
        public static void Remove(this ReadValuesSingleLines collection, IList<MBasicInstrumentChannel> instrumentChannels)
        {
            foreach (var t in instrumentChannels)
            {
                Remove(collection, t);
            }
        }
    }

    public class ReadValuesSingleLine : ObservableClass, IComparable
    {
        private MBasicInstrumentChannel _channel;
        private string key;
        private bool filter;
        private UnitE unit;
        private double actual;
        private DateTime _oldestRecord;
        private int _numOfUsedSamplesForAvgAndStddev;
        private double avg;
        private double stddev;

        /// <summary>
        /// Uses the same ordering as InsertOrdered, Order first and CustomDescription on ties, and
        /// expects the other object to be a ReadValuesSingleLine with a Channel.
        /// </summary>
        public int CompareTo(object otherX)
        {
            ReadValuesSingleLine other = otherX as ReadValuesSingleLine;

            if (Channel.Order == other.Channel.Order)
                return this.Channel.CustomDescription.CompareTo(other.Channel.CustomDescription); 

            return this.Channel.Order.CompareTo(other.Channel.Order);
        }

        /// <summary>
        /// Key is copied from the channel once; assigning Channel later does not change Key or
        /// ToString.
        /// </summary>
        public ReadValuesSingleLine(MBasicInstrumentChannel channel)
        {
            Filter = false;
            Key = channel.Key;

            Channel = channel;
        }

        /// <summary>
        /// Leaves Channel and Key unset, so rows built this way have nothing for CompareTo or the
        /// key lookups above to work with.
        /// </summary>
        public ReadValuesSingleLine(double actual, double avg, int numOfUsedSamplesForAvgAndStddev)
        {
            Actual = actual;
            Avg = avg;
            NumOfUsedSamplesForAvgAndStddev = numOfUsedSamplesForAvgAndStddev;
        }
          
        public MBasicInstrumentChannel Channel
        {
            get => _channel;
            set
            {
                _channel = value;
                RaisePropertyChanged("Channel");
            }
        }

        public override string ToString()
        {
            return key;
        }

        public string Key
        {
            get => key;
            set
            {
                key = value;
                RaisePropertyChanged("Key");
            }
        }

        public bool Filter
        {
            get => filter;
            set
            {
                filter = value;
                RaisePropertyChanged("Filter");
            }
        }
        
        public UnitE Unit
        {
            get => unit;
            set
            {
                unit = value;
                RaisePropertyChanged("Unit");
            }
        }

        /// <summary>
        /// ActualString is computed from actual on every read, so the setter announces it too; the
        /// digit count comes from the settings current at read time.
        /// </summary>
        public double Actual
        {
            get => actual;
            set
            {
                actual = value;
                RaisePropertyChanged("Actual");
                RaisePropertyChanged("ActualString");
            }
        }

        public string ActualString
        {
            get { return MathAndNumbers.FormatDouble(actual, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsActual); }
        }

        /// <summary>
        /// A change to the oldest record or the sample count changes the tooltip text and
        /// HasEnoughSamples, so both setters raise those names as well.
        /// </summary>
        public DateTime OldestRecord
        {
            get => _oldestRecord;
            set
            {
                _oldestRecord = value;
                RaisePropertyChanged("OldestRecord");
                RaisePropertyChanged("TooltipNumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("HasEnoughSamples");

            }
        }

        public int NumOfUsedSamplesForAvgAndStddev
        {
            get => _numOfUsedSamplesForAvgAndStddev;
            set
            {
                _numOfUsedSamplesForAvgAndStddev = value;
                RaisePropertyChanged("NumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("TooltipNumOfUsedSamplesForAvgAndStddev");
                RaisePropertyChanged("HasEnoughSamples");

            }
        }

        public string TooltipNumOfUsedSamplesForAvgAndStddev
        {
            get
            {
                string mode = "-";

                mode = LanguageMan.Instance.GetText(MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode);

                // DateTime.MinValue means no first sample is known, so the first-sample line is
                // left out.
                if (OldestRecord > DateTime.MinValue)
                {
                    return "Statistic built over " + _numOfUsedSamplesForAvgAndStddev + " samples" + Environment.NewLine + "First sample at " + OldestRecord.ToString("yyyy-MM-dd HH:mm:ss") + Environment.NewLine + "Selected mode: " + mode;
                }

                return "Statistic built over " + _numOfUsedSamplesForAvgAndStddev + " samples" + Environment.NewLine + "Selected mode: " + mode;
            }
        }


        /// <summary>
        /// Computed from DateTime.Now on each read; a bound view re-reads it only when OldestRecord
        /// or the sample count raises a change, not as time passes.
        /// </summary>
        public bool HasEnoughSamples
        {
            get
            {
                bool retVal = true;

                var now = System.DateTime.Now;

                // Subtracting the limit from the oldest time adds ReadTimeLimitInS to the elapsed
                // time: with a 10 s limit and a first sample 55 s ago, diff is 65 s, enough for
                // the 1-minute mode. With no oldest record, diff is TimeSpan.MinValue, whose
                // negative seconds fail every time-based mode.
                var diff = _oldestRecord > default(DateTime) ? now - _oldestRecord.AddSeconds(-MGeckoSettings.Instance.MSettingsData.Common.ReadTimeLimitInS): TimeSpan.MinValue;

                // In sample-count mode only the count compared with Size matters; a mode not
                // listed here leaves the result true.
                switch (MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode)
                {

                    case MSettingsData.CommonParameters.AverageStddevModeE.UseNumOfSamples:
                        retVal = _numOfUsedSamplesForAvgAndStddev >= MGeckoSettings.Instance.MSettingsData.Common.Size;
                        break;

                    case MSettingsData.CommonParameters.AverageStddevModeE.Use1Minute:
                        retVal = diff.TotalSeconds >= 60;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes:
                        retVal = diff.TotalSeconds >= 300;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use10Minutes:
                        retVal = diff.TotalSeconds >= 600;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use15Minutes:
                        retVal = diff.TotalSeconds >= 900;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use30Minutes:
                        retVal = diff.TotalSeconds >= 1800;
                        break;
                    case MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes:
                        retVal = diff.TotalSeconds >= 3600;
                        break;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Same pattern as Actual: the formatted AvgString is announced together with the raw
        /// value.
        /// </summary>
        public double Avg
        {
            get => avg;
            set
            {
                avg = value;
                RaisePropertyChanged("Avg");
                RaisePropertyChanged("AvgString");
            }
        }

        public string AvgString
        {
            get { return MathAndNumbers.FormatDouble(avg, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsAverage); }
        }

        public double Stddev
        {
            get => stddev;
            set
            {
                stddev = value;
                RaisePropertyChanged("Stddev");
                RaisePropertyChanged("StddevString");
            }
        }

        public string StddevString
        {
            get { return MathAndNumbers.FormatDouble(stddev, MGeckoSettings.Instance.MSettingsData.Common.NrOfSignificantDigitsStdDev); }
        }



    }

    /// <summary>
    /// The collection type the extension methods target; because it is an ObservableCollection,
    /// each Insert, Add and Remove above raises a collection-changed notification.
    /// </summary>
    public class ReadValuesSingleLines : ObservableCollection<ReadValuesSingleLine>
    {
        public ReadValuesSingleLines()
            : base()
        {

        }
    }

}
