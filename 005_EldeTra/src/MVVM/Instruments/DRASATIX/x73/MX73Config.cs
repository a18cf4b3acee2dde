using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;

namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    /// <summary>
    /// Configuration shown in the x73 coefficient window: the mirror and the external PT100
    /// coefficients and a list of channel check boxes. The check boxes are stored in
    /// settings\x73\X73Config.xml.
    /// </summary>
    public class MX73Config
    {
        /// <summary>
        /// One check box of the window.
        /// </summary>
        public class Channel : ObservableClass
        {
            private bool _isChecked;

            public string Name { get; set; }

            public bool IsChecked
            {
                get { return _isChecked; }
                set { _isChecked = value; RaisePropertyChanged("IsChecked"); }
            }

            public static void SelectAll(IEnumerable<Channel> channels)
            {
                foreach (Channel channel in channels)
                {
                    channel.IsChecked = true;
                }
            }

            public static void UnselectAll(IEnumerable<Channel> channels)
            {
                foreach (Channel channel in channels)
                {
                    channel.IsChecked = false;
                }
            }
        }

        public MX73Config()
        {
            Checkboxes = new ObservableCollection<Channel>();
        }

        public MX73Config(MCoefficients mirrorCoefficients, MCoefficients externalCoefficients)
            : this()
        {
            MirrorCoefficients = mirrorCoefficients;
            ExternalCoefficients = externalCoefficients;
        }

        [XmlIgnore]
        public MCoefficients MirrorCoefficients { get; set; }

        [XmlIgnore]
        public MCoefficients ExternalCoefficients { get; set; }

        public ObservableCollection<Channel> Checkboxes { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(Directories.ApplicationDirectory, "settings", "x73", "X73Config.xml"); }
        }

        /// <summary>
        /// The stored configuration; a new one when none is stored or it cannot be read.
        /// </summary>
        public static MX73Config Deserialize()
        {
            return FileSerializerBase.Deserialize(FilePath, new MX73Config(), false);
        }
    }
}
