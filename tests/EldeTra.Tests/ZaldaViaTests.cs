/*
 * Tests drive quaneNexProfile against an in-memory converter registered in the static
 * Wrp.Converters dictionary under a USB serial, so every profile call ends in FakeSensor.Transfer.
 * The converter keys its registers as "opcode/index". Each sensor test registers its own fake
 * through OpenProfile under a distinct serial and removes it in a finally block through Release,
 * so no entry stays behind in the shared dictionary. The last two tests need no converter: they
 * check how ErrorsProf names its codes and whether NovaxTypes blocks survive a round trip through
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlsaRel;
using AlsaRel.BaseDataTypes;
using Xunit;
using zaldaVia;

namespace EldeTra.Tests
{
	public class ZaldaViaTests
	{
		/// <summary>
		/// A humidity sensor at bus address 125 behind a converter: requests read its registers,
		/// commands write them; a dummy humidity above 100 %RH is applied as 100 %RH and echoed with
		/// code 128; the compensated references follow the temperature sent.
		/// </summary>
		private class FakeSensor : Wrp.IConverter
		{
			/// <summary>
			/// Commands store the data array itself under its key, and requests hand back the
			/// stored array, so the tests can preload replies and inspect what was written.
			/// </summary>
			public readonly Dictionary<string, byte[]> Registers = new Dictionary<string, byte[]>();
			/// <summary>
			/// When set, the reference reply gets one extra trailing byte, so it no longer splits
			/// into 3-byte entries: two entries make 6 bytes, the broken reply 7.
			/// </summary>
			public bool BrokenReferenceReply;

			public string Description { get { return "USB-NBUS Converter"; } }

			public Guid GetDevGuid(int novaxBAddress)
			{
				return new Guid("99808AD5-C51E-472A-B866-9BE8D7078346");
			}

			public ErrorsSelrero Transfer(int novaxBAddress, bool command, int opcode, int index, byte[] data, out byte[] answer, int answerLen)
			{
				answer = new byte[0];
				// Any other bus address gets a timeout with an empty answer.
				if (novaxBAddress != 125)
					return new ErrorsSelrero(ErrorsSelrero.ErrProt.timeout);
				string key = opcode + "/" + index;
				if (command)
				{
					// The dummy value is in hundredths: 120.5 arrives as 12050, is clamped to
					// 10000 and echoed back with code 128.
					if (key == "257/2" && BitConverter.ToInt16(data, 0) > 10000)
					{
						Registers[key] = BitConverter.GetBytes((short)10000);
						answer = Registers[key];
						return new ErrorsProf(ErrorsProf.ErrProfile.WRN_ranCorr);
					}
					Registers[key] = data;
					return new ErrorsSelrero();
				}
				// This request is computed, not stored: with 35.0 sent as 3500, index 3 yields
				// 3000 + (3500 - 2500) / 10 = 3100 and index 5 yields 5100.
				if (key == "1281/255")
				{
					short temp = BitConverter.ToInt16(data, 0);
					List<byte> entries = new List<byte>();
					foreach (byte salt in new byte[] { 3, 5 })
					{
						entries.Add(salt);
						entries.AddRange(BitConverter.GetBytes((short)(salt * 1000 + (temp - 2500) / 10)));
					}
					if (BrokenReferenceReply)
						entries.Add(0);
					answer = entries.ToArray();
					return new ErrorsSelrero();
				}
				byte[] reg;
				// An unset register answers indexInvalid, which the last length test expects the
				// profile to report as IsObjectNotAvailable.
				if (!Registers.TryGetValue(key, out reg))
					return new ErrorsSelrero(ErrorsSelrero.ErrProt.indexInvalid);
				answer = reg;
				return new ErrorsSelrero();
			}
		}

		private static quaneNexProfile OpenProfile(string usbSerial, FakeSensor sensor)
		{
			// The dictionary is static and shared, so writes are locked; a distinct serial per
			// test keeps one test's fake from replacing another's.
			lock (Wrp.Converters)
				Wrp.Converters[usbSerial] = sensor;
			quaneNexProfile profile = new quaneNexProfile();
			// This must match the only address the fake answers.
			profile.NovaxBAddress = 125;
			int handle = 0;
			Assert.True(profile.OpenComD2XXNormal(ref handle, usbSerial).IsOk);
			return profile;
		}

		private static void Release(string usbSerial)
		{
			lock (Wrp.Converters)
				Wrp.Converters.Remove(usbSerial);
		}

		[Fact]
		public void ProfileFindsAndReadsTheSensorBehindAConverter()
		{
			FakeSensor sensor = new FakeSensor();
			byte[] snr = new byte[20];
			"HT-0815".Select(c => (byte)c).ToArray().CopyTo(snr, 0);
			sensor.Registers["769/1"] = snr;
			// Year 0x07E3 = 2019 in the first two bytes, then month, day, hour, minute and second,
			// which the test reads back as 2019-12-24 08:05:03.
			sensor.Registers["769/4"] = new byte[] { 0xE3, 0x07, 12, 24, 8, 5, 3, 0 };
			// 2500 is read back as a gain of 0.25, so the profile divides by 10000.
			sensor.Registers["769/11"] = BitConverter.GetBytes((ushort)2500);
			// A zero byte here is expected to read as initialized.
			sensor.Registers["4/0"] = new byte[] { 0 };
			try
			{
				quaneNexProfile profile = OpenProfile("FT-SCAN", sensor);
				string sernum;
				Assert.True(profile.GetSensSnr(out sernum).IsOk);
				Assert.Equal("HT-0815", sernum);
				T_DATIM made;
				Assert.True(profile.GetSensDateOfManufacture(out made).IsOk);
				Assert.Equal(new DateTime(2019, 12, 24, 8, 5, 3), made.GetDateTime());
				double gain;
				Assert.True(profile.GetSensGainDewProtect(out gain).IsOk);
				Assert.Equal(0.25, gain);
				bool isInit;
				Assert.True(profile.GetInitState(out isInit).IsOk);
				Assert.True(isInit);
				quaneNexProfile.SensorKind kind;
				Assert.True(profile.CheckGUID(out kind).IsOk);
				Assert.Equal(quaneNexProfile.SensorKind.HT_Exx, kind);

				// After closing, calls fail with comNotOpen and reset their out string to empty.
				profile.CloseCom();
				ErrorsProf rc = profile.GetSensSnr(out sernum);
				Assert.Equal((int)ErrorsSelrero.ErrProt.comNotOpen, rc.ErrorCodeAsInt);
				Assert.Equal("", sernum);
			}
			finally
			{
				Release("FT-SCAN");
			}
		}

		[Fact]
		public void DummyValueWriteTakesTheAppliedValueOnlyFromCode128()
		{
			FakeSensor sensor = new FakeSensor();
			try
			{
				quaneNexProfile profile = OpenProfile("FT-DUMMY", sensor);
				double value = 120.5;
				ErrorsProf rc = profile.GetSetDummyVal(true, true, ref value);
				// The clamped echo, not the value sent, becomes the result: 10000 comes back as
				// 100.
				Assert.True(rc.IsWRN_ranCorr);
				Assert.Equal(100d, value);

				value = 45.67;
				Assert.True(profile.GetSetDummyVal(true, true, ref value).IsOk);
				Assert.Equal(45.67, value);
				// 45.67 reaches the register as the short 4567.
				Assert.Equal(BitConverter.GetBytes((short)4567), sensor.Registers["257/2"]);

				double read = 0;
				Assert.True(profile.GetSetDummyVal(false, true, ref read).IsOk);
				Assert.Equal(45.67, read);
			}
			finally
			{
				Release("FT-DUMMY");
			}
		}

		[Fact]
		public void ProfileReportsShortAndBrokenRepliesAsWrongLength()
		{
			FakeSensor sensor = new FakeSensor();
			// A single byte where the heater voltage needs more makes the call return
			// recDataLengthWrong with a zero out value.
			sensor.Registers["769/8"] = new byte[] { 1 };
			try
			{
				quaneNexProfile profile = OpenProfile("FT-LEN", sensor);
				int voltage;
				ErrorsProf rc = profile.GetSensHeatVoltage(out voltage);
				Assert.Equal((int)ErrorsSelrero.ErrProt.recDataLengthWrong, rc.ErrorCodeAsInt);
				Assert.Equal(0, voltage);

				NovaxTypes.tCalRefDataArray refs;
				Assert.True(profile.GetCalRefCompHumAll(35.0, out refs).IsOk);
				Assert.Equal(new byte[] { 3, 5 }, refs.Items.Select(r => r.RefIndex.Value).ToArray());
				Assert.Equal(new short[] { 3100, 5100 }, refs.Items.Select(r => r.Humidity.Value).ToArray());

				sensor.BrokenReferenceReply = true;
				rc = profile.GetCalRefCompHumAll(35.0, out refs);
				Assert.Equal(ErrorsSelrero.ErrProt.recDataLengthWrong, rc.ErrorCode);
				// A broken reply yields no partial entries.
				Assert.Empty(refs.Items);

				int count;
				Assert.True(profile.GetSensRefEntriesCount(out count).IsObjectNotAvailable);
			}
			finally
			{
				Release("FT-LEN");
			}
		}

		/// <summary>
		/// Each row gives a raw code, the name expected for it and the expected flags.
		/// </summary>
		[Theory]
		[InlineData(22, "Psw", false, true, false)]
		[InlineData(128, "WRN_ranCorr", false, false, true)]
		[InlineData(258, "timeout", false, false, false)]
		[InlineData(0, "OK", true, false, false)]
		public void ErrorsProfReadsCodesWithTheProfileNamesFirst(int code, string name, bool ok, bool psw, bool ranCorr)
		{
			ErrorsProf err = new ErrorsProf(new ErrorsSelrero((ErrorsSelrero.ErrProt)code));
			Assert.Equal(name, err.ErrorCode.ToString());
			Assert.Equal(name, err.ToString());
			Assert.Equal(ok, err.IsOk);
			Assert.Equal(psw, err.IsPswError);
			Assert.Equal(ranCorr, err.IsWRN_ranCorr);
		}

		[Fact]
		public void NovaxTypesRoundTripTheirByteBlocks()
		{
			NovaxTypes.T_Calstruct cal = new NovaxTypes.T_Calstruct();
			// Every raw byte is made nonzero; the last byte, 1, sets Existing, and the block must
			// come back byte for byte.
			Assert.Equal(91, cal.ByteBuffSize);
			byte[] raw = Enumerable.Range(0, 91).Select(i => (byte)(i % 7 + 1)).ToArray();
			raw[90] = 1;
			Assert.True(((ErrorsProf)cal.FromByteBuff(raw, 0)).IsOk);
			Assert.Equal(raw, cal.ToByteBuff());
			Assert.True(cal.Existing.Value);

			NovaxTypes.tPswChng psw = new NovaxTypes.tPswChng();
			psw.OldPsw.Value = "1234";
			psw.NewPsw.Value = "AB12";
			NovaxTypes.tPswChng back = new NovaxTypes.tPswChng();
			Assert.True(((ErrorsProf)back.FromByteBuff(psw.ToByteBuff(), 0)).IsOk);
			Assert.Equal("AB12", back.NewPsw.Value);

			NovaxTypes.TDummyKind kind = new NovaxTypes.TDummyKind();
			kind.DummyKind = NovaxTypes.TDummyKind.T_DummyKind.Humidity;
			// The Humidity kind serializes to the single byte 2.
			Assert.Equal(new byte[] { 2 }, kind.ToByteBuff());

			NovaxTypes.MvalFull vals = new NovaxTypes.MvalFull();
			// Four bytes fill humidity 0x2710 = 10000 and temperature 0x1234, yet the result still
			// reports a wrong length while keeping the fields it did read.
			ErrorsProf rc = (ErrorsProf)vals.FromByteBuff(new byte[] { 0x10, 0x27, 0x34, 0x12 }, 0);
			Assert.Equal((int)ErrorsSelrero.ErrProt.recDataLengthWrong, rc.ErrorCodeAsInt);
			Assert.Equal(10000, vals.Humidity.Value);
			Assert.Equal(0x1234, vals.Temperature.Value);
		}
	}
}
