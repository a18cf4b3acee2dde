using System.ComponentModel;
using DRASATIX.WPF.Tools.UserControls.SmartDevice;

namespace EldeTra.MVVM.Instruments._Shared.SmartDevice
{
    /// <summary>
    /// Model of the smart device window: its title and the smart devices of one instrument, which
    /// the opener sets up (communication, source, destinations, export folder, main instrument)
    /// before the window is shown. ViewModel holds the read/write/export commands on them.
    /// </summary>
    public class VmSmartDevicesWindow : INotifyPropertyChanged
    {
        private string _title = "Smart devices";

        public VmSmartDevicesWindow()
        {
            SmartDevices = new MSmartDevices();
            ViewModel = new VmSmartDevices() { Model = SmartDevices };
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        public MSmartDevices SmartDevices { get; private set; }

        public VmSmartDevices ViewModel { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
