using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrooksGF80Communication
{
    public class BrooksGF80Protocol
    {
        /// <summary>
        /// Transmit preambles. Usually 0xFF 0xFF.
        /// </summary>
        public byte[] TXPreambles { get; set; } = new byte[] { 0xFF, 0xFF };

        /// <summary>
        /// Converts the frame and direction into one single decimal STX.
        /// </summary>
        /// <param name="frame">Either long or short frame</param>
        /// <param name="direction">Wether the message is from master or slave</param>
        /// <returns>The converted byte</returns>
        private byte ToSTX(FrameE frame, DirectionE direction)
        {
            // The top bit marks a long frame and the low bits mark direction, so a long
            // master-to-slave frame gives 0x82 and a long slave-to-master frame gives 0x86.
            return (byte)((byte)(frame == FrameE.ShortFrame ? 0x00 : 0b1000_0000)
                | (byte)(direction == DirectionE.MasterToSlave ? 0b0010 : 0b0110));
        }

        /// <summary>
        /// Converting decimal tag name to binary-coded compressed serial number. <br/>
        /// Each ASCII digit is reduced to its lower 6 bits and the 6-bit groups are packed one after another. <br/>
        /// e.g. 0 = 0x30 = 0011 0000 = 11 0000 -> 0x30&amp;0b0011_1111 <br/>
        /// 5 = 0x35 = 0011 0101 = 11 0101 -> 0x35&amp;0b0011_1111 <br/>
        /// </summary>
        /// <param name="eightDigitTagName">The Tag of the device for which the HART UniqueID should be returned</param>
        /// <returns>The 6 byte compressed serial number</returns>
        private byte[] TagNameToCompressedSerial(int eightDigitTagName)
        {
            // The digits come from the decimal text of the number, padded with leading zeros to
            // eight digits, so a tag below eight digits still packs eight groups.
            var asciiString = Encoding.Default.GetBytes(eightDigitTagName.ToString("D8"));
            byte[] arrayWithEightBytes = new byte[8];
            // Array that has to be 6 bytes long to represent the binary-coded compressed serial number.
            var bits = new BitArray(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // Bits are filled from the highest BitArray index downward, which is why the bytes are
            // reversed after copying.
            int bitsIndex = bits.Length - 1;

            // Each digit uses six bits, so eight digits fill exactly 48 bits; a number with more
            // digits would run the index below zero and throw.
            for (int i = 0; i < asciiString.Length; i++)
            {
                // This array is filled but never read.
                arrayWithEightBytes[i] = (byte)(asciiString[i] & 0b11_1111);
                for (int j = 5; j >= 0; j--)
                {
                    int index = bitsIndex;
                    // Bit j of the digit's lower six bits, taken from the most significant bit
                    // down, so the digits are packed in order.
                    bool value = ((byte)((asciiString[i] & 0b11_1111 & 1 << j) >> j)) == 1 ? true : false;
                    bits.Set(index, value);
                    bitsIndex--;
                }
            }

            var result = new byte[6];
            // BitArray stores index 0 as the lowest bit of byte 0, so bit 47 lands in the top bit
            // of the last byte; the reverse then puts the first digit's bits at the front.
            bits.CopyTo(result, 0);
            Array.Reverse(result);
            return result;
        }

        /// <summary>
        /// Calculates the checksum byte of a given HART message. Leading 0xFF (preamble) bytes are skipped.
        /// e.g. 0xFFFF020000FE000000FFFF - 2XOR... then skip FF until 02 -> 020000FE000000FFFF
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="messageContainsCheckSumByte">If the message already ends with a checksum byte, which is then excluded</param>
        /// <returns>The checksum byte</returns>
        private byte CalculateCheckSum(List<byte> message, bool messageContainsCheckSumByte = false)
        {
            byte checkSum = 0;
            // Skip (preamble) bytes if the message contains 0xFF in front.
            int skipIndex = 0;
            // An all-0xFF message leaves skipIndex at Count and the checksum stays 0.
            for (; skipIndex < message.Count; skipIndex++)
            {
                if (message[skipIndex] != 0xFF) break;
            }
            // XOR
            for (int i = message.Count - (messageContainsCheckSumByte ? 1 : 0), j = skipIndex; j < i; j++)
            {
                checkSum ^= message[j];
            }
            return checkSum;
        }

        /// <summary>
        /// 1 Read Primary Variable <br/>
        /// 3 Read current and all dynamic variables <br/>
        /// 38 Reset, "configuration changed" flag <br/>
        /// 190 Read standard reference temperature and pressure values (T-ref P-ref) <br/>
        /// 196 Select Flow Unit <br/>
        /// 215 Get Set Point Source<br/>
        /// 216 Set Set Point Source<br/>
        /// 235 Read Setpoint in % and in Selected flow units <br/>
        /// 236 Write Setpoint in %, or in Selected Flow Units <br/>
        /// </summary>
        public enum CommandE
        {
            /// <summary>
            /// Returns pressure in selected pressure units.
            /// </summary>
            ReadPrimaryVariable = 1,
            /// <summary>
            /// Returns pressure and temperature.
            /// </summary>
            ReadCurrentAndAllDynamicVariables = 3,
            /// <summary>
            /// Resets device-intern "configuration changed" flag in the status byte.
            /// </summary>
            ResetConfigurationChangedFlag = 38,
            /// <summary>
            /// Get the temperature unit and reference and standard pressure unit and reference
            /// </summary>
            ReadStandardTemperatureAndPressure = 190,
            /// <summary>
            /// Select Flow unit and Flow reference<br/>
            /// See <see cref="FlowReferenceE"/> and <see cref="FlowRateUnitE"/>
            /// </summary>
            SelectFlowUnit = 196,
            /// <summary>
            /// Get Set Point Source Data
            /// </summary>
            GetSetPointSource = 215,
            /// <summary>
            /// Set Set Point Source
            /// </summary>
            SetSetPointSource = 216,
            /// <summary>
            /// Read Setpoint in % and in Selected flow units
            /// </summary>
            ReadSetpointInPercentAndndSelectedUnits = 235,
            /// <summary>
            /// Write Setpoint in %, or in Selected Flow Units
            /// </summary>
            WriteSetpointInPercentOrSelectedUnits = 236,
        }

        public enum TemperatureUnitE
        {
            /// <summary>
            /// (Zero mapped to "Undefined")
            /// </summary>
            Undefined = 0,
            DegreesCelsius = 32,
            DegreesFahrenheit = 33,
            Kelvin = 35,
        }

        public enum PressureUnitE
        {
            /// <summary>
            /// (Zero mapped to "Undefined")
            /// </summary>
            Undefined = 0,
            PoundsPerSquareInch = 6,
            /// <summary>
            /// Brooks English Name = Bar
            /// </summary>
            Bar = 7,
            MilliBar = 8,
            Pascal = 11,
            /// <summary>
            /// Brooks English Name = Kilopascal
            /// </summary>
            KiloPascal = 12,
            /// <summary>
            /// Brooks English Name = Torr
            /// </summary>
            Toricelli = 13,
            /// <summary>
            /// Brooks English Name = Atm
            /// </summary>
            Atmosphere = 14,
        }

        public enum FrameE
        {
            ShortFrame,
            LongFrame,
        }

        public enum DirectionE
        {
            MasterToSlave,
            SlaveToMaster,
        }

        /*
            When the flow unit is selected as % of range then the "Flow" indicator on the instrument display should show "% Flow".
            Because: for...
                -Mass Flow Controllers - the volumetric unit has no effect
                -Mass Flow Meters - flow value is in % of full scale
                -Pressure Based Fluid Flow Controllers - the volumetric unit has no effect
         */
        public enum FlowReferenceE
        {
            Normal_273p15KelvinAnd1013p33mBar = 0,
            Standard_UserDefinedThroughSeparateCommand = 1,
            Calibration_AsDefinedAtCalibration = 2,
            Undefined = 3,
        }

        public enum FlowRateUnitE
        {
            Undefined = 0,
            LitersPerMinute = 17,
            CubicMetersPerHour = 19,
            LitersPerSecond = 24,
            CubicMetersPerSecond = 28,
            PercentOfFlowRange = 57,
            CubicMetersPerMinute = 131,
            LitersPerHour = 138,
            MilliLitersPerSecond = 170,
            MilliLitersPerMinute = 171,
            MilliLitersPerHour = 172,
        }

        public enum SetPointSourceE
        {
            Undefined = 0,
            AnalogInput1 = 1,
            AnalogInput2 = 2,
            DigitalCommunicationInput = 3,
            SetsAnalogInputAndOutput0until5V = 10,
            SetsAnalogInputAndOutput0until10V = 11,
            SetsAnalogInputAndOutput0until20mA = 20,
            SetsAnalogInputAndOutput4until20mA = 21,
        }

        /// <summary>
        /// Parses the response to a HART "Read Unique Identifier" request.
        /// </summary>
        /// <param name="response">The received response bytes</param>
        /// <param name="serialNumber">The serial number taken from the last 3 data bytes, -1 if the checksum is invalid</param>
        /// <param name="longAddress">The long address of the device, empty if the checksum is invalid</param>
        /// <returns>True if a long address could be read</returns>
        public bool ParseUniqueID(ref List<byte> response, out int serialNumber, out List<byte> longAddress)
        {
            serialNumber = -1;
            longAddress = new List<byte>();
            var longResponse = new LongResponse(ref response);
            if (longResponse.IsCheckSumValid())
            {
                // The serial number is the last three data bytes read big-endian, e.g. 0x2B 0x4A
                // 0x35 becomes 0x002B4A35 = 2837045.
                var eightDigitTagNameBytes = longResponse.Data.GetRange(longResponse.Data.Count() - 3, 3);
                eightDigitTagNameBytes.Insert(0, 0x00);// BitConverter.GetBytes(int) has to be 4 bytes long -> e.g. 0x002b4a35 (3 byte serial)
                var eightDigitTagNameByteArr = eightDigitTagNameBytes.ToArray();
                // Reversing assumes a little-endian machine, so BitConverter reads the big-endian
                // bytes as intended.
                Array.Reverse(eightDigitTagNameByteArr);
                serialNumber = BitConverter.ToInt32(eightDigitTagNameByteArr, 0);
                // Setting the top bit of data byte 3 forms the first long-address byte; together
                // with byte 4 and the three serial bytes this gives the five-byte address.
                longAddress.Add((byte)(longResponse.Data[3] | 0b1000_0000));// expanded
                longAddress.Add(longResponse.Data[4]);// unexpanded
                longAddress.AddRange(longResponse.Data.GetRange(longResponse.Data.Count() - 3, 3));// compressed serial number
            }
            // An invalid checksum leaves the list empty, which turns the result false.
            return longAddress.Count > 0;
        }

        /// <summary>
        /// Transmit preambles are usually 0xFF 0xFF.
        /// </summary>
        /// <param name="eightDigitTagName">The 8 digit number printed on the transmitter.</param>
        /// <param name="frame">Long or short frame</param>
        /// <param name="direction">MasterToSlave or SlaveToMaster</param>
        /// <param name="address">Address of the slave; 5 zero bytes if not given</param>
        /// <returns>The complete HART "Read Unique Identifier" request</returns>
        public byte[] GetUniqueID(int eightDigitTagName, FrameE frame = FrameE.LongFrame, DirectionE direction = DirectionE.MasterToSlave, byte[] address = null)
        {
            var stx = ToSTX(frame, direction);
            // Address 0000 0000 0000 during normal point-to-point operation -> 0101 can only be used with the normal operation of multi-device systems.
            address = address == null ? new byte[5] : address;
            var command = (byte)0x0B;
            var data = TagNameToCompressedSerial(eightDigitTagName);
            // The request is built with the preamble first; the checksum step skips leading 0xFF
            // bytes, so the preamble does not enter the XOR.
            var rxBytes = new List<byte>(TXPreambles);
            rxBytes.Add(stx);
            rxBytes.AddRange(address);
            rxBytes.Add(command);
            // The byte count is the length of the packed tag, always 6.
            rxBytes.Add((byte)data.Length);
            rxBytes.AddRange(data);
            // The checksum covers every byte from STX through the data and is appended last.
            rxBytes.Add(CalculateCheckSum(rxBytes));
            return rxBytes.ToArray();
        }
    }
}
