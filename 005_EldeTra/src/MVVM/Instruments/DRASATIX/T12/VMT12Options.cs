using System.Collections.ObjectModel;
using System.Linq;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.T12;

namespace EldeTra.MVVM.Instruments.DRASATIX.T12
{
    /// <summary>
    /// View model of the T12 options view: every channel of every connected instrument as a
    /// possible dew point or chamber pressure reference, and the working copy (CRUDObj) of the
    /// reader's selections the view edits.
    /// </summary>
    public class VMT12Options
    {
        /// <summary>
        /// The selections being edited, taken from the reader when the view opens.
        /// </summary>
        public class T12OptionsCRUD
        {
            public ChannelX SelectedChannel { get; set; }
            public ChannelX SelectedChannelChamberPressure { get; set; }
        }

        public VMT12Options(VMT12Instrument vmT12, IT12Reader reader, IT12Options options, InstrumentOptionsView view)
        {
            Channels = GetAllChannels();
            ChannelsChamberPressure = GetAllChannels();
            CRUDObj = new T12OptionsCRUD
            {
                SelectedChannel = reader.selectedChannel,
                SelectedChannelChamberPressure = reader.selectedChannelChamberPressure
            };
        }

        public ObservableCollection<ChannelX> Channels { get; private set; }

        public ObservableCollection<ChannelX> ChannelsChamberPressure { get; private set; }

        public T12OptionsCRUD CRUDObj { get; private set; }

        /// <summary>
        /// The entry of channels for the same instrument serial and channel key as channel; the
        /// first entry when none matches (or channel is null), null for an empty list.
        /// </summary>
        public ChannelX FindChannel(ObservableCollection<ChannelX> channels, ChannelX channel)
        {
            ChannelX found = null;
            if (channel != null)
            {
                found = channels.FirstOrDefault(c => c.Serial == channel.Serial && c.ChannelKey == channel.ChannelKey);
            }
            return found ?? channels.FirstOrDefault();
        }

        /// <summary>
        /// One entry per channel of each connected reader, named by the channel's description.
        /// </summary>
        private static ObservableCollection<ChannelX> GetAllChannels()
        {
            var channels = new ObservableCollection<ChannelX>();
            foreach (MBasicInstrumentReader reader in Core.Controller.Instance.BasicReaders.Values)
            {
                foreach (MBasicInstrumentChannel channel in reader.Data.Channels)
                {
                    channels.Add(new ChannelX
                    {
                        Instrument = reader.ConcreteComm.LabelExt,
                        Serial = reader.ConcreteComm.Serial,
                        Name = string.IsNullOrEmpty(channel.Description) ? channel.Key : channel.Description,
                        ChannelKey = channel.Key,
                        BasicReader = reader
                    });
                }
            }
            return channels;
        }
    }
}
