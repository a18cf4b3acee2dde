using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using Xunit;
using static EldeTra.Tests.HumidityFamiliesTests;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The serial meters as the program joins them: Controller.ConnectNewInstrument creates the
	/// family's reader, whose reading cycle talks to a stand-in meter at the far end of a socat pty
	/// pair.
	/// </summary>
	[Collection("Controller")]
	public class MeterFamiliesTests
	{
		#region stand-in meters

		/// <summary>
		/// Stand-in Vaisala HMP9 probe at Modbus address 0xF0 (RTU frames with CRC, low byte first):
		/// "read device identification" (0x2B/0x0E) gives the serial number and the model as objects
		/// 0x80 and 0x81, "read holding registers" (0x03) the registers asked for, each float in two
		/// registers with the low word first: RH 0-1, T 2-3, Td 4-5, DP/FP 6-7. A frame for another
		/// address or with a wrong CRC gets no answer.
		/// </summary>
		private sealed class Hmp9 : PtyInstrument
		{
			public const byte Address = 0xF0;
			public const string Serial = "S0830119";
			private static readonly float[] Values = { 41.5f, 22.25f, 8.75f, 8.5f };

			public Hmp9() : base(19200)
			{
			}

			protected override string Answer(string request)
			{
				return null;
			}

			private static int Crc(IList<byte> frame, int length)
			{
				int crc = 0xFFFF;
				for (int i = 0; i < length; i++)
				{
					crc ^= frame[i];
					for (int bit = 0; bit < 8; bit++)
					{
						crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
					}
				}
				return crc;
			}

			private static byte[] WithCrc(List<byte> frame)
			{
				int crc = Crc(frame, frame.Count);
				frame.Add((byte)(crc & 0xFF));
				frame.Add((byte)(crc >> 8));
				return frame.ToArray();
			}

			private static byte[] Reply(List<byte> request)
			{
				if (request[0] != Address || Crc(request, request.Count - 2) != (request[request.Count - 2] | request[request.Count - 1] << 8))
				{
					return null;
				}
				if (request[1] == 0x2B)
				{
					var frame = new List<byte> { Address, 0x2B, 0x0E, 0x03, 0x83, 0x00, 0x00, 2 };
					foreach (var (id, text) in new[] { ((byte)0x80, Serial), ((byte)0x81, "HMP9") })
					{
						frame.Add(id);
						frame.Add((byte)text.Length);
						frame.AddRange(Encoding.ASCII.GetBytes(text));
					}
					return WithCrc(frame);
				}
				int start = request[2] << 8 | request[3], count = request[4] << 8 | request[5];
				var registers = new List<byte> { Address, 0x03, (byte)(2 * count) };
				for (int register = start; register < start + count; register++)
				{
					byte[] value = BitConverter.GetBytes(Values[register / 2]);
					int low = register % 2 == 0 ? 0 : 2;
					registers.Add(value[low + 1]);
					registers.Add(value[low]);
				}
				return WithCrc(registers);
			}

			protected override void Serve()
			{
				var request = new List<byte>();
				while (true)
				{
					try
					{
						request.Add((byte)Port.ReadByte());
					}
					catch (TimeoutException)
					{
						return;
					}
					// Identification requests have 7 bytes, register reads 8.
					if ((request.Count == 7 && request[1] == 0x2B) || request.Count == 8)
					{
						lock (Requests)
						{
							Requests.Enqueue(BitConverter.ToString(request.ToArray()));
						}
						byte[] reply = Reply(request);
						request.Clear();
						if (reply != null)
						{
							Port.Write(reply, 0, reply.Length);
						}
					}
				}
			}
		}

		/// <summary>
		/// Stand-in HP 34401A multimeter, SCPI lines ending with LF: "CONF:..." picks the function
		/// (*RST sets DC volts), "READ?" answers a reading of the function picked, or an empty line
		/// while Empty is set.
		/// </summary>
		private sealed class Hp34401A : PtyInstrument
		{
			private string _function = "VOLT:DC";

			public volatile bool Empty;

			public Hp34401A() : base(9600, '\n')
			{
			}

			protected override string Answer(string request)
			{
				if (request == "*RST")
				{
					_function = "VOLT:DC";
				}
				else if (request.StartsWith("CONF:"))
				{
					_function = request.Substring(5);
				}
				else if (request == "READ?")
				{
					if (Empty)
					{
						return "";
					}
					return _function == "VOLT:DC" ? "+1.23450000E+00" : "+9.90000000E+37";
				}
				return null;
			}
		}

		#endregion

		public MeterFamiliesTests()
		{
			PrepareApplicationDirectory();
			// The program's start loads the settings before any reader exists (as for the baths).
			Assert.NotNull(MVVM.Settings.MGeckoSettings.Instance);
		}

		[Fact]
		public void VaisalaHMP9_FindsTheProbeByItsAddress_AndReadsHumidityTemperatureAndDewPointUnderItsSerial()
		{
			using (var probe = new Hmp9())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VaisalaHMP9), probe.ProgramEnd, "HMP9", "HMP9-bus", "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.VaisalaHMP9, "HMP9-bus")];
					string prefix = "SN_" + Hmp9.Serial + "_";
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(prefix + "RH"), 41.5)
						&& Math.Abs(data.GetValueInUnitMachine(prefix + "Temperature") - 22.25) < 1e-6
						&& Math.Abs(data.GetValueInUnitMachine(prefix + "DPFP") - 8.5) < 1e-6), string.Join(" | ", probe.Requests));
				}
				finally
				{
					Disconnect(iosp, "HMP9-bus");
				}
			}
		}

		[Fact]
		public void HP34401A_ConfiguresDcVoltsAfterTheReset_AndPublishesTheReading_AnEmptyReplyResetsItAgain()
		{
			using (var meter = new Hp34401A())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.HP34401A), meter.ProgramEnd, "HP34401A");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HP34401A, "Undefined")];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine("Value"), 1.2345) && Near(data.GetValueInUnitMachine("Voltage"), 1.2345)
						&& data.GetValueInUnitMachine("MeasureMode") == 1.0), string.Join(" | ", meter.Requests));

					// An empty reply: the failure marker, and the meter is reset and configured anew.
					int resets;
					lock (meter.Requests)
					{
						resets = meter.Requests.Count(r => r == "*RST");
					}
					meter.Empty = true;
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine("Value"), -999.999)));
					meter.Empty = false;
					lock (meter.Requests)
					{
						Assert.True(meter.Requests.Count(r => r == "*RST") > resets);
						Assert.Equal("CONF:VOLT:DC", meter.Requests.Last(r => r.StartsWith("CONF:")));
					}
				}
				finally
				{
					Disconnect(iosp, "Undefined");
				}
			}
		}

		[Fact]
		public void HP34401A_OnAMachineWithADecimalComma_PublishesTheReadingAsTheMeterSentIt()
		{
			CultureInfo threadCulture = Thread.CurrentThread.CurrentCulture, defaultCulture = CultureInfo.DefaultThreadCurrentCulture;
			// The reading cycle runs under the machine's culture, here German (decimal comma, dot
			// for thousands).
			CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (var meter = new Hp34401A())
				{
					var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.HP34401A), meter.ProgramEnd, "HP34401A");
					MBasicInstrumentReader reader = Connect(iosp);
					try
					{
						MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.HP34401A, "Undefined")];
						Assert.True(Until(reader, () => data.GetValueInUnitMachine("Voltage") > 0), string.Join(" | ", meter.Requests));
						Assert.Equal(1.2345, data.GetValueInUnitMachine("Voltage"), 9);
					}
					finally
					{
						Disconnect(iosp, "Undefined");
					}
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = threadCulture;
				CultureInfo.DefaultThreadCurrentCulture = defaultCulture;
			}
		}

		[Theory]
		[InlineData(InstrumentCommunications.KeyE.HP3458A)]
		[InlineData(InstrumentCommunications.KeyE.Fluke8558A)]
		public void VisaMeters_WithoutAnInstrumentBus_AreConnected_AndPublishTheFailureMarker(InstrumentCommunications.KeyE key)
		{
			// These meters are read through a VISA session (GPIB / USB), not the serial port the
			// descriptor names; with no VISA bus the session stays closed and each cycle fails.
			var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(key), "/dev/null", key.ToString(), "DMM-1", "");
			MBasicInstrumentReader reader = Connect(iosp);
			try
			{
				MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(key, "DMM-1")];
				Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine("DC_Current"), -999.999)));
				Assert.Equal(-999.999, data.GetValueInUnitMachine("PD_Equiv"), 9);
			}
			finally
			{
				Disconnect(iosp, "DMM-1");
			}
		}
	}
}
