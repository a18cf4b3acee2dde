using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Environment;
using DRASATIX.WPF.Tools.File;
using DRASATIX.WPF.Tools.Language;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Sensirion.EK_P5;
using EldeTra.MVVM.Instruments.SensirionEKP5SDPx.PressureSensor;
using Xunit;

namespace EldeTra.Tests
{
	/// <summary>
	/// The instrument families as the program joins them: Controller.ConnectNewInstrument creates the
	/// family's reader, whose reading cycle talks to a stand-in device at the far end of the program's own
	/// communication class (a socat pty pair); and the byte-frame exchange of LockableSerialPort the
	/// Sensirion EK-P5 reader rests on.
	/// </summary>
	[Collection("Controller")]
	public class InstrumentFamiliesTests
	{
		#region stand-in devices

		/// <summary>
		/// Stand-in Sensirion EK-P5 with an SF06 sensor at address 0 on the far end of a socat pty pair:
		/// reads 0x7E-delimited frames, unstuffs them, drops frames with a wrong checksum or for another
		/// address, and answers stop and start of the measurement, the sensor type, the part name and the
		/// oldest sample of the measurement buffer (pressure raw 126 = 0x7E, so the reply carries a stuffed
		/// byte; temperature 23.5 C) in stuffed frames with status 0.
		/// </summary>
		private sealed class SensirionKit : PtyDevice
		{
			public const string PartName = "SDP31xxx00000000000A1B2C";
			private List<byte> _frame;

			public SensirionKit() : base("ekp5", 115200)
			{
			}

			protected override void Serve()
			{
				int b = Port.ReadByte();
				if (b != 0x7E)
				{
					_frame?.Add((byte)b);
					return;
				}
				if (_frame == null || _frame.Count == 0)
				{
					_frame = new List<byte>();
					return;
				}
				byte[] reply = Answer(Unstuff(_frame));
				_frame = null;
				if (reply != null)
				{
					Port.Write(reply, 0, reply.Length);
				}
			}

			private static List<byte> Unstuff(List<byte> stuffed)
			{
				List<byte> plain = new List<byte>();
				for (int i = 0; i < stuffed.Count; i++)
				{
					plain.Add(stuffed[i] == 0x7D ? (byte)(stuffed[++i] ^ 0x20) : stuffed[i]);
				}
				return plain;
			}

			/// <summary>Request: address, command, length, data, checksum (inverted low byte of the sum).</summary>
			private static byte[] Answer(List<byte> request)
			{
				if (request.Count < 4 || request[0] != 0 || request[2] != request.Count - 4
					|| (byte)~request.Take(request.Count - 1).Sum(x => x) != request[request.Count - 1])
					return null;
				byte command = request[1];
				List<byte> data = new List<byte>();
				if (command == 0x24)
					data.Add(3);
				else if (command == 0x50)
					data.AddRange(Encoding.ASCII.GetBytes(PartName));
				else if (command == 0x36 && request[3] == 3)
				{
					data.AddRange(new byte[] { 0, 0, 0, 1, 0, 0, 0, 2 });
					data.AddRange(new byte[] { 0x00, 0x7E, 4700 >> 8, 4700 & 0xFF });
				}
				else if (command != 0x33 && command != 0x34)
					return null;
				List<byte> reply = new List<byte> { 0, command, 0, (byte)data.Count };
				reply.AddRange(data);
				reply.Add((byte)~reply.Sum(x => x));
				List<byte> stuffed = new List<byte> { 0x7E };
				foreach (byte x in reply)
				{
					if (x == 0x7E || x == 0x7D || x == 0x11 || x == 0x13)
						stuffed.AddRange(new byte[] { 0x7D, (byte)(x ^ 0x20) });
					else
						stuffed.Add(x);
				}
				stuffed.Add(0x7E);
				return stuffed.ToArray();
			}
		}

		/// <summary>
		/// Stand-in relay board (DLP) at the far end of a socat pty pair: keeps every character it is sent.
		/// </summary>
		private sealed class RelayBoard : PtyDevice
		{
			private readonly StringBuilder _received = new StringBuilder();

			public RelayBoard(string name) : base(name, 9600)
			{
			}

			public string Received
			{
				get { lock (_received) return _received.ToString(); }
			}

			protected override void Serve()
			{
				char c = (char)Port.ReadChar();
				lock (_received) _received.Append(c);
			}
		}

		#endregion

		public InstrumentFamiliesTests()
		{
			PrepareApplicationDirectory();
		}

		internal static void PrepareApplicationDirectory()
		{
			// What the installed program has at its start: the application directory with the settings and
			// the English language file the texts are looked up in.
			string dir;
			try { dir = Directories.ApplicationDirectory; }
			catch (Exception)
			{
				dir = Path.Combine(Path.GetTempPath(), "EldeTra.Tests-" + Process.GetCurrentProcess().Id);
				Directory.CreateDirectory(dir);
				Directories.ApplicationDirectory = dir;
			}
			string english = Path.Combine(dir, "Settings\\Language\\English.lng");
			if (!File.Exists(english))
			{
				File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Settings", "Language", "English.lng"), english);
			}
		}

		internal static MBasicInstrumentReader Connect(ConcreteCommunication iosp)
		{
			Controller.Instance.ConnectNewInstrument(iosp);
			MBasicInstrumentReader reader;
			Assert.True(Controller.Instance.BasicReaders.TryGetValue(UniqueKey.Get(iosp.Communication.Key, iosp.Serial), out reader), "not connected: " + iosp.Communication.Key);
			return reader;
		}

