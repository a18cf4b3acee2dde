/*
 * Exposes the chamber's set-temperature command and profiler data to a panel. With a real
 * instrument, it reuses the instrument's own command, so the panel opens the same dialog. With
 * null, PData is null and a local command with an empty handler is created.
 */
using System.ComponentModel;
using System.Windows.Input;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.CTSC65100
{

    public class VmCTSC65100AddContentControlPanel : ObservableClass
	{

        public VmCTSC65100Instrument VmCTSC65100Instrument { get; set; }

		public Instruments._Shared.Profiler.IProfilerData PData { get; set; }

		public ICommand RelayCommandSetTemperature { get; private set; }

		public VmCTSC65100AddContentControlPanel(VmCTSC65100Instrument vmCTSC65100Instrument)
        {
            PData = vmCTSC65100Instrument?.CTSC65100Reader.PData;
            // for Designer
			this.VmCTSC65100Instrument = vmCTSC65100Instrument;
			// With no instrument there is no command to share, so a placeholder command that does
			// nothing is created.
			if (vmCTSC65100Instrument == null)
			{
				RelayCommandSetTemperature = new RelayCommand(OnRunRelayCommandSetTemperature, CanExecuteRelayCommandSetTemperature);
				return;
			}
			// Sharing this instance means the panel runs the instrument's set-temperature dialog
			// and send.
			RelayCommandSetTemperature = vmCTSC65100Instrument.RelayCommandSetTemperature;
		}

		#region RelayCommands


		private void OnRunRelayCommandSetTemperature()
        {

        }

		private bool CanExecuteRelayCommandSetTemperature()
		{
			return true;
		}
		
		#endregion //RelayCommands

	}
}
