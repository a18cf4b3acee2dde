/*
 * Shared base for the connectable rows. It holds the descriptive text shown for a device and wires
 * RelayCommandConnect to the two abstract methods. Each subclass therefore decides when connecting
 * is allowed and what connecting does with the command parameter.
 */
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Connections
{
    public abstract class MConnectionBase:ObservableClass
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

        public RelayCommand<object> RelayCommandConnect { get; private set; }
        #endregion


        #region internal-Fields

        string _company = "Company?";
        string _deviceName = "Device?";
        string _info;
        string _serial = "Serial?";

        #endregion internal-Fields
        #region Constructors

        protected MConnectionBase()
        {
            // The command is created in the base constructor, before any subclass constructor body
            // runs. Subclasses receive the raw command parameter as object and cast it themselves.
            RelayCommandConnect = new RelayCommand<object>(OnRunRelayCommandConnect, CanExecuteRelayCommandConnect);
        }

        #endregion
        public override string ToString()
        {
            return _deviceName;
        }

        protected abstract bool CanExecuteRelayCommandConnect(object serial);
        protected abstract void OnRunRelayCommandConnect(object serial);
    }
}
