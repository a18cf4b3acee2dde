/*
 * Holds the settings for one firmware upload sequence: sender and receiver tags, the chosen local
 * release file and its remote target path, the write mode, packet size and delay between packets.
 * Assigning FirmwareFile derives FirmwareFilePathSrc and FirmwareFilePathDst at that moment, and
 * the destination uses whatever FirmwareRemoteDirectory holds then. Update copies the search
 * directory, remote directory and packet size from the instrument's CommonSettings. So
 * FirmwareFile should be assigned after Update, or the destination is built from the empty default
 * directory.
 */
using System;
using System.Collections.ObjectModel;
using TelegramLib;
using DRASATIX.WPF.Tools.Communication;

using static TelegramLib.DataFileWriteReqV1;

namespace DRASATIX.WPF.Tools.Communication.TelegramSequences
{
    public class SequenceFirmwareUpdateConfig : SequenceConfigBase
    {
        private string _source = "";

        private string _destination = "";

        public string SrcDst => "@" + Source + ";" + Destination + "@";

        public string DstSrc => "@" + Destination + ";" + Source + "@";

        public string Source
        {
            get
            { 
                return _source;
            }
            set
            {
                _source = value;
                // Both tag strings are computed from Source, so their change notifications are
                // raised here as well.
                OnPropertyChanged("Source");
                OnPropertyChanged("SrcDst");
                OnPropertyChanged("DstSrc");
            }
        }

        public string Destination
        {
            get
            { 
                return _destination;
            }
            set
            {
                _destination = value;
                OnPropertyChanged("Destination");
                OnPropertyChanged("SrcDst");
                OnPropertyChanged("DstSrc");
            }
        }
        private string _searchDirectory = @"n:\Entwicklung\SoftwareReleases";

        /// <summary>
        /// The directory search for the release firmware files
        /// </summary>
        public string SearchDirectory
        {
            get
            { 
                return _searchDirectory;
            }
            set
            {
                _searchDirectory = value;
                OnPropertyChanged("SearchDirectory");
            }
        }

        /// <summary>
        /// The list of release files to choose from; nothing in this class fills it.
        /// </summary>
        ObservableCollection<CommonSettings.Instrument.FileDetail> _firmwareFiles = new ObservableCollection<CommonSettings.Instrument.FileDetail>();
        /// <summary>
        /// The release firmware files found
        /// </summary>
        public ObservableCollection<CommonSettings.Instrument.FileDetail> FirmwareFiles
        {
            get
            {
                return _firmwareFiles;
            }
            set
            {
                _firmwareFiles = value;
                OnPropertyChanged("FirmwareFiles");
            }
        }
        private CommonSettings.Instrument.FileDetail _firmwareFile = new CommonSettings.Instrument.FileDetail();

        public CommonSettings.Instrument.FileDetail FirmwareFile
        {
            get
            { 
                return _firmwareFile;
            }
            set
            {
                _firmwareFile = value;
                // A null selection clears both paths, and a file with a null FilePath gives an
                // empty source path.
                FirmwareFilePathSrc = value == null ? "" : value.FilePath ?? "";
                // The two parts are joined with no separator, so the directory needs a trailing
                // slash: "/var/update/" + "a.tar.gz" gives "/var/update/a.tar.gz". Changing
                // FirmwareRemoteDirectory later does not recompute this value.
                FirmwareFilePathDst = value == null ? "" : FirmwareRemoteDirectory + value.FileName;
                OnPropertyChanged("FirmwareFile");
            }
        }

        private string _firmwareFilePathSrc = "";

        /// <summary>
        ///The selected firmware image
        /// </summary>
        public string FirmwareFilePathSrc
        {
            get
            { 
                return _firmwareFilePathSrc;
            }
            // Only the FirmwareFile setter writes this, so it always follows the current
            // selection.
            private set
            {
                _firmwareFilePathSrc = value;
                OnPropertyChanged("FirmwareFilePathSrc");
            }
        }

        private string _firmwareRemoteDirectory = "";

        /// <summary>
        /// Files will be copied into this directory on the instrument
        /// </summary>
        public string FirmwareRemoteDirectory
        {
            get
            { 
                return _firmwareRemoteDirectory;
            }
            private set
            {
                _firmwareRemoteDirectory = value;
                OnPropertyChanged("FirmwareRemoteDirectory");
            }
        }

