/*
 * Shows a panel bound to VMG1AddContentControlPanel. When that view model carries an instrument,
 * the panel opens profiler windows over the instrument's G1Reader. The view model borrows the
 * instrument's RelayCommandSetSatTemperature. Without an instrument it falls back to its own
 * command, which does nothing and can always execute.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EldeTra.MVVM.ProfilerNew;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.G1
{
    /// <summary>
    ///     Interaction logic for VG1AddContentControlPanel.xaml
    /// </summary>
    public partial class VG1AddContentControlPanel : UserControl
    {
        private readonly VMProfiler _vmProfiler;

        public VG1AddContentControlPanel(VMG1AddContentControlPanel vm)
        {
            InitializeComponent();

            DataContext = vm;

            // When an instrument is present, a single profiler view model is created per panel and
            // shared by every window opened from it, unlike VG1ControlNew, which builds a new one on
            // each click.
            if (vm.VmG1Instrument != null)
            {
                _vmProfiler = new VMProfiler(vm.VmG1Instrument.G1Reader);
            }
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Without an instrument no profiler view model was built, so the click is ignored
            // rather than opening a window.
            if (_vmProfiler == null)
            {
                return;
            }

            // Each click opens another window, and nothing here limits how many are open at once.
            var profilerView = new VProfiler(_vmProfiler);
            profilerView.Show();
        }
    }

    public class VMG1AddContentControlPanel : ObservableClass
    {
        public VMG1Instrument VmG1Instrument { get; set; }
        public ICommand RelayCommandSetSatTemperature { get; private set; }

        public VMG1AddContentControlPanel()
        {
            this.RelayCommandSetSatTemperature = new RelayCommand(this.OnRunRelayCommandSetSatTemperature, this.CanExecuteRelayCommandSetSatTemperature);
        }

        /// <summary>
        /// With a null instrument this ends up like the parameterless constructor: VmG1Instrument
        /// stays null, so the panel built on it has no profiler.
        /// </summary>
        public VMG1AddContentControlPanel(VMG1Instrument vmG1Instrument)
        {
            this.VmG1Instrument = vmG1Instrument;
            if (vmG1Instrument == null)
            {
                this.RelayCommandSetSatTemperature = new RelayCommand(this.OnRunRelayCommandSetSatTemperature, this.CanExecuteRelayCommandSetSatTemperature);
            }
            else
            {
                // Reusing the instrument's command object ties the button's action and enabled
                // state to the instrument.
                this.RelayCommandSetSatTemperature = vmG1Instrument.RelayCommandSetSatTemperature;
            }
        }

        private void OnRunRelayCommandSetSatTemperature()
        {
        }

        private bool CanExecuteRelayCommandSetSatTemperature()
        {
            return true;
        }
    }
}
