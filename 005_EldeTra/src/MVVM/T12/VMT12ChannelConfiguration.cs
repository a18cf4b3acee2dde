using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using EldeTra.MVVM._Lib;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// View model of the probe configuration view: the stored probes, the channels of the
    /// instrument, the probe selected in the list and the property-grid model it is edited
    /// through. An edit of the selected probe is reported to probeConfigChanged once for each
    /// channel that uses the probe.
    /// </summary>
    public class VMT12ChannelConfiguration : INotifyPropertyChanged
    {
        private readonly Action<int, T12Probe> _probeConfigChanged;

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

        private void SelectedProbe_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_probeConfigChanged == null)
            {
                return;
            }
            foreach (T12Channel channel in Channels)
            {
                if (channel.Probe == sender)
                {
                    _probeConfigChanged(channel.ChannelNo, (T12Probe)sender);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
