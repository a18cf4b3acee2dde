using DRASATIX.WPF.Tools.Command;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Graph
{
    /// <summary>
    /// One instrument channel offered to or shown on the chart, with the instrument it belongs to.
    /// </summary>
    public class MGraphChannel : ObservableClass
    {
        public string Label { get; private set; }
        public string Serial { get; private set; }
        /// <summary>
        /// Instrument key; with Serial it finds the reader in Controller.BasicReaders.
        /// </summary>
        public InstrumentCommunications.KeyE Key { get; private set; }
        public MBasicInstrumentChannel BasicInstrumentChannel { get; private set; }
        public MBasicInstrumentData BasicInstrumentData { get; private set; }
        public Unique Unique { get; private set; }

        public MGraphChannel(string label, string serial, InstrumentCommunications.KeyE key, MBasicInstrumentChannel basicInstrumentChannel, MBasicInstrumentData basicInstrumentData)
        {
            Label = label;
            Serial = serial;
            Key = key;
            BasicInstrumentChannel = basicInstrumentChannel;
            BasicInstrumentData = basicInstrumentData;
            Unique = new Unique(basicInstrumentData, basicInstrumentChannel.Key);
        }

        /// <summary>
        /// Text of the channel lists: serial and display name of the channel.
        /// </summary>
        public override string ToString()
        {
            return Serial + " " + VMGraphChannelConfig.GetDescription(this);
        }
    }
}
