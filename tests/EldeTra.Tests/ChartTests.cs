using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Graph;
using EldeTra.MVVM.Settings;
using Xunit;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.Tests
{
	/// <summary>
	/// The chart's channels without its window: an instrument's completed data sets reach the series
	/// of the channels chosen for the chart (MGraphSci, as Controller joins it). The chart control,
	/// its legend view model (uc_chartViewModel) and the main view model (DataView.View) hold WPF
	/// types (colours, brushes, controls), so they are not loaded here. The instruments are stand-in
	/// HG-201 generators on socat pty pairs, connected through Controller.ConnectNewInstrument.
	/// </summary>
	[Collection("Controller")]
	public class ChartTests
	{
		private static readonly string Temperature = FensorHG201Key.ActualTemperature.ToString();
		private static readonly string Humidity = FensorHG201Key.ActualHumidity.ToString();

		/// <summary>
		/// Data sets an instrument has when Connect returns: its first reading and one more.
		/// </summary>
		private const int AtConnect = 2;

		private readonly Dictionary<MBasicInstrumentReader, ProgramStartTests.Generator> _connected = new Dictionary<MBasicInstrumentReader, ProgramStartTests.Generator>();
		private readonly double _readInterval;

		public ChartTests()
		{
			// What the program's start does: the application directory with the shipped language file.
			InstrumentFamiliesTests.PrepareApplicationDirectory();
			// The readers read when the tests tell them (Read), not on their own.
			_readInterval = MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS;
			MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS = 3600;
		}

		/// <summary>
		/// Reader of a stand-in HG-201, connected as the program connects an instrument, with its
		/// AtConnect data sets in.
		/// </summary>
		private MBasicInstrumentReader Connect(string serial)
		{
			var generator = new ProgramStartTests.Generator();
			MBasicInstrumentReader reader = ProgramStartTests.Connect(generator, serial);
			_connected[reader] = generator;
			ProgramStartTests.ReadOnce(reader);
			return reader;
		}

		/// <summary>
		/// What the user does in the chart's channel dialog: picks the instrument, moves the channels
		/// to an axis; closing the dialog hands them to the chart (ShowGraphChannelConfig).
		/// </summary>
		private static void Select(MBasicInstrumentData data, Func<VMGraphChannelConfig, ICommand> axis, params string[] channelKeys)
		{
			VMGraphChannelConfig vm = Controller.Instance.ChannelConfigViewModel;
			vm.SelectedBasicInstrumentData = data;
			vm.RelayCommandInstrumentSelected.Execute(null);
			axis(vm).Execute(vm.ChannelsOverview.Where(c => channelKeys.Contains(c.BasicInstrumentChannel.Key)).ToList());
			Controller.Instance.GraphUpdateKeys();
		}

		/// <summary>
		/// One reading of the instrument, which shows the temperature (°C) and humidity (%RH).
		/// </summary>
		private void Read(MBasicInstrumentReader reader, double temperature, double humidity)
		{
			_connected[reader].Temperature = temperature;
			_connected[reader].Humidity = humidity;
			ProgramStartTests.ReadOnce(reader);
		}

		private static MGraphSci.SciChannel Shown(IEnumerable<MGraphSci.SciChannel> axis, MBasicInstrumentReader reader, string channelKey)
		{
			return axis.Single(c => c.GraphChannel.BasicInstrumentData == reader.Data && c.GraphChannel.BasicInstrumentChannel.Key == channelKey);
		}

		private void CleanUp()
		{
			Controller controller = Controller.Instance;
			controller.GraphChannelConfig.ChannelsY00.Clear();
			controller.GraphChannelConfig.ChannelsY01.Clear();
			controller.GraphUpdateKeys();
			foreach (KeyValuePair<MBasicInstrumentReader, ProgramStartTests.Generator> connected in _connected)
			{
				InstrumentFamiliesTests.Disconnect(connected.Key.ConcreteComm);
				connected.Value.Dispose();
			}
			MGeckoSettings.Instance.MSettingsData.Common.ReadFromInstrumentInS = _readInterval;
		}

		[Fact]
		public void DataSets_AppearInTheSeriesOfTheSelectedChannels_InOrder()
		{
			Controller controller = Controller.Instance;
			try
			{
				MBasicInstrumentReader reader = Connect("HG-7001");
				// The data view lists every channel of the instrument.
				Assert.Equal(reader.Data.Channels.Select(c => c.Key).OrderBy(k => k), reader.DV.AllValues.Select(v => v.Key).OrderBy(k => k));

				Select(reader.Data, vm => vm.RelayCommandAddChannelToY1, Temperature);
				Select(reader.Data, vm => vm.RelayCommandAddChannelToY2, Humidity);
				MGraphSci.SciChannel temperature = Shown(controller.Sgm.YAxisChannelCollection, reader, Temperature);
				MGraphSci.SciChannel humidity = Shown(controller.Sgm.Y2AxisChannelCollection, reader, Humidity);
				Assert.Single(controller.Sgm.YAxisChannelCollection);
				Assert.Single(controller.Sgm.Y2AxisChannelCollection);
				Assert.Equal("°C", temperature.Unit);

				foreach ((double t, double h) in new[] { (20.5, 40.0), (21.0, 42.5), (19.5, 41.0) })
				{
					Read(reader, t, h);
					Assert.Equal(t, (double)temperature.Series.LatestYValue, 6);
					Assert.Equal(h, (double)humidity.Series.LatestYValue, 6);
				}
				Assert.Equal(AtConnect + 3, temperature.Series.Count);
				Assert.Equal(AtConnect + 3, humidity.Series.Count);
				// The data view shows the last value.
				Assert.Equal(19.5, reader.DV.AllValues.Single(v => v.Key == Temperature).Actual, 6);
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void ChannelTakenOffTheChart_LosesItsSeries_OthersKeepTheirPoints()
		{
			Controller controller = Controller.Instance;
			try
			{
				MBasicInstrumentReader first = Connect("HG-7002");
				MBasicInstrumentReader second = Connect("HG-7003");
				Select(first.Data, vm => vm.RelayCommandAddChannelToY1, Temperature, Humidity);
				Select(second.Data, vm => vm.RelayCommandAddChannelToY1, Temperature);
				Read(first, 20.0, 40.0);
				Read(second, 30.0, 50.0);
				Assert.Equal(3, controller.Sgm.YAxisChannelCollection.Count);

				// In the channel dialog: the first instrument's humidity taken off the axis.
				controller.ChannelConfigViewModel.RelayCommandRemoveChannelFromY1.Execute(controller.GraphChannelConfig.ChannelsY00.Where(c => c.BasicInstrumentData == first.Data && c.BasicInstrumentChannel.Key == Humidity).ToList());
				controller.GraphUpdateKeys();

				Assert.Equal(2, controller.Sgm.YAxisChannelCollection.Count);
				Assert.DoesNotContain(controller.Sgm.YAxisChannelCollection, c => c.GraphChannel.BasicInstrumentChannel.Key == Humidity);
				MGraphSci.SciChannel firstTemperature = Shown(controller.Sgm.YAxisChannelCollection, first, Temperature);
				MGraphSci.SciChannel secondTemperature = Shown(controller.Sgm.YAxisChannelCollection, second, Temperature);
				Assert.Equal((AtConnect + 1, 20.0), (firstTemperature.Series.Count, Math.Round((double)firstTemperature.Series.LatestYValue, 6)));
				Assert.Equal((AtConnect + 1, 30.0), (secondTemperature.Series.Count, Math.Round((double)secondTemperature.Series.LatestYValue, 6)));

				// A removed channel's values no longer reach the chart; the remaining ones do.
				Read(first, 22.0, 44.0);
				Assert.Equal((AtConnect + 2, 22.0), (firstTemperature.Series.Count, Math.Round((double)firstTemperature.Series.LatestYValue, 6)));
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void ClearingTheChart_EmptiesItsSeriesAndTheInstrumentsHistory_LaterDataSetsStartAfresh()
		{
			Controller controller = Controller.Instance;
			try
			{
				MBasicInstrumentReader reader = Connect("HG-7006");
				Select(reader.Data, vm => vm.RelayCommandAddChannelToY1, Temperature);
				Select(reader.Data, vm => vm.RelayCommandAddChannelToY2, Humidity);
				Read(reader, 20.0, 40.0);
				Read(reader, 21.0, 41.0);

				// The chart's "Clear graph data".
				controller.GraphClearHistory();

				MGraphSci.SciChannel temperature = Shown(controller.Sgm.YAxisChannelCollection, reader, Temperature);
				MGraphSci.SciChannel humidity = Shown(controller.Sgm.Y2AxisChannelCollection, reader, Humidity);
				Assert.Equal(0, temperature.Series.Count);
				Assert.Equal(0, humidity.Series.Count);
				Assert.True(reader.Data.History.IsEmpty);

				Read(reader, 25.0, 45.0);
				Assert.Equal((1, 25.0), (temperature.Series.Count, Math.Round((double)temperature.Series.LatestYValue, 6)));
				Assert.Equal((1, 45.0), (humidity.Series.Count, Math.Round((double)humidity.Series.LatestYValue, 6)));
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void Series_TakeTheConfiguredNumberOfPointsAsTheirFifoCapacity()
		{
			Controller controller = Controller.Instance;
			var measurement = controller.FeatureSet.WorkflowSettings.Measurement;
			int points = measurement.NumOfDataPoints;
			try
			{
				measurement.NumOfDataPoints = 3;
				MBasicInstrumentReader reader = Connect("HG-7004");
				Select(reader.Data, vm => vm.RelayCommandAddChannelToY1, Temperature);

				Assert.Equal(3, Shown(controller.Sgm.YAxisChannelCollection, reader, Temperature).Series.FifoCapacity);
			}
			finally
			{
				measurement.NumOfDataPoints = points;
				CleanUp();
			}
		}

		[Fact]
		public void UserUnitChange_ShowsTheSeriesAndItsCaptionInTheNewUnit()
		{
			Controller controller = Controller.Instance;
			UnitE before = UnitMan.Instance.GetAssignedUserUnit(CategoryE.Temperature, UnitE.TemperatureInCelsius);
			try
			{
				UnitMan.Instance.SetUserUnit(UnitE.TemperatureInCelsius, "Global");
				MBasicInstrumentReader reader = Connect("HG-7005");
				Select(reader.Data, vm => vm.RelayCommandAddChannelToY1, Temperature);
				Read(reader, 20.0, 40.0);
				Read(reader, 100.0, 40.0);

				// As the unit menu of an instrument view does it.
				UnitMan.Instance.SetUserUnit(UnitE.TemperatureInFahrenheit, "Global");
				controller.UpdateUserUnits();

				MGraphSci.SciChannel temperature = Shown(controller.Sgm.YAxisChannelCollection, reader, Temperature);
				Assert.Equal((AtConnect + 2, 212.0), (temperature.Series.Count, Math.Round((double)temperature.Series.LatestYValue, 6)));
				Assert.Equal("°F", temperature.Unit);
			}
			finally
			{
				UnitMan.Instance.SetUserUnit(before, "Global");
				CleanUp();
			}
		}
	}
}
