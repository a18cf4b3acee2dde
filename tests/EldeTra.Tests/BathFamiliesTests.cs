using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.CTSC65100;
using EldeTra.MVVM.FCR;
using EldeTra.MVVM.KambicTempBath;
using EldeTra.MVVM.KambicTempChamber;
using EldeTra.MVVM.Settings;
using Xunit;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.Tests
{
	/// <summary>
	/// The temperature baths and chambers as the program joins them: Controller.ConnectNewInstrument
	/// creates the family's reader, whose reading cycle talks to a stand-in device at the far end of
	/// a socat pty pair and puts the values into Controller.BasicDatas; a set point written through
	/// the reader reaches the stand-in. Families: Kambic baths, Kambic chambers, CTS C-65/100, Shinko
	/// FCR.
	/// </summary>
	[Collection("Controller")]
	public class BathFamiliesTests
	{
		#region stand-in devices

		/// <summary>
		/// A device at the far end of a socat pty pair: collects the bytes the program sends until
		/// a request is complete, records it (Latin-1 text) and writes the answer, if any.
		/// </summary>
		internal abstract class PtyDevice : Tests.PtyDevice
		{
			private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
			private readonly List<byte> _request = new List<byte>();

			/// <summary>Requests as received, in order; lock it to read.</summary>
			public List<string> Requests { get; } = new List<string>();

			protected PtyDevice(string name) : base(name, 9600)
			{
			}

			/// <summary>Whether the bytes received so far make a whole request.</summary>
			protected abstract bool IsComplete(List<byte> request);

			/// <summary>The answer to a whole request, or null for none.</summary>
			protected abstract byte[] Answer(byte[] request);

			protected static byte[] Text(string text)
			{
				return Latin1.GetBytes(text);
			}

			protected static string Text(byte[] bytes)
			{
				return Latin1.GetString(bytes);
			}

			protected override void Serve()
			{
				_request.Add((byte)Port.ReadByte());
				if (!IsComplete(_request))
				{
					return;
				}
				byte[] answer;
				lock (Requests)
				{
					Requests.Add(Text(_request.ToArray()));
					answer = Answer(_request.ToArray());
				}
				_request.Clear();
				if (answer != null)
				{
					Port.Write(answer, 0, answer.Length);
				}
			}

			public bool Received(string request)
			{
				lock (Requests)
				{
					return Requests.Contains(request);
				}
			}
		}

		/// <summary>
		/// Kambic bath or chamber: CR-terminated text commands, answers ending in CR LF. "ID?" gives
		/// the identification; "TX_ALL" the values in the layout of the model (Layout), "TXD" the
		/// short layout, the chamber's with the "Tk" label of the second version (only where txdOnly
		/// is set, which leaves "TX_ALL" unanswered); "SETTEMP=x" and "SETRH=x" set the set points
		/// and are answered with "OK". The actual temperature lies 0.13 below its set point, the
		/// humidity 0.2 above its one. The OB50-2 ULT layout echoes "TX_ALL: " and carries its slope
		/// as "Tsl"; "PB?", "TI?", "TD?", "AVRG?" give its PID and average values. "START" sets Run.
		/// </summary>
		private sealed class KambicDevice : PtyDevice
		{
			public enum LayoutE { OB72V315, OB50ULT, Chamber }

			private readonly LayoutE _layout;
			private readonly bool _txdOnly;

			public double TSet = 25.0;
			public double RhSet = 45.0;
			public volatile int Run = 1;

			public KambicDevice(LayoutE layout, bool txdOnly = false) : base("kambic")
			{
				_layout = layout;
				_txdOnly = txdOnly;
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request[request.Count - 1] == '\r';
			}

			private static string F(double value)
			{
				return value.ToString("0.00", CultureInfo.InvariantCulture);
			}

			protected override byte[] Answer(byte[] request)
			{
				string command = Text(request).Trim();
				string answer = null;
				Match set = Regex.Match(command, @"^(SETTEMP|SETRH)=([-+\d.]+)$");
				if (set.Success)
				{
					double value = double.Parse(set.Groups[2].Value, CultureInfo.InvariantCulture);
					if (set.Groups[1].Value == "SETTEMP")
						TSet = value;
					else
						RhSet = value;
					answer = "OK";
				}
				else if (command == "ID?")
					answer = "ID=KB-0815 FW V1.02";
				else if (command == "START")
				{
					Run = 1;
					answer = "OK";
				}
				else if (_layout == LayoutE.OB50ULT && command == "PB?")
					answer = "Pb=1.00";
				else if (_layout == LayoutE.OB50ULT && command == "TI?")
					answer = "Ti=2.00 YI=0.50";
				else if (_layout == LayoutE.OB50ULT && command == "TD?")
					answer = "Td=3.00";
				else if (_layout == LayoutE.OB50ULT && command == "AVRG?")
					answer = "AVRG=0.01";
				else if (command == "TX_ALL" && _layout == LayoutE.OB50ULT)
					answer = $"TX_ALL: T={F(TSet - 0.13)} Tset={F(TSet)} Tsl=0.05 PWR=12.5% Pc=1.00 X1=0.10 X2=0.20 Stir=50 RUN=1 PON=1 C1=1.00 C2=2.00 Y1=0.30";
				else if (command == "TX_ALL" && !_txdOnly && _layout == LayoutE.OB72V315)
					answer = $"T={F(TSet - 0.13)} Tset={F(TSet)} T2={F(TSet - 0.5)} Pc=1.00 PWR=12.5% X1=0.10 X2=0.20 Stir=50 Slop=0.10 RUN=1 PON=1 K1=1.00 K2=2.00";
				else if (command == "TX_ALL" && !_txdOnly && _layout == LayoutE.Chamber)
					answer = $"T={F(TSet - 0.13)} Rhc={F(RhSet + 0.2)} Tset={F(TSet)} RhSet={F(RhSet)} RUN={Run}";
				else if (command == "TXD" && _txdOnly && _layout == LayoutE.OB72V315)
					answer = $"T={F(TSet - 0.13)} Tset={F(TSet)} PWR=32 Stir=50 Slop=10 Delt=0.005 RUN=1";
				else if (command == "TXD" && _txdOnly && _layout == LayoutE.Chamber)
					answer = $"Tk={F(TSet - 0.13)} Rhc={F(RhSet + 0.2)} Tset={F(TSet)} RhSet={F(RhSet)} RUN=1";
				return answer == null ? null : Text(answer + "\r\n");
			}
		}

		/// <summary>
		/// CTS C-65/100 chamber: frames STX, address, data, checksum, ETX; every byte from the address
		/// to the last data byte has bit 7 set, the checksum is their XOR. "A" + channel reads the
		/// actual value and set point of an analog channel (0 temperature, 1 humidity), "a" + channel
		/// + " " + five characters writes its set point; frames with a wrong checksum get no answer.
		/// The actual value lies 0.5 below its set point. While MuteHumidity is set, requests for the
		/// humidity channel get no answer.
		/// </summary>
		private sealed class CtsDevice : PtyDevice
		{
			public readonly double[] SetPoints = { 23.5, 40.0 };

			public volatile bool MuteHumidity;

			public CtsDevice() : base("cts")
			{
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request[request.Count - 1] == 0x03 && request.Count >= 5;
			}

			private static byte[] Frame(string data)
			{
				List<byte> frame = new List<byte> { 0x02 };
				byte xor = 0;
				foreach (byte b in Text(data))
				{
					frame.Add((byte)(b | 0x80));
					xor ^= (byte)(b | 0x80);
				}
				frame.Add(xor);
				frame.Add(0x03);
				return frame.ToArray();
			}

			protected override byte[] Answer(byte[] request)
			{
				int n = request.Length;
				byte xor = 0;
				for (int i = 1; i < n - 2; i++)
				{
					xor ^= request[i];
				}
				if (request[0] != 0x02 || xor != request[n - 2])
					return null;
				string data = new string(request.Skip(1).Take(n - 3).Select(b => (char)(b & 0x7F)).ToArray());
				string address = data.Substring(0, 1);
				int channel = data[2] - '0';
				if (MuteHumidity && channel == 1)
					return null;
				if (data[1] == 'A' && channel >= 0 && channel < SetPoints.Length)
				{
					return Frame(address + data.Substring(1, 2) + " " + Five(SetPoints[channel] - 0.5) + " " + Five(SetPoints[channel]));
				}
				if (data[1] == 'a' && channel >= 0 && channel < SetPoints.Length && data.Length == 9)
				{
					SetPoints[channel] = double.Parse(data.Substring(4), CultureInfo.InvariantCulture);
					return Frame(address + "a");
				}
				return null;
			}

			private static string Five(double value)
			{
				return value.ToString("00.0", CultureInfo.InvariantCulture).PadLeft(5);
			}
		}

		/// <summary>
		/// Shinko FCR controller: frames STX, address " !", command (" " reads, "P" writes), data
		/// item (0001 set point, 0080 process value), for a write the value, a checksum (two hex
		/// digits: two's complement of the byte sum from the address on) and ETX; values are four
		/// hex digits in 16-bit two's complement. A read is answered with the item and its value in
		/// the same layout, a write sets the set point and is acknowledged; frames with a wrong
		/// checksum get no answer. The process value lies 1 below the set point. While
		/// MuteProcessValue is set, reads of the process value get no answer.
		/// </summary>
		internal sealed class FcrDevice : PtyDevice
		{
			public volatile int SetPoint = 25;

			/// <summary>Reads of the process value, one in each reading cycle.</summary>
			public volatile int ProcessValueReads;

			public volatile bool MuteProcessValue;

			public FcrDevice() : base("fcr")
			{
			}

			protected override bool IsComplete(List<byte> request)
			{
				return request[request.Count - 1] == 0x03;
			}

			private static string Checksum(string body)
			{
				return ((byte)-body.Sum(c => c)).ToString("X2");
			}

			private static byte[] Frame(string body)
			{
				return Text("\x02" + body + Checksum(body) + "\x03");
			}

			protected override byte[] Answer(byte[] request)
			{
				string frame = Text(request);
				if (frame[0] != 0x02 || frame.Length < 11)
					return null;
				string body = frame.Substring(1, frame.Length - 4);
				if (Checksum(body) != frame.Substring(frame.Length - 3, 2))
					return null;
				string item = body.Substring(3, 4);
				if (body[2] == 'P' && item == "0001" && body.Length == 11)
				{
					SetPoint = (short)Convert.ToUInt16(body.Substring(7), 16);
					return Frame(body.Substring(0, 7));
				}
				if (body[2] != ' ' || (item != "0001" && item != "0080"))
					return null;
				if (item == "0080")
					ProcessValueReads++;
				if (item == "0080" && MuteProcessValue)
					return null;
				int value = item == "0001" ? SetPoint : SetPoint - 1;
				return Frame(body + ((ushort)value).ToString("X4"));
			}
		}

		#endregion

		public BathFamiliesTests()
		{
			InstrumentFamiliesTests.PrepareApplicationDirectory();
			// The program's start (MainWindow) loads the settings before any reader exists; a reader's
			// view model that meets them unloaded would load them from inside their own constructor.
			Assert.NotNull(MGeckoSettings.Instance);
		}

		private static ConcreteCommunication SerialConnection(InstrumentCommunications.KeyE key, PtyDevice device, string serial)
		{
			return new ConcreteCommunication(InstrumentCommunications.GetSerialIC(key), device.ProgramEnd, key.ToString(), serial, "");
		}

		/// <summary>The instrument's data as the program keeps it.</summary>
		private static MBasicInstrumentData DataOf(MBasicInstrumentReader reader)
		{
			MBasicInstrumentData data = Controller.Instance.BasicDatas[UniqueKey.Get(reader.ConcreteComm.Communication.Key, reader.ConcreteComm.Serial)];
			Assert.Same(reader.Data, data);
			return data;
		}

		private static bool Reads(MBasicInstrumentReader reader, string key, double expected)
		{
			return InstrumentFamiliesTests.Until(reader, () => InstrumentFamiliesTests.Near(DataOf(reader).GetValueInUnitMachine(key), expected));
		}

		[Fact]
		public void KambicBath_IsConnectedByTheController_ReadsItsValues_AndTakesASetPoint()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.OB72V315))
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicOB7_2_315, device, "OB72-1");
				MKambicTempBathReader reader = Assert.IsType<MKambicTempBathReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, InstrumentKambicKey.Temperature.ToString(), 24.87));
					MBasicInstrumentData data = DataOf(reader);
					Assert.Equal(25.0, data.GetValueInUnitMachine(InstrumentKambicKey.SetPtTemperature.ToString()), 9);
					Assert.Equal(12.5, data.GetValueInUnitMachine(InstrumentKambicKey.HeatingPower.ToString()), 9);
					Assert.Equal(50, data.GetValueInUnitMachine(InstrumentKambicKey.StirringSpeedSet.ToString()), 9);
					Assert.Equal(0.1, data.GetValueInUnitMachine(InstrumentKambicKey.Slope.ToString()), 9);
					Assert.Equal(1, data.GetValueInUnitMachine(InstrumentKambicKey.ActualStatus.ToString()), 9);

					reader.SendSetPt(InstrumentKambicKey.SetPtTemperature, 31.5);
					Assert.True(device.Received("SETTEMP=31.5\r"));
					Assert.True(Reads(reader, InstrumentKambicKey.SetPtTemperature.ToString(), 31.5));
					Assert.Equal(31.37, data.GetValueInUnitMachine(InstrumentKambicKey.Temperature.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void KambicBathGeneric_TakesItsSerialFromTheId_AndFallsBackToTxdWhereTxAllIsNotAnswered()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.OB72V315, txdOnly: true))
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicBathGeneric, device, "");
				MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
				try
				{
					Assert.Equal("KB-0815", reader.ConcreteComm.Serial);
					Assert.True(Reads(reader, InstrumentKambicKey.HeatingPower.ToString(), 32));
					Assert.True(device.Received("TX_ALL\r"));
					Assert.Equal(25.0, DataOf(reader).GetValueInUnitMachine(InstrumentKambicKey.SetPtTemperature.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void KambicChamber_IsConnectedByTheController_ReadsTemperatureAndHumidity_AndTakesBothSetPoints()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.Chamber))
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicChamberGeneric, device, "TK-1");
				MKambicTempChamberReader reader = Assert.IsType<MKambicTempChamberReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, KambicTempChamberKey.RH.ToString(), 45.2));
					MBasicInstrumentData data = DataOf(reader);
					Assert.Equal(24.87, data.GetValueInUnitMachine(KambicTempChamberKey.Temperature.ToString()), 9);
					Assert.Equal(25.0, data.GetValueInUnitMachine(KambicTempChamberKey.SetPtTemperature.ToString()), 9);
					Assert.Equal(45.0, data.GetValueInUnitMachine(KambicTempChamberKey.SetPtRH.ToString()), 9);

					reader.SendSetPt(KambicTempChamberKey.SetPtTemperature, -10.5);
					reader.SendSetPt(KambicTempChamberKey.SetPtRH, 0.6);
					Assert.True(Reads(reader, KambicTempChamberKey.RH.ToString(), 60.2));
					Assert.Equal(-10.5, data.GetValueInUnitMachine(KambicTempChamberKey.SetPtTemperature.ToString()), 9);
					Assert.True(device.Received("SETTEMP=-10.5\r") && device.Received("SETRH=60\r"));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void KambicChamberGeneric_FallsBackToTxd_AndReadsTheTemperatureUnderTheTkLabel()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.Chamber, txdOnly: true))
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicChamberGeneric, device, "TK-2");
				MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
				try
				{
					Assert.True(Reads(reader, KambicTempChamberKey.Temperature.ToString(), 24.87));
					Assert.Equal(45.2, DataOf(reader).GetValueInUnitMachine(KambicTempChamberKey.RH.ToString()), 9);
					Assert.True(device.Received("TX_ALL\r") && device.Received("TXD\r"));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ShinkoFcr_ANegativeSetPointReachesTheController_AndReadsBackNegative()
		{
			using (var device = new FcrDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.ShinkoFCR, device, "FCR-1");
				MBasicInstrumentReader reader = Assert.IsType<MFCRReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, InstrumentFCRKey.Temperature.ToString(), 24));

					Assert.True(reader.SetPt(InstrumentFCRKey.TemperatureSetLocal.ToString(), -5));
					Assert.Equal(-5, device.SetPoint);
					Assert.True(Reads(reader, InstrumentFCRKey.Temperature.ToString(), -6));
					Assert.Equal(-5, DataOf(reader).GetValueInUnitMachine(InstrumentFCRKey.TemperatureSetRead.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ShinkoFcr_AProcessValueReadThatGetsNoAnswer_ReadsAsMinus999_NotAsTheSetPoint()
		{
			using (var device = new FcrDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.ShinkoFCR, device, "FCR-4");
				MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
				try
				{
					Assert.True(Reads(reader, InstrumentFCRKey.Temperature.ToString(), 24));
					device.MuteProcessValue = true;
					Assert.True(Reads(reader, InstrumentFCRKey.Temperature.ToString(), -999));
					Assert.Equal(25, DataOf(reader).GetValueInUnitMachine(InstrumentFCRKey.TemperatureSetRead.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ShinkoFcr_InstrumentViewModel_ShowsTheSetPointInTheUserUnit_ThatItsSetterDialogOpensIn()
		{
			UnitE before = UnitMan.Instance.GetAssignedUserUnit(CategoryE.Temperature, UnitE.TemperatureInCelsius);
			using (var device = new FcrDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.ShinkoFCR, device, "FCR-3");
				MFCRReader reader = Assert.IsType<MFCRReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					var vm = new VmFCRInstrument(reader);
					UnitMan.Instance.SetUserUnit(UnitE.TemperatureInFahrenheit, "Global");
					Assert.True(InstrumentFamiliesTests.Until(reader, () => vm.TemperatureUnit == "°F" && InstrumentFamiliesTests.Near(vm.Temperature, 75.2)));
					Assert.Equal(77, vm.TemperatureSetPt, 9);
				}
				finally
				{
					UnitMan.Instance.SetUserUnit(before, "Global");
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void ShinkoFcr_CompletingItsOwnDataSet_StoresOneDataSetPerReadingCycle()
		{
			using (var device = new FcrDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.ShinkoFCR, device, "FCR-2");
				MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
				try
				{
					Assert.True(InstrumentFamiliesTests.Until(reader, () => device.ProcessValueReads >= 5));
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
				// The reading has ended: as many data sets as cycles (each reads the process value once).
				Assert.Equal(device.ProcessValueReads, reader.Data.History.Count);
			}
		}

		[Fact]
		public void CtsC65100_IsConnectedByTheController_ReadsBothAnalogChannels_AndTakesASetPoint()
		{
			using (var device = new CtsDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.CTSC65100, device, "CTS-1");
				MCTSC65100Reader reader = Assert.IsType<MCTSC65100Reader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, CTSC65100Key.ActualRH.ToString(), 39.5));
					MBasicInstrumentData data = DataOf(reader);
					Assert.Equal(23.0, data.GetValueInUnitMachine(CTSC65100Key.ActualTemperature.ToString()), 9);
					Assert.Equal(23.5, data.GetValueInUnitMachine(CTSC65100Key.SetPtTemperature.ToString()), 9);
					Assert.Equal(40.0, data.GetValueInUnitMachine(CTSC65100Key.SetPtRH.ToString()), 9);

					reader.SendSetPt(CTSC65100Key.SetPtTemperature, -12.5);
					Assert.Equal(-12.5, device.SetPoints[0], 9);
					Assert.True(Reads(reader, CTSC65100Key.ActualTemperature.ToString(), -13.0));
					Assert.Equal(-12.5, data.GetValueInUnitMachine(CTSC65100Key.SetPtTemperature.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void CtsC65100_AChannelThatDoesNotAnswer_ReadsAsMinus999_WhileTheOtherReadsOn()
		{
			using (var device = new CtsDevice { MuteHumidity = true })
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.CTSC65100, device, "CTS-2");
				MBasicInstrumentReader reader = InstrumentFamiliesTests.Connect(iosp);
				try
				{
					Assert.True(Reads(reader, CTSC65100Key.ActualTemperature.ToString(), 23.0));
					Assert.True(Reads(reader, CTSC65100Key.SetPtRH.ToString(), -999));
					Assert.Equal(-999, DataOf(reader).GetValueInUnitMachine(CTSC65100Key.ActualRH.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void CtsC65100_InstrumentViewModel_ShowsTheSetPointInTheUserUnit_ThatItsSetterDialogOpensIn()
		{
			UnitE before = UnitMan.Instance.GetAssignedUserUnit(CategoryE.Temperature, UnitE.TemperatureInCelsius);
			using (var device = new CtsDevice())
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.CTSC65100, device, "CTS-3");
				MCTSC65100Reader reader = Assert.IsType<MCTSC65100Reader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					var vm = new VmCTSC65100Instrument(reader);
					UnitMan.Instance.SetUserUnit(UnitE.TemperatureInFahrenheit, "Global");
					Assert.True(InstrumentFamiliesTests.Until(reader, () => vm.TemperatureUnit == "°F" && InstrumentFamiliesTests.Near(vm.Temperature, 73.4)));
					// 23.5 °C, the chamber's set point, in the unit of the label and of the setter dialog.
					Assert.Equal(74.3, vm.TemperatureSetPt, 9);
				}
				finally
				{
					UnitMan.Instance.SetUserUnit(before, "Global");
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void KambicBathOB50ULT_ReadsItsSlopeFromTheTslField_AndTheStirringSpeedFromStir()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.OB50ULT))
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicOB50_2ULT, device, "OB50-1");
				MKambicTempBathReader reader = Assert.IsType<MKambicTempBathReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, InstrumentKambicKey.Temperature.ToString(), 24.87));
					MBasicInstrumentData data = DataOf(reader);
					Assert.Equal(12.5, data.GetValueInUnitMachine(InstrumentKambicKey.HeatingPower.ToString()), 9);
					Assert.Equal(50, data.GetValueInUnitMachine(InstrumentKambicKey.StirringSpeedSet.ToString()), 9);
					Assert.Equal(0.05, data.GetValueInUnitMachine(InstrumentKambicKey.Slope.ToString()), 9);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}

		[Fact]
		public void KambicChamber_StartPressedOnTheControlPanel_SettlesOnceTheChamberReportsRunning()
		{
			using (var device = new KambicDevice(KambicDevice.LayoutE.Chamber) { Run = 0 })
			{
				ConcreteCommunication iosp = SerialConnection(InstrumentCommunications.KeyE.KambicChamberGeneric, device, "TK-2");
				MKambicTempChamberReader reader = Assert.IsType<MKambicTempChamberReader>(InstrumentFamiliesTests.Connect(iosp));
				try
				{
					Assert.True(Reads(reader, KambicTempChamberKey.RH.ToString(), 45.2));
					// The control panel the reader adds to its view where the program has a main window.
					var panel = new VMKambicTempChamberControl(reader);
					panel.SyncCommand.Execute(null);
					Assert.Equal(VMKambicTempChamberControl.ActionE.Start, panel.LngTxtAction.UserData);

					panel.SetRunStateCommand.Execute(null);
					Assert.True(InstrumentFamiliesTests.Until(reader, () => device.Received("START\r") && panel.Status == VMKambicTempChamberControl.StatusE.Running
						&& panel.RunStatus == 2));
					Assert.True(panel.IsActionChangeAllowed.Content);
					Assert.Equal(VMKambicTempChamberControl.ActionE.Stop, panel.LngTxtAction.UserData);
				}
				finally
				{
					Controller.Instance.DisconnectInstrument(iosp);
				}
			}
		}
	}
}
