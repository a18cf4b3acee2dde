/*
 * Lets the user pick a port and a baud rate for a known serial device and connect it by hand. The
 * constructor's call to RefreshCom fills ComNames with a placeholder followed by the detected
 * ports in numeric order. The connect command finds the known communication whose Label equals
 * DeviceName and writes the chosen baud rate into it. It then hands a new ConcreteCommunication
 * for ComName to Controller.Instance.ConnectNewInstrument.
 */
using System.Collections.ObjectModel;
using System.Linq;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public class MComManualConnection:MConnectionBase
    {
        #region Properties
        public int Baudrate
        {
            get { return _baudrate; }
            set { _baudrate = value; RaisePropertyChanged(); }
        }

        public ObservableCollection<int> BaudRates
        {
            get { return _baudRates; }
            set
            {
                _baudRates = value;
                RaisePropertyChanged();
            }
        }
        public string ComName
        {
            get { return _comName; }
            set { _comName = value; RaisePropertyChanged();}
        }
        public ObservableCollection<string> ComNames
        {
            get { return _comNames; }
            set
            {
                _comNames = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region Commands

        public RelayCommand<string> RelayCommandXXX { get; private set; }
        public RelayCommand<string> RelayCommandCheckComPort { get; private set; }
        #endregion

        #region internal-Fields


        private int _baudrate = 9600;
        private ObservableCollection<int> _baudRates = new ObservableCollection<int> { 75, 110, 300, 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        private string _comName = "COM?";
        private ObservableCollection<string> _comNames = new ObservableCollection<string>();
        /// <summary>
        /// This placeholder is kept at index 0 of ComNames, and MComManualConnections also assigns
        /// it to each new row.
        /// </summary>
        public const string ComNameDefault = "COM?";

        #endregion internal-Fields
        #region Constructors

        public MComManualConnection()
        {
            RefreshCom();
        }

        public void RefreshCom()
        {
            _comNames.Clear();
            _comNames.Add(ComNameDefault);
            var list = LockableSerialPort.GetPortNamesExtended(Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesSimpleCleaning,
                Controller.Instance.FeatureSet.CommunicationSettings.SerialPortCommon.PortNamesRegexCleaning);
            if (list != null && list.Length > 0)
            {
                int maxlen = list.Max(p => p.Length);
                // Sorts on the part after the leading letters, left-padded with zeros to the
                // longest name length. With COM3 and COM10, maxlen is 5, which gives 00003 and
                // 00010, so COM3 comes before COM10.
                foreach (string item in list.OrderBy(p => p.Substring(p.TakeWhile(char.IsLetter).Count()).PadLeft(maxlen, '0')))
                    _comNames.Add(item);
                // Index 0 is the placeholder added above, so a refresh that finds ports resets the
                // selection to COM?. When no ports are found, ComName is left as it was.
                ComName = _comNames.ElementAt(0);
            }
        }

        #endregion
        protected override bool CanExecuteRelayCommandConnect(object serial)
        {
            return true;
        }

        protected override void OnRunRelayCommandConnect(object data)
        {
            var x = data as string;
            InstrumentCommunication item = Controller.Instance.KnownCommunications.FirstOrDefault(i => i.Label == this.DeviceName);
            // If no known communication has that label, the command does nothing.
            if (item != null)
            {
                (item as SerialCommunication).BaudRate = this.Baudrate;
                var newInstrument =
                    new ConcreteCommunication(
                        (item as SerialCommunication), ComName, "", x, "");
                Controller.Instance.ConnectNewInstrument(newInstrument);
            }
        }
    }
}
