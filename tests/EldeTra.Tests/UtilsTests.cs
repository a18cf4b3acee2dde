/*
 * Tests the Utils helpers against values worked out by hand: CRC folding and continuation, reading
 * little-endian fields from a byte stream, fixed-size ASCII fields, time and hex formatting,
 * number parsing and rounding, the bounded Fifo, range limiting, unit conversion and date parsing.
 * Each test calls the static helpers directly and compares the results with literals, so a change
 * in any helper's behaviour shows up as its own failing assertion.
 */
using System;
using Utils;
using Xunit;

namespace EldeTra.Tests
{
	public class UtilsTests
	{
		[Fact]
		public void CrcFoldsBytesAndContinuesOverSplitData()
		{
			// Worked by hand: {1} gives 0x0001, {1, 2} gives 0x0100.
			Assert.Equal(0x0001, CRC.CalcCrcRange(new byte[] { 1 }, 0));
			Assert.Equal(0x0100, CRC.CalcCrcRange(new byte[] { 1, 2 }, 0));

			byte[] all = { 0x12, 0x34, 0x56, 0x78, 0x9A };
			ushort part = CRC.CalcCrcRange(new byte[] { 0x12, 0x34 }, 0);
			// The CRC of the first two bytes, passed as the start value for the remaining three,
			// must equal the CRC over all five, so data split across buffers can be checked piece
			// by piece.
			Assert.Equal(CRC.CalcCrcRange(all, 0), CRC.CalcCrcRange(new byte[] { 0x56, 0x78, 0x9A }, part));
		}

		[Fact]
		public void ConvFromStreamWalksAPackedRecord()
		{
			// In order: ushort 34 12 is 0x1234, short FE FF is -2, byte 07 is 7, sbyte FF is -1,
			// and int 01 00 00 80 is 0x80000001, all little-endian.
			byte[] stream = { 0x34, 0x12, 0xFE, 0xFF, 0x07, 0xFF, 0x01, 0x00, 0x00, 0x80 };
			int index = 0;
			ushort u; short s; byte b; sbyte sb; int i;
			Conv.FromStream(out u, stream, ref index);
			Conv.FromStream(out s, stream, ref index);
			Conv.FromStream(out b, stream, ref index);
			Conv.FromStream(out sb, stream, ref index);
			Conv.FromStream(out i, stream, ref index);

			Assert.Equal(0x1234, u);
			Assert.Equal(-2, s);
			Assert.Equal(7, b);
			Assert.Equal(-1, sb);
			Assert.Equal(unchecked((int)0x80000001), i);
			// index advances by each field's size: 2+2+1+1+4 = 10.
			Assert.Equal(10, index);
		}

		[Fact]
		public void ConvAsciiFieldsReserveTheTerminatorAndStopAtIt()
		{
			// The size counts the terminator, so size 3 keeps two characters plus 0; size 0 gives
			// the string's own length plus the terminator.
			Assert.Equal(new byte[] { (byte)'A', (byte)'B', 0 }, Conv.StringASCIIToByteArr("ABCD", 3));
			Assert.Equal(new byte[] { (byte)'A', (byte)'B', 0 }, Conv.StringASCIIToByteArr("AB", 0));
			// Reading starts at offset 1 and stops at the first 0, before the limit of 10, so the
			// trailing 'C' is left out.
			Assert.Equal("AB", Conv.StringASCIIFromByteArr(new byte[] { 9, (byte)'A', (byte)'B', 0, (byte)'C' }, 1, 10));
			// The cut result stays within 4 characters including the marker, so "abcdef" becomes
			// "abc" plus "~"; a string that already fits is returned unchanged.
			Assert.Equal("abc~", Conv.StringCut("abcdef", 4, "~"));
			Assert.Equal("abc", Conv.StringCut("abc", 4, "~"));
		}

		/// <summary>
		/// 3725 s is 1 h 2 min 5 s; 360000 s is 100 h, which is shown as dashes unless noHourLimit
		/// is set.
		/// </summary>
		[Theory]
		[InlineData(3725u, true, false, "01:02:05")]
		[InlineData(3725u, false, false, "01:02")]
		[InlineData(360000u, true, false, "--:--:--")]
		[InlineData(360000u, true, true, "100:00:00")]
		public void ConvSecToStringShowsDashesPastTheHourLimit(uint sec, bool dispSec, bool noHourLimit, string expected)
		{
			Assert.Equal(expected, Conv.SecToString(sec, dispSec, noHourLimit));
		}

		[Fact]
		public void ConvNumbersAndHex()
		{
			// Width 4 counts hex digits, zero-padded after the 0x prefix.
			Assert.Equal("0x00FF", Conv.IntToHexString(255, 4));
			Assert.Equal(new[] { "12", "3" }, Conv.StringSplitNotNumeric("a12b3"));
			Assert.Equal(1.5, Conv.StringToDouble("1,5", ","));
			// An out-of-range value saturates at short.MaxValue instead of wrapping.
			Assert.Equal(short.MaxValue, Conv.DoubleToInt16(1e9));
			// Rounding goes toward positive infinity: -1.5 gives -1 and 2.1 gives 3.
			Assert.Equal(-1, Conv.RoundUpToInt(-1.5));
			Assert.Equal(3, Conv.RoundUpToInt(2.1));
		}