        private string _firmwareFilePathDst = "";

        /// <summary>
        /// The where the image should be sent to
        /// </summary>
        public string FirmwareFilePathDst
        {
            get
            { 
                return _firmwareFilePathDst;
            }
            private set
            {
                _firmwareFilePathDst = value;
                OnPropertyChanged("FirmwareFilePathDst");
            }
        }

        /// <summary>
        /// This reads the field directly: "/var/update/a.tar.gz" gives "/var/update/a.tar.gz.tmp".
        /// No change notification is raised for it when the destination changes.
        /// </summary>
        public string FirmwareFilePathDstTmp => _firmwareFilePathDst+ ".tmp";

        private ModeE _mode = ModeE.Overwrite;

        public ModeE Mode
        {
            get
            { 
                return _mode;
            }
            set
            {
                _mode = value;
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Stays at 50000 unless UpdateInterfaceBased picks a size for a serial or TCP link.
        /// </summary>
        private int _packetSize = 50000;

        public int PacketSize
        {
            get
            { 
                return _packetSize;
            }
            set
            {
                _packetSize = value;
                OnPropertyChanged("PacketSize");
            }
        }

        public int PacketDelayInMs
        {
            get
            { 
                return _packetDelayInMs;
            }
            set
            {
                _packetDelayInMs = value;
                OnPropertyChanged("PacketDelayInMs");
            }
        }

        /// <summary>
        /// Update never changes this delay, so it stays at 100 ms unless set from outside.
        /// </summary>
        private int _packetDelayInMs = 100;

        public SequenceFirmwareUpdateConfig()
        {
            // "ssfff" is seconds plus milliseconds: at 12:00:07.042 this gives
            // "FirmwareUpdater07042". The five digits repeat every minute.
            Source = "FirmwareUpdater" + DateTime.Now.ToString("ssfff");
        }

        /// <summary>
        /// Write information into the file sequence 
        /// </summary>
        public void Update(MInstrument instrument, ICommunication communication)
        {
            // The two steps set different properties and do not depend on each other's result.
            UpdateIdBased(instrument);
            UpdateInterfaceBased(instrument,communication);
        }

        /// <summary>
        /// Based on the instrument, read the expected location of the firmware files and the remote directory
        /// </summary>
        /// <param name="instrument"></param>
        private void UpdateIdBased(MInstrument instrument)
        {
            // With no settings, every value from the previous call or the defaults is kept.
            if(instrument.Settings!=null)
            { 
                // CV180 is tested first, so an id containing both CV180 and a T12 tag takes this
                // branch. Ids matching neither leave the values unchanged.
                if (instrument.Id.Contains("CV180"))
                { 
                    SearchDirectory = instrument.Settings.CV180.SearchDirectory;
                    // This writes into the FirmwareFile object already held and bypasses its
                    // setter, so FirmwareFilePathSrc and FirmwareFilePathDst keep their earlier
                    // values.
                    FirmwareFile.FilePath = instrument.Settings.CV180.FirmwareLocalPath;
                    FirmwareRemoteDirectory = instrument.Settings.CV180.RemoteDirectory;
                }
                else if (instrument.Id.Contains("T12S") || instrument.Id.Contains("T12-S") || instrument.Id.Contains("T12mk2"))
                {
                    SearchDirectory = instrument.Settings.T12S.SearchDirectory;
                    FirmwareFile.FilePath = instrument.Settings.T12S.FirmwareLocalPath;
                    FirmwareRemoteDirectory = instrument.Settings.T12S.RemoteDirectory;
                }
            }
        }
            
        /// <summary>
        /// Based on the communication interface, i.e. serial port or TCP, get the expected packet size
        /// </summary>
        /// <param name="instrument"></param>
        /// <param name="communication"></param>
        private void UpdateInterfaceBased(MInstrument instrument, ICommunication communication)
        { 
            if(instrument.Settings != null)
            {
                // The two tests are independent; a link that is neither type leaves PacketSize as
                // it was.
                if(communication is LockableSerialPort)
                { 
                    PacketSize = instrument.Settings.Communication.UartPacketSize;
                }
                if (communication is Network.Tcp)
                {
                    PacketSize = instrument.Settings.Communication.TcpPacketSize;
                }
            }
        }
        
    }
}
