using System.Net.Configuration;

using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Contains information about a channel of a T12 series
    /// </summary>
    public class ChannelX
    {
        /// <summary>
        /// B0 0001 etc
        /// </summary>
        public string Instrument { get; set; }
        /// <summary>
        /// 00001.B01
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// 00001.B01 or anything User defined
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 00001.B01_01
        /// </summary>
        public string ChannelKey { get; set;}

        /// <summary>
        /// Stays null until a reader is assigned, so callers must check before use.
        /// MBasicInstrumentReader is not defined in this file.
        /// </summary>
        public MBasicInstrumentReader BasicReader { get; set; } = null;
        /// <summary>
        /// Parameterless constructor so instances can be created empty and filled through the
        /// setters.
        /// </summary>
        public ChannelX() { }
    }
}
