using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.Core.Scanning;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Connections;
using NLog;

namespace EldeTra.Core
{
    /// <summary>
    /// Connections: the scanner and its instrument lists, connecting and disconnecting
    /// instruments (one reader each), virtual devices, and the saved connection list.
    /// </summary>
    partial class Controller
    {
        private static readonly Logger ConnectionsLogger = LogManager.GetLogger("EldeTra.Core.Controller.Connections");

        private Scanner _scanner;

        /// <summary>
        /// Port name of virtual devices, which have no link.
        /// </summary>
        private const string VirtualPortName = "Virtual";

        #region Registry

        /// <summary>
        /// The scanner; built on first use with the communications of every supported instrument.
        /// </summary>
        internal Scanner Scanner
        {
            get
            {
                if (_scanner == null)
                {
                    _scanner = new Scanner();
                    InstrumentCommunications.GetSupported(_scanner.KnownCommunications);
                }
                return _scanner;
            }
        }

        public ObservableCollection<InstrumentCommunication> KnownCommunications
        {
            get { return Scanner.KnownCommunications; }
        }

        public ObservableCollection<ConcreteCommunication> InstrumentsConnected
        {
            get { return Scanner.InstrumentsConnected; }
        }

        public ObservableCollection<ConcreteCommunication> AvailableInstruments
        {
            get { return Scanner.AvailableInstruments; }
        }

        public Dictionary<UniqueKey, MBasicInstrumentReader> BasicReaders { get; } = new Dictionary<UniqueKey, MBasicInstrumentReader>();

        public Dictionary<UniqueKey, MBasicInstrumentData> BasicDatas { get; } = new Dictionary<UniqueKey, MBasicInstrumentData>();

        public ObservableCollection<MBasicInstrumentData> ObservableBasicDatas { get; } = new ObservableCollection<MBasicInstrumentData>();

        #endregion

        #region Connect and disconnect

        /// <summary>
        /// Creates the reader of the instrument, registers it and its data and shows its view. An
        /// instrument that is connected already, or whose reader cannot be created, is left as it
        /// is.
        /// </summary>
        public void ConnectNewInstrument(ConcreteCommunication iosp)
        {
            if (iosp == null || iosp.Communication == null)
            {
                return;
            }
            if (BasicReaders.ContainsKey(UniqueKey.Get(iosp.Communication.Key, iosp.Serial)))
            {
                ConnectionsLogger.Warn("Already connected: " + iosp.LabelCombined);
                return;
            }

            var data = new MBasicInstrumentData();
            MBasicInstrumentReader reader = CreateReader(iosp, data);
            if (reader == null)
            {
                ConnectionsLogger.Error("Could not connect " + iosp.LabelCombined + " on " + iosp.PortName);
                return;
            }

            // The reader may have read the serial from the instrument, so the key is taken now.
            UniqueKey key = UniqueKey.Get(reader.ConcreteComm.Communication.Key, reader.ConcreteComm.Serial);
            BasicReaders[key] = reader;
            BasicDatas[key] = data;
            ObservableBasicDatas.Add(data);
            Scanner.InstrumentHasBeenConnected(reader.ConcreteComm);

            ShowInstrumentView(reader);

            foreach (MBasicInstrumentReader other in BasicReaders.Values.Where(r => r != reader).ToList())
            {
                other.NotifyInstrumentConnected();
            }
        }

        /// <summary>
        /// The reader of each instrument family, by the key of its descriptor.
        /// </summary>
        private MBasicInstrumentReader CreateReader(ConcreteCommunication iosp, MBasicInstrumentData data)
        {
            bool debugMode = IsDebugMode;
            switch (iosp.Communication.Key)
            {
                case InstrumentCommunications.KeyE.FensorHG201:
                    return MVVM.FensorHG201.MFensorHG201Reader.CreateObject(iosp, data, debugMode, MVVM.FensorHG201.MFensorHG201Reader.ProfilerModeE.ThreeChannels);
                case InstrumentCommunications.KeyE.HMT330:
                    return MVVM.Vaisala.Vaisala_HMT330.CreateObject(iosp, data, debugMode);
                default:
                    ConnectionsLogger.Error("No reader for " + iosp.Communication.Key);
                    return null;
            }
        }

        /// <summary>
        /// Stops the reader, releases its link and removes it with its data and view.
        /// </summary>
        public void DisconnectInstrument(UniqueKey key)
        {
            MBasicInstrumentReader reader;
            if (key == null || !BasicReaders.TryGetValue(key, out reader))
            {
                return;
            }

            reader.Stop();
            BasicReaders.Remove(key);
            MBasicInstrumentData data;
            if (BasicDatas.TryGetValue(key, out data))
            {
                BasicDatas.Remove(key);
                ObservableBasicDatas.Remove(data);
            }
            HideInstrumentView(reader);

            // A serial instrument can be connected again from the scanner's list; other links are
            // entered anew.
            if (reader.ConcreteComm.Communication.CommunicationType == InstrumentCommunicationType.Serial)
            {
                Scanner.InstrumentHasBeenDisconnected(reader.ConcreteComm);
            }
            else
            {
                InstrumentsConnected.Remove(reader.ConcreteComm);
            }

            foreach (MBasicInstrumentReader other in BasicReaders.Values.ToList())
            {
                other.NotifyInstrumentDisconnected();
            }
        }

        public void DisconnectInstrument(ConcreteCommunication iosp)
        {
            KeyValuePair<UniqueKey, MBasicInstrumentReader> entry = BasicReaders.FirstOrDefault(r => r.Value.ConcreteComm == iosp);
            DisconnectInstrument(entry.Key);
        }

        /// <summary>
        /// True when a connected instrument has this serial.
        /// </summary>
        public bool IsConnected(string serial)
        {
            return InstrumentsConnected.Any(c => c.Serial == serial);
        }

