/*
 * Holds a virtual reader's configuration as two observable lists: channel slots, each with a
 * title, a unit category, a chosen channel and its choices, and named constants with a unit and a
 * value. UpdateAvailableChannels rebuilds one slot's choices from every channel in every entry of
 * the controller's BasicDatas whose user unit falls in the slot's category. It then drops the
 * chosen channel if that channel is no longer among the choices. The nested classes raise change
 * notifications in their setters so that bound views update.
 */
using System.Collections.ObjectModel;
using System.Linq;
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Command;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    public class MVirtualBaseSettings : ObservableClass
    {
        /// <summary>
        /// Slots are found by Title elsewhere, and lookups take the first match, so titles are
        /// expected to be unique.
        /// </summary>
        public ObservableCollection<Selected> SelectedChannels { get; private set; }

        public ObservableCollection<Constant> Constants { get; private set; }

        public MVirtualBaseSettings()
        {
            Constants = new ObservableCollection<Constant>();
            SelectedChannels = new ObservableCollection<Selected>();
        }

        /// <summary>
        /// Adds a channel slot; availableChannels may be null until the choices are built.
        /// </summary>
        public void AddChannel(ObservableCollection<Selection> availableChannels, string title, CategoryE category, MBasicInstrumentChannel selectedChannel = null)
        {
            SelectedChannels.Add(new Selected { Channel = selectedChannel, Title = title, Category = category, AvailableChannels = availableChannels});
        }

        /// <summary>
        /// Despite its name, this overload adds a constant, not a channel slot.
        /// </summary>
        public void AddChannel(string title, string unit, double value)
        {
            Constants.Add(new Constant { Title = title, Unit = unit, Value = value });
        }

        public void UpdateAvailableChannels(ObservableCollection<Selection> availableChannels, string title, MBasicInstrumentChannel selectedChannel = null)
        {
            // A title with no matching slot is ignored without error.
            var item = SelectedChannels.FirstOrDefault(c => c.Title == title);

            if (item != null)
            {
                var noChannel = GetEntries(item.Category);
                
                // A fresh list is assigned on each call, so earlier lists are not altered; this
                // property raises no change notification.
                item.AvailableChannels = noChannel; 
                
                // The choice is kept only if some entry holds the same channel; on an empty list
                // All is true, so the choice is cleared. Example: a Temperature slot holding
                // channel X keeps X while X is still offered, and otherwise becomes null.
                if(item.AvailableChannels.All(c => c.Channel != selectedChannel)) { item.Channel = null; }
            }
        }

        private ObservableCollection<Selection> GetEntries(CategoryE category)
        {
            ObservableCollection<Selection> subset = new ObservableCollection<Selection>();

            //get available channels
            foreach (var item in Controller.Instance.BasicDatas)
            {
                foreach (var chan in item.Value.Channels)
                {
                    // A channel's category comes from its user unit, so changing that unit can
                    // move the channel from one slot's choices to another's.
                    if (UnitMan.Instance.GetCategory(chan.UnitUser) == category)
                    {
                        subset.Add(new Selection { Channel = chan});
                    }
                }
            }

            return subset;
        }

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

            public override string ToString()
            {
                // Supplies the text shown for a choice; it expects Channel to be set, which
                // GetEntries does when it creates each entry.
                return _channel.FullDescription;
            }
        }

        public class Selected : ObservableClass
        {
            private MBasicInstrumentChannel _channel;
            private string _title;
            private CategoryE _category;

            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }

            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

            public CategoryE Category
            {
                get { return _category; }
                set
                {
                    _category = value;
                    RaisePropertyChanged("Category");
                }
            }

            /// <summary>
            /// A plain auto-property, filled by UpdateAvailableChannels.
            /// </summary>
            public ObservableCollection<Selection> AvailableChannels { get; set; }
        }

        public class Constant : ObservableClass
        {
            private double _value;
            private string _title;
            private string _unit;

            public double Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }

            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }

            public string Unit
            {
                get { return _unit; }
                set
                {
                    _unit = value;
                    RaisePropertyChanged("Unit");
                }
            }
        }
    }
}
