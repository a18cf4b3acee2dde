using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DRASATIX.WPF.Tools.Command;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments.Bronkhorst.BrooksGF80;
using EldeTra.MVVM.Instruments.Bronkhorst.ELFlow;
using EldeTra.MVVM.Profiler;
using EldeTra.MVVM.VoegtlinGasFlowMeter;
using Xunit;
using static EldeTra.Tests.InstrumentFamiliesTests;

namespace EldeTra.Tests
{
	/// <summary>
	/// The flow controllers and meters as the program joins them: Controller.ConnectNewInstrument
	/// creates the family's reader, whose reading cycle talks to a stand-in instrument at the far end
	/// of a socat pty pair; the stand-in's answers are computed from what the reader sent.
	/// </summary>
	[Collection("Controller")]
	public class FlowFamiliesTests
	{
		#region stand-in instruments

		/// <summary>
		/// Stand-in Bronkhorst EL-FLOW F-131M on node 0x80, ASCII protocol lines ":LL" + hex bytes:
		/// command 04 reads a parameter (the second process/parameter pair; the type in the parameter's top bits:
		/// 0x20 integer, 0x40 float, 0x60 string) and gets command 02 with its value; command 01
		/// writes the set point (process 01, parameter 0x21, 0..32000) and gets the status ":0480000005".
		/// The flow follows the set point at once: measure = set point, flow = set point / 32000 * 10 l/min.
		/// </summary>
		private sealed class ElFlow : HumidityFamiliesTests.PtyInstrument
		{
			public const string Serial = "M21212345A";
			public volatile int SetPoint = 8000;
			/// <summary>While set, the measure replies carry "GGGG", no hex number.</summary>
			public volatile bool GarbleMeasure;
			private readonly string _tag;

			/// <param name="tag">The device tag; a controller's begins with F-131M.</param>
			public ElFlow(string tag = "F-131M-AGD-22-V") : base(38400)
			{
				_tag = tag;
			}

			protected override string Answer(string request)
			{
				// The reader's lines end with CR LF twice: an empty line between the requests.
				if (request.Length < 11)
					return null;
				string command = request.Substring(5, 2), process = request.Substring(7, 2), parameter = request.Substring(9, 2);
				if (command == "01" && process == "01" && parameter == "21")
				{
					SetPoint = int.Parse(request.Substring(11, 4), NumberStyles.HexNumber);
					return ":0480000005\r\n";
				}
				if (command != "04")
					return null;
				// The parameter read is the second pair; the first tells where the answer goes.
				process = request.Substring(11, 2);
				parameter = request.Substring(13, 2);
				string data;
				switch (process + parameter)
				{
					case "0120": data = GarbleMeasure ? "GGGG" : SetPoint.ToString("X4"); break;
					case "0121": data = SetPoint.ToString("X4"); break;
					case "2140": data = Float(SetPoint / 32000.0 * 10); break;
					case "2147": data = Float(21.5); break;
					case "7163": data = Text(Serial); break;
					case "7162": data = Text(_tag); break;
					default: return null;
				}
				string body = "8002" + process + parameter + data;
				return ":" + (body.Length / 2).ToString("X2") + body + "\r\n";
			}

			private static string Float(double value)
			{
				return BitConverter.ToInt32(BitConverter.GetBytes((float)value), 0).ToString("X8");
			}

			private static string Text(string text)
			{
				return text.Length.ToString("X2") + string.Concat(Encoding.ASCII.GetBytes(text).Select(b => b.ToString("X2")));
			}
		}

		/// <summary>
		/// Stand-in vögtlin gas flow meter on Modbus RTU address 7 (the far end of a socat pty pair):
		/// function 03 (read holding registers) at 30, 2 registers, gives its 32-bit serial number; at 0,
		/// 4 registers, the flow in l/h and the temperature in °C as big-endian floats. Other addresses
		/// get no answer.
		/// </summary>
		private sealed class VoegtlinMeter : PtyDevice
		{
			public const byte Address = 7;
			public const int Serial = 123456;
			private readonly List<byte> _request = new List<byte>();

			// A pause of 20 ms ends a request.
			public VoegtlinMeter() : base("voeg", 9600, readTimeoutInMs: 20)
			{
			}

			protected override void Serve()
			{
				try
				{
					_request.Add((byte)Port.ReadByte());
				}
				catch (TimeoutException)
				{
					_request.Clear();
					return;
				}
				if (_request.Count < 8)
					return;
				byte[] reply = Answer(_request);
				_request.Clear();
				if (reply != null)
				{
					Port.Write(reply, 0, reply.Length);
				}
			}

			private static byte[] Answer(List<byte> request)
			{
				if (request[0] != Address || request[1] != 0x03)
					return null;
				int register = request[2] << 8 | request[3], count = request[5];
				var reply = new List<byte> { Address, 0x03, (byte)(2 * count) };
				if (register == 30 && count == 2)
					reply.AddRange(BitConverter.GetBytes(Serial).AsEnumerable().Reverse());
				else if (register == 0 && count == 4)
					reply.AddRange(BitConverter.GetBytes(750f).AsEnumerable().Reverse().Concat(BitConverter.GetBytes(22.25f).AsEnumerable().Reverse()));
				else
					return null;
				// The CRC is not checked by the reader.
				reply.AddRange(new byte[] { 0, 0 });
				return reply.ToArray();
			}
		}

		#endregion

		public FlowFamiliesTests()
		{
			// The application directory and the English language file, as for the other families.
			PrepareApplicationDirectory();
		}

