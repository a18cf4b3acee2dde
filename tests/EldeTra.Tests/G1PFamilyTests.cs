using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.G1P;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;
using Profiler = EldeTra.MVVM.ProfilerNew.Profiler;
using SetPointRows = EldeTra.lib.PropertyCollection.PropertyRecords<EldeTra.lib.PropertyCollection.Record<EldeTra.lib.PropertyWithLanguage<EldeTra.MVVM.Profiler.PropertyKeysE>>>;

namespace EldeTra.Tests
{
	/// <summary>
	/// The MBW G1P humidity generator as the program joins it: Controller.ConnectNewInstrument creates
	/// the reader of the key (MG1PReaderNew for MBWG1P, MG1PReader for MBWHB1), which switches the
	/// generator's loops on, reads its channels each cycle and writes set points, to a stand-in on a
	/// socat pty pair; and a profiler step handed to the older reader.
	/// </summary>
	[Collection("Controller")]
	public class G1PFamilyTests
	{
		/// <summary>
		/// Stand-in G1P/HB1: requests end with CR, answers with CR LF. "x=v" stores v under x
		/// (names case-insensitive) and answers v; "x?" answers the value held ("0" for one it does
		/// not hold); "sn?" the serial.
		/// </summary>
		private sealed class G1PDevice : BathFamiliesTests.PtyDevice
		{
			public const string Serial = "G1P-0815";
			private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();

			public G1PDevice() : base("g1p")
			{
				_values["sn"] = Serial;
				_values["ps"] = "950.5";
				_values["pc"] = "1013.25";
				_values["t1"] = "23.4";
			}

			public string this[string name]
			{
				get { return _values.TryGetValue(name.ToLowerInvariant(), out string value) ? value : null; }
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request[request.Count - 1] == '\r';
			}

			protected override byte[] Answer(byte[] request)
			{
				string text = Text(request).Trim().ToLowerInvariant();
				if (text.EndsWith("?"))
				{
					return Text((this[text.TrimEnd('?')] ?? "0") + "\r\n");
				}
				int equals = text.IndexOf('=');
				if (equals > 0)
				{
					_values[text.Substring(0, equals)] = text.Substring(equals + 1);
					return Text(text.Substring(equals + 1) + "\r\n");
				}
				return null;
			}
		}

		public G1PFamilyTests()
		{
			// The application directory and the English language file, as for the other families.
			new InstrumentFamiliesTests();
		}

		private static ConcreteCommunication Connection(InstrumentCommunications.KeyE key, G1PDevice device)
		{
			return new ConcreteCommunication(InstrumentCommunications.GetSerialIC(key), device.ProgramEnd, "G1P", G1PDevice.Serial, "");
		}

		private static double Value(G1PDevice device, string name)
		{
			return double.Parse(device[name] ?? "NaN", CultureInfo.InvariantCulture);
		}

