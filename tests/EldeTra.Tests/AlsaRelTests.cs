/*
 * Checks how AlsaRel reports and classifies protocol errors and how its data types map values to
 * and from byte blocks. Each read returns an error object, and the test casts it to ErrorsSelrero
 * to check IsOk.
 */
using System;
using AlsaRel;
using AlsaRel.BaseDataTypes;
using Xunit;

namespace EldeTra.Tests
{
	public class AlsaRelTests
	{
		/// <summary>
		/// Columns are the code, then the expected IsOk, IsProtError, IsObjectNotAvailable and
		/// IsTimeout; recDataLengthWrong falls in none of the groups.
		/// </summary>
		[Theory]
		[InlineData(ErrorsSelrero.ErrProt.OK, true, false, false, false)]
		[InlineData(ErrorsSelrero.ErrProt.opcodeInvalid, false, true, true, false)]
		[InlineData(ErrorsSelrero.ErrProt.MapNotSet, false, true, false, false)]
		[InlineData(ErrorsSelrero.ErrProt.timeout, false, false, false, true)]
		[InlineData(ErrorsSelrero.ErrProt.recDataLengthWrong, false, false, false, false)]
		public void ErrorsClassifyTheirCode(ErrorsSelrero.ErrProt code, bool ok, bool prot, bool notAvailable, bool timeout)
		{
			ErrorsSelrero err = new ErrorsSelrero(code);
			Assert.Equal(ok, err.IsOk);
			Assert.Equal(prot, err.IsProtError);
			Assert.Equal(notAvailable, err.IsObjectNotAvailable);
			Assert.Equal(timeout, err.IsTimeout);
		}

		[Fact]
		public void ErrorsPrintNamesUndefinedCodesInHexAndTheObject()
		{
			Assert.Equal("timeout", new ErrorsSelrero(ErrorsSelrero.ErrProt.timeout).ToString());
			// 300 has no enum name, so it prints as four hex digits.
			Assert.Equal("0x012C", new ErrorsSelrero((ErrorsSelrero.ErrProt)300).ToString());
			ErrorsSelrero err = new ErrorsSelrero(ErrorsSelrero.ErrProt.timeout,
				new ErrorsSelrero.SelreroObjectInfo("Read", 0x301, 7));
			// The object info is appended with OOOO padded to four hex digits and II to two, and
			// the text ends with a space.
			Assert.Equal("Error:timeout Method:Read OOOO:0x0301 II:0x07 ", err.ToString());
		}

		[Fact]
		public void NumericIsLittleEndianAndRejectsAShortBlock()
		{
			Numeric<short> num = new Numeric<short>();
			num.Value = -2;
			// -2 as a short is 0xFFFE, so the low byte comes first.
			Assert.Equal(new byte[] { 0xFE, 0xFF }, num.ToByteBuff());

			Numeric<ushort> u = new Numeric<ushort>();
			// Offset 1 skips the leading 9, and 0x34, 0x12 read as 0x1234.
			Assert.True(((ErrorsSelrero)u.FromByteBuff(new byte[] { 9, 0x34, 0x12 }, 1)).IsOk);
			Assert.Equal(0x1234, u.Value);

			Numeric<sbyte> sb = new Numeric<sbyte>();
			sb.FromByteBuff(new byte[] { 0xFF }, 0);
			Assert.Equal(-1, sb.Value);
			Assert.Equal(1, sb.ByteBuffSize);

			// One byte is too few for a ushort, and the failed read leaves Value at 0x1234.
			ErrorsSelrero err = (ErrorsSelrero)u.FromByteBuff(new byte[] { 1 }, 0);
			Assert.Equal((int)ErrorsSelrero.ErrProt.recDataLengthWrong, err.ErrorCodeAsInt);
			Assert.Equal(0x1234, u.Value);
			Assert.Throws<NotSupportedException>(() => new Numeric<int>().ToByteBuff());
		}

		[Fact]
		public void STRfFillsItsFieldAndGuardsItsLength()
		{
			STRf str = new STRf(4);
			str.Value = "AB";
			Assert.Equal(new byte[] { 65, 66, 0, 0 }, str.ToByteBuff());

			str.Value = "ABCDE";
			Assert.Throws<ArgumentException>(() => str.ToByteBuff());
			str.ExceptionIfTooLong = false;
			// With the guard off, the text is cut to the field's four bytes.
			Assert.Equal(new byte[] { 65, 66, 67, 68 }, str.ToByteBuff());

			// From offset 1 the field is 89, 90, 0, 81, and the text stops at the zero byte.
			Assert.True(((ErrorsSelrero)str.FromByteBuff(new byte[] { 88, 89, 90, 0, 81, 82 }, 1)).IsOk);
			Assert.Equal("YZ", str.Value);
			Assert.False(((ErrorsSelrero)str.FromByteBuff(new byte[] { 88, 89, 90 }, 0)).IsOk);
		}

		[Fact]
		public void T_DATIMGivesTheDateOrNullForAnUnsetOne()
		{
			// The year is little-endian (0x07E3 = 2019), and the last byte is hundredths of a
			// second (50 → 500 ms).
			byte[] raw = { 0xE3, 0x07, 12, 24, 8, 5, 3, 50 };
			T_DATIM datim = new T_DATIM();
			Assert.True(((ErrorsSelrero)datim.FromByteBuff(raw, 0)).IsOk);
			Assert.Equal(new DateTime(2019, 12, 24, 8, 5, 3, 500), datim.GetDateTime());
			Assert.Equal(raw, datim.ToByteBuff());

			datim.FromByteBuff(new byte[8], 0);
			Assert.Null(datim.GetDateTime());
			// Seven bytes are one short of the eight-byte block.
			Assert.False(((ErrorsSelrero)datim.FromByteBuff(new byte[7], 0)).IsOk);
		}
	}
}
