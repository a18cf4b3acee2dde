using System.Windows;

namespace EldeTra.MVVM.Instruments._Shared.SmartDevice
{
    /// <summary>
    /// Window to read, write, initialize and export the smart devices (probes with their own
    /// memory) connected to an instrument's boards.
    /// </summary>
    public partial class VSmartDevices : Window
    {
        public VSmartDevices()
        {
            Model = new VmSmartDevicesWindow();
            DataContext = Model;
            InitializeComponent();
        }

        public VmSmartDevicesWindow Model { get; private set; }
    }
}
