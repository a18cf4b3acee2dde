using NLog;
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace EldeTra.MVVM.Instruments.DRASATIX.UIDAQ
{
    /// <summary>
    /// Datacontainer-Klasse, die ausschließlich zum Speichern von Konfigurationsdaten genutzt wird
    /// </summary>
    [Serializable]
    [XmlRoot("UIDAQConfig")]
    public class MMBWUIDAQConfig
    {
        // Class fields
        #region fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion fields

        // Properties and indexer
        #region properties
        public string ChannelConfigFilePath { get; set; } = Application.StartupPath + @"\Settings\UIDAQ\ChannelConfig.uidaq";
        #endregion properties

        #region constructors
        /// <summary>
        /// XML serialization needs a public parameterless constructor; the default path above is
        /// kept unless the file overrides it.
        /// </summary>
        public MMBWUIDAQConfig()
        {
           
        }
        #endregion
    }
}
