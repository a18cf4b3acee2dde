using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Graph
{
    /// <summary>
    /// Names a channel of one instrument across all instruments, in the form of
    /// MBasicInstrumentChannel.UniqueId: company, instrument key, serial and channel key.
    /// </summary>
    public class Unique
    {
        public MBasicInstrumentData BasicInstrumentData { get; private set; }
        public string ChannelKey { get; private set; }
        public string Name { get; private set; }

        public Unique(MBasicInstrumentData basicInstrumentData, string channelKey)
        {
            BasicInstrumentData = basicInstrumentData;
            ChannelKey = channelKey;
            Name = basicInstrumentData.Company + '_' + basicInstrumentData.Owner.ConcreteComm.Communication.Key + '_' + basicInstrumentData.Serial + '_' + channelKey;
        }
    }
}
