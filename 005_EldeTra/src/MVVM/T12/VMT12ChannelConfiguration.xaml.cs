/*
 * WPF user control code-behind that binds a VMT12ChannelConfiguration as DataContext for a probe
 * list and a property grid. Selecting a probe, or changing a calculation mode in the grid, builds
 * a probe header whose type matches that mode and stores it in EditableProbe for editing. VmT12
 * raises PropertyChanged when replaced, and Initialize swaps in an externally supplied view model.
 * The button requests a Cancel action through the base class.
 */
using DRASATIX.WPF.Tools.Controls.UcBase;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using XceedPropertyGrid_Binding.Annotations;

namespace EldeTra.MVVM.T12
{
	/// <summary>
	/// Interaction logic for VMT12ChannelConfiguration.xaml
	/// </summary>
	public partial class InstrumentChannelConfigurationView : DRASATIX.WPF.Tools.Controls.UcBase.UcBase, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged1([CallerMemberName] string propertyName = null)
		{
			// Copying to a local keeps the null check and the invocation on the same delegate.
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}
		
		private VMT12ChannelConfiguration _vmT12;
		public VMT12ChannelConfiguration VmT12
		{
			get
			{
				return _vmT12;
			}
			set
			{
				_vmT12 = value;
				OnPropertyChanged1();
			}
		}

		public InstrumentChannelConfigurationView()
		{
			// A default view model is assigned before InitializeComponent so bindings have a
			// context while the XAML loads.
			VmT12 = new VMT12ChannelConfiguration();
			DataContext = VmT12;
			InitializeComponent();
		}

		public void Initialize( VMT12ChannelConfiguration vmT12)
		{
			VmT12 = vmT12;
			// DataContext must be reset too, since it still points at the previous view model.
			this.DataContext = VmT12;
		}

		private void PropertyGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
		{
			T12ProbeHeader probeHeader = null;
			// Only edits whose old value is a CalculationMode lead to a new header; other property
			// edits leave EditableProbe alone.
			if (e.OldValue is CalculationMode && e.OldValue != e.NewValue)
			{
				if ((CalculationMode)e.NewValue == CalculationMode.CVD)
				{
					// The header wraps the currently selected probe, not the object being edited
					// in the grid.
					probeHeader = new T12ProbeCvd(VmT12.SelectedProbe);
				}
				else if ((CalculationMode)e.NewValue == CalculationMode.ITS90)
				{
					probeHeader = new T12ProbeIts90(VmT12.SelectedProbe);
				}
				else if ((CalculationMode)e.NewValue == CalculationMode.ITS90Deprecated)
				{
					// ITS90Deprecated maps to the same header type as ITS90.
					probeHeader = new T12ProbeIts90(VmT12.SelectedProbe);
				}
                else if ((CalculationMode)e.NewValue == CalculationMode.ITS90SubRange5)
                {
                    probeHeader = new T12ProbeIts90Range5(VmT12.SelectedProbe);
                }
			}
			// Modes without a branch leave the existing EditableProbe in place.
			if (probeHeader != null)
			{
				VmT12.EditableProbe = probeHeader;
			}
		}

		private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Only the first newly selected item is used, and deselection alone does nothing.
			if (e.AddedItems.Count > 0)
			{
				T12Probe targetProbe = e.AddedItems[0] as T12Probe;
				VmT12.SelectedProbe = targetProbe;
 
				T12ProbeHeader probeHeader = null;
				// Uses the same mode-to-header mapping as the property grid handler, but keyed on
				// the probe's stored mode.
				if (targetProbe.TemperatureCalculationMode == CalculationMode.CVD)
				{
					probeHeader = new T12ProbeCvd(targetProbe);
                }
	 			else if (targetProbe.TemperatureCalculationMode == CalculationMode.ITS90)
				{
					probeHeader = new T12ProbeIts90(targetProbe);
				}
				else if (targetProbe.TemperatureCalculationMode == CalculationMode.ITS90Deprecated)
				{
					probeHeader = new T12ProbeIts90(targetProbe);
				}
                else if (targetProbe.TemperatureCalculationMode == CalculationMode.ITS90SubRange5)
                {
                    probeHeader = new T12ProbeIts90Range5(targetProbe);
                }
                if (probeHeader != null)
				{
					VmT12.EditableProbe = probeHeader;
				}
 
			}
		}
 
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// Routes a Cancel action through the UcBase base class.
			DoAction(CustomRoutedEventArgs.ActionE.Cancel);
		}
	}
}
