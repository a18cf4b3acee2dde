using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;
using EldeTra.Core;
using EldeTra.Core.Scannig;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Connections;
using EldeTra.MVVM.FensorHG201;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.Settings;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// Instrument connections as the program joins them: the scanner finds an instrument on a serial
	/// port, the connection lists hand it to Controller.ConnectNewInstrument and DisconnectInstrument,
	/// the reading cycle of MBasicInstrumentReader fills the data, and the connections are saved and
	/// loaded. The instrument is a stand-in Fensor HG-201 on a socat pty pair.
	/// </summary>
	[Collection("Controller")]
	public class InstrumentConnectionTests
	{
		#region Stand-in

		/// <summary>
		/// Stand-in Fensor HG-201 humidity generator at the far end of a socat pty pair. It reads
		/// CR-terminated commands and answers ":ID?", ":SN?", ":FW?", the actual values ":RH?",
		/// ":T?", ":CTRL?" and the set points ":RHSET?", ":TSET?", ":CTRLSET?" (also as ":SETRH?"
		/// etc.), in tenths of %RH and °C as integers; ":SETRH=n", ":SETT=n", ":SETCTRL=n" set them
		/// and are answered with n. While the control is on, each ":RH?" and ":T?" moves the actual
		/// value halfway to its set point. Other commands, and everything while Mute is set, get no
		/// answer.
		/// </summary>
		private sealed class FensorHG201Device : PtyDevice
		{
			public const string Serial = "HG201-0815";

			private readonly StringBuilder _command = new StringBuilder();
			private double _rh = 350, _rhSet = 350, _t = 200, _tSet = 200, _ctrl = 1;

			public volatile bool Mute;

			public List<string> Requests { get; } = new List<string>();

			/// <param name="listed">link the program's end where Mono lists serial ports
			/// (/dev/ttyUSB*), so the scanner probes it</param>
			public FensorHG201Device(bool listed)
				: base("hg201", 9600, listed ? "/dev/ttyUSBeldetra" + Guid.NewGuid().ToString("N").Substring(0, 8) : null)
			{
			}

			public double RhSet
			{
				get { lock (Requests) { return _rhSet; } }
			}

			protected override void Serve()
			{
				int b = Port.ReadByte();
				if (b != '\r')
				{
					_command.Append((char)b);
					return;
				}
				string request = _command.ToString().Trim();
				_command.Clear();
				string answer;
				lock (Requests)
				{
					Requests.Add(request);
					answer = Mute ? null : Answer(request);
				}
				if (answer != null)
				{
					Port.Write(answer + "\r");
				}
			}

			private string Answer(string request)
			{
				string[] parts = request.Split('=');
				if (parts.Length == 2)
				{
					double value;
					if (!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						return null;
					}
					switch (parts[0])
					{
						case ":SETRH": _rhSet = value; break;
						case ":SETT": _tSet = value; break;
						case ":SETCTRL": _ctrl = value; break;
						default: return null;
					}
					return parts[1];
				}
				switch (request)
				{
					case ":ID?": return "Fensor HG-201";
					case ":SN?": return Serial;
					case ":FW?": return "1.07";
					case ":CTRL?": return Tenths(_ctrl);
					case ":RH?":
						_rh = _ctrl != 0 ? _rh + (_rhSet - _rh) / 2 : _rh;
						return Tenths(_rh);
					case ":T?":
						_t = _ctrl != 0 ? _t + (_tSet - _t) / 2 : _t;
						return Tenths(_t);
					case ":CTRLSET?":
					case ":SETCTRL?": return Tenths(_ctrl);
					case ":RHSET?":
					case ":SETRH?": return Tenths(_rhSet);
					case ":TSET?":
					case ":SETT?": return Tenths(_tSet);
					default: return null;
				}
			}

			private static string Tenths(double value)
			{
				return Math.Round(value).ToString(CultureInfo.InvariantCulture);
			}
		}

		#endregion

		public InstrumentConnectionTests()
		{
			PrepareApplicationDirectory();
		}

		private static bool Near(double value, double expected)
		{
			return Math.Abs(value - expected) < 1e-6;
		}

		private static ConcreteCommunication SerialConnection(FensorHG201Device device)
		{
			return new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.FensorHG201), device.ProgramEnd, "Fensor HG-201", FensorHG201Device.Serial, "");
		}

		/// <summary>
		/// Runs the scanner with only the given instruments supported and only the stand-in's port
		/// scanned (as set in the feature settings) until the stand-in is among the available
		/// instruments, hands that to the check, and puts the settings back.
		/// </summary>
		private static void Scan(FensorHG201Device device, Action<ConcreteCommunication> check, params InstrumentCommunications.KeyE[] supportedKeys)
		{
			Controller controller = Controller.Instance;
			FeatureSettings featureSet = controller.FeatureSet;
			List<FeatureSettings.ComSettings.SerialPortInfo> portInfos = featureSet.CommunicationSettings.SerialPortInfos.ToList();
			Dictionary<FeatureSettings.InstrumentInfo, bool> supported = featureSet.InstrumentInfos.ToDictionary(i => i, i => i.Enabled);
			bool quaneNexScan = featureSet.WorkflowSettings.Scanner.EnableQuaneNexScan;
			try
			{
				foreach (FeatureSettings.InstrumentInfo info in featureSet.InstrumentInfos)
				{
					info.Enabled = supportedKeys.Any(k => k.ToString() == info.Id);
				}
				InstrumentCommunications.GetSupported(controller.KnownCommunications);
				featureSet.WorkflowSettings.Scanner.EnableQuaneNexScan = false;
				foreach (string port in DRASATIX.WPF.Tools.Communication.LockableSerialPort.GetPortNamesExtended(true, "").Where(p => p != device.ProgramEnd))
				{
					featureSet.CommunicationSettings.SerialPortInfos.Add(new FeatureSettings.ComSettings.SerialPortInfo { PortName = port, Enabled = false });
				}

				controller.Scanner.Run();
				ConcreteCommunication found = null;
				Assert.True(Until(null, () => (found = controller.AvailableInstruments.FirstOrDefault(i => i.PortName == device.ProgramEnd)) != null, 30), string.Join(" | ", device.Requests));
				check(found);
			}
			finally
			{
				controller.Scanner.Cancel();
				foreach (KeyValuePair<FeatureSettings.InstrumentInfo, bool> info in supported)
				{
					info.Key.Enabled = info.Value;
				}
				InstrumentCommunications.GetSupported(controller.KnownCommunications);
				featureSet.CommunicationSettings.SerialPortInfos = portInfos;
				featureSet.WorkflowSettings.Scanner.EnableQuaneNexScan = quaneNexScan;
			}
		}

		[Fact]
		public void Scanner_FindsTheInstrumentOnAListedPortByItsIdentification_AndItsReaderFillsTheData()
		{
			Controller controller = Controller.Instance;
			using (var device = new FensorHG201Device(true))
			{
				// The two Fensor generators are supported: they share the ":ID?" probe, the answer
				// tells them apart.
				Scan(device, found =>
				{
					Assert.Equal(InstrumentCommunications.KeyE.FensorHG201, found.Communication.Key);
					Assert.Equal(FensorHG201Device.Serial, found.Serial);
					Assert.Equal("Fensor HG-201", found.Id);

					// The user connects it from the list of detected instruments.
					MComConnection row = new MComConnections().Connections.Single(c => c.ComName == device.ProgramEnd);
					Assert.Equal("Fensor", row.Company);
					Assert.Equal(FensorHG201Device.Serial, row.Serial);
					row.RelayCommandConnect.Execute(null);
					MBasicInstrumentReader reader = Controller.Instance.BasicReaders.Values.FirstOrDefault(r => r.ConcreteComm == found);
					Assert.NotNull(reader);
					try
					{
						Assert.IsType<MFensorHG201Reader>(reader);
						UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.FensorHG201, FensorHG201Device.Serial);
						Assert.Same(reader, controller.BasicReaders[key]);
						MBasicInstrumentData data = controller.BasicDatas[key];
						Assert.Contains(found, controller.InstrumentsConnected);
						Assert.DoesNotContain(found, controller.AvailableInstruments);
						Assert.Equal("1.07", found.Version);

						// 35.0 %RH and 20.0 °C with the control on: the stand-in sends tenths.
						// The channels are read one after another, so the test waits for a cycle that holds them all.
						Assert.True(Until(reader, () => Near(data.GetValueInUnitUser(FensorHG201Key.SetPtHumidity.ToString()), 35.0)
							&& Near(data.GetValueInUnitUser(FensorHG201Key.ActualHumidity.ToString()), 35.0)
							&& Near(data.GetValueInUnitUser(FensorHG201Key.ActualTemperature.ToString()), 20.0)
							&& Near(data.GetValueInUnitUser(FensorHG201Key.SetPtTemperature.ToString()), 20.0)
							&& Near(data.GetValueInUnitUser(FensorHG201Key.SetPtControl.ToString()), 1.0), 10));
						Assert.True(Until(reader, () => Near(reader.DV.AllValues.First(v => v.Key == FensorHG201Key.ActualTemperature.ToString()).Actual, 20.0), 10));
						Assert.Contains(controller.GetAllChannelsFlat(), c => c.Key == FensorHG201Key.ActualHumidity.ToString());
					}
					finally
					{
						controller.DisconnectInstrument(found);
					}
				}, InstrumentCommunications.KeyE.FensorHG101, InstrumentCommunications.KeyE.FensorHG201);
			}
		}

		[Fact]
		public void Scanner_ProbesTheInstrumentTheOrderFileRanksFirst_BeforeTheOthers()
		{
			var orderFile = new ScanOrderFile();
			ScanOrderData previous = orderFile.Deserialize();
			using (var device = new FensorHG201Device(true))
			{
				try
				{
					// The G1 generator comes first among the supported instruments, and both probe
					// at 9600 baud; the order file ranks the HG-201 first on the stand-in's port.
					var order = new ScanOrderData();
					order.InstrumentInfos.Add(new ScanOrderData.InstrumentInfo { Key = InstrumentCommunications.KeyE.FensorHG201, Connection = device.ProgramEnd, LastDetection = DateTime.Now });
					orderFile.Serialize(order);

					Scan(device, found =>
					{
						Assert.Equal(InstrumentCommunications.KeyE.FensorHG201, found.Communication.Key);
						Controller.Instance.AvailableInstruments.Remove(found);
					}, InstrumentCommunications.KeyE.MBWG1, InstrumentCommunications.KeyE.FensorHG201);

					// The HG-201's connect string and identification request come before the G1's.
					lock (device.Requests)
					{
						Assert.Equal(new[] { ":SN?", ":ID?" }, device.Requests.Take(2));
					}
				}
				finally
				{
					orderFile.Serialize(previous);
				}
			}
		}

		[Fact]
		public void LoadConnections_WhoseFirstEntrysPortIsGone_StillConnectsTheNextOne()
		{
			using (var device = new FensorHG201Device(false))
			{
				Controller controller = Controller.Instance;
				// The first saved connection is a G1 generator whose port is gone; its reader cannot
				// be created.
				var saved = new SavedConnections();
				saved.Connections.Add(new SavedConnections.Connection { Key = InstrumentCommunications.KeyE.MBWG1, CommunicationType = InstrumentCommunicationType.Serial, PortName = device.ProgramEnd + "-gone", Serial = "G1-0001", BaudRate = 9600 });
				saved.Connections.Add(new SavedConnections.Connection { Key = InstrumentCommunications.KeyE.FensorHG201, CommunicationType = InstrumentCommunicationType.Serial, PortName = device.ProgramEnd, Id = "Fensor HG-201", Serial = FensorHG201Device.Serial, BaudRate = 9600 });
				using (var writer = new StreamWriter($@"{Directories.ApplicationDirectory}\Settings\GeckoConnections.xml"))
				{
					new XmlSerializer(typeof(SavedConnections)).Serialize(writer, saved);
				}

				controller.LoadConnections();
				UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.FensorHG201, FensorHG201Device.Serial);
				try
				{
					Assert.False(controller.BasicReaders.ContainsKey(UniqueKey.Get(InstrumentCommunications.KeyE.MBWG1, "G1-0001")));
					Assert.True(controller.BasicReaders.ContainsKey(key));
					Assert.True(Until(controller.BasicReaders[key], () => Near(controller.BasicDatas[key].GetValueInUnitUser(FensorHG201Key.ActualTemperature.ToString()), 20.0), 10));
				}
				finally
				{
					controller.DisconnectInstrument(key);
				}
			}
		}

		[Fact]
		public void SetPoint_WrittenThroughTheReader_ReachesTheInstrument_AndComesBackInTheData()
		{
			using (var device = new FensorHG201Device(false))
			{
				ConcreteCommunication iosp = SerialConnection(device);
				var reader = (MFensorHG201Reader)Connect(iosp);
				try
				{
					// 0.555 in SI is 55.5 %RH, which the instrument takes in tenths.
					reader.SendSetPt(FensorHG201Key.SetPtHumidity, 0.555);

					Assert.Equal(555, device.RhSet, 6);
					Assert.True(Until(reader, () => Near(reader.Data.GetValueInUnitUser(FensorHG201Key.SetPtHumidity.ToString()), 55.5), 10));
					Assert.True(Until(reader, () => reader.Data.GetValueInUnitUser(FensorHG201Key.ActualHumidity.ToString()) > 50, 10));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ProfilerStep_WhoseSetPointCannotBeSent_LeavesThePortToTheReadingCycle()
		{
			using (var device = new FensorHG201Device(false))
			{
				ConcreteCommunication iosp = SerialConnection(device);
				var reader = (MFensorHG201Reader)Connect(iosp);
				try
				{
					// A step of 45.0 %RH and 25.0 °C, handed over on a thread of its own as the profiler
					// does; the temperature set point has no channel, so its SendSetPt throws.
					ObservableRecord step = new ProfilerDataFensorHG201().CreateDefault(1);
					step.GetProperty(PropertyKeysE.Humidity).Value = 45.0;
					step.GetProperty(PropertyKeysE.Temperature).Value = 25.0;
					reader.Data.Channels.Remove(reader.Data.Channels.First(c => c.Key == FensorHG201Key.SetPtTemperature.ToString()));
					Assert.ThrowsAny<Exception>(() => Task.Run(() => reader.Profiler_NotificationReceived(null, 0, new Step { Record = step })).GetAwaiter().GetResult());
					Assert.Equal(450, device.RhSet, 6);

					// The reading cycle still reaches the instrument, whose humidity moves to the new set point.
					Assert.True(Until(reader, () => reader.Data.GetValueInUnitUser(FensorHG201Key.ActualHumidity.ToString()) > 40, 10));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ProfilerStep_SendsItsSetPointsAsWholeTenths()
		{
			using (var device = new FensorHG201Device(false))
			{
				ConcreteCommunication iosp = SerialConnection(device);
				var reader = (MFensorHG201Reader)Connect(iosp);
				try
				{
					// A step of 45.27 %RH and 23.17 °C, which the instrument takes as 453 and 232.
					ObservableRecord step = new ProfilerDataFensorHG201().CreateDefault(1);
					step.GetProperty(PropertyKeysE.Humidity).Value = 45.27;
					step.GetProperty(PropertyKeysE.Temperature).Value = 23.17;
					Task.Run(() => reader.Profiler_NotificationReceived(null, 0, new Step { Record = step })).GetAwaiter().GetResult();

					lock (device.Requests)
					{
						Assert.Contains(":SETRH=453", device.Requests);
						Assert.Contains(":SETT=232", device.Requests);
					}
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void StoredChannelCorrection_ChangesTheConnectedChannelsValue()
		{
			MSettingsData settings = MGeckoSettings.Instance.MSettingsData;
			string correctionPath = settings.Common.InstrumentCorrectionPath;
			using (var device = new FensorHG201Device(false))
			{
				string folder = Path.Combine(Path.GetTempPath(), "eldetra-corrections-" + Guid.NewGuid().ToString("N").Substring(0, 8));
				Directory.CreateDirectory(folder);
				try
				{
					// Entered on the settings page: a new correction, its instrument type picked, its serial,
					// key and coefficients, then saved. 0.01 + 2 · 0.35 (35.0 %RH in SI) is 71.0 %RH.
					settings.Common.InstrumentCorrectionPath = folder + "/";
					string key = FensorHG201Key.ActualHumidity.ToString();
					InstrumentCommunication type = InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.FensorHG201);
					var page = new VMSettingsInstrumentCorrection(null, new MSettingsInstrumentCorrection(), false);
					page.SelectedInstrumentType = type;
					page.Model.SN = FensorHG201Device.Serial;
					page.Model.Key = key;
					page.Model.A0 = 0.01;
					page.Model.A1 = 2;
					page.RelayCommandSave.Execute(null);

					// Connected by hand, as the connections page does it: no id read from the instrument.
					ConcreteCommunication iosp = new ConcreteCommunication(type, device.ProgramEnd, "", FensorHG201Device.Serial, "");
					MBasicInstrumentReader reader = Connect(iosp);
					try
					{
						Assert.True(Until(reader, () => Near(reader.Data.GetValueInUnitUser(key), 71.0), 10));
						Assert.True(Near(reader.Data.GetValueInUnitUser(FensorHG201Key.ActualTemperature.ToString()), 20.0));
					}
					finally
					{
						Controller.Instance.DisconnectInstrument(iosp);
					}
				}
				finally
				{
					settings.Common.InstrumentCorrectionPath = correctionPath;
					settings.LoadInstrumentCorrections();
				}
			}
		}

		[Fact]
		public void SilentInstrument_TakesTheTimeoutPath_AndTheNextAnswerIsReadAgain()
		{
			using (var device = new FensorHG201Device(false))
			{
				device.Mute = true;
				ConcreteCommunication iosp = SerialConnection(device);
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					string key = FensorHG201Key.ActualHumidity.ToString();
					Assert.True(Until(reader, () => reader.Data.GetValueInUnitSI(key) == -999, 20));
					Assert.Equal("", iosp.Version);

					device.Mute = false;
					Assert.True(Until(reader, () => Near(reader.Data.GetValueInUnitUser(key), 35.0), 20));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void SavedConnections_AreConnectedAgainByLoad_AndDisconnectRemovesReaderAndData()
		{
			using (var device = new FensorHG201Device(false))
			{
				Controller controller = Controller.Instance;
				ConcreteCommunication iosp = SerialConnection(device);
				MBasicInstrumentReader reader = Connect(iosp);
				UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.FensorHG201, FensorHG201Device.Serial);
				controller.SaveConnections();

				// The user disconnects it from the list of running connections.
				new MRunningConnections().Connections.Single(c => c.Instrument == iosp).RelayCommandDisconnect.Execute(null);
				Assert.False(controller.BasicReaders.ContainsKey(key));
				Assert.False(controller.BasicDatas.ContainsKey(key));
				Assert.DoesNotContain(reader.Data, controller.ObservableBasicDatas);
				Assert.DoesNotContain(iosp, controller.InstrumentsConnected);

				controller.LoadConnections();
				MBasicInstrumentReader loaded;
				Assert.True(controller.BasicReaders.TryGetValue(key, out loaded));
				try
				{
					Assert.NotSame(reader, loaded);
					Assert.Equal(device.ProgramEnd, loaded.ConcreteComm.PortName);
					Assert.Contains(loaded.ConcreteComm, controller.InstrumentsConnected);
					Assert.True(Until(loaded, () => Near(controller.BasicDatas[key].GetValueInUnitUser(FensorHG201Key.ActualTemperature.ToString()), 20.0), 10));
				}
				finally
				{
					controller.DisconnectInstrument(key);
				}
				Assert.False(controller.BasicReaders.ContainsKey(key));
			}
		}
	}
}