		/// <summary>
		/// Disconnects the instrument (by the serial it was registered under, the connection's own if
		/// none is given) and takes it off the scanner's list of available instruments, to which a
		/// disconnected serial instrument returns.
		/// </summary>
		internal static void Disconnect(ConcreteCommunication iosp, string serial = null)
		{
			Controller.Instance.DisconnectInstrument(UniqueKey.Get(iosp.Communication.Key, serial ?? iosp.Serial));
			Controller.Instance.AvailableInstruments.Remove(iosp);
		}

		internal static bool Near(double value, double expected)
		{
			return Math.Abs(value - expected) < 1e-9;
		}

		/// <summary>Waits (for reading cycles of the reader, if any) until the condition holds or the time is up.</summary>
		internal static bool Until(MBasicInstrumentReader reader, Func<bool> done, double seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!done() && DateTime.Now < end)
			{
				if (reader != null)
				{
					reader.ForceRead = true;
				}
				Thread.Sleep(50);
			}
			return done();
		}

		[Fact]
		public void SensirionFrames_WriteAndRead_ReturnsTheWholeStuffedReplyFrame_AndNothingWithoutAReply()
		{
			using (var kit = new SensirionKit())
			{
				var port = new LockableSerialPort(kit.ProgramEnd, 115200, 200, 200);
				Assert.True(port.Open("test"));
				try
				{
					var commands = new SensirionEKP5SDPxCommands();
					byte[] rx = port.WriteAndRead(commands.CreateMOSICommandGetSensorType(0x00), 0x7E, true, 1000, false, false);
					Assert.Equal(new byte[] { 0x7E, 0, 0x24, 0, 1, 3, 0xD7, 0x7E }, rx);
					Assert.True(commands.ParseMISOCommandGetSensorType(rx, out var sensorType));
					Assert.Equal(SensirionEKP5SDPxCommands.SensorTypeE.FlowSensorSF06, sensorType);

					// The 0x7E inside the sample comes stuffed and does not end the frame.
					rx = port.WriteAndRead(commands.CreateMOSICommandExtendedMeasurement(0x00, sensorType, SensirionEKP5SDPxCommands.ExtendedMeasurementBufferE.GetOldest), 0x7E, true, 1000, false, false);
					Assert.True(commands.ParseMISOCommandExtendedMeasurement(rx, out var values));
					Assert.Equal(new short[] { 126, 4700 }, values.Single());

					// No reply (another address), and no request at all: an empty frame.
					byte[] otherAddress = commands.CreateMOSICommandGetSensorType(0x01);
					Assert.Empty(port.WriteAndRead(otherAddress, 0x7E, true, 300, false, false));
					Assert.Empty(port.WriteAndRead(null, 0x7E, true, 300, false, false));
				}
				finally
				{
					port.Dispose("test");
				}
			}
		}

		[Fact]
		public void SensirionEKP5_IsConnectedByTheController_ReadsItsSerial_PressureAndTemperature()
		{
			using (var kit = new SensirionKit())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.SensirionEKP5SDPx), kit.ProgramEnd, "EK-P5_SDPx");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<SensirionEKP5SDPx>(reader);
					// The serial is the part name's last 16 characters, read as hex.
					Assert.Equal("662316", reader.ConcreteComm.Serial);
					Assert.True(Until(reader, () => Near(reader.Data.GetValueInUnitMachine(SensirionEKP5SDPxKey.Temperature.ToString()), 23.5)
						&& Near(reader.Data.GetValueInUnitMachine(SensirionEKP5SDPxKey.DifferentialPressure.ToString()), 2.1)));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void Ventilschaltung_ClosingAValve_SendsBothBoardsTheCloseAllPattern()
		{
			using (var board1 = new RelayBoard("dlp1"))
			using (var board2 = new RelayBoard("dlp2"))
			{
				var valves = new WindowsApplication1.Ventilschaltung { Dlp1Com = board1.ProgramEnd, Dlp2Com = board2.ProgramEnd };
				Assert.True(valves.SetChannel(WindowsApplication1.ChannelE.SF6_100_PC_14_BAR, WindowsApplication1.StateE.CLOSE_VALVE));
				Assert.True(Until(null, () => board1.Received.Length >= 4 && board2.Received.Length >= 4, 2));
				Assert.Equal("1234", board1.Received);
				Assert.Equal("1234", board2.Received);
			}
		}

		[Fact]
		public void Ventilschaltung_OpeningThe100PpmReservoir_SwitchesAnotherRelayThanThe20PpmOne()
		{
			using (var board1 = new RelayBoard("dlp1"))
			using (var board2 = new RelayBoard("dlp2"))
			{
				var valves = new WindowsApplication1.Ventilschaltung { Dlp1Com = board1.ProgramEnd, Dlp2Com = board2.ProgramEnd };
				Assert.True(valves.SetChannel(WindowsApplication1.ChannelE.SO2_100_PPM_RESERVOIR, WindowsApplication1.StateE.OPEN_VALVE));
				Assert.True(Until(null, () => board1.Received.Length >= 4 && board2.Received.Length >= 4, 2));
				Assert.Equal("1234", board1.Received);
				Assert.Equal("1W34", board2.Received);
			}
		}
	}
}
