/*
 * Pairs a panel view with a view model. The view model's saturation temperature command comes from
 * the given instrument view model, or from a local command when none is given.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;
using EldeTra.MVVM.T12;
using EldeTra.MVVM.TB;
using DRASATIX.WPF.Tools.Command;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Generator
{
	/// <summary>
	/// Interaktionslogik für VAddContentControlPanel.xaml
	/// </summary>
	public partial class AddContentControlPanel : UserControl
	{
		public AddContentControlPanel(VMAddContentControlPanel vm, InstrumentView _baseView, MVVM.TB.MTBReader owner)
		{
			InitializeComponent();
			this.DataContext = vm;
		}

		public AddContentControlPanel(VMAddContentControlPanel vm, MVVM.Basic.InstrumentView _baseView, MVVM.Basic.MBasicInstrumentReader owner)
		{
			InitializeComponent();
			this.DataContext = vm;
		}

	}

	public class VMAddContentControlPanel : ObservableClass
	{
		/// <summary>
		/// Holds whichever instrument view model was passed in, and may be null.
		/// </summary>
		public MVVM.Basic.VMBasicInstrument VmReader { get; set; }

		public System.Windows.Input.ICommand RelayCommandSetSatTemperature { get; private set; }

		public VMAddContentControlPanel(VMTBInstrument vmReader)
		{
			this.VmReader = vmReader;
			// With no view model the panel still gets a non-null command, whose CanExecute always
			// returns true.
			if (vmReader == null)
				RelayCommandSetSatTemperature = new RelayCommand(OnRunRelayCommandSetSatTemperature, CanExecuteRelayCommandSetSatTemperature);
			else
				RelayCommandSetSatTemperature = vmReader.RelayCommandSetSatTemperature;
		}

		public VMAddContentControlPanel(MVVM.G1.VMG1Instrument vmReader)
		{
			this.VmReader = vmReader;
			if (vmReader == null)
				RelayCommandSetSatTemperature = new RelayCommand(OnRunRelayCommandSetSatTemperature, CanExecuteRelayCommandSetSatTemperature);
			else
				RelayCommandSetSatTemperature = vmReader.RelayCommandSetSatTemperature;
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
