using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Connections;
using EldeTra.MVVM.DP30V1;
using EldeTra.MVVM.G1;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.RotronicHygroGen;
using EldeTra.MVVM.Vaisala;
using EldeTra.MVVM.Vaisala.DMT1xx;
using EldeTra.MVVM.Vaisala.DPT14x;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The humidity generators and meters as the program joins them: Controller.ConnectNewInstrument
	/// creates the family's reader, whose reading cycle talks to a stand-in instrument at the far end
	/// of the program's own link (a loopback TCP peer for Ethernet, a socat pty pair for serial).
	/// </summary>
	[Collection("Controller")]
	public class HumidityFamiliesTests
	{
		#region stand-in instruments

		/// <summary>
		/// Stand-in Rotronic HygroGen on a loopback TCP port, one thread per connection, lines ending
		/// with CR LF: "X?" answers the value X ("0" for one it does not hold), "X=v" sets it and
		/// answers "OK". Each "RH?" moves the humidity halfway to its set point "RHSP".
		/// </summary>
		private sealed class HygroGenPeer : IDisposable
		{
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
			private readonly ConcurrentDictionary<string, string> _values = new ConcurrentDictionary<string, string>();
			private readonly ConcurrentBag<TcpClient> _clients = new ConcurrentBag<TcpClient>();

			public int Port { get; }

			public HygroGenPeer()
			{
				_values["HC2Serial"] = "12345";
				_values["ControllerSerial"] = "678";
				_values["Temp"] = "23.50";
				_values["TempSP"] = "23.50";
				_values["TempStable"] = "true";
				_values["RH"] = "30.00";
				_values["RHSP"] = "30.00";
				_values["RHStable"] = "false";
				_listener.Start();
				Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
				new Thread(Accept) { IsBackground = true }.Start();
			}

			public string this[string name]
			{
				get { return _values.TryGetValue(name, out string value) ? value : null; }
			}

			private void Accept()
			{
				try
				{
					while (true)
					{
						TcpClient client = _listener.AcceptTcpClient();
						_clients.Add(client);
						new Thread(() => Serve(client)) { IsBackground = true }.Start();
					}
				}
				catch (SocketException) { }
				catch (ObjectDisposedException) { }
			}

			private void Serve(TcpClient client)
			{
				try
				{
					var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
					var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						if (line.EndsWith("?"))
						{
							string name = line.TrimEnd('?');
							if (name == "RH")
							{
								double rh = double.Parse(_values["RH"], CultureInfo.InvariantCulture);
								double sp = double.Parse(_values["RHSP"], CultureInfo.InvariantCulture);
								_values["RH"] = (rh + (sp - rh) / 2).ToString("F2", CultureInfo.InvariantCulture);
							}
							writer.WriteLine(this[name] ?? "0");
						}
						else if (line.Contains("="))
						{
							string[] parts = line.Split('=');
							_values[parts[0]] = parts[1];
							writer.WriteLine("OK");
						}
					}
				}
				catch (IOException) { }
				catch (ObjectDisposedException) { }
			}

			public void Dispose()
			{
				_listener.Stop();
				foreach (TcpClient client in _clients)
				{
					client.Close();
				}
			}
		}

		/// <summary>
		/// Stand-in serial instrument on the far end of a socat pty pair: reads requests ending with
		/// CR (or the end given) and answers each with Answer's reply and that end (none for null).
		/// </summary>
		internal abstract class PtyInstrument : PtyDevice
		{
			private readonly StringBuilder _request = new StringBuilder();
			private readonly char _end;

			public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

			protected PtyInstrument(int baudRate, char end = '\r') : base("hum", baudRate)
			{
				_end = end;
			}

			protected abstract string Answer(string request);

			/// <summary>
			/// What the instrument sends unprompted whenever nothing came for 100 ms; null for nothing.
			/// </summary>
			protected virtual string Unprompted()
			{
				return null;
			}

			protected override void Serve()
			{
				int b;
				try
				{
					b = Port.ReadByte();
				}
				catch (TimeoutException)
				{
					string output = Unprompted();
					if (output != null)
					{
						Port.Write(output);
					}
					return;
				}
				if (b != _end)
				{
					_request.Append((char)b);
					return;
				}
				string text = _request.ToString().Trim();
				_request.Clear();
				string answer;
				lock (Requests)
				{
					Requests.Enqueue(text);
					answer = Answer(text);
				}
				if (answer != null)
				{
					Port.Write(answer + _end);
				}
			}
		}

		/// <summary>
		/// Stand-in Vaisala HMT330 transmitter: "VERS" gives the model and firmware, "?" the
		/// multi-line settings list with the serial number, "SEND" one reading of relative humidity,
		/// temperature and dew point in the form "RH=..;T=..;Tdf=.." (Reading; also for ProgramStartTests).
		/// </summary>
		internal sealed class Hmt330 : PtyInstrument
		{
			public const string Serial = "J0530008";

			public string Reading { get; set; } = "RH=45.20;T=23.10;Tdf=10.50";

			public Hmt330() : base(9600)
			{
			}

			protected override string Answer(string request)
			{
				switch (request)
				{
					case "VERS": return "HMT330 / 5.16";
					case "?": return "HMT330 / 5.16\r\nSerial number  : " + Serial + "\r\nBatch number   : H2150029\r\nOutput units   : metric";
					case "SEND": return Reading;
					default: return null;
				}
			}
		}

		/// <summary>
		/// Stand-in DP30 dew point mirror: it sends its readings unprompted, "*" and the signed dew
		/// point with a CR, each time an older reading (-13.00) and the newest (-12.34).
		/// </summary>
		private sealed class Dp30 : PtyInstrument
		{
			public Dp30() : base(9600)
			{
			}

			protected override string Answer(string request)
			{
				return null;
			}

			protected override string Unprompted()
			{
				return "*-13.00\r*-12.34\r";
			}
		}

		/// <summary>
		/// Stand-in Vaisala DMT143 dew point transmitter (read by the DMT1xx and the DPT14x readers): "vers", "snum", "form" (shows the output
		/// form) and "form x" (sets it); "send" outputs the dew point -40.00 °C and the status "H"
		/// (purge) in the form set: with "Tdf" and "STAT" as "-40.00 | H", otherwise in its own
		/// factory form.
		/// </summary>
		private sealed class Dmt143 : PtyInstrument
		{
			public const string Serial = "K4711000";
			private string _form = "\"Tdf=\" Tdf \" \" U3";

			public Dmt143() : base(19200)
			{
			}

			protected override string Answer(string request)
			{
				string command = request.Split(' ')[0].ToLowerInvariant();
				switch (command)
				{
					case "vers": return "DMT143 1.2.3";
					case "snum": return "Serial number  : " + Serial;
					case "form":
						if (request.Length > 5)
						{
							_form = request.Substring(5);
							return "OK";
						}
						return _form;
					case "send":
						bool tdf = _form.Contains("Tdf"), stat = _form.Contains("STAT");
						if (tdf && stat)
							return "-40.00 | H";
						return "Tdf= -40.00 'C";
					default: return null;
				}
			}
		}

		/// <summary>
		/// Stand-in EdgeTech DewMaster: it sends its readings unprompted, two lines at a time, each
		/// "DP=", the dew point, "C AT=", the air temperature, "C RH=", the humidity and "%" with a CR.
		/// </summary>
		private sealed class DewMaster : PtyInstrument
		{
			public DewMaster() : base(9600)
			{
			}

			protected override string Answer(string request)
			{
				return null;
			}

			protected override string Unprompted()
			{
				return "DP=-12.34 C AT=23.45 C RH=45.6 %\rDP=-12.34 C AT=23.45 C RH=45.6 %\r";
			}
		}

		/// <summary>
		/// Stand-in G1 humidity generator: requests end with CR, answers with CR LF. "x?" answers
		/// the value held ("0" for one it does not hold): saturator temperature "ts" and its set
		/// point "tsset" 20 °C, saturator pressure "ps" and its set point "pspid.setpt" 2000 hPa.
		/// </summary>
		private sealed class G1Device : BathFamiliesTests.PtyDevice
		{
			public const string Serial = "G1-0815";
			private readonly Dictionary<string, string> _values = new Dictionary<string, string>
			{
				["sn"] = Serial,
				["ts"] = "20.0",
				["tsset"] = "20.0",
				["ps"] = "2000.0",
				["pspid.setpt"] = "2000.0",
			};

			public G1Device() : base("g1")
			{
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request[request.Count - 1] == '\r';
			}

			protected override byte[] Answer(byte[] request)
			{
				string text = Text(request).Trim();
				if (!text.EndsWith("?"))
				{
					return null;
				}
				return Text((_values.TryGetValue(text.TrimEnd('?'), out string value) ? value : "0") + "\r\n");
			}
		}

		/// <summary>
		/// A serial line with nothing answering at its far end (an instrument switched off).
		/// </summary>
		private sealed class Silent : PtyInstrument
		{
			public Silent() : base(19200)
			{
			}

			protected override string Answer(string request)
			{
				return null;
			}
		}

		/// <summary>
		/// Stand-in Vaisala HMP9 probe (Modbus, CRCs sent as zeros and not checked): the identification
		/// request (function 0x2B) gives its serial as the first object, the read of the 8 registers
		/// from 0 (function 0x03) the humidity 45.25 %, the temperature 23.5 °C and the dew point
		/// 10.75 °C as floats, low register first. The answer to the first reading comes late in part:
		/// its last 11 bytes follow after a pause longer than the program's read timeout.
		/// </summary>
		private sealed class Hmp9 : BathFamiliesTests.PtyDevice
		{
			public const string Serial = "T1230045";
			private int _readings;

			public Hmp9() : base("hmp9")
			{
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request.Count > 1 && request.Count == (request[1] == 0x2b ? 7 : 8);
			}

			private static void Put(byte[] reply, int index, float value)
			{
				byte[] b = BitConverter.GetBytes(value);
				reply[index] = b[1];
				reply[index + 1] = b[0];
				reply[index + 2] = b[3];
				reply[index + 3] = b[2];
			}

			protected override byte[] Answer(byte[] request)
			{
				if (request[1] == 0x2b)
				{
					var id = new List<byte> { request[0], 0x2b, 0x0e, 0x03, 0x83, 0x00, 0x00, 1, 0x00, (byte)Serial.Length };
					id.AddRange(Text(Serial));
					id.AddRange(new byte[2]);
					return id.ToArray();
				}
				var reply = new byte[21];
				reply[0] = request[0];
				reply[1] = 0x03;
				reply[2] = 16;
				Put(reply, 3, 45.25f);
				Put(reply, 7, 23.5f);
				Put(reply, 15, 10.75f);
				if (_readings++ > 0)
				{
					return reply;
				}
				Port.Write(reply, 0, 10);
				Thread.Sleep(700);
				Port.Write(reply, 10, 11);
				return null;
			}
		}

		#endregion

		public HumidityFamiliesTests()
		{
			// The application directory and the English language file, as for the other families.
			new InstrumentFamiliesTests();
		}

		private static ConcreteCommunicationEthernet HygroGenConnection(int port)
		{
			var ic = (EthernetCommunication)InstrumentCommunications.GetEthernetIC(InstrumentCommunications.KeyE.HygroGen);
			var settings = new EthernetConnectionSettings(true) { IpAddress = "127.0.0.1", Port = port };
			return new ConcreteCommunicationEthernet(ic, settings, ic.IdnConfirm);
		}

		[Fact]
		public void RotronicHygroGen_ReadsItsSerialAndChannels_AndASetPointWrittenDuringTheReadingReachesIt()
		{
			using (var peer = new HygroGenPeer())
			{
				ConcreteCommunicationEthernet iosp = HygroGenConnection(peer.Port);
				var reader = (MRotronicHygroGenReader)Connect(iosp);
				try
				{
					// The serial is read at connection: system and controller serial.
					Assert.Equal("12345-678", reader.ConcreteComm.Serial);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HygroGen, "12345-678")];
					// The channels are read one after another: a cycle that holds them all is waited for.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitUser(RotronicHygroGenKey.Temperature.ToString()), 23.5)
						&& data.GetValueInUnitUser(RotronicHygroGenKey.TemperatureStable.ToString()) == 1.0
						&& data.GetValueInUnitUser(RotronicHygroGenKey.RHStable.ToString()) == 0.0));

					// Set points are written from another thread while the cycles run back to back;
					// the control panel sends them in SI: 0.55 is 55 %rH.
					for (int i = 0; i < 20; i++)
					{
						reader.ForceRead = true;
						reader.SendSetPt(RotronicHygroGenKey.SetPtRH, (40 + i) / 100.0);
						reader.SendSetPt(RotronicHygroGenKey.SetPtTemperature, 20 + i / 10.0);
						Thread.Sleep(5);
					}
					reader.SendSetPt(RotronicHygroGenKey.SetPtRH, 0.55);

					Assert.Equal(55.0, double.Parse(peer["RHSP"], CultureInfo.InvariantCulture), 9);
					Assert.Equal(21.9, double.Parse(peer["TempSP"], CultureInfo.InvariantCulture), 6);
					Assert.True(Until(reader, () => Near(data.GetValueInUnitUser(RotronicHygroGenKey.SetPtRH.ToString()), 55.0)));
					Assert.True(Until(reader, () => data.GetValueInUnitUser(RotronicHygroGenKey.RH.ToString()) > 50.0));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void RotronicHygroGen_WithNoInstrumentAtTheAddress_IsNotConnected()
		{
			int port;
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			ConcreteCommunicationEthernet iosp = HygroGenConnection(port);
			int readers = Controller.Instance.BasicReaders.Count;
			Controller.Instance.ConnectNewInstrument(iosp);

			Assert.Equal(readers, Controller.Instance.BasicReaders.Count);
			Assert.DoesNotContain(iosp, Controller.Instance.InstrumentsConnected);
		}

		[Fact]
		public void RotronicHygroGen_ControlSetPoint_ReachesTheGenerator()
		{
			using (var peer = new HygroGenPeer())
			{
				ConcreteCommunicationEthernet iosp = HygroGenConnection(peer.Port);
				var reader = (MRotronicHygroGenReader)Connect(iosp);
				try
				{
					// "On" of the control panel's Off/On choice; the control set point has no channel.
					reader.SendSetPt(RotronicHygroGenKey.SetPtControl, 1);

					Assert.Equal("1", peer[":SETCTRL"]);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaDMT1xx_SetsItsOutputForm_ReadsTheSerial_DewPointAndStatus()
		{
			using (var device = new Dmt143())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VaisalaDMT1xx), device.ProgramEnd, "DMT1xx");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MVaisalaDMT1xxReader>(reader);
					Assert.Equal(Dmt143.Serial, reader.ConcreteComm.Serial);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.VaisalaDMT1xx, Dmt143.Serial)];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.FP_DP.ToString()), -40.0)), string.Join(" | ", device.Requests));
					// "H": purge active.
					Assert.Equal(3.0, data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Status.ToString()));
					// The line pressure is the set 2.5 bar, not read from the transmitter.
					Assert.Equal(2.5, data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.SensorP.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaDPT14x_SetsItsOutputForm_ReadsTheSerial_DewPointAndStatus()
		{
			using (var device = new Dmt143())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DPT14x), device.ProgramEnd, "DPT14x");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MVaisalaDpt14xReader>(reader);
					Assert.Equal(Dmt143.Serial, reader.ConcreteComm.Serial);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.DPT14x, Dmt143.Serial)];
					// "H": purge active.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.FP_DP.ToString()), -40.0)
						&& data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Status.ToString()) == 3.0), string.Join(" | ", device.Requests));
					Assert.Equal(2.5, data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.SensorP.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaHMT330_ReadsItsSerialFromTheSettingsList_AndHumidityTemperatureDewPoint()
		{
			using (var device = new Hmt330())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.HMT330), device.ProgramEnd, "HMT330");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<Vaisala_HMT330>(reader);
					Assert.Equal(Hmt330.Serial, reader.ConcreteComm.Serial);
					Assert.Equal("HMT330 / 5.16", reader.ConcreteComm.Version);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HMT330, Hmt330.Serial)];
					// The cycle stores the three values one after another: wait until all three stand.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.RH.ToString()), 45.2)
						&& Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.TEMP.ToString()), 23.1)
						&& Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.FP_DP.ToString()), 10.5)), string.Join(" | ", device.Requests));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void EdgeTechDewMaster_ALineItSendsBecomesDewPointTemperatureAndHumidity()
		{
			using (var device = new DewMaster())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.EdgeTechDewMaster), device.ProgramEnd, "DewMaster", "DM-1", "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.EdgeTechDewMaster, "DM-1")];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Dewpoint.ToString()), -12.34)
						&& Near(data.GetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Temperature.ToString()), 23.45)
						&& Near(data.GetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Humidity.ToString()), 45.6)));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void DP30_TakesTheNewestOfTheReadingsItSentUnprompted()
		{
			using (var device = new Dp30())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.MBWDP30V1), device.ProgramEnd, "DP30V1", "DP30-17", "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MDP30V1Reader>(reader);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.MBWDP30V1, "DP30-17")];
					// Each cycle takes what arrived since the last one, which may be nothing or part of a
					// burst: the newest complete reading stands only until the next cycle.
					Assert.True(SpinWait.SpinUntil(() => Near(data.GetValueInUnitMachine(InstrumentDP30V1Key.DewPoint.ToString()), -12.34), 10000));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaDMT1xx_StandardPressureDewPoint_LiesBelowTheDewPointMeasuredAtLinePressure()
		{
			using (var device = new Dmt143())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VaisalaDMT1xx), device.ProgramEnd, "DMT1xx");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.VaisalaDMT1xx, Dmt143.Serial)];
					// -40 °C frost point at 2.5 bar: expanded to 1 bar the vapour pressure is 2.5 times
					// smaller, so the frost point is about -48.5 °C (about -31 °C if it were 2.5 times larger).
					// The cycle stores the dew point first and the standard-pressure one (-999 until then) after it.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.FP_DP.ToString()), -40.0)
						&& data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Tdfstd.ToString()) != -999), string.Join(" | ", device.Requests));
					Assert.InRange(data.GetValueInUnitMachine(InstrumentVaisalaDMT1xxKey.Tdfstd.ToString()), -50.0, -47.0);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaDPT14x_StandardPressureDewPoint_LiesBelowTheDewPointMeasuredAtLinePressure()
		{
			using (var device = new Dmt143())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DPT14x), device.ProgramEnd, "DPT14x");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.DPT14x, Dmt143.Serial)];
					// The cycle stores the dew point first and the standard-pressure one (-999 until then) after it.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.FP_DP.ToString()), -40.0)
						&& data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Tdfstd.ToString()) != -999), string.Join(" | ", device.Requests));
					Assert.InRange(data.GetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Tdfstd.ToString()), -50.0, -47.0);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaHMT330_ReadsItsPointDecimalValues_UnderACommaDecimalCulture()
		{
			CultureInfo before = CultureInfo.DefaultThreadCurrentCulture;
			// The program offers German; its reading thread then parses with a decimal comma.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (var device = new Hmt330())
				{
					var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.HMT330), device.ProgramEnd, "HMT330");
					MBasicInstrumentReader reader = Connect(iosp);
					try
					{
						MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HMT330, Hmt330.Serial)];
						Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.RH.ToString()), 45.2)
							&& Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.TEMP.ToString()), 23.1)
							&& Near(data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.FP_DP.ToString()), 10.5)), data.GetValueInUnitMachine(InstrumentVaisalaHMT330Key.RH.ToString()).ToString(CultureInfo.InvariantCulture));
					}
					finally
					{
						Controller.Instance.DisconnectInstrument(iosp);
					}
				}
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = before;
			}
		}

		[Fact]
		public void G1_PercentByVolume_IsTheMixingRatioInPercent()
		{
			using (var device = new G1Device())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.MBWG1), device.ProgramEnd, "G1", G1Device.Serial, "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MG1ReaderNew>(reader);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.MBWG1, G1Device.Serial)];
					// 20 °C at 2000 hPa: about 11900 ppmv of water vapour, which is about 1.19 % by volume.
					Assert.True(Until(reader, () => data.GetValueInUnitUser(G1Key.MixingRatio.ToString()) > 0
						&& data.GetValueInUnitUser(G1Key.MixingRatioSetPt.ToString()) > 0
						&& data.GetValueInUnitUser(G1Key.PercentVolumeSetPt.ToString()) > 0), string.Join(" | ", device.Requests));
					double ppmv = data.GetValueInUnitUser(G1Key.MixingRatio.ToString());
					Assert.InRange(ppmv, 11000.0, 13000.0);
					Assert.Equal(ppmv / 10000, data.GetValueInUnitUser(G1Key.PercentVolume.ToString()), 9);
					Assert.Equal(data.GetValueInUnitUser(G1Key.MixingRatioSetPt.ToString()) / 10000, data.GetValueInUnitUser(G1Key.PercentVolumeSetPt.ToString()), 9);
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void G1_ProfilerStepWithNoSaturatorTemperature_LeavesThePortToTheReadingCycle()
		{
			using (var device = new G1Device())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.MBWG1), device.ProgramEnd, "G1", G1Device.Serial, "");
				var reader = (MG1ReaderNew)Connect(iosp);
				try
				{
					// A step that lacks the saturator temperature, handed over on a thread of its own as
					// the profiler does.
					ObservableRecord step = new ProfilerDataG1().CreateDefault(1);
					step.Record.Remove(step.GetProperty(PropertyKeysE.SatTemperature));
					Assert.ThrowsAny<Exception>(() => Task.Run(() => reader.Profiler_NotificationReceived(null, 0, new Step { Record = step })).GetAwaiter().GetResult());

					// Two more reading cycles reach the generator.
					int sent;
					lock (device.Requests) { sent = device.Requests.Count; }
					Assert.True(Until(reader, () => { lock (device.Requests) { return device.Requests.Skip(sent).Count(r => r.StartsWith("ts?")) >= 3; } }), string.Join(" | ", device.Requests));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void VaisalaDPT14xAndDMT1xx_WithNoInstrumentAnsweringOnThePort_AreNotConnected()
		{
			using (var device = new Silent())
			{
				var dpt = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.DPT14x), device.ProgramEnd, "DPT14x");
				var dmt = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VaisalaDMT1xx), device.ProgramEnd, "DMT1xx");
				int readers = Controller.Instance.BasicReaders.Count;
				try
				{
					Controller.Instance.ConnectNewInstrument(dpt);
					Controller.Instance.ConnectNewInstrument(dmt);

					Assert.Equal(readers, Controller.Instance.BasicReaders.Count);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(dpt);
					Controller.Instance.DisconnectInstrument(dmt);
				}
			}
		}

		[Fact]
		public void RotronicHygroGen_ReadsItsPointDecimalValues_UnderACommaDecimalCulture()
		{
			CultureInfo before = CultureInfo.DefaultThreadCurrentCulture;
			// Under French settings the decimal separator is a comma and the group separator a space.
			CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("fr-FR");
			try
			{
				using (var peer = new HygroGenPeer())
				{
					ConcreteCommunicationEthernet iosp = HygroGenConnection(peer.Port);
					MBasicInstrumentReader reader = Connect(iosp);
					try
					{
						MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HygroGen, "12345-678")];
						Assert.True(Until(reader, () => Near(data.GetValueInUnitUser(RotronicHygroGenKey.Temperature.ToString()), 23.5)), data.GetValueInUnitUser(RotronicHygroGenKey.Temperature.ToString()).ToString(CultureInfo.InvariantCulture));
					}
					finally
					{
						Controller.Instance.DisconnectInstrument(iosp);
					}
				}
			}
			finally
			{
				CultureInfo.DefaultThreadCurrentCulture = before;
			}
		}

		[Fact]
		public void VaisalaHMP9_AfterAReadingThatCameLateInPart_ReadsItsValuesAlignedAgain()
		{
			using (var device = new Hmp9())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VaisalaHMP9), device.ProgramEnd, "HMP9", "HMP9-1", "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.VaisalaHMP9, "HMP9-1")];
					string key = "SN_" + Hmp9.Serial + "_";
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(key + "RH"), 45.25)
						&& Near(data.GetValueInUnitMachine(key + "Temperature"), 23.5)
						&& Near(data.GetValueInUnitMachine(key + "DPFP"), 10.75)), data.GetValueInUnitMachine(key + "RH").ToString(CultureInfo.InvariantCulture));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}
	}
}
