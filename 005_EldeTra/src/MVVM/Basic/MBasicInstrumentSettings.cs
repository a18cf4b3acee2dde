/*
 * Keeps one instrument's settings and writes them to and reads them from a file. The settings are
 * slots that each point to a measured channel, slots that each point to a set-point channel, named
 * numeric constants, and two lists of filtered and highlighted keys. Slots and constants are
 * registered in memory through the add methods. Load then matches each of them by key against the
 * stored MBasicInstrumentStorage and resolves channels by unique id through Controller. Save
 * rebuilds a fresh storage object from the current state and serializes it. The Update methods
 * rebuild a slot's choice list from the controller's boards, filtered by unit category.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using EldeTra.Core;
using EldeTra.MVVM.Instruments.Basic;
using DRASATIX.PCL.Tools.StringManipulation;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Physics;
using NLog;

namespace EldeTra.MVVM.Basic
{
    public class MBasicInstrumentSettings : ObservableClass
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// When null or empty, Load returns at once and Save returns false. Nothing is ever read or
        /// written then.
        /// </summary>
        public string FilePath { get; private set; }
        /// <summary>
        /// Each slot's Key is the match key used by Load and Save. Its Channel is resolved from the
        /// stored unique id.
        /// </summary>
        public ObservableCollection<Selected> SelectedChannels { get; private set; }
        public ObservableCollection<SelectedSetPt> SelectedSetPtChannels { get; private set; }
        public ObservableCollection<Constant> Constants { get; private set; }

        /// <summary>
        /// Holds channel keys, not channel objects. It is replaced wholesale by Load and copied
        /// entry by entry by Save.
        /// </summary>
        public List<String> Filtered { get; set; }

        public List<String> Highlighted { get; set; }

        /// <summary>
        /// Rebuilds Filtered from the channels whose Filter flag is set, in input order. For
        /// example, channels A(true), B(false), C(true) give ["A","C"]. An input with no flagged
        /// channels leaves the list empty.
        /// </summary>
        public void SetFilteredChannels(IEnumerable<ReadValuesSingleLine> channels)
        {
            Filtered.Clear();

            var temp = channels.Where(v => v.Filter);

            if (temp != null)
            {
                if (temp.Count() > 0)
                {
                    foreach (var item in temp)
                    {
                        Filtered.Add(item.Key);
                    }
                }
            }

        }

        /// <summary>
        /// Replaces Highlighted with the keys of every given channel, whatever their Filter flag. A
        /// null or empty input leaves Highlighted empty because it is cleared first.
        /// </summary>
        public void SetHighlighted(IEnumerable<ReadValuesSingleLine> channels)
        {
            Highlighted.Clear();
            if (channels != null)
            {
                if (channels.Count() > 0)
                {
                    foreach (var item in channels)
                    {
                        Highlighted.Add(item.Key);
                    }
                }
            }
        }


        /// <summary>
        /// The collections must exist before Load runs, because Load writes into them.
        /// </summary>
        public MBasicInstrumentSettings(String filePath = null)
        {
            FilePath = filePath;
            Constants = new ObservableCollection<Constant>();
            SelectedChannels = new ObservableCollection<Selected>();
            SelectedSetPtChannels = new ObservableCollection<SelectedSetPt>();

            Filtered = new List<String>();
            Highlighted = new List<String>();

            // At this point no slots or constants are registered, so this call restores only
            // Filtered and Highlighted. Slots added later get their stored channels and values
            // only when Load is called again after the add methods.
            Load();
        }

        /// <summary>
        /// Registers a measured-channel slot whose key is the enum name. The enum name must match
        /// the Key found in the file for Load to restore the selection.
        /// </summary>
        public void AddChannel(ObservableCollection<Selection> availableChannels, Enum key, String title,
            Physics.CategoryE category, MBasicInstrumentChannel selectedChannel = null)
        {
            SelectedChannels.Add(new Selected
            {
                Channel = selectedChannel,
                Key = key.ToString(),
                Title = title,
                Category = category,
                AvailableChannels = availableChannels
            });
        }

        public void AddChannel(ObservableCollection<Selection> availableChannels, String key, String title,
            Physics.CategoryE category, MBasicInstrumentChannel selectedChannel = null)
        {
            SelectedChannels.Add(new Selected
            {
                Channel = selectedChannel,
                Key = key,
                Title = title,
                Category = category,
                AvailableChannels = availableChannels
            });
        }

        /// <summary>
        /// Registers a set-point slot, which is kept apart from the measured-channel slots and
        /// saved in its own list.
        /// </summary>
        public void AddSetPtChannel(ObservableCollection<Selection> availableSetPtChannels, Enum key, String title,
            Physics.CategoryE category, MBasicInstrumentChannel selectedSetPtChannel = null)
        {
            SelectedSetPtChannels.Add(new SelectedSetPt
            {
                Channel = selectedSetPtChannel,
                Key = key.ToString(),
                Title = title,
                Category = category,
                AvailableSetPtChannels = availableSetPtChannels
            });
        }

        public void AddSetPtChannel(ObservableCollection<Selection> availableSetPtChannels, String key, String title,
            Physics.CategoryE category, MBasicInstrumentChannel selectedSetPtChannel = null)
        {
            SelectedSetPtChannels.Add(new SelectedSetPt
            {
                Channel = selectedSetPtChannel,
                Key = key,
                Title = title,
                Category = category,
                AvailableSetPtChannels = availableSetPtChannels
            });
        }

        /// <summary>
        /// Despite its name, this overload adds to Constants, not to SelectedChannels. Load later
        /// overwrites Value with the stored number, or with 0 if the key is missing from the file.
        /// </summary>
        public void AddChannel(Enum key, String title, String unit, double value)
        {
            Constants.Add(new Constant
            {
                Key = key.ToString(),
                Title = title,
                Unit = unit,
                Value = value
            });
        }

        public void AddChannel(String key, String title, String unit, double value)
        {
            Constants.Add(new Constant
            {
                Key = key,
                Title = title,
                Unit = unit,
                Value = value
            });
        }

        /// <summary>
        /// Finds the first slot whose Title equals the given title; nothing happens if none
        /// matches. It then replaces that slot's choice list with the channels of the slot's
        /// category and clears the selection if selectedChannel is not among them.
        /// </summary>
        public void UpdateAvailableChannels(ObservableCollection<Selection> availableChannels, String title,
            MBasicInstrumentChannel selectedChannel = null)
        {
            var channel = SelectedChannels.FirstOrDefault(c => c.Title == title);
            if (channel != null)
            {
                // False means every channel type is offered, as long as its user unit has the
                // right category.
                var entries = GetEntries(channel.Category, false);
                channel.AvailableChannels = entries;
                // Index 0 gets a blank, dimensionless entry with an empty key. This new channel
                // object can never be the same reference as selectedChannel.
                channel.AvailableChannels.Insert(0, new Selection
                {
                    Channel = new MBasicInstrumentChannel("", null, Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor,
                        Physics.UnitE.DimensionlessWithNoFactor, MBasicInstrumentChannel.TypeE.MeasuredValue)
                });
                // The test compares references. If selectedChannel is null, every entry has a
                // non-null Channel, so All is true and the slot's Channel is set to null. If
                // selectedChannel is one of the listed board channels, the slot keeps its current
                // Channel.
                if (channel.AvailableChannels.All(c => c == null || c.Channel != selectedChannel))
                {
                    channel.Channel = null;
                }
            }
        }

        /// <summary>
        /// This is the set-point version of UpdateAvailableChannels. It searches
        /// SelectedSetPtChannels by title and fills AvailableSetPtChannels.
        /// </summary>
        public void UpdateAvailableSetPtChannels(ObservableCollection<Selection> availableSetPtChannels, String title,
            MBasicInstrumentChannel selectedSetPtChannel = null)
        {
            var channel = SelectedSetPtChannels.FirstOrDefault(c => c.Title == title);
            if (channel != null)
            {
                // True limits the list to channels of type SetPointWithRemoteAccess.
                var entries = GetEntries(channel.Category, true);
                channel.AvailableSetPtChannels = entries;
                // The blank entry here is typed SetPoint, not MeasuredValue, and it also sits at
                // index 0.
                channel.AvailableSetPtChannels.Insert(0, new Selection
                {
                    Channel = new MBasicInstrumentChannel("", null, Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor,
                        Physics.UnitE.DimensionlessWithNoFactor, MBasicInstrumentChannel.TypeE.SetPoint)
                });
                if (channel.AvailableSetPtChannels.All(c => c == null || c.Channel != selectedSetPtChannel))
                {
                    channel.Channel = null;
                }
            }
        }

        /// <summary>
        /// Walks every board held in Controller.Instance.BasicDatas and every channel on each
        /// board, in that order. Each match is wrapped in a new Selection, so the collection
        /// returned is new on every call.
        /// </summary>
        private ObservableCollection<Selection> GetEntries(Physics.CategoryE category, bool setPtOnly)
        {
            var list = new ObservableCollection<Selection>();
            foreach (var bcData in Controller.Instance.BasicDatas)
            {
                var board = bcData.Value;
                foreach (var channel in board.Channels)
                {
                    // When setPtOnly is false the type check is skipped. When it is true, only
                    // channels of type SetPointWithRemoteAccess get through.
                    if (channel.ChannelType == MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess ||
                        !setPtOnly)
                    {
                        // The category comes from the channel's user unit. For example, a channel
                        // whose UnitUser maps to the requested category is kept, and one whose
                        // unit maps to any other category is skipped.
                        if (Physics.UnitMan.Instance.GetCategory(channel.UnitUser) == category)
                        {
                            list.Add(new Selection
                            {
                                Channel = channel
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Only slots and constants already registered are filled; stored entries with no matching
        /// in-memory key are ignored. Any exception is logged, written to the console and shown in
        /// a message box. Slots already changed before the failure keep those changes.
        /// </summary>
        public void Load()
        {
            try
            {
                // A missing file is not an error, and every slot and constant keeps its current
                // values.
                if (String.IsNullOrEmpty(FilePath) || !File.Exists(FilePath))
                {
                    return;
                }
                var settings = FileSerializerBase.Deserialize(FilePath, new MBasicInstrumentStorage(), true);
                // This flat list of all controller channels is searched by UniqueId for each slot.
                var allChannels = Controller.Instance.GetAllChannelsFlat();
                foreach (var ch in SelectedChannels)
                {
                    // Keys are compared as strings, and stored entries that are null or have a
                    // null key are skipped. The first match wins if the file repeats a key.
                    var sc =
                        settings.ChannelSettings.SelectedChannels.FirstOrDefault(
                            ssc => ssc != null && ssc.Key != null && ssc.Key.ToString() == ch.Key.ToString());

                    // If the file has no entry for this key, sc is null and the predicate is false
                    // for every channel. The slot's Channel therefore becomes null, clearing any
                    // earlier selection.
                    ch.Channel =
                        allChannels.FirstOrDefault(
                            c => sc != null && c.UniqueId == sc.ChannelUniqueId);
                }

                foreach (var ch in SelectedSetPtChannels)
                {
                    var sspc =
                        settings.ChannelSettings.SelectedSetPtChannels.FirstOrDefault(
                            ssspc => ssspc != null && ssspc.Key != null && ssspc.Key.ToString() == ch.Key.ToString());

                    // Set-point slots follow the same rule. An unknown key or an id no current
                    // channel carries leaves Channel null.
                    ch.Channel =
                        allChannels.FirstOrDefault(
                            c => sspc != null && c.UniqueId == sspc.ChannelUniqueId);
                }

                foreach (var ch in Constants)
                {
                    var stored =
                        settings.ChannelSettings.Constants.FirstOrDefault(
                            c => c != null && c.Key != null && (c.Key.ToString() == ch.Key.ToString()));

                    // A constant missing from the file is reset to 0, not left at the value passed
                    // to AddChannel.
                    ch.Value = stored != null ? stored.Value : 0;
                }

                // The stored lists replace the in-memory ones rather than being merged into them.
                this.Filtered.Clear();
                this.Filtered.AddRange(settings.ChannelSettings.Filtered);
                this.Highlighted.Clear();
                this.Highlighted.AddRange(settings.ChannelSettings.Highlighted);

            }
            catch (System.Exception ex)
            {
                var msg = ex.Message.LocationAndMessage();
                Logger.Error(msg);
                Console.WriteLine(msg);
                ShowLoadError(msg);
            }
        }

        private static void ShowLoadError(string msg)
        {
            MessageBox.Show(msg, "Error on saving settings");
        }

        /// <summary>
        /// Builds a new storage object from the current slots, constants and key lists, then
        /// serializes it to FilePath. The method returns true only after Serialize completes. On an
        /// exception the error is logged and the method returns false, with a message box only when
        /// showErrorMessage is true.
        /// </summary>
        public bool Save(bool showErrorMessage = true)
        {
            var isSuccess = false;
            try
            {
                // Without a path there is nowhere to write, so this path reports failure without
                // showing any message.
                if (String.IsNullOrEmpty(FilePath))
                {
                    return false;
                }
                var settings = new MBasicInstrumentStorage();

                foreach (var ch in SelectedChannels)
                {
                    // A slot with no channel is stored with an empty unique id, so its key is
                    // still written.
                    settings.ChannelSettings.SelectedChannels.Add(new MBasicInstrumentStorage.ChannelSettingInfo.Selected
                    {
                        Key = ch.Key,
                        ChannelUniqueId = ch.Channel != null ? ch.Channel.UniqueId : "",
                    });
                }

                foreach (var ch in SelectedSetPtChannels)
                {
                    settings.ChannelSettings.SelectedSetPtChannels.Add(
                        new MBasicInstrumentStorage.ChannelSettingInfo.SelectedSetPt
                        {
                            Key = ch.Key,
                            ChannelUniqueId = ch.Channel != null ? ch.Channel.UniqueId : "",
                        });
                }

                // Constants are written as key and value only. Title and Unit come from the
                // AddChannel calls, not from the file.
                foreach (var c in Constants)
                {
                    settings.ChannelSettings.Constants.Add(new MBasicInstrumentStorage.ChannelSettingInfo.Constant
                    {
                        Key = c.Key.ToString(),
                        Value = c.Value
                    });
                }

                foreach (var item in this.Filtered)
                {
                    settings.ChannelSettings.Filtered.Add(item);

                }

                foreach (var item in this.Highlighted)
                {
                    settings.ChannelSettings.Highlighted.Add(item);
                }


                // The file holds exactly the state built above, so entries for keys not registered
                // in memory are lost on save.
                FileSerializerBase.Serialize(settings, FilePath);
                isSuccess = true;
            }
            catch (System.Exception ex)
            {
                var msg = ex.Message.LocationAndMessage();
                Logger.Error(msg);
                Console.WriteLine(msg);

                if (showErrorMessage)
                {
                    MessageBox.Show(msg, "Error on saving settings");
                }
            }
            return isSuccess;
        }


        /// <summary>
        /// One entry in a choice list. ToString reads the wrapped channel's FullDescription, so
        /// Channel must be set before the entry is shown as text.
        /// </summary>
        public class Selection : ObservableClass
        {
            private MBasicInstrumentChannel _channel;

            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }

            public override String ToString()
            {
                return _channel.FullDescription;
            }
        }

        /// <summary>
        /// An in-memory measured-channel slot. Key links it to the stored entry, Title is the
        /// lookup name used by UpdateAvailableChannels, and Category selects which channels
        /// GetEntries offers.
        /// </summary>
        public class Selected : ObservableClass
        {
            private MBasicInstrumentChannel _channel;
            private String _key;
            private String _title;
            private Physics.CategoryE _category;

            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }

            public String Key
            {
                get { return _key; }
                set
                {
                    _key = value;
                    RaisePropertyChanged("Key");
                }
            }

            public String Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

            public Physics.CategoryE Category
            {
                get { return _category; }
                set
                {
                    _category = value;
                    RaisePropertyChanged("Category");
                }
            }

            /// <summary>
            /// A plain auto-property, so replacing the list does not raise PropertyChanged. The
            /// Update methods assign a new collection to it.
            /// </summary>
            public ObservableCollection<Selection> AvailableChannels { get; set; }

            public override String ToString()
            {
                return String.Format("{0} | {1} | {2}", Title, Category, Channel.Key);
            }
        }

        /// <summary>
        /// The set-point counterpart of Selected. Its choice list is limited to channels of type
        /// SetPointWithRemoteAccess.
        /// </summary>
        public class SelectedSetPt : ObservableClass
        {
            private MBasicInstrumentChannel _channel;
            private String _key;
            private String _title;
            private Physics.CategoryE _category;

            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }

            public String Key
            {
                get { return _key; }
                set
                {
                    _key = value;
                    RaisePropertyChanged("Key");
                }
            }

            public String Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

            public Physics.CategoryE Category
            {
                get { return _category; }
                set
                {
                    _category = value;
                    RaisePropertyChanged("Category");
                }
            }

            public ObservableCollection<Selection> AvailableSetPtChannels { get; set; }

            public override String ToString()
            {
                return String.Format("{0} | {1} | {2}", Title, Category, Channel.Key);
            }
        }

        /// <summary>
        /// A named constant with a unit. Only Key and Value are saved to and read from the file.
        /// </summary>
        public class Constant : ObservableClass
        {
            private double _value;
            private String _key;
            private String _title;
            private String _unit;

            public double Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }

            public String Key
            {
                get { return _key; }
                set
                {
                    _key = value;
                    RaisePropertyChanged("Key");
                }
            }

            public String Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

            public String Unit
            {
                get { return _unit; }
                set
                {
                    _unit = value;
                    RaisePropertyChanged("Unit");
                }
            }

            public override String ToString()
            {
                return Title + " | " + Unit;
            }
        }
    }

    /// <summary>
    /// The on-disk form of the settings, which FileSerializerBase serializes and deserializes.
    /// Channels are stored only as unique-id strings and are looked up again through Controller on
    /// load.
    /// </summary>
    [Serializable]
    public class MBasicInstrumentStorage : FileSerializerBase
    {
        /// <summary>
        /// Initialised at creation, so a new storage always has a ChannelSettings object for Save
        /// to fill.
        /// </summary>
        public ChannelSettingInfo ChannelSettings { get; set; } = new ChannelSettingInfo();

        [Serializable]
        public class ChannelSettingInfo
        {
            public List<Selected> SelectedChannels { get; private set; }
            public List<SelectedSetPt> SelectedSetPtChannels { get; private set; }
            public List<Constant> Constants { get; private set; }
            /// <summary>
            /// These attributes name the list element "Filtered" and each item "Key" when
            /// XmlSerializer writes this class.
            /// </summary>
            [XmlArray("Filtered")]
            [XmlArrayItem("Key")]
            public List<String> Filtered { get; set; }

            [XmlArray("Highlighted")]
            [XmlArrayItem("Key")]
            public List<String> Highlighted { get; set; }

            /// <summary>
            /// Every list starts empty, not null, so Save can add to them straight away.
            /// </summary>
            public ChannelSettingInfo()
            {
                Constants = new List<Constant>();
                SelectedChannels = new List<Selected>();
                SelectedSetPtChannels = new List<SelectedSetPt>();
                Filtered = new List<String>();
                Highlighted = new List<String>();
            }

            /// <summary>
            /// Stores one slot as its key and the chosen channel's unique id. The id is an empty
            /// string when no channel was chosen.
            /// </summary>
            [Serializable]
            public class Selected
            {
                public String ChannelUniqueId
                {
                    get; set;
                }
                private String _key;
                public String Key
                {
                    get { return _key; }
                    set { _key = value; }
                }
            }

            [Serializable]
            public class SelectedSetPt
            {
                public String ChannelUniqueId
                {
                    get; set;
                }

                private String _key;
                public String Key
                {
                    get { return _key; }
                    set { _key = value; }
                }
            }

            [Serializable]
            public class Constant
            {
                private double _value;
                private String _key;

                public double Value
                {
                    get { return _value; }
                    set { _value = value; }
                }

                public String Key
                {
                    get { return _key; }
                    set { _key = value; }
                }
            }
        }
    }
}
