/*
 * Backs the channel selection view. The user picks an instrument from the controller's shared
 * list, and the instrument-selected command fills ChannelsOverview with one new MGraphChannel per
 * enabled channel. The add and remove commands take the list of selected items as their parameter.
 * They move those items into or out of the controller's GraphChannelConfig collections ChannelsY00
 * and ChannelsY01, then reset the matching selection index to -1. The Y collections belong to the
 * controller, so they outlive this view model. The static GetDescription turns a channel into a
 * display label.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using DRASATIX.WPF.Tools.Command;

using EldeTra.Core;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.T12;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;

using EldeTra.MVVM._Lib;

namespace EldeTra.MVVM.Graph
{

    public class VMGraphChannelConfig : ObservableClass
    {
        #region Relay Commands

        public ICommand RelayCommandInstrumentSelected { get; private set; }

        /// <summary>
        /// The Y1 commands edit ChannelsY00 and the Y2 commands edit ChannelsY01.
        /// </summary>
        public ICommand RelayCommandAddChannelToY1 { get; private set; }
        public ICommand RelayCommandRemoveChannelFromY1 { get; private set; }
        public ICommand RelayCommandAddChannelToY2 { get; private set; }
        public ICommand RelayCommandRemoveChannelFromY2 { get; private set; }

        #endregion


        #region Getter && Setter

        MBasicInstrumentData _selectedBasicInstrumentData;
        public MBasicInstrumentData SelectedBasicInstrumentData
        {
            get
            {
                return _selectedBasicInstrumentData;
            }
            set
            {
                _selectedBasicInstrumentData = value;
                RaisePropertyChanged(nameof(SelectedBasicInstrumentData));
            }
        }

        /// <summary>
        /// The three index properties start at -1, and the add and remove handlers write -1 back
        /// after they run. Each change is announced through RaisePropertyChanged.
        /// </summary>
        int _isSelectedChannelsOverview = -1;
        public int IsSelectedChannelsOverview
        {
            get
            {
                return _isSelectedChannelsOverview;
            }
            set
            {
                _isSelectedChannelsOverview = value;
                RaisePropertyChanged(nameof(IsSelectedChannelsOverview));
            }
        }
        int _isSelectedChannelsY00 = -1;
        public int IsSelectedChannelsY00
        {
            get
            {
                return _isSelectedChannelsY00;
            }
            set
            {
                _isSelectedChannelsY00 = value;
                RaisePropertyChanged(nameof(IsSelectedChannelsY00));
            }
        }

        int _isSelectedChannelsY01 = -1;
        public int IsSelectedChannelsY01
        {
            get
            {
                return _isSelectedChannelsY01;
            }
            set
            {
                _isSelectedChannelsY01 = value;
                RaisePropertyChanged(nameof(IsSelectedChannelsY01));
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the collection is already set
        /// when the constructor picks its first item. The field holds the same collection instance
        /// as the controller, so instruments added there appear here without a copy.
        /// </summary>
        ObservableCollection<MBasicInstrumentData> _basicInstrumentDatas = Controller.Instance.ObservableBasicDatas;
        public ObservableCollection<MBasicInstrumentData> BasicInstrumentDatas
        {
            get
            {
                return _basicInstrumentDatas;
            }
            set
            {
                _basicInstrumentDatas = value;
                RaisePropertyChanged(nameof(BasicInstrumentDatas));
            }
        }

        /// <summary>
        /// Only OnRunRelayCommandInstrumentSelected fills this collection; it clears it and
        /// rebuilds it each time.
        /// </summary>
        ObservableCollection<MGraphChannel> _channelsOverview = new ObservableCollection<MGraphChannel>();
        public ObservableCollection<MGraphChannel> ChannelsOverview
        {
            get
            {
                return _channelsOverview;
            }
            set
            {
                _channelsOverview = value;
                RaisePropertyChanged(nameof(ChannelsOverview));
            }
        }
        /// <summary>
        /// Reads through to the controller on every access. There is no setter and no change
        /// notification, so the Y collections are edited in place.
        /// </summary>
        public MGraphChannelConfig GraphChannelConfig
        {
            get
            {
                return Controller.Instance.GraphChannelConfig;
            }
        }



        #endregion


        #region Constructor

        public VMGraphChannelConfig()
        {
            // FirstOrDefault gives null when the controller has no instruments yet.
            // CanExecuteRelayCommandInstrumentSelected then blocks the command until something is
            // selected.
            SelectedBasicInstrumentData = BasicInstrumentDatas.FirstOrDefault();

            RelayCommandInstrumentSelected = new RelayCommand(OnRunRelayCommandInstrumentSelected, CanExecuteRelayCommandInstrumentSelected);

            RelayCommandAddChannelToY1 = new RelayCommand<Object>(OnRunRelayCommandAddChannelToY1, CanExecuteRelayCommandAddChannelToY1);
            RelayCommandRemoveChannelFromY1 = new RelayCommand<Object>(OnRunRelayCommandRemoveChannelFromY1, CanExecuteRelayCommandRemoveChannelFromY1);
            RelayCommandAddChannelToY2 = new RelayCommand<Object>(OnRunRelayCommandAddChannelToY2, CanExecuteRelayCommandAddChannelToY2);
            RelayCommandRemoveChannelFromY2 = new RelayCommand<Object>(OnRunRelayCommandRemoveChannelFromY2, CanExecuteRelayCommandRemoveChannelFromY2);
        }

        #endregion Constructor


        #region Private Methods

        private bool CanExecuteRelayCommandInstrumentSelected()
        {
            if (SelectedBasicInstrumentData != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnRunRelayCommandInstrumentSelected()
        {
            ChannelsOverview.Clear();
            // Each run creates new MGraphChannel objects. Channels added to a Y collection earlier
            // are different instances from the ones now in the overview.
            foreach (MBasicInstrumentChannel basicInstrumentChannel in SelectedBasicInstrumentData.Channels)
            {
                MGraphChannel channel = new MGraphChannel(
                    SelectedBasicInstrumentData.Label,
                    SelectedBasicInstrumentData.Serial,
                    SelectedBasicInstrumentData.Owner.ConcreteComm.Communication.Key,
                    basicInstrumentChannel,
                    SelectedBasicInstrumentData);
                // Disabled channels are built and then dropped, so the overview can be empty even
                // when the instrument has channels.
                if (channel.BasicInstrumentChannel.IsEnabled == true)
                {
                    ChannelsOverview.Add(channel);
                }
            }
        }

        private void OnRunRelayCommandAddChannelToY1(object selectedChannels)
        {
            // The parameter is cast to IList and each item to MGraphChannel. A null parameter or
            // an item of another type throws. This handler does not check whether a channel is
            // already in ChannelsY00.
            foreach (MGraphChannel channel in ((System.Collections.IList)selectedChannels).Cast<MGraphChannel>())
            {
                GraphChannelConfig.ChannelsY00.Add(channel);
            }

            IsSelectedChannelsOverview = -1;
        }

        /// <summary>
        /// Depends only on whether the overview has any rows, not on the parameter. An empty
        /// selection therefore runs the command and adds nothing.
        /// </summary>
        private bool CanExecuteRelayCommandAddChannelToY1(object selectedChannels)
        {
            if (ChannelsOverview.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnRunRelayCommandRemoveChannelFromY1(object selectedChannels)
        {
            // Cast is lazy, so Count and ElementAt below read the passed list again on every call.
            IEnumerable<MGraphChannel> graphChannels = ((System.Collections.IList)selectedChannels).Cast<MGraphChannel>();
            // Walking from the last index keeps the lower indices valid if the passed list shrinks
            // as items leave ChannelsY00. Example: with items A, B and C, C is removed first, then
            // B, then A.
            for (int i = graphChannels.Count() - 1; i >= 0; i--)
            {
                GraphChannelConfig.ChannelsY00.Remove(graphChannels.ElementAt(i));
            }
            IsSelectedChannelsY00 = -1;
        }

        /// <summary>
        /// Enabled while ChannelsY00 has any entry, whatever the current selection is.
        /// </summary>
        private bool CanExecuteRelayCommandRemoveChannelFromY1(object selectedChannels)
        {
            if (GraphChannelConfig.ChannelsY00.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnRunRelayCommandAddChannelToY2(object selectedChannels)
        {
            // Same steps as the Y1 add, but the target is ChannelsY01.
            foreach (MGraphChannel channel in ((System.Collections.IList)selectedChannels).Cast<MGraphChannel>())
            {
                GraphChannelConfig.ChannelsY01.Add(channel);
            }

            IsSelectedChannelsOverview = -1;
        }

        private bool CanExecuteRelayCommandAddChannelToY2(object selectedChannels)
        {
            if (ChannelsOverview.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void OnRunRelayCommandRemoveChannelFromY2(object selectedChannels)
        {
            // Same reverse-order removal as for Y1, but applied to ChannelsY01.
            IEnumerable<MGraphChannel> graphChannels = ((System.Collections.IList)selectedChannels).Cast<MGraphChannel>();
            for (int i = graphChannels.Count() - 1; i >= 0; i--)
            {
                GraphChannelConfig.ChannelsY01.Remove(graphChannels.ElementAt(i));
            }
            IsSelectedChannelsY01 = -1;
        }

        private bool CanExecuteRelayCommandRemoveChannelFromY2(object selectedChannels)
        {
            if (GraphChannelConfig.ChannelsY01.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The default label is the channel's own key, passed through StaticLanguage. A T12 reader
        /// can replace it with the label of the matching display channel, and that early return
        /// skips translation.
        /// </summary>
        public static string GetDescription(MGraphChannel channel)
        {
            string desc = channel.BasicInstrumentChannel.Key;
            // The reader is looked up by a key built from the channel's Key and Serial. If no
            // reader has that key, the method falls through to translation.
            if (Controller.Instance.BasicReaders.ContainsKey(UniqueKey.Get(channel.Key, channel.Serial)))
            {
                // This is an exact type comparison, so a class derived from MMBWT12mk2Reader does
                // not match and gets the default label.
                if (Controller.Instance.BasicReaders[UniqueKey.Get(channel.Key, channel.Serial)].GetType() == typeof(Instruments.DRASATIX.PF20.T12mk2.MMBWT12mk2Reader))
                {
                    foreach (T12Channel t12Channel in ((Instruments.DRASATIX.PF20.T12mk2.MMBWT12mk2Reader)Controller.Instance.BasicReaders[UniqueKey.Get(channel.Key, channel.Serial)]).ChannelsForDisplay)
                    {
                        // Example: ChannelNo 3 gives "ch3temp", "ch3ohms" and "ch3rh". These map
                        // to Label, Label + " Ohms" and Label + " RH". The first display channel
                        // whose name matches wins.
                        string value = "ch" + t12Channel.ChannelNo.ToString() + "temp";
                        string ohms = "ch" + t12Channel.ChannelNo.ToString() + "ohms";
                        string rh = "ch" + t12Channel.ChannelNo.ToString() + "rh";
                        if (channel.BasicInstrumentChannel.Key == value)
                        {
                            desc = t12Channel.Label;
                            return desc;
                        }
                        if (channel.BasicInstrumentChannel.Key == ohms)
                        {
                            desc = t12Channel.Label + " Ohms";
                            return desc;
                        }
                        if (channel.BasicInstrumentChannel.Key == rh)
                        {
                            desc = t12Channel.Label + " RH";
                            return desc;
                        }
                    }
                }
            }

            // Reached only when no T12 display channel matched, so only the raw key is translated.
            desc = StaticLanguage.GetText(desc);

            return desc;
        }


        #endregion Private Methods

    }
}
