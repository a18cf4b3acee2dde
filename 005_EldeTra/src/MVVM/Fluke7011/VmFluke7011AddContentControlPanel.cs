/*
 * Backs the panel with an instrument, its profile data and a set-temperature command. With an
 * instrument, the reader's PData and the instrument's own command are reused; with null, PData
 * stays null and a local command whose action does nothing is created instead.
 */
using System.Windows.Input;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Fluke7011
{
    public class VmFluke7011AddContentControlPanel: ObservableClass
    {
        /// <summary>
        /// instrument
        /// </summary>
        public VmFluke7011Instrument VmFluke7011Instrument { get; set; }

        /// <summary>
        /// command to use in parent
        /// </summary>
        public ICommand RelayCommandSetTemperature { get; private set; }

        /// <summary>
        /// Profiler data for PProfiler
        /// </summary>
        public IProfilerData PData { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public VmFluke7011AddContentControlPanel(VmFluke7011Instrument vmFluke7011Instrument)
        {
            PData = vmFluke7011Instrument?.Fluke7011Reader.PData;
            VmFluke7011Instrument = vmFluke7011Instrument;
            if (vmFluke7011Instrument == null)
            {
                RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);
            }
            else
            {
                // Sharing one command object means the panel button and anything else bound to the
                // instrument's command run the same action and CanExecute check.
                RelayCommandSetTemperature = vmFluke7011Instrument.RelayCommandSetTemperature;
            }
        }

        #region Methods

        /// <summary>
        /// set temperature without an instrument
        /// </summary>
        private void OnRunRelayCommandSetTemperature()
        {
        }

        private bool CanExecuteRelayCommandSetTemperature()
        {
            // Always true, so a control bound to this command is never disabled by it.
            return true;
        }
        #endregion
    }
}
