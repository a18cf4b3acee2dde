/*
 * Wraps one connected instrument for data binding: each setter stores its field and raises a
 * change notification. The constructors copy the received id, serial and version in, then replace
 * the passed communication with one fetched from InstrumentCommunications by key. The Ethernet
 * subclass lets the base constructor run first. It then overwrites the serial, label and
 * communication from its connection settings, and copies address, port and serial onto the fetched
 * object.
 */
using System;
using System.Windows.Controls;
using EldeTra.instruments;
using System.Windows;
using EldeTra.MVVM.Connections;

namespace EldeTra.DataView
{
    public class ConcreteCommunication : DRASATIX.WPF.Tools.Command.ObservableClass
    {
        #region privates
        private string _portname;
        private InstrumentCommunication _communication;
        private string _id;
        private string _serial;
        private string _version;
        private string _labelExt;
        private InstrumentCommunications.KeyE _connectedAs;
        private System.String _presetFilePath;
        #endregion
        /// <summary>
        /// Joins company, label and serial with " | ", so company "X", LabelExt "Meter (A1)" and
        /// serial "123" give "X | Meter (A1) | SN 123". Communication must be set before this is
        /// read, and no change notification is raised for it when its parts change.
        /// </summary>
        public string LabelCombined
        {
            get
            {
                return Communication.Company + " | "+ LabelExt + " | SN " + Serial;
            }
        }
        public string PortName
        {
            get => _portname;
            set
            {
                _portname = value;
                RaisePropertyChanged(() => PortName);
            }
        }



        public InstrumentCommunication Communication
        {
            get => _communication;
            set
            {
                _communication = value;
                RaisePropertyChanged(() => Communication);
            }
        }

        public string Id
        {
            get => _id;
            set
            {
                _id = value;
                RaisePropertyChanged(() => Id);
            }
        }


        public string Serial
        {
            get => _serial;
            set
            {
                _serial = value;
                RaisePropertyChanged(() => Serial);
            }
   
        }
        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                RaisePropertyChanged(() => Version);
            }
        }

        public string LabelExt
        {
            get => _labelExt;
            set
            {
                _labelExt = value;
                RaisePropertyChanged(() => LabelExt);
            }
        }

        public InstrumentCommunications.KeyE ConnectedAs
        {
            get => _connectedAs;
            set {
                _connectedAs = value;
                RaisePropertyChanged(() => ConnectedAs);
            }
        }

        public string PresetFilePath
        {
            get { return _presetFilePath; }
            set { 
                _presetFilePath = value;
                RaisePropertyChanged(() => PresetFilePath);
                // Also notifies PresetFileName, which depends on the path.
                RaisePropertyChanged(() => PresetFileName);
            }
        }
        /// <summary>
        /// Returns only the last path segment, so "C:\presets\a.cfg" gives "a.cfg"; a null path
        /// gives null.
        /// </summary>
        public string PresetFileName
        {
            get { 
                    return System.IO.Path.GetFileName(_presetFilePath);
             }
             
        }
        public ConcreteCommunication(InstrumentCommunication ic, string port, string idReceived = "", string serialReceived = "", string version = "")
        {
            this.PortName = port;
            this.Id = idReceived;
            // Turns a null serial into an empty string, while Id and Version are stored exactly as
            // passed, null included.
            this.Serial = string.IsNullOrEmpty(serialReceived) ? "" : serialReceived;
            this.Version = version;
            // With idReceived "A1" and ic.Label "Meter" this gives "Meter (A1)"; an empty or null
            // id leaves just "Meter".
            this.LabelExt = string.IsNullOrEmpty(idReceived) ? ic.Label : ic.Label + " (" + idReceived + ")";

            // Communication is assigned only for serial or virtual input; for any other type it
            // keeps its previous value, which is null on a new object.
            if (ic is SerialCommunication)
            {
                // The stored object comes from InstrumentCommunications by key rather than being
                // ic itself, which is why the baud rate of ic is copied onto it below.
                Communication = InstrumentCommunications.GetSerialIC(ic.Key, true);
                if (Communication is SerialCommunication)
                    (Communication as SerialCommunication).BaudRate = (ic as SerialCommunication).BaudRate;
            }
            else if (ic is VirtualCommunication)
            {
                Communication = InstrumentCommunications.GetVirtualIC(ic.Key, true);
            }
        }
    }
    public class ConcreteCommunicationEthernet : ConcreteCommunication
    {
        /// <summary>
        /// The base constructor runs first with the interface name as port and with serialReceived.
        /// The lines below then replace Serial with settings.Serial, so serialReceived has no
        /// lasting effect, and they repeat the Id, Version and label assignments.
        /// </summary>
        public ConcreteCommunicationEthernet(EthernetCommunication ic, EthernetConnectionSettings settings,
                                             string idReceived = "",
                                             string serialReceived = "", string version = "") : base(ic,settings.InterfaceName,idReceived,serialReceived,version)
        {

            this.Id = idReceived;
            this.Serial = settings.Serial;
            this.Version = version;
            this.LabelExt = string.IsNullOrEmpty(idReceived) ? ic.Label : ic.Label + " (" + idReceived + ")";

            // As in the base, the stored object is fetched by key, and the connection settings are
            // written onto that object rather than onto ic.
            Communication = InstrumentCommunications.GetEthernetIC(ic.Key, true);
            EthernetCommunication e = Communication as EthernetCommunication;
            e.IpAddress = settings.IpAddress;
            e.Port = settings.Port;
            e.Serial = settings.Serial;
        }

    }
}
