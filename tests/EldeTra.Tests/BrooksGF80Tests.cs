/*
 * Exercises BrooksGF80Communication against FlowController, a simulated flow controller that
 * serves the far end of a pty pair. WithController builds the device, opens a LockableSerialPort
 * on its program end and disposes both after the test. Each test first gets the device's long
 * address from GetUniqueId and then sends commands with GenericTxRx to that address. The device
 * keeps its setpoint, unit and configuration-changed flag between frames, so setting the setpoint
 * or the unit shows in the replies to later readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DRASATIX.WPF.Tools.Communication;
using Xunit;
using Brooks = BrooksGF80Communication.BrooksGF80Communication;
using Protocol = BrooksGF80Communication.BrooksGF80Protocol;

namespace EldeTra.Tests
{
	/// <summary>
	/// BrooksGF80Communication over a LockableSerialPort, as the program's reader uses it, with a
	/// stand-in flow controller at the far end of a socat pty pair.
	/// </summary>
	public class BrooksGF80Tests
	{
		/// <summary>
		/// Stand-in Brooks GF80 flow controller: reads HART long frames, drops frames with a wrong
		/// checksum or for another address, and answers commands 11, 1, 3, 38, 196, 235 and 236 from
		/// its own state (setpoint held in l/min, full scale 100 l/min; the flow is at setpoint).
		/// </summary>
		internal sealed class FlowController : PtyDevice
		{
			/// <summary>
			/// The number the default tag parses to; tests pass it to GetUniqueId.
			/// </summary>
			public const int SerialNumber = 12345678;
			private const double FullScale = 100;
			/// <summary>
			/// Factor from l/min to the unit of each unit byte: a setpoint of 42.5 l/min reads 42.5
			/// under 17, 2550 under 138 and 42500 under 171.
			/// </summary>
			private static readonly Dictionary<byte, double> PerLiterPerMinute = new Dictionary<byte, double> { { 17, 1 }, { 138, 60 }, { 171, 1000 } };

			private readonly string _tag;
			private readonly byte[] _address;
			/// <summary>
			/// Always held in l/min; each reply converts it into the unit it reports.
			/// </summary>
			private double _setPoint;
			private byte _unit = 17;
			/// <summary>
			/// Set by command 196 and cleared by command 38, and sent as 0x40 in the second status
			/// byte of every reply.
			/// </summary>
			private bool _configChanged;

			/// <summary>
			/// The next reply goes out with its checksum damaged.
			/// </summary>
			public volatile bool DamageNextReply;

			/// <summary>
			/// The five address bytes with the top bit of the first one set, which is the value the
			/// tests expect GetUniqueId to return.
			/// </summary>
			public IEnumerable<byte> LongAddress => new[] { (byte)(_address[0] | 0x80) }.Concat(_address.Skip(1));

			/// <param name="tag">The eight digits printed on the controller.</param>
			public FlowController(string tag = "12345678") : base("gf80", 9600)
			{
				_tag = tag;
				int serial = int.Parse(tag);
				// The address is 0x0A, 0x64 and the serial's three low bytes: 12345678 is
				// 0xBC614E, giving 0A 64 BC 61 4E. The tag string keeps any leading zero, and only
				// the address uses the parsed number.
				_address = new byte[] { 0x0A, 0x64, (byte)(serial >> 16), (byte)(serial >> 8), (byte)serial };
			}

			/// <summary>
			/// Reads one frame. Preamble bytes 0xFF are skipped, and the delimiter's top bit
			/// chooses 7 more header bytes (five-byte address) or 3 (one-byte address). The last
			/// header byte is the data length, and count + 1 more bytes bring in the data and the
			/// checksum.
			/// </summary>
			protected override void Serve()
			{
				int b;
				while ((b = Port.ReadByte()) == 0xFF)
				{
				}
				List<byte> frame = new List<byte> { (byte)b };
				for (int i = 0; i < ((b & 0x80) != 0 ? 7 : 3); i++)
				{
					frame.Add((byte)Port.ReadByte());
				}
				int count = frame[frame.Count - 1];
				for (int i = 0; i <= count; i++)
				{
					frame.Add((byte)Port.ReadByte());
				}
				byte[] reply = Answer(frame);
				if (reply != null)
				{
					Port.Write(reply, 0, reply.Length);
				}
			}

			private byte[] Answer(List<byte> frame)
			{
				// The XOR of all bytes before the checksum must equal it; otherwise the frame gets
				// no reply at all.
				if (frame.Take(frame.Count - 1).Aggregate((byte)0, (x, y) => (byte)(x ^ y)) != frame[frame.Count - 1])
					return null;
				byte[] address = frame.GetRange(1, 5).ToArray();
				byte command = frame[6];
				List<byte> data = frame.GetRange(8, frame[7]);
				List<byte> answer = new List<byte>();
				if (command == 11)
				{
					// Packs the tag's characters six bits each, the first character highest, so
					// eight characters give 48 bits sent as six bytes from the top. Command 11 is
					// answered before the address check, so it works without knowing the address.
					ulong tag = _tag.Aggregate(0UL, (acc, c) => (acc << 6) | (uint)(c & 0x3F));
					if (!data.SequenceEqual(Enumerable.Range(0, 6).Select(i => (byte)(tag >> (40 - 8 * i)))))
						return null;
					// The first two address bytes go here, and the serial's three bytes follow at
					// the end.
					answer.AddRange(new byte[] { 254, _address[0], _address[1], 5, 5, 1, 1, 1, 0 });
					answer.AddRange(_address.Skip(2));
				}
				else if ((address[0] & 0x3F) != _address[0] || !address.Skip(1).SequenceEqual(_address.Skip(1)))
				{
					// Masking with 0x3F ignores the two top bits of the first byte, so a long
					// address with 0x80 set still matches 0x0A. Any other address gets silence.
					return null;
				}
				else if (command == 1)
				{
					answer.Add(_unit);
					answer.AddRange(Float(_setPoint * PerLiterPerMinute[_unit]));
				}
				else if (command == 3)
				{
					// The loop current follows the setpoint over full scale: 42.5 l/min gives 4 +
					// 16 × 0.425 = 10.8.
					answer.AddRange(Float(4 + 16 * _setPoint / FullScale));
					answer.Add(_unit);
					answer.AddRange(Float(_setPoint * PerLiterPerMinute[_unit]));
					// A fixed second value: unit byte 32 and value 21.5.
					answer.Add(32);
					answer.AddRange(Float(21.5));
				}
				else if (command == 38)
				{
					// Clears the flag and answers with no data.
					_configChanged = false;
				}
				else if (command == 196)
				{
					// The new unit is the second data byte, and the request data is echoed back.
					_unit = data[1];
					_configChanged = true;
					answer.AddRange(data);
				}
				else if (command == 235 || command == 236)
				{
					if (command == 236)
					{
						// Command 236 takes the unit from its first data byte and a big-endian
						// float after it, and stores the value back in l/min: 42.5 with unit 17
						// stays 42.5.
						_setPoint = ToFloat(data, 1) / PerLiterPerMinute[data[0]];
					}
					// Command 235 reports in the selected unit, while 236 reports in the unit it
					// was sent in.
					byte unit = command == 236 ? data[0] : _unit;
					answer.Add(57);
					// Percent of full scale: 42.5 for 42.5 l/min.
					answer.AddRange(Float(100 * _setPoint / FullScale));
					answer.Add(unit);
					answer.AddRange(Float(_setPoint * PerLiterPerMinute[unit]));
				}
				// Five preamble bytes, then delimiter 0x86 and the address as it was received, so
				// the caller gets its own address bits back.
				List<byte> reply = new List<byte> { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x86 };
				reply.AddRange(address);
				reply.Add(command);
				// The byte count includes the two status bytes.
				reply.Add((byte)(answer.Count + 2));
				reply.Add(0);
				reply.Add((byte)(_configChanged ? 0x40 : 0));
				reply.AddRange(answer);
				// Skip(5) drops the preamble, so the checksum covers the delimiter through the
				// data, the same span the request check covers.
				byte checksum = reply.Skip(5).Aggregate((byte)0, (x, y) => (byte)(x ^ y));
				reply.Add(DamageNextReply ? (byte)~checksum : checksum);
				// The flag is reset after one reply, so each setting damages only one reply.
				DamageNextReply = false;
				return reply.ToArray();
			}

			private static IEnumerable<byte> Float(double value)
			{
				// BitConverter uses the machine's byte order, which is little-endian on the usual
				// platforms; reversing gives the big-endian order the frames carry.
				return BitConverter.GetBytes((float)value).AsEnumerable().Reverse();
			}

			private static double ToFloat(List<byte> data, int index)
			{
				return BitConverter.ToSingle(data.GetRange(index, 4).AsEnumerable().Reverse().ToArray(), 0);
			}
		}

		/// <summary>
		/// The port is disposed in finally, inside the device's using, so both are released even
		/// when an assertion fails.
		/// </summary>
		private static void WithController(Action<FlowController, LockableSerialPort> test, string tag = "12345678")
		{
			using (FlowController device = new FlowController(tag))
			{
				LockableSerialPort port = new LockableSerialPort(device.ProgramEnd, 9600, 300, 300);
				Assert.True(port.Open("test"));
				try
				{
					test(device, port);
				}
				finally
				{
					port.Dispose("test");
				}
			}
		}

		[Fact]
		public void GetUniqueId_FindsTheLongAddressByTheSerialNumber_AndAnotherSerialGetsNoAnswer()
		{
			WithController((device, port) =>
			{
				Brooks brooks = new Brooks();

				Assert.True(brooks.GetUniqueId(port, FlowController.SerialNumber, out List<byte> longAddress, 2000));
				Assert.Equal(device.LongAddress, longAddress);

				// Another serial packs to a different tag, so the device stays silent and the call
				// fails once its timeout of 300 runs out, leaving the address empty.
				Assert.False(brooks.GetUniqueId(port, 12345679, out longAddress, 300));
				Assert.Empty(longAddress);
			});
		}

		[Fact]
		public void FlowReadings_ComeInTheSelectedUnit()
		{
			WithController((device, port) =>
			{
				Brooks brooks = new Brooks();
				Assert.True(brooks.GetUniqueId(port, FlowController.SerialNumber, out List<byte> address, 2000));
				// The setpoint is sent in l/min, and the device stores 42.5.
				Assert.True(brooks.GenericTxRx(port, address, new Brooks.CommandSetFlowRateSetPoint(address, 42.5, Protocol.FlowRateUnitE.LitersPerMinute), 2000));

				Assert.True(brooks.GenericTxRx(port, address, new Brooks.CommandSelectFlowUnit(address, Protocol.FlowReferenceE.Normal_273p15KelvinAnd1013p33mBar, Protocol.FlowRateUnitE.MilliLitersPerMinute), 2000));
				Brooks.CommandGetFlowRateAndTemperature readings = new Brooks.CommandGetFlowRateAndTemperature(address);
				Assert.True(brooks.GenericTxRx(port, address, readings, 2000));
				// The device still holds 42.5 l/min and, after the unit change to factor 1000,
				// reports 42500.
				Assert.Equal(42500, ((Brooks.CommandGetFlowRateAndTemperature.Rx)readings.RxEnv).FlowRate);
			});
		}

		[Fact]
		public void GetFlowRate_ReadsThePrimaryVariableAfterItsUnitByte()
		{
			WithController((device, port) =>
			{
				Brooks brooks = new Brooks();
				Assert.True(brooks.GetUniqueId(port, FlowController.SerialNumber, out List<byte> address, 2000));
				Assert.True(brooks.GenericTxRx(port, address, new Brooks.CommandSetFlowRateSetPoint(address, 42.5, Protocol.FlowRateUnitE.LitersPerMinute), 2000));

				Brooks.CommandGetFlowRate reading = new Brooks.CommandGetFlowRate(address);
				Assert.True(brooks.GenericTxRx(port, address, reading, 2000));
				// Command 1 puts the unit byte first, so the flow value starts at the second data
				// byte.
				Assert.Equal(42.5, ((Brooks.CommandGetFlowRate.Rx)reading.RxEnv).FlowRate);
			});
		}

		[Fact]
		public void ReplyWithAWrongChecksum_IsAFailure_AndTheNextExchangeWorks()
		{
			WithController((device, port) =>
			{
				Brooks brooks = new Brooks();
				Assert.True(brooks.GetUniqueId(port, FlowController.SerialNumber, out List<byte> address, 2000));

				// Each setting damages only one reply; the damaged reply to command 11 must also
				// leave the address empty.
				device.DamageNextReply = true;
				Assert.False(brooks.GenericTxRx(port, address, new Brooks.CommandGetFlowRateAndTemperature(address), 2000));
				device.DamageNextReply = true;
				Assert.False(brooks.GetUniqueId(port, FlowController.SerialNumber, out List<byte> none, 2000));
				Assert.Empty(none);

				// After two damaged replies, an intact exchange on the same port must still
				// succeed.
				Assert.True(brooks.GenericTxRx(port, address, new Brooks.CommandGetFlowRateAndTemperature(address), 2000));
			});
		}

		[Fact]
		public void GetUniqueId_FindsAControllerWhosePrintedTagBeginsWithZero()
		{
			WithController((device, port) =>
			{
				// Tag "01234567" parses to 1234567, so the device's address comes from 1234567
				// while its command 11 tag keeps the leading zero; GetUniqueId has to find it from
				// the number alone.
				Assert.True(new Brooks().GetUniqueId(port, 1234567, out List<byte> longAddress, 2000));
				Assert.Equal(device.LongAddress, longAddress);
			}, "01234567");
		}
	}
}
