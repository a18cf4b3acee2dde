/*
 * Builds, recognizes and parses the serial frames of an instrument's analog read and write
 * commands, and the Create*Response methods build replies from a request. Every frame is STX 0x02,
 * an address byte, ASCII command and value characters, a checksum slot and ETX 0x03. Or0x80 sets
 * the high bit on the address and data bytes, and CalcXOR then stores the XOR of those bytes in
 * the slot. The Parse methods clear the high bits in the caller's list before reading values at
 * fixed offsets. The Is* methods recognize a frame by its length and its high-bit command byte.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace InstrumentSimulator.Instruments.CTS
{
    public class CTSC65100Communication
    {
        /// <summary>
        /// A channel is written as its decimal digit after the command letter. Undefined (7) is the
        /// default of the Is* checks and lets any channel match.
        /// </summary>
        public enum AnalogChannelE
        {
            TemperatureInC = 0,
            RHInPercent = 1,
            WaterTrailorInL = 2,
            InTemperatureInC = 3,
            OutTemperatureInC = 4,
            InRHInPercent = 5,
            OutRHInPercent = 6,

            First = TemperatureInC,
            Last = OutRHInPercent,

            Undefined = Last + 1
        }

        // ****** Read analog actual value and its setpoint value ******

        public static bool IsReadAnalogRequest(List<byte> bytes, AnalogChannelE channel = AnalogChannelE.Undefined)
        {
            if (bytes.Count != 6)
                return false;

            // note: For reading instruction, all channels are 2 bytes, eg: A00, A10, A20 and so on

            bool matchesChannel = true;

            if (channel != AnalogChannelE.Undefined)
                matchesChannel = (0x80 | (0x30 + (byte)channel)) == bytes[3];

            // 0xC1 is 'A' with the high bit set, as written by CreateReadAnalogRequest.
            return (bytes[0] == 0x02 && bytes[2] == 0xc1 && matchesChannel);
        }

        /// <summary>
        /// Created a read analog request
        /// </summary>
        /// <param name="address">as decimal, 30 to 31</param>
        /// <param name="channel">see analog channel enumeration</param>
        /// <returns>created message</returns>
        public static List<byte> CreateReadAnalogRequest(int address, AnalogChannelE channel)
        {
            // Example for TemperatureInC: "A0" gives 0x41 0x30, so the frame 02 addr 41 30 00 03
            // is six bytes long. Or0x80 turns indices 1 to 3 into addr|0x80, 0xC1 and 0xB0, and
            // CalcXOR then fills index 4.
            string data = string.Format("A{0}", (int)channel); 
            byte[] dataBytesGeneric = Encoding.Default.GetBytes(data);

            List<byte> requestBytes = new List<byte> { 0x02, (byte)address };
            requestBytes.AddRange(dataBytesGeneric);
            requestBytes.Add(0x00);
            requestBytes.Add(0x03);
            Or0x80(requestBytes);
            CalcXOR(requestBytes);

            return requestBytes;
        }

        /// <summary>
        /// Echoes the address and the two command bytes of the request, then the actual and
        /// setpoint values, each after a space. With 5-character values the frame is 18 bytes, and
        /// the values sit at indices 5 to 9 and 11 to 15, where ParseReadAnalogResponse reads them.
        /// </summary>
        public static List<byte> CreateReadAnalogResponse(List<byte> request, string tempActualInFormatXXX_X, string tempSetPtInFormatXXX_X)
        {
            byte[] actualBytes = Encoding.Default.GetBytes(tempActualInFormatXXX_X);
            byte[] setPointBytes = Encoding.Default.GetBytes(tempSetPtInFormatXXX_X);

            List<byte> responseBytes = new List<byte> { 0x02, request[1] };
            responseBytes.AddRange(request.GetRange(2, 2));

            responseBytes.Add(0x20); // Actual value
            responseBytes.AddRange(actualBytes);

            responseBytes.Add(0x20); // Setpoint
            responseBytes.AddRange(setPointBytes);

            responseBytes.Add(0x00);
            responseBytes.Add(0x03);
            Or0x80(responseBytes);
            CalcXOR(responseBytes);

            return responseBytes;
        }

        public static bool ParseReadAnalogResponse(List<byte> response, out double actualValue, out double setPtValue)
        {
            bool result = true;

            actualValue = -999;
            setPtValue = -999;

            // Clears the high bits in the caller's own list, checksum byte included, so afterwards
            // the list no longer holds the frame as received.
            NOr0x80(response);
            // Reading at fixed offsets needs at least 16 bytes. A shorter list makes GetString
            // throw here, outside the try blocks.
            string tempActualInFormatXXX_X = Encoding.Default.GetString(response.ToArray(), 5, 5);
            string tempSetPtInFormatXXX_X = Encoding.Default.GetString(response.ToArray(), 11, 5);

            try
            {
                // Text that does not convert leaves the value at -999, and the method still
                // returns true.
                actualValue = Convert.ToDouble(tempActualInFormatXXX_X, CultureInfo.CreateSpecificCulture("en-US"));
            }
            catch (Exception) { }

            try
            {
                setPtValue = Convert.ToDouble(tempSetPtInFormatXXX_X, CultureInfo.CreateSpecificCulture("en-US"));
            }
            catch (Exception) { }

            return result;
        }

        // ****** Write analog setpoint value ******

        public static bool IsWriteAnalogRequest(List<byte> bytes, AnalogChannelE channel = AnalogChannelE.Undefined)
        {
            if (bytes.Count != 12)
                return false;

            // note: For writing instruction, all channels are 3 bytes, eg: a000, a100, a200 and so on

            bool matchesChannel = true;

            if (channel != AnalogChannelE.Undefined)
                matchesChannel = (0x80 | (0x30 + (byte)channel)) == bytes[3];

            // 0xE1 is 'a' with the high bit set. The frame is 12 bytes: STX, address, "a" and the
            // channel digit, a space, five value characters, the checksum slot and ETX.
            return (bytes[0] == 0x02 && bytes[2] == 0xe1 && matchesChannel);
        }

        public static List<byte> CreateWriteAnalogRequest(int address, AnalogChannelE channel, double value)
        {
            string data = string.Format("a{0}", (int)channel);
            byte[] dataBytesSpecific = Encoding.Default.GetBytes(data);
            // The value is formatted to exactly five characters before the frame is built, for
            // example 23.4 becomes " 23.4".
            string tempSetPtInFormatXXX_X = ToXXXDotX(value);
            byte[] valueBytes = Encoding.Default.GetBytes(tempSetPtInFormatXXX_X);

            List<byte> requestBytes = new List<byte> { 0x02, (byte)address };
            requestBytes.AddRange(dataBytesSpecific);
            requestBytes.Add(0x20);
            requestBytes.AddRange(valueBytes);
            requestBytes.Add(0x00);
            requestBytes.Add(0x03);
            Or0x80(requestBytes);
            CalcXOR(requestBytes);

            return requestBytes;

        }

        public static bool ParseWriteAnalogRequest(List<byte> request, out double setPtValue)
        {
            bool result = true;
            setPtValue = -999;

            // As in ParseReadAnalogResponse, this clears the high bits of the caller's list. The
            // setpoint sits after the command bytes and the space, at indices 5 to 9.
            NOr0x80(request);
            string tempSetPtInFormatXXX_X = Encoding.Default.GetString(request.ToArray(), 5, 5);

            try
            {
                setPtValue = Convert.ToDouble(tempSetPtInFormatXXX_X, CultureInfo.CreateSpecificCulture("en-US"));
            }
            catch (Exception) { }

            return result;
        }

        public static bool IsWriteAnalogResponse(List<byte> bytes, AnalogChannelE channel = AnalogChannelE.Undefined)
        {
            if (bytes.Count != 5)
                return false;

            // note: For writing instruction, all channels are 3 bytes, eg: a000, a100, a200 and so on

            bool matchesChannel = true;

            // The acknowledgement carries no channel digit (bytes[3] is the checksum), so any channel matches.
            if (channel != AnalogChannelE.Undefined)
                matchesChannel = true;


            // The acknowledgement is STX, address, command letter, checksum and ETX, as built by
            // CreateWriteAnalogResponse.
            return (bytes[0] == 0x02 && bytes[2] == 0xe1 && matchesChannel);
        }

        public static List<byte> CreateWriteAnalogResponse(List<byte> request)
        {
            // Copies only the address and command letter from the request. Or0x80 sets their high
            // bits again, so the reply is the same whether or not ParseWriteAnalogRequest has
            // already cleared the request.
            List<byte> responseBytes = new List<byte> { 0x02, request[1], request[2], 0x00, 0x03 };
            Or0x80(responseBytes);
            CalcXOR(responseBytes);

            return responseBytes;
        }

        public static string ToXXXDotX(double value)
        {
            int maxLength = 5;
            // "#00.0" keeps at least two integer digits and one decimal, and PadLeft then widens
            // the text to five: 5 gives " 05.0", and 123.4 stays "123.4". Values that need six
            // characters, such as 1234.5 or -123.4, are replaced by "-99.9".
            string s = value.ToString("#00.0", CultureInfo.CreateSpecificCulture("en-US"));
            s = s.PadLeft(maxLength, ' ');

            if (s.Length > maxLength)
                s = "-99.9";

            return s;
        }

        private static void Or0x80(List<byte> bytes)
        {
            // Count-3 is the byte before the checksum slot. So the high bit goes on the address
            // through the last data byte, and never on STX, the checksum or ETX.
            int end = bytes.Count - 3;
            int start = 1;
            for (int i = start; i <= end; i++)
            {
                bytes[i] |= 0x80;
            }
        }

        private static void NOr0x80(List<byte> bytes)
        {
            int start = 1;

            // if this is a command (start is ADR), ETX is at [count - 2], else [count - 3]
            int end = bytes.IndexOf(0x02) > 0 ? bytes.IndexOf(0x02) - 3 : bytes.Count - 2;
            // When STX is at index 0, IndexOf returns 0 and the range runs to Count-2, the
            // checksum byte. A 0x02 found after index 0 ends the range three bytes before it.
            for (int i = start; i <= end; i++)
            {
                bytes[i] &= 0x7f;
            }
        }

        private static void CalcXOR(List<byte> bytes)
        {
            int start = 1;
            // if this is a command (start is ADR), ETX is at [count - 2], else [count - 3]
            int end = bytes.IndexOf(0x02) > 0 ? bytes.IndexOf(0x02) - 3 : bytes.Count - 2;
            // In a built frame STX is at index 0 and every data byte has its high bit set, so none
            // of them is 0x02. The range therefore runs to Count-2, the still-zero checksum slot,
            // which adds nothing to the XOR.
            byte xor = 0x00;

            for (int i = start; i <= end; i++)
            {
                xor ^= bytes[i];
            }

            // Overwrites the 0x00 placeholder, so callers must append both it and ETX before
            // calling.
            bytes[bytes.Count - 2] = xor;
        }
    }
}