		[Fact]
		public void G1P_SwitchesItsLoopsOn_AndReadsItsChannels()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWG1P, device);
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MG1PReaderNew>(reader);
					Assert.Equal("1", device["airon"]);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.MBWG1P, G1PDevice.Serial)];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(G1PKey.SATPRESSURE.ToString()), 950.5)
						&& Near(data.GetValueInUnitMachine(G1PKey.CHAMBERPRESSURE.ToString()), 1013.25)), string.Join(" | ", device.Requests));
					// The run flag the reader set at connection, read back from the generator.
					Assert.Equal(1.0, data.GetValueInUnitMachine(G1PKey.FPIDRun.ToString()));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void G1P_SetPointsWritten_ReachTheGenerator_AndAreReadBack()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWG1P, device);
				var reader = (MG1PReaderNew)Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.MBWG1P, G1PDevice.Serial)];
					// The control panel sends in SI; the reader writes in the channel's unit (°C, ml/min).
					reader.SendSetPt(G1PKey.SetPtPreSatTemp, Physics.UnitMan.Instance.ToSI(35.5, Physics.UnitE.TemperatureInCelsius));
					reader.SendSetPt(G1PKey.FLOWSET, Physics.UnitMan.Instance.ToSI(1200, Physics.UnitE.FlowInMilliLitersPerMinute));

					Assert.Equal(35.5, Value(device, "tpctl.a0"), 9);
					Assert.Equal(1200.0, Value(device, "flowset"), 9);
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(G1PKey.SetPtPreSatTemp.ToString()), 35.5)
						&& Near(data.GetValueInUnitMachine(G1PKey.FLOWSET.ToString()), 1200)), string.Join(" | ", device.Requests));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void G1P_FrostPointSetAfterADewPoint_StopsTheDewPointBeingSentAgain()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWG1P, device);
				var reader = (MG1PReaderNew)Connect(iosp);
				try
				{
					reader.SendSetPt(G1PKey.DPSET, Physics.UnitMan.Instance.ToSI(-10.5, Physics.UnitE.TemperatureInCelsius));
					Assert.Equal(-10.5, Value(device, "dpset"), 9);
					reader.SendSetPt(G1PKey.FPSET, Physics.UnitMan.Instance.ToSI(-20.0, Physics.UnitE.TemperatureInCelsius));

					// Two more reading cycles, each followed by the reader's own work.
					int sent;
					lock (device.Requests) { sent = device.Requests.Count; }
					Assert.True(Until(reader, () => { lock (device.Requests) { return device.Requests.Skip(sent).Count(r => r.StartsWith("ps?")) >= 3; } }), string.Join(" | ", device.Requests));
					lock (device.Requests)
					{
						Assert.DoesNotContain(device.Requests.Skip(sent), r => r.StartsWith("dpset="));
					}
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void G1P_ProfilerStepWithNoPressureMode_LeavesThePortToTheReadingCycle()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWG1P, device);
				var reader = (MG1PReaderNew)Connect(iosp);
				try
				{
					// A step that lacks the two-pressure mode, handed over on a thread of its own as the
					// profiler does.
					ObservableRecord step = new ProfilerDataG1P().CreateDefault(1);
					step.Record.Remove(step.GetProperty(PropertyKeysE.Use2Pressure));
					Assert.ThrowsAny<Exception>(() => Task.Run(() => reader.Profiler_NotificationReceived(null, 0, new Step { Record = step })).GetAwaiter().GetResult());

					// Two more reading cycles reach the generator.
					int sent;
					lock (device.Requests) { sent = device.Requests.Count; }
					Assert.True(Until(reader, () => { lock (device.Requests) { return device.Requests.Skip(sent).Count(r => r.StartsWith("ps?")) >= 3; } }), string.Join(" | ", device.Requests));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void HB1_SetPointOnAMachineWithADecimalComma_ReachesTheGeneratorWithADecimalPoint()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWHB1, device);
				var reader = (MG1PReader)Connect(iosp);
				CultureInfo culture = CultureInfo.CurrentCulture;
				try
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
					reader.SendSetPt(G1PKey.SetPtPreSatTemp, Physics.UnitMan.Instance.ToSI(31.5, Physics.UnitE.TemperatureInCelsius));

					Assert.Equal("31.5", device["tpctl.a0"]);
				}
				finally
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void G1P_SetPointReadOnAMachineWithADecimalComma_IsTheGeneratorsDecimalPointValue()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWG1P, device);
				var reader = (MG1PReaderNew)Connect(iosp);
				CultureInfo culture = CultureInfo.CurrentCulture;
				try
				{
					reader.SendSetPt(G1PKey.SetPtPreSatTemp, Physics.UnitMan.Instance.ToSI(31.5, Physics.UnitE.TemperatureInCelsius));
					System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

					// The set point as a script reads it: the generator answers "31.5".
					Assert.Equal(31.5, reader.SetPoints[G1PKey.SetPtPreSatTemp.ToString()].Get(), 9);
				}
				finally
				{
					System.Threading.Thread.CurrentThread.CurrentCulture = culture;
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void HB1_ProfilerStep_SendsItsPressureMode_PreSaturation_Heaters_AndFlow()
		{
			using (var device = new G1PDevice())
			{
				ConcreteCommunication iosp = Connection(InstrumentCommunications.KeyE.MBWHB1, device);
				var reader = (MG1PReader)Connect(iosp);
				try
				{
					Assert.Equal("1", device["ttpid.run"]);
					ProfilerTests.OnProfilerThread(() =>
					{
						// One step of the reader's own program adapter, as the profiler view makes it.
						var data = new ProfilerDataG1P();
						data.Initialize(new ObservableCollection<ObservableRecord>(new[] { 1 }.Select(i =>
						{
							ObservableRecord step = data.CreateDefault(i);
							step.GetProperty(PropertyKeysE.PreSatTemperature).Value = 31.5;
							step.GetProperty(PropertyKeysE.Heaters).Value = 42.5;
							step.GetProperty(PropertyKeysE.Flow).Value = 800.0;
							step.GetProperty(PropertyKeysE.DurationInHours).Value = 0.0;
							step.GetProperty(PropertyKeysE.DurationInSec).Value = 0.3;
							return step;
						})), true);

						ProfilerTests.Start(reader, new SetPointRows(), data);
						ProfilerTests.PumpUntil(() => Profiler.Instance.Status == Profiler.StatusE.Completed, 20);
						Assert.Equal(Profiler.StatusE.Completed, Profiler.Instance.Status);
					});

					Assert.Equal(0.0, Value(device, "pspid.run"));
					Assert.Equal(31.5, Value(device, "tpctl.a0"), 9);
					Assert.Equal(42.5, Value(device, "telctl.a0"), 9);
					Assert.Equal(42.5, Value(device, "ttctl.a0"), 9);
					Assert.Equal(800.0, Value(device, "flowset"), 9);
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}
	}
}
