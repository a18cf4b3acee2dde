/*
 * Models connecting to a network instrument. EthernetConnectionSettings holds an editable serial,
 * IP address and port, and MEthernetConnection pairs one such settings object with a known
 * EthernetCommunication. Its connect command takes a settings object as its parameter and accepts
 * it only with a parseable IP and a positive port. It then builds a ConcreteCommunicationEthernet
 * from the matching known communication and passes it to Controller.Instance.ConnectNewInstrument.
 */
using System.Linq;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using NLog;
using System.Net;
using System.Windows;

namespace EldeTra.MVVM.Connections
{
    public class EthernetConnectionSettings : ObservableClass
    {
        public string Serial
        {
            get { return _serial; }
            set
            {
                _serial = value;
                RaisePropertyChanged();
            }
        }
        
        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                _ipAddress = value;
                RaisePropertyChanged();
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                RaisePropertyChanged();
            }
        }

        public string InterfaceName
        {
            // Read-only text built from the address and port; with the defaults it is
            // [x.x.x.x]:6341.
            get { return $"{IpAddress}:{Port}"; }
        }

        public bool IsSerialEditable
        {
            get { return _isSerialEditable; }
            set
            {
                _isSerialEditable = value;
                RaisePropertyChanged();
            }
        }

        #region internal

        private bool _isSerialEditable;
        private string _serial = "";
        private string _ipAddress = "[x.x.x.x]";
        private int _port = 6341;

        /// <summary>
        /// True starts the serial as Serial?; false leaves it empty until a caller sets it.
        /// </summary>
        public EthernetConnectionSettings(bool initialSerial)
        {
            if (initialSerial)
            {
                _serial = "Serial?";
            }

        }

        #endregion
    }
    public class MEthernetConnection: MConnectionBase
    {

        #region FIELDS

        EthernetCommunication _instrument;
        EthernetConnectionSettings _networkConfig;

        #endregion

        #region Properties

        public EthernetCommunication Instrument
        {
            get
            {
                return _instrument;
            }
            set
            {
                _instrument = value;
                RaisePropertyChanged();
            }
        }

        public EthernetConnectionSettings NetworkConfig
        {
            get
            {
                return _networkConfig;
            }
            set
            {
                _networkConfig = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Constructors

        public MEthernetConnection(bool x)
        {
            Serial = "Serial?";
            _networkConfig = new EthernetConnectionSettings(x);
        }
        #endregion

        protected override bool CanExecuteRelayCommandConnect(object data)
        {
            IPAddress ipAddress;
            // For example, the default address [x.x.x.x] fails IPAddress.TryParse, and port 0
            // fails the last test; either one disables the command.
            return data is EthernetConnectionSettings a && IPAddress.TryParse(a.IpAddress, out ipAddress) && a.Port > 0;
        }

        protected override void OnRunRelayCommandConnect(object data)
        {
            var config = data as EthernetConnectionSettings;
            // A match needs both the label and the Ethernet type; if nothing matches, the command
            // does nothing.
            InstrumentCommunication item = Controller.Instance.KnownCommunications.FirstOrDefault(i => i.Label == this.DeviceName && i is EthernetCommunication);
            if (item != null)
            {
                (item as EthernetCommunication).IpAddress = NetworkConfig.IpAddress;
                var newInstrument =
                    new ConcreteCommunicationEthernet(
                        (item as EthernetCommunication), config, item.IdnConfirm, "", "");
                Controller.Instance.ConnectNewInstrument(newInstrument);
            }
        }
    }
}
