using System.Net.Configuration;

using EldeTra.MVVM.Basic;


namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Contains information about a channel of a T122 series
    /// </summary>
    public class ChannelReference
    {
        /// <summary>
        /// Key identifying the channel; the shown code places no rule on its format or uniqueness.
        /// </summary>
        public string Key { get; set; }
        public MBasicInstrumentData Source { get; set; } = null;
        public ChannelReference() { }

    }
}
