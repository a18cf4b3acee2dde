/*
 * Presents one instrument reader's channels as three lists of read-value lines: AllValues for
 * every channel, ValuesGUI for enabled channels (optionally narrowed to those marked Filter), and
 * ValuesGUILarge for enabled, highlighted tiles. The reader constructor builds AllValues from the
 * data's channels and expands ValuesGUI. It also subscribes to channel enable changes, channel
 * collection changes, new data, and language and unit events. New data or a unit change recomputes
 * each line's statistics through the data object, then asks the Controller to load graph history.
 * Filter toggling swaps ValuesGUI between expanded and filtered contents and switches the icon
 * path the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Instruments.Basic;
using NLog;
using DRASATIX.WPF.Tools.Language;
using static DRASATIX.WPF.Tools.Physics.Physics;
using EldeTra.Core;
using EldeTra.MVVM.Settings;
using System.Windows;

namespace EldeTra.MVVM.Basic
{
    public class VMBasicInstrument : ObservableClass
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private MBasicInstrumentReader _reader;
        private MBasicInstrumentData _data;

        /// <summary>
        /// Case-insensitive lookup by key; returns null when no line matches.
        /// </summary>
        private ReadValuesSingleLine GetChannel(ReadValuesSingleLines collection, string key)
        {
            return collection.FirstOrDefault(v =>
            {
                return (string.Compare(v.Key, key, true) == 0);
            });
        }

        public string PortName { get { return _data.Owner.ConcreteComm.Serial; } }
        public string Label { get { return _reader.ConcreteComm.LabelCombined; } }
        public string Serial { get { return "SN: " + _reader.ConcreteComm.Serial; } }
        public string Version { get { return "Version: " + _reader.ConcreteComm.Version; } }


        /// <summary>
        /// Matches on the enum member's name, e.g. a member Temperature looks for key "Temperature"
        /// with a case-sensitive comparison. Returns null when the list is empty or the key is
        /// missing, and Single throws if two lines share the key.
        /// </summary>
        public ReadValuesSingleLine GetReadValueSingleLine(Enum key)
        {
            var keyAsString = key.ToString();
            bool isLoaded = (AllValues != null && AllValues.Count > 0 && AllValues.Any(v => string.Equals(v.Key, keyAsString)));
            if (isLoaded)
            {
                return AllValues.Single((ReadValuesSingleLine i) => i.Key == key.ToString());
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Holds a line for every channel; FilterValues, ExpandValues, UpdateView and the ordered
        /// inserts all work from it.
        /// </summary>
        public ReadValuesSingleLines AllValues { get; private set; } = new ReadValuesSingleLines();
        public ReadValuesSingleLines ValuesGUI { get; private set; } = new ReadValuesSingleLines();
        /// <summary>
        /// Tiles for enabled, highlighted channels; LargeViewAdd and LargeViewRemove also change it
        /// directly.
        /// </summary>
        public ReadValuesSingleLines ValuesGUILarge { get; private set; } = new ReadValuesSingleLines();

        /// <summary>
        /// Defaults to true; the reader constructor overwrites it from its argument.
        /// </summary>
        public ObservableProperty<bool> UseTranslationForChannels { get; set; } = new ObservableProperty<bool>() { Content = true };

        // no good place somewhere in the settings file, because it will always be false, when language options or controls are saved
        public ObservableProperty<string> LanguageChanged { get; set; } = new ObservableProperty<string> { Content = "" };

        /// <summary>
        /// Starts as the filter icon, matching the expanded state that ExpandValues produces in the
        /// reader constructor.
        /// </summary>
        private string _filterimagepath = "../../../Images/1381531595_filter.png";


        /// <summary>
        /// Leaves _reader and _data null, so members that read them throw until an instance is
        /// built with a reader.
        /// </summary>
        public VMBasicInstrument()
        {
        }


        public IBasicInstrumentData GetEvents()
        {
            return _reader.Data;
        }

        /// <summary>
        /// Fills only when AllValues is empty, so a second call neither duplicates lines nor
        /// subscribes twice; with null channels nothing is tracked, including channels added later.
        /// </summary>
        private void SetupReadValuesSingleLines(ObservableCollection<MBasicInstrumentChannel> channels)
        {
            if (AllValues == null)
            {
                AllValues = new ReadValuesSingleLines();
            }
            if (AllValues.Count == 0)
            {
                if (channels != null)
                {
                    AllValues.InsertOrdered(channels);
                    foreach (var ch in channels)
                    {
                        ch.OnEnableChanged += Channel_OnEnableChanged;
                    }
                    channels.CollectionChanged += Channels_CollectionChanged;
                }
            }
        }
        
        /// <summary>
        /// Enabling inserts the line into ValuesGUI, and into the large view when highlighted,
        /// whatever the current filter state; disabling removes it from both views but keeps it in
        /// AllValues.
        /// </summary>
        private void Channel_OnEnableChanged(object sender, MBasicInstrumentChannel.EnableChangedEventArgs e)
        {
            var args = sender as MBasicInstrumentChannel;

            if (e.IsEnabled)
            {
                ValuesGUI.InsertOrdered(AllValues, args);
                if (args.IsHighlighted)
                {
                    ValuesGUILarge.InsertOrdered(AllValues, args);
                }
            }
            else
            {
                // note that indirectly only ValuesGUI is checking validity of collection, 
                // because isEnabled only triggers ValuesGUI to apply changes
                ValuesGUI.Remove(args);
                ValuesGUILarge.Remove(args);
            }
        }

        /// <summary>
        /// Only Reset, Remove and Add are handled; other actions leave the lists as they are.
        /// Removed channels are unsubscribed before their lines are dropped from all three lists.
        /// </summary>
        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                AllValues.Clear();
                ValuesGUI.Clear();
                ValuesGUILarge.Clear();
            }
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (MBasicInstrumentChannel old in e.OldItems)
                    {
                        old.OnEnableChanged -= Channel_OnEnableChanged;
                        AllValues.Remove(old);
                        ValuesGUI.Remove(old);
                        ValuesGUILarge.Remove(old);
                    }
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (MBasicInstrumentChannel new2 in e.NewItems)
                    {
                        // AllValues is updated first because the view inserts take it as their
                        // second argument; the enable handler is attached last.
                        AllValues.InsertOrdered(new2);
                        ValuesGUI.InsertOrdered(AllValues, new2);
                        if (new2.IsHighlighted)
                        {
                            ValuesGUILarge.InsertOrdered(AllValues, new2);
                        }
                        new2.OnEnableChanged += Channel_OnEnableChanged;
                    }
                }
            }
        }




        /// <summary>
        /// SetupReadValuesSingleLines must run before ExpandValues, which fills ValuesGUI from
        /// AllValues.
        /// </summary>
        public VMBasicInstrument(MBasicInstrumentReader br, bool useTranslationForChannels = true)
        {
            _reader = br;
            UseTranslationForChannels.Content = useTranslationForChannels; // if false, only works before tranlsation is booted
            _data = _reader.Data;

            SetupReadValuesSingleLines(_data.Channels);
            ExpandValues();

            _data.NewValues += data_NewValues;

            // A failure to subscribe to language changes is swallowed, so construction goes on
            // without language updates; the unit subscription below has no such guard.
            try
            {
                LanguageMan.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            }
            catch (Exception)
            {
            }

            UnitMan.Instance.UnitChangedEvent += Instance_UnitChangedEvent;
        }

        /// <summary>
        /// Forces a reload because units change how every line is shown; exceptions are logged with
        /// their message.
        /// </summary>
        private void Instance_UnitChangedEvent(object sender, UnitMan.UnitChangedEventArgs e)
        {
            try
            {
                UpdateView(true);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in VMBasicInstrument:Instance_UnitChangedEvent" + System.Environment.NewLine + ex.Message);
            }
        }

        void Instance_LanguageChangedEvent(object sender, LanguageMan.LanguageChangedEventArgs e)
        {
            this.LanguageChanged.Content = e.LanguageKey;
        }

        /// <summary>
        /// Rebuilds all lines from the current channels. After the clear, ValuesGUI is empty, so
        /// IsFiltered returns true and FilterOrUnfilter always expands: ValuesGUI ends with every
        /// enabled channel and the icon shows the filter image. The large view keeps only enabled,
        /// highlighted channels, one per key.
        /// </summary>
        public virtual void UpdateKeyList()
        {
            AllValues.Clear();
            ValuesGUI.Clear();
            ValuesGUILarge.Clear();
            foreach (MBasicInstrumentChannel channel in _data.Channels)
            {
                ReadValuesSingleLine rv = new ReadValuesSingleLine(channel);
                AllValues.Add(rv);

                if (channel.IsEnabled && channel.IsHighlighted && !ValuesGUILarge.Any(v => v.Key == channel.Key))
                {
                    ValuesGUILarge.Add(rv);
                }

            }
            FilterOrUnfilter();

            Controller.Instance.GraphUpdateKeys();
        }



        public void UpdateUserUnits()
        {
        }




        /// <summary>
        /// Derived view models can override this; the base only clears the graph history through
        /// the Controller.
        /// </summary>
        public virtual void HistoryCleared()
        {
            Controller.Instance.GraphClearHistory();
        }


        /// <summary>
        /// New data refreshes statistics and graph history without a reload, unlike a unit change.
        /// </summary>
        private void data_NewValues(object sender, EventArgs args)
        {
            UpdateView(false);
        }

        /// <summary>
        /// Statistics use the averaging mode and size from the common settings. An exception stops
        /// the loop for the remaining lines and is logged, but graph history is still loaded
        /// afterward.
        /// </summary>
        private void UpdateView(bool reload)
        {
            try
            {
                foreach (var avg in AllValues)
                {
                    _data.UpdateReadValuesSingleLine(
                        avg,
                        MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode,
                        MGeckoSettings.Instance.MSettingsData.Common.Size);
                }
            }
            catch (Exception ex)
            {
                var msg = "Exception thrown in data_NewValues because of UpdateKeyList: Could not update Avg, Stddev and Unit (" + ex.Message + ")";
                Logger.Error(msg);
            }

            Controller.Instance.GraphLoadHistory(reload);
        }

        /// <summary>
        /// Keeps only enabled lines marked Filter, in AllValues order.
        /// </summary>
        internal void FilterValues()
        {
            ValuesGUI.Clear();
            foreach (ReadValuesSingleLine r in AllValues)
            {
                if (r.Filter && r.Channel.IsEnabled)
                {
                    ValuesGUI.Add(r);
                }
            }
        }

        /// <summary>
        /// Shows every enabled line, ignoring Filter flags.
        /// </summary>
        internal void ExpandValues()
        {
            ValuesGUI.Clear();
            foreach (ReadValuesSingleLine r in AllValues)
            {
                if (r.Channel.IsEnabled)
                {
                    ValuesGUI.Add(r);
                }
            }
        }

        /// <summary>
        /// True when ValuesGUI is empty or every shown line has Filter set; e.g. lines A (Filter
        /// true) and B (Filter false) give false.
        /// </summary>
        internal bool IsFiltered()
        {
            if (ValuesGUI.Count > 0)
            {
                if (ValuesGUI.Any(v => v.Filter == false))
                {
                    return false; // unfitered
                }
            }
            return true; // filterd
        }

        /// <summary>
        /// True if at least one enabled line is marked Filter, i.e. collapsing would show
        /// something.
        /// </summary>
        private bool HasFilteredChannels()
        {
            return AllValues.Any(v => v.Channel.IsEnabled && v.Filter);
        }

        /// <summary>
        /// The expanded state pairs with the filter icon and the collapsed state with the delete
        /// icon; FilterOrUnfilter uses the same pairing.
        /// </summary>
        internal void Expand()
        {
            ExpandValues();
            FilterImagePath = "../../../Images/1381531595_filter.png";
        }

        internal void Collapse()
        {
            FilterValues();
            FilterImagePath = "../../../Images/1381532890_Delete.png";
        }

        /// <summary>
        /// Toggles on the result of IsFiltered. With skipIfNoFilteredChannels true and no enabled
        /// line marked, the view stays expanded instead of collapsing to an empty list.
        /// </summary>
        internal void FilterOrUnfilter(bool skipIfNoFilteredChannels = false)
        {
            if (IsFiltered())
            {
                ExpandValues();
                FilterImagePath = "../../../Images/1381531595_filter.png"; // change to unfilter
            }
            else
            {
                if (!skipIfNoFilteredChannels || HasFilteredChannels())
                {
                    FilterValues();
                    FilterImagePath = "../../../Images/1381532890_Delete.png"; // change to filter
                }
            }
        }

        internal void SelectAll()
        {
            SelectUnselectAll(true);
        }

        internal void UnselectAll()
        {
            SelectUnselectAll(false);
        }

        /// <summary>
        /// Changes Filter only on enabled lines currently in ValuesGUI and does not rebuild
        /// ValuesGUI, so the view changes only at the next filter toggle.
        /// </summary>
        private void SelectUnselectAll(bool select)
        {
            foreach (var item in ValuesGUI)
            {
                if (item.Channel.IsEnabled)
                {
                    item.Filter = select;
                }
            }
        }

        // Image Filter
        public string FilterImagePath
        {
            get
            {
                return _filterimagepath;
            }

            // Raises the change on every assignment, even when the path is the same.
            set
            {
                _filterimagepath = value;
                RaisePropertyChanged("FilterImagePath");
            }
        }

        //Large Tiles
        internal void LargeViewRemove(ReadValuesSingleLine rv)
        {
            // Null is ignored.
            if (rv != null)
            {
                ValuesGUILarge.Remove(rv);
            }
        }

        /// <summary>
        /// Adds only lines whose channel is enabled and that are not already present, so repeated
        /// calls do not duplicate tiles.
        /// </summary>
        internal void LargeViewAdd(ReadValuesSingleLine rv)
        {
            if (rv != null && rv.Channel != null && rv.Channel.IsEnabled == true && !ValuesGUILarge.Contains(rv))
            {
                ValuesGUILarge.Add(rv);
            }
        }
    }
}