		[Fact]
		public void BrooksGF80_FindsTheControllerByTheSerialEntered_ReadsFlowAndTemperature_AndASetPointReachesIt()
		{
			using (var device = new BrooksGF80Tests.FlowController())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.BrooksGF80), device.ProgramEnd, "BrooksGF80");
				var reader = (MBrooksGF80Reader)Connect(iosp);
				try
				{
					// The serial number entered moves the reader and its data to their new key.
					reader.SerialNumber = BrooksGF80Tests.FlowController.SerialNumber;
					UniqueKey key = UniqueKey.Get(InstrumentCommunications.KeyE.BrooksGF80, BrooksGF80Tests.FlowController.SerialNumber.ToString());
					Assert.True(Until(reader, () => Controller.Instance.BasicDatas.ContainsKey(key)
						&& Near(Controller.Instance.BasicDatas[key].GetValueInUnitMachine(BrooksGF80Key.Temperature.ToString()), 21.5), 30));
					MBasicInstrumentData data = Controller.Instance.BasicDatas[key];
					Assert.Same(reader, Controller.Instance.BasicReaders[key]);
					Assert.Equal(0.0, data.GetValueInUnitMachine(BrooksGF80Key.FlowRate.ToString()));

					// Flow in SI is l/min; the stand-in's flow is at its set point at once.
					reader.SendSetPt(BrooksGF80Key.SetPtFlow, 0.5);
					Assert.True(Until(reader, () => Math.Abs(data.GetValueInUnitMachine(BrooksGF80Key.SetPtFlow.ToString()) - 0.5) < 1e-5
						&& Math.Abs(data.GetValueInUnitMachine(BrooksGF80Key.FlowRate.ToString()) - 0.5) < 1e-5, 30));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void BronkhorstElFlow_ReadsSerialMeasureFlowAndTemperature_AndASetPointReachesIt()
		{
			using (var device = new ElFlow())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.ElFlow), device.ProgramEnd, "ELFlow");
				var reader = (MElFlowReader)Connect(iosp);
				try
				{
					Assert.Equal(ElFlow.Serial, iosp.Serial);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.ElFlow, ElFlow.Serial)];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.Temperature.ToString()), 21.5)), string.Join(" | ", device.Requests));

					// Flow in SI is l/min: 1.25 l/min is 4000 of 32000; the flow follows.
					reader.SendSetPt(BronkhorstELFlowKey.SetPtFlow, 1.25);
					Assert.Equal(4000, device.SetPoint);
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.FMeasure.ToString()), 1.25)
						&& Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.Measure.ToString()), 12.5)
						&& Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.SetPtFlow.ToString()), 1.25)));
					Assert.Equal(4000, device.SetPoint);
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void BronkhorstElFlow_ADeviceWhoseTagIsNotF131M_KeepsItsSetPoint()
		{
			using (var device = new ElFlow("F-111B-10K-AGD-22-V"))
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.ElFlow), device.ProgramEnd, "ELFlow");
				var reader = (MElFlowReader)Connect(iosp);
				try
				{
					// Read-only: the set point is read back in every cycle, but never written.
					Assert.True(Until(reader, () => device.Requests.Count(r => r == ":06800401210121") >= 3), string.Join(" | ", device.Requests));
					Assert.Equal(8000, device.SetPoint);
					Assert.DoesNotContain(device.Requests, r => r.StartsWith(":0680010121"));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void BronkhorstElFlow_AProfilerStepMetByAReplyThatIsNoHexNumber_LeavesThePortToTheReadingCycle()
		{
			using (var device = new ElFlow())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.ElFlow), device.ProgramEnd, "ELFlow");
				var reader = (MElFlowReader)Connect(iosp);
				try
				{
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.ElFlow, ElFlow.Serial)];
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.Measure.ToString()), 25)));

					// A step of 1.25 l/min, handed over on a thread of its own as the profiler does; its
					// reading after the set point gets a measure that is no hex number.
					ObservableRecord step = new ProfilerDataBronkhorstElFlow().CreateDefault(1);
					step.GetProperty(PropertyKeysE.Temperature).Value = 1.25;
					device.GarbleMeasure = true;
					Assert.Throws<FormatException>(() => Task.Run(() => reader.Profiler_NotificationReceived(null, 0, new Step { Record = step })).GetAwaiter().GetResult());
					Assert.Equal(4000, device.SetPoint);

					// The reading cycle still reaches the instrument, whose measure follows the set point.
					device.GarbleMeasure = false;
					Assert.True(Until(reader, () => Near(data.GetValueInUnitMachine(BronkhorstELFlowKey.Measure.ToString()), 12.5)));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}

		[Fact]
		public void VoegtlinGasFlowMeter_FindsTheMeterOnTheModbusLine_AndReadsItsFlowAndTemperature()
		{
			using (var device = new VoegtlinMeter())
			{
				var iosp = new ConcreteCommunication(InstrumentCommunications.GetSerialIC(InstrumentCommunications.KeyE.VoegtlinGasFlowMeter), device.ProgramEnd, "VoegtlinGasFlowMeter", "line1", "");
				MBasicInstrumentReader reader = Connect(iosp);
				try
				{
					Assert.IsType<MVoegtlinGasFlowReader>(reader);
					MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(InstrumentCommunications.KeyE.VoegtlinGasFlowMeter, "line1")];
					// One flow and one temperature channel for the meter found, named by its serial.
					Assert.Equal(new[] { "SN_123456_Temperature", "SN_123456_Flow" }, data.Channels.Select(c => c.Key));
					// Flow in SI is l/min: the meter's 750 l/h is 12.5 l/min.
					Assert.True(Until(reader, () => Near(data.GetValueInUnitSI("SN_123456_Flow"), 12.5) && Near(data.GetValueInUnitSI("SN_123456_Temperature"), 22.25)));
				}
				finally
				{
					Disconnect(iosp);
				}
			}
		}
	}
}
