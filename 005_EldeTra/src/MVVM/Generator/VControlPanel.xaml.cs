/*
 * Offers every data channel of every instrument reader held by the controller as a dew point
 * reference and as a chamber pressure reference. When OK is pressed, it passes the chosen readers'
 * data and channel names to the T12 view model. Initialize must run before the channel list loads,
 * because preselection reads both the view model and the options.
 */
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;
using EldeTra.MVVM.T12;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EldeTra.MVVM.Generator
{
	/// <summary>
	/// Interaktionslogik für VControlPanel.xaml
	/// </summary>
	public partial class VControlPanel : UserControl
	{
		/// <summary>
		/// One selectable row: the channel's display name plus the reader whose data becomes the
		/// reference.
		/// </summary>
		private class ChannelX
		{
			public string Instrument { get; set; }
			public string Serial { get; set; }
			public string Name { get; set; }
			public MVVM.Basic.MBasicInstrumentReader BasicReader { get; set; }
			public ChannelX() { }
			public ChannelX(string instrument, string serial, string name, MVVM.Basic.MBasicInstrumentReader basicReader)
			{
				Instrument = instrument;
				Serial = serial;
				Name = name;
				BasicReader = basicReader;
			}
		}

		VMT12Instrument vmT12;
		IT12Options _t12Options;
		ObservableCollection<ChannelX> channels = new ObservableCollection<ChannelX>();
		ChannelX selectedChannel;
		ChannelX selectedChannelChamberPressure;

		public VControlPanel()
		{
			InitializeComponent();
			RadioButtonTemperature.IsChecked = true;
		}

		public void Initialize(VMT12Instrument vmT12, IT12Options options)
		{
			this.vmT12 = vmT12;
			this._t12Options = options;
		}

		private void ButtonOkay_Click(object sender, RoutedEventArgs e)
		{
			// In temperature mode OK changes no reference and only closes the window.
			if (RadioButtonTemperature.IsChecked == true) { }
			else if (RadioButtonChamberEvaluation.IsChecked == true)
			{
				// A reference whose selection is empty or has no reader is left unchanged.
				if ((selectedChannel != null) && (selectedChannel.BasicReader != null))
				{
					vmT12.SetDewpointReference(selectedChannel.BasicReader.Data, selectedChannel.Name);
				}
				if ((selectedChannelChamberPressure != null) && (selectedChannelChamberPressure.BasicReader != null))
				{
					vmT12.SetChamberPressureReference(selectedChannelChamberPressure.BasicReader.Data, selectedChannelChamberPressure.Name);
				}
			}
			CloseWindow();
		}

		private void ButtonCancel_Click(object sender, RoutedEventArgs e)
		{
			CloseWindow();
		}

		private void CloseWindow()
		{
			// GetWindow returns null when the control is not hosted in a window, and then nothing
			// is closed.
			Window wnd = Window.GetWindow(this);
			if (wnd != null)
			{
				wnd.Close();
			}
		}

		private void ComboBoxChannels_Loaded(object sender, RoutedEventArgs e)
		{
			ComboBox cbo = sender as ComboBox;
			if (cbo == null) return;
			int i = 0;
			int index = 0;
			// Flattens readers and their channels into one list. i counts rows across all readers,
			// so index ends at the last matching row, or 0 if none matches.
			foreach (var item in EldeTra.Core.Controller.Instance.BasicReaders)
			{
				foreach (var x in item.Value.Data.Channels)
				{
					ChannelX cX = new ChannelX();
					cX.Instrument = item.Value.ConcreteComm.LabelExt;
					cX.Serial = item.Value.ConcreteComm.Serial;
					cX.Name = GetDescription(item.Value, x.Key);
					cX.BasicReader = item.Value;
					if (IsSelected(cX)) index = i;
					i++;
					channels.Add(cX);
				}
			}
			cbo.DataContext = channels;
			cbo.SelectedIndex = index;
		}

		private bool IsSelected(ChannelX channel)
		{
			// Matches the pair the reader stores as the reference: the source data and the name
			// passed with it, so a channel of any instrument can be preselected.
			if ((channel.BasicReader.Data == vmT12.GetDewpointReference()) &&
				(channel.Name == _t12Options.DewPointReference))
				return true;
			return false;
		}

		private string GetDescription(MVVM.Basic.MBasicInstrumentReader reader, string key)
		{
			string name = key;

			// Exact type comparison: subclasses of this reader keep the raw key as their name.
			if (reader.GetType() == typeof(MVVM.Instruments.DRASATIX.PF20.T12mk2.MMBWT12mk2Reader))
			{
				foreach (var item in (reader as MVVM.Instruments.DRASATIX.PF20.T12mk2.MMBWT12mk2Reader).ChannelsForDisplay)
				{
					// Example: channel 2 labelled "Bath" turns key "ch2ohms" into "Bath Ohms" and
					// "ch2rh" into "Bath RH".
					string chTemp = "ch" + item.ChannelNo.ToString() + "temp";
					string chOhms = "ch" + item.ChannelNo.ToString() + "ohms";
					string chRH = "ch" + item.ChannelNo.ToString() + "rh";
					if (key == chTemp)
					{
						name = item.Label;
						return name;
					}
					if (key == chOhms)
					{
						name = item.Label + " Ohms";
						return name;
					}
					if (key == chRH)
					{
						name = item.Label + " RH";
						return name;
					}
				}
			}
			return name;
		}

		private void ComboBoxChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox cbo = sender as ComboBox;
			if (cbo == null) return;
			// A cleared selection gives null, which ButtonOkay_Click then skips.
			selectedChannel = cbo.SelectedItem as ChannelX;
		}

		private void ComboBoxChannelsChamberPressure_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox cbo = sender as ComboBox;
			if (cbo == null) return;
			selectedChannelChamberPressure = cbo.SelectedItem as ChannelX;
		}
	}
}
