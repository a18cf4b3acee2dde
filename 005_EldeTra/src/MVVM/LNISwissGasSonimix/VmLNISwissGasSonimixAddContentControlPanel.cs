/*
 * View model for the add-content panel that wraps an instrument view model. With an instrument, it
 * exposes that instrument's profile data and reuses its set-mix-value command, so both views run
 * the same handler. With null, PData is null and the command is an always-enabled one that does
 * nothing.
 */
using System.Windows.Input;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.LNISwissGasSonimix {
    public class VmLNISwissGasSonimixAddContentControlPanel : ObservableClass {
        public VmLNISwissGasSonimixInstrument VmLNISwissGasSonimixInstrument { get; set; }

        public ICommand RelayCommandSetMixValue { get; private set; }

        public IProfilerData PData { get; set; }

        public VmLNISwissGasSonimixAddContentControlPanel(VmLNISwissGasSonimixInstrument vmLNISwissGasSonimixInstrument
        ) {
            // Only the instrument is null-checked here; its reader is dereferenced directly.
            PData = vmLNISwissGasSonimixInstrument?.LNISwissGasSonimixReader.PData;
            VmLNISwissGasSonimixInstrument = vmLNISwissGasSonimixInstrument;
            if (vmLNISwissGasSonimixInstrument == null) {
                RelayCommandSetMixValue = new RelayCommand(OnRunRelayCommandSetMixValue,
                    CanExecuteRelayCommandSetMixValue);
                return;
            }

            RelayCommandSetMixValue = vmLNISwissGasSonimixInstrument.RelayCommandSetMixValue;
        }


        private void OnRunRelayCommandSetMixValue() { }

        private bool CanExecuteRelayCommandSetMixValue() {
            return true;
        }
    }
}