		[Fact]
		public void FifoDropsTheOldestWhenFull()
		{
			// With capacity 2, the third Write returns false and drops "a", the oldest entry, so
			// the reads give "b" and then "c".
			Fifo fifo = new Fifo(2);
			Assert.True(fifo.Write("a"));
			Assert.True(fifo.Write("b"));
			Assert.False(fifo.Write("c"));

			object obj;
			Assert.True(fifo.Read(out obj));
			Assert.Equal("b", obj);
			Assert.True(fifo.Read(out obj));
			Assert.Equal("c", obj);
			// Reading an empty Fifo returns false and sets the out value to null.
			Assert.False(fifo.Read(out obj));
			Assert.Null(obj);
		}

		[Fact]
		public void RangesFilterAndLimit()
		{
			string str = "a-b_c";
			// '-' is neither alphanumeric nor in the allowed list, so it is removed, and the call
			// returns true.
			Assert.True(Ranges.RemoveNotAnumeric(ref str, new char?[] { '_' }));
			Assert.Equal("ab_c", str);
			Assert.True(Ranges.IsAnumeric("ab_c", new char?[] { '_' }));

			double val = 12;
			// The ref form clamps 12 to the maximum of 10 and returns true; the value form returns
			// the clamped value, so -5 becomes -3.
			Assert.True(Ranges.Limit(ref val, 0, 10));
			Assert.Equal(10, val);
			Assert.Equal(-3, Ranges.Limit(-5, -3, 3));

			Ranges.DoubleRange range = new Ranges.DoubleRange { MinValue = 1, MaxValue = 2 };
			bool limited;
			// The out flag tells whether the value had to be clamped.
			Assert.Equal(1, range.GetLimitedValue(0.5, out limited));
			Assert.True(limited);
			Assert.Equal(1.5, range.GetLimitedValue(1.5, out limited));
			Assert.False(limited);
		}

		/// <summary>
		/// Conversions pass through the group's base unit, Celsius for temperatures: 212 °F is 100
		/// °C, 25 °C is 298.15 K and 273.15 K is 32 °F. A Fahrenheit difference is only scaled,
		/// with no offset, so 18 gives 10.
		/// </summary>
		[Theory]
		[InlineData(MUnits.TemperatureFahrenheit, MUnits.TemperatureCels, 212, 100)]
		[InlineData(MUnits.TemperatureCels, MUnits.TemperatureKelvin, 25, 298.15)]
		[InlineData(MUnits.TemperatureKelvin, MUnits.TemperatureFahrenheit, 273.15, 32)]
		[InlineData(MUnits.TemperatureFahrenheitDiff, MUnits.TemperatureCels, 18, 10)]
		[InlineData(MUnits.RelHumPercent, MUnits.RelHumPercent, 55, 55)]
		public void UnitsConvertThroughTheBaseUnit(MUnits source, MUnits target, double value, double expected)
		{
			// Compared to 9 decimal places to allow for floating-point rounding.
			Assert.Equal(expected, Units.Conversion.UnitToUnit(value, source, target), 9);
		}

		[Fact]
		public void UnitsRejectAConversionAcrossGroups()
		{
			Assert.Equal(MUnits.TemperatureCels, Units.Conversion.GetBaseUnit(MUnits.TemperatureKelvin));
			Assert.Equal(MUnitGroups.Humidity, Units.Conversion.GetUnitGroup(MUnits.RelHumPercent));
			// Converting across groups throws a plain Exception, which Assert.Throws matches
			// exactly; giving a temperature unit to the humidity converter throws
			// ArgumentException.
			Assert.Throws<Exception>(() => Units.Conversion.UnitToUnit(1, MUnits.RelHumPercent, MUnits.TemperatureCels));
			Assert.Throws<ArgumentException>(() => new Units.HumidityConf().ValueToBase(MUnits.TemperatureCels, 1));
			// A temperature difference uses the same symbol as the temperature itself.
			Assert.Equal("°F", Units.UnitString.ToString(MUnits.TemperatureFahrenheitDiff));
		}

		/// <summary>
		/// In the MMDDYYYY row, the two-digit year 19 is read as 2019.
		/// </summary>
		[Theory]
		[InlineData("24.12.2019", Units.Time.dateFormat.DDMMYYYY, 2019, 12, 24)]
		[InlineData("12/24/19", Units.Time.dateFormat.MMDDYYYY, 2019, 12, 24)]
		[InlineData("2019-12-24", Units.Time.dateFormat.YYYYMMDD, 2019, 12, 24)]
		public void UnitsTimeReadsDatesInEachFormat(string text, Units.Time.dateFormat format, int year, int month, int day)
		{
			DateTime datim;
			Assert.True(Units.Time.DateFromString(text, format, out datim));
			Assert.Equal(new DateTime(year, month, day), datim);
		}

		[Fact]
		public void UnitsTimeRejectsAnInvalidDateAndFormatsNone()
		{
			DateTime datim;
			// An impossible date such as 31 February and a bare year both return false.
			Assert.False(Units.Time.DateFromString("31.02.2019", Units.Time.dateFormat.DDMMYYYY, out datim));
			Assert.False(Units.Time.DateFromString("2019", Units.Time.dateFormat.DDMMYYYY, out datim));
			// A null date prints as dashes in the same shape; the YYYYMMDD format separates the
			// date parts with dots.
			Assert.Equal("--.--.---- --:--:--", Units.Time.DateTimeToDateTimeString(null, Units.Time.dateFormat.DDMMYYYY));
			Assert.Equal("2019.12.24 08:05:03", Units.Time.DateTimeToDateTimeString(new DateTime(2019, 12, 24, 8, 5, 3), Units.Time.dateFormat.YYYYMMDD));
		}
	}
}
