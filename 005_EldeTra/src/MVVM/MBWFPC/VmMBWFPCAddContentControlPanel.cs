/*
 * View model for the add-content panel that hands the instrument view model's profiler data and
 * set-flow and set-pressure commands to the view. With a null instrument it builds local commands
 * that do nothing and can always execute, so bindings still find a command.
 */
using System.Windows.Input;
using DRASATIX.WPF.Tools.Command;
using EldeTra.MVVM.Instruments._Shared.Profiler;

namespace EldeTra.MVVM.MBWFPC
{
    public class VmMBWFPCAddContentControlPanel : ObservableClass
    {
        /// <summary>
        /// Gets or sets the data view model.
        /// </summary>
        public VmMBWFPCInstrument VmMBWFPCInstrument { get; set; }

        public ICommand RelayCommandSetFlow { get; private set; }

        public ICommand RelayCommandSetPressure { get; private set; }

        public IProfilerData PData { get; set; }

        public VmMBWFPCAddContentControlPanel(VmMBWFPCInstrument vmMBWFPCInstrument)
        {
            // Null-conditional access leaves PData null when either the instrument or its reader
            // is null.
            PData = vmMBWFPCInstrument?.MBWFPCReader?.PData;

            VmMBWFPCInstrument = vmMBWFPCInstrument;

            // this is only for 'example code', but must be set to avoid nullpointer exception in example.
            if (vmMBWFPCInstrument == null)
            {
                RelayCommandSetFlow = new RelayCommand(OnRunRelayCommandSetFlow, CanExecuteRelayCommandSetFlow);

                RelayCommandSetPressure = new RelayCommand(OnRunRelayCommandSetPressure, CanExecuteRelayCommandSetPressure);
            }
            else
            {
                // Shares the instrument's command objects, so the panel buttons run the same
                // dialogs as the instrument view.
                RelayCommandSetFlow = vmMBWFPCInstrument.RelayCommandSetFlow; 

                RelayCommandSetPressure = vmMBWFPCInstrument.RelayCommandSetPressure;
            }
        }

        private void OnRunRelayCommandSetFlow()
        {
        }

        private bool CanExecuteRelayCommandSetFlow()
        {
            return true;
        }

        private void OnRunRelayCommandSetPressure()
        {
        }

        private bool CanExecuteRelayCommandSetPressure()
        {
            return true;
        }
    }
}
