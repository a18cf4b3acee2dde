/*
 * Counterpart of MConnectionBase for rows that can be disconnected. It carries the same
 * descriptive device text and exposes a parameterless RelayCommandDisconnect. Whether that command
 * is available, and what it does, come from the two abstract methods a subclass implements.
 */
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public abstract class MDisconnectionBase:ObservableClass
    {
        #region Properties
        public string Company
        {
            get { return _company; }
            set { _company = value; RaisePropertyChanged();}
        }
        public string DeviceName
        {
            get { return _deviceName; }
            set { _deviceName = value; RaisePropertyChanged(); }
        }
        public string Info
        {
            get { return _info; }
            set { _info = value; RaisePropertyChanged(); }
        }
        public string Serial
        {
            get{ return _serial; }
            set{ _serial = value; RaisePropertyChanged(); }
        }

        #endregion

        #region Commands

        public RelayCommand RelayCommandDisconnect { get; private set; }
        #endregion


        #region internal-Fields

        string _company = "Company?";
        string _deviceName = "Device?";
        string _info;
        string _serial = "Serial?";

        #endregion internal-Fields
        #region Constructors

        protected MDisconnectionBase()
        {
            // Unlike the connect command, this one takes no parameter, so the subclass must act on
            // state it already holds.
            RelayCommandDisconnect = new RelayCommand(OnRunRelayCommandDisconnect, CanExecuteRelayCommandDisconnect);
        }

        #endregion
        /// <summary>
        /// Returns only the device name, so a row formatted as text shows that name.
        /// </summary>
        public override string ToString()
        {
            return _deviceName;
        }

        protected abstract bool CanExecuteRelayCommandDisconnect();
        protected abstract void OnRunRelayCommandDisconnect();
    }
}
