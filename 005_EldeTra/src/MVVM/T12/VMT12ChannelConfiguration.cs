using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EldeTra.MVVM._Lib;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// View model of the probe configuration view: the stored probes, the channels of the
    /// instrument, the probe selected in the list and the property-grid model it is edited
    /// through. An edit of the selected probe goes to each channel that uses a probe with its GUID
    /// (reported to probeConfigChanged) and is saved with the probe store and the channel
    /// configuration.
    /// </summary>
    public class VMT12ChannelConfiguration : INotifyPropertyChanged
    {
        private readonly Action<int, T12Probe> _probeConfigChanged;
        private readonly IT12ChannelConfig _channelConfig;
        private bool _saving;

        private T12Probe _selectedProbe;
        private T12ProbeHeader _editableProbe;

        /// <summary>
        /// Without an instrument: no channels and no stored probes.
        /// </summary>
        public VMT12ChannelConfiguration()
        {
            Probes = new ObservableCollection<T12Probe>();
            Channels = new ObservableCollection<T12Channel>();
        }

        public VMT12ChannelConfiguration(IT12ChannelConfig channelConfig, IT12Options options, Action<int, T12Probe> probeConfigChanged)
        {
            _probeConfigChanged = probeConfigChanged;
            _channelConfig = channelConfig;

            Probes = StaticHelper.LoadT12Probes() ?? new ObservableCollection<T12Probe>();
            Channels = channelConfig.ChannelsForDisplay;
        }

        public ObservableCollection<T12Probe> Probes { get; private set; }

        public ObservableCollection<T12Channel> Channels { get; private set; }

        public T12Probe SelectedProbe
        {
            get
            {
                return _selectedProbe;
            }
            set
            {
                if (_selectedProbe != null)
                {
                    _selectedProbe.PropertyChanged -= SelectedProbe_PropertyChanged;
                }
                _selectedProbe = value;
                if (_selectedProbe != null)
                {
                    _selectedProbe.PropertyChanged += SelectedProbe_PropertyChanged;
                }
                RaisePropertyChanged("SelectedProbe");
            }
        }

        /// <summary>
        /// The selected probe as shown in the property grid: the model of its calculation mode.
        /// </summary>
        public T12ProbeHeader EditableProbe
        {
            get
            {
                return _editableProbe;
            }
            set
            {
                _editableProbe = value;
                RaisePropertyChanged("EditableProbe");
            }
        }

        /// <summary>
        /// The listed probes are copies loaded from the store, so channels are matched by GUID and
        /// take the edited probe. Saving changes the probe's own bookkeeping (date, modified flag),
        /// which is not taken for another edit.
        /// </summary>
        private void SelectedProbe_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_saving)
            {
                return;
            }
            T12Probe probe = (T12Probe)sender;
            for (int i = 0; i < Channels.Count; i++)
            {
                T12Channel channel = Channels[i];
                if (channel.Probe != null && channel.Probe.GUID == probe.GUID)
                {
                    channel.Probe = probe;
                    if (_channelConfig != null)
                    {
                        _channelConfig.ChannelConfiguration.ProbeNames[i] = probe.Label + " " + probe.GUID;
                    }
                    _probeConfigChanged?.Invoke(channel.ChannelNo, probe);
                }
            }
            _saving = true;
            try
            {
                StaticHelper.SaveT12Probes(Probes, DateTime.Now);
                if (_channelConfig != null)
                {
                    StaticHelper.SaveT12ChannelConfiguration(_channelConfig.ChannelConfiguration, _channelConfig.ConcreteComm.Serial);
                }
            }
            finally
            {
                _saving = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