        #endregion

        /// <summary>
        /// At start: the scan of the serial ports, when the feature settings ask for it.
        /// </summary>
        partial void InitializeConnections()
        {
            if (FeatureSet.WorkflowSettings.Scanner.EnableScanAtStartup)
            {
                Scanner.Run();
            }
        }

        /// <summary>
        /// At close: the scan stops and every instrument is disconnected.
        /// </summary>
        partial void CloseConnections()
        {
            Scanner.Cancel();
            foreach (UniqueKey key in BasicReaders.Keys.ToList())
            {
                DisconnectInstrument(key);
            }
        }

        #region Virtual devices

        /// <summary>
        /// The connection of a virtual device with the given serial; null when the communication
        /// is no virtual one or the serial is in use.
        /// </summary>
        public ConcreteCommunication AddVirtualDevice(InstrumentCommunication ic, string serial)
        {
            if (!(ic is VirtualCommunication) || string.IsNullOrEmpty(serial) || IsConnected(serial))
            {
                return null;
            }
            return new ConcreteCommunication(ic, VirtualPortName, ic.IdnConfirm, serial, "");
        }

        /// <summary>
        /// Connects a virtual debug device with a new serial.
        /// </summary>
        public void ActivateVirtualInstrument()
        {
            InstrumentCommunication ic = InstrumentCommunications.GetVirtualIC(InstrumentCommunications.KeyE.VirtualDebug);
            ConcreteCommunication iosp = AddVirtualDevice(ic, VirtualSerialNumber.GetUnique());
            if (iosp != null)
            {
                ConnectNewInstrument(iosp);
            }
        }

        #endregion

        #region Saved connections

        private static string ConnectionsFilePath
        {
            get { return $@"{Directories.ApplicationDirectory}\Settings\GeckoConnections.xml"; }
        }

        /// <summary>
        /// Writes the running connections to the connections file.
        /// </summary>
        public void SaveConnections()
        {
            var saved = new SavedConnections();
            foreach (ConcreteCommunication iosp in InstrumentsConnected)
            {
                var entry = new SavedConnections.Connection
                {
                    Key = iosp.Communication.Key,
                    CommunicationType = iosp.Communication.CommunicationType,
                    PortName = iosp.PortName,
                    Id = iosp.Id,
                    Serial = iosp.Serial,
                    Version = iosp.Version
                };
                if (iosp.Communication is SerialCommunication serial)
                {
                    entry.BaudRate = serial.BaudRate;
                }
                if (iosp.Communication is EthernetCommunication ethernet)
                {
                    entry.IpAddress = ethernet.IpAddress;
                    entry.Port = ethernet.Port;
                }
                saved.Connections.Add(entry);
            }

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(ConnectionsFilePath));
                var serializer = new XmlSerializer(typeof(SavedConnections));
                using (var writer = new StreamWriter(ConnectionsFilePath))
                {
                    serializer.Serialize(writer, saved);
                }
            }
            catch (Exception ex)
            {
                ConnectionsLogger.Error("Saving connections to " + ConnectionsFilePath + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Connects every instrument of the connections file that is not connected yet.
        /// </summary>
        public void LoadConnections()
        {
            SavedConnections saved;
            try
            {
                var serializer = new XmlSerializer(typeof(SavedConnections));
                using (var reader = new StreamReader(ConnectionsFilePath))
                {
                    saved = (SavedConnections)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                ConnectionsLogger.Error("Loading connections from " + ConnectionsFilePath + ": " + ex.Message);
                return;
            }

            foreach (SavedConnections.Connection entry in saved.Connections)
            {
                if (BasicReaders.ContainsKey(UniqueKey.Get(entry.Key, entry.Serial)))
                {
                    continue;
                }

                ConcreteCommunication iosp = null;
                switch (entry.CommunicationType)
                {
                    case InstrumentCommunicationType.Serial:
                        var serial = InstrumentCommunications.GetSerialIC(entry.Key) as SerialCommunication;
                        if (serial != null)
                        {
                            serial.BaudRate = entry.BaudRate;
                            iosp = new ConcreteCommunication(serial, entry.PortName, entry.Id, entry.Serial, entry.Version);
                        }
                        break;
                    case InstrumentCommunicationType.Network:
                        var ethernet = InstrumentCommunications.GetEthernetIC(entry.Key) as EthernetCommunication;
                        if (ethernet != null)
                        {
                            var settings = new EthernetConnectionSettings(false) { IpAddress = entry.IpAddress, Port = entry.Port, Serial = entry.Serial };
                            iosp = new ConcreteCommunicationEthernet(ethernet, settings, entry.Id, entry.Serial, entry.Version);
                        }
                        break;
                    case InstrumentCommunicationType.Virtual:
                        iosp = AddVirtualDevice(InstrumentCommunications.GetVirtualIC(entry.Key), entry.Serial);
                        break;
                }

                if (iosp != null)
                {
                    ConnectNewInstrument(iosp);
                }
            }
        }

        /// <summary>
        /// Content of the connections file.
        /// </summary>
        [Serializable]
        [XmlRoot("Connections")]
        public class SavedConnections
        {
            [XmlElement("Connection")]
            public List<Connection> Connections { get; set; } = new List<Connection>();

            public class Connection
            {
                public InstrumentCommunications.KeyE Key { get; set; }
                public InstrumentCommunicationType CommunicationType { get; set; }
                public string PortName { get; set; }
                public string Id { get; set; }
                public string Serial { get; set; }
                public string Version { get; set; }
                public int BaudRate { get; set; }
                public string IpAddress { get; set; }
                public int Port { get; set; }
            }
        }

        #endregion
    }
}
