/*
 * Builds and parses the byte frames exchanged with a sensor device over a serial link. Each Create
 * method follows one order: CreateFrame lays out start byte, address, command, length and stop
 * byte, the caller fills any data bytes, SetChecksum covers the raw bytes, and Escape runs last to
 * turn special bytes into two-byte sequences. Each Parse method first runs Unescape on its own
 * copy of the reply, then accepts it by length and reads data from index 5 onward. The class keeps
 * no instance state, so one instance can build and parse any number of frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EldeTra.MVVM.Instruments.Sensirion.EK_P5
{
    public class SensirionEKP5SDPxCommands
    {
        /// <summary>
        /// A command frame (MOSI) has its data length at index 3. A reply (MISO) has a status byte
        /// at index 3 and its length at index 4, so reply data begins at index 5.
        /// </summary>
        private const int _addressPos = 1;
        private const int _commandPos = 2;
        private const int _mosiLengthPos = 3;
        private const int _misoStatusPos = 3;
        private const int _misoLengthPos = 4;
        /// <summary>
        /// These bytes may not appear inside a frame unescaped. 0x7E also marks the first and last
        /// byte of every frame.
        /// </summary>
        private const byte _startStop = 0x7E;
        private const byte _escape = 0x7D;
        private const byte _xon = 0x11;
        private const byte _xoff = 0x13;

        public enum CommandE
        {
            DeviceReset = 0xD3,
            SensorReset = 0x65,
            GetSensorPartName = 0x50,
            GetSensorItemNumber = 0x51,
            StartContinousWithCommand = 0x33,
            StopContinous = 0x34,
            GetSetSensorType = 0x24,
            ExtendedMeasurementBuffer = 0x36,
        }

        public enum DirectionE
        {
            MOSI = 0, //Master out slave in
            MISO = 1, //Master in slave out
        }

        public enum SensorTypeE
        {
            FlowSensorSF04 = 0,
            HumiditySensor = 1,
            FlowSensorSF05 = 2,
            FlowSensorSF06 = 3,
            NotAvailable = 4,
        }

        public enum ExtendedMeasurementBufferE
        {
            GetLast127Values = 0,
            GetActualUsed = 1,
            ClearExtended = 2,
            GetOldest = 3,
        }

        public SensirionEKP5SDPxCommands()
        {

        }

        #region Device Reset

        /// <summary>
        /// With address 0, CreateFrame gives 7E 00 D3 00 00 7E. The sum of indices 1 to 3 is 0xD3,
        /// and its inverse 0x2C goes to index 4. No inner byte needs escaping, so the frame sent is
        /// 7E 00 D3 00 2C 7E.
        /// </summary>
        public byte[] CreateMOSICommandDeviceReset(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.DeviceReset,DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        /// <summary>
        /// A reply with no data is 7 bytes after unescaping: start, address, command, status,
        /// length, checksum and stop. Any other length returns false, and only the length is looked
        /// at. Unescape reassigns only the local parameter, so the caller's array stays as
        /// received.
        /// </summary>
        public bool ParseMISOCommandDeviceReset(byte[] frame)
        {
            var ret = false;
            Unescape(ref frame);
            if(frame.Length == 7)
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        #region Sensor Reset

        public byte[] CreateMOSICommandSensorReset(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.SensorReset, DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandSensorReset(byte[] frame)
        {
            var ret = false;
            Unescape(ref frame);
            if (frame.Length == 7)
            {
                ret = true;
            }
            return ret;
        }

        #endregion


        #region Get Sensor Part Name

        public byte[] CreateMOSICommandGetSensorPartName(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.GetSensorPartName, DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandGetSensorPartName(byte[] frame, out string partName)
        {
            var ret = false;
            partName = "?";
            Unescape(ref frame);
            if (frame.Length >= 6)
            {
                // The name runs from index 5 up to the checksum, so its length is the frame length
                // minus 7; a 31-byte reply gives 24 characters.
                partName = Encoding.Default.GetString(frame, 5, frame.Length - 4 - 3);
                ret = true;
            }            
            return ret;
        }


        /// <summary>
        /// Only an SF06 name of at least 24 characters is split: characters 0 to 7 become productId
        /// and 8 to 23 become serialNumber. In every other case both stay null, and the caller
        /// treats a null serial as a failed initialization.
        /// </summary>
        public static void SplitPartName(ref string partName, SensorTypeE sensorType, out string productId, out string serialNumber)
        {
            productId = null;
            serialNumber = null;
            if (sensorType == SensorTypeE.FlowSensorSF06)
            {
                if(partName.Length >= 24)
                {
                    productId = partName.Substring(0, 8);
                    serialNumber = partName.Substring(8, 16);
                }
            }
        }

        #endregion

        #region Get Sensor Item Number

        public byte[] CreateMOSICommandGetSensorItemNumber(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.GetSensorItemNumber, DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandGetSensorItemNumber(byte[] frame, out string itemNumber)
        {
            var ret = false;
            itemNumber = "?";
            Unescape(ref frame);
            if (frame.Length >= 6)
            {
                itemNumber = Encoding.Default.GetString(frame, 5, frame.Length - 4 - 3);
                ret = true;
            }
            return ret;
        }
        #endregion

        #region Start continous measurement with Command

        /// <summary>
        /// The 10-byte frame holds four data bytes at indices 4 to 7: the interval, then the I2C
        /// command, each big-endian. With the defaults the data is 00 00 36 03, and the length byte
        /// is 10 - 6 = 4.
        /// </summary>
        public byte[] CreateMOSICommandStartContinuousWithCommand(byte address, short interval = 0, short i2cCmd = (short)0x3603)
        {
            var frame = CreateFrame(10, address, (byte)CommandE.StartContinousWithCommand, DirectionE.MOSI);
            frame[4] = (byte)((interval & 0xFF00) >> 8);
            frame[5] = (byte)((interval & 0x00FF) >> 0);
            frame[6] = (byte)((i2cCmd & 0xFF00) >> 8);
            frame[7] = (byte)((i2cCmd & 0x00FF) >> 0);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandStartContinuousWithCommand(byte[] frame)
        {
            var ret = false;
            Unescape(ref frame);
            if (frame.Length == 7)
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        #region Stop continous measurement

        public byte[] CreateMOSICommandStop(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.StopContinous, DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandStop(byte[] frame)
        {
            var ret = false;
            Unescape(ref frame);
            if (frame.Length == 7)
            {
                ret = true;
            }
            return ret;
        }

        #endregion

        #region Get/Set sensor type

        public byte[] CreateMOSICommandGetSensorType(byte address)
        {
            var frame = CreateFrame(6, address, (byte)CommandE.GetSetSensorType, DirectionE.MOSI);
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        public bool ParseMISOCommandGetSensorType(byte[] frame, out SensorTypeE sensorType)
        {
            var ret = false;
            sensorType = SensorTypeE.NotAvailable;
            Unescape(ref frame);
            // An 8-byte reply carries one data byte at index 5, which is cast straight to
            // SensorTypeE. A byte outside 0 to 4 gives an enum value with no name.
            if (frame.Length == 8)
            {
                sensorType = (SensorTypeE)frame[5];
                ret = true;
            }
            return ret;
        }
        #endregion

        #region Extended measurement buffer
        /// <summary>
        /// A frame is returned only for these pairs: GetLast127Values for SF04 and SF05;
        /// GetActualUsed and ClearExtended for SF04, SF05 and SF06; GetOldest for SF06 only. Every
        /// other pair returns null. The 7-byte frame carries the option as its single data byte at
        /// index 4.
        /// </summary>
        public byte[] CreateMOSICommandExtendedMeasurement(byte address, SensorTypeE sensorType, ExtendedMeasurementBufferE option)
        {
            var supported = false;

            if (option == ExtendedMeasurementBufferE.GetLast127Values)
            {
                if (sensorType == SensorTypeE.FlowSensorSF04 || 
                    sensorType == SensorTypeE.FlowSensorSF05)
                {
                    supported = true;
                }
            }


            if (option == ExtendedMeasurementBufferE.GetActualUsed)
            {
                if (sensorType == SensorTypeE.FlowSensorSF04 ||
                    sensorType == SensorTypeE.FlowSensorSF05 ||
                    sensorType == SensorTypeE.FlowSensorSF06)
                {
                    supported = true;
                }
            }
            

            if (option == ExtendedMeasurementBufferE.ClearExtended)
            {
                if (sensorType == SensorTypeE.FlowSensorSF04 ||
                    sensorType == SensorTypeE.FlowSensorSF05 ||
                    sensorType == SensorTypeE.FlowSensorSF06)
                {
                    supported = true;
                }
            }

            if (option == ExtendedMeasurementBufferE.GetOldest)
            {
                if (sensorType == SensorTypeE.FlowSensorSF06)
                {
                    supported = true;
                }
            }

            if (!supported)
            {
                return null;
            }


            var frame = CreateFrame(7, address, (byte)CommandE.ExtendedMeasurementBuffer, DirectionE.MOSI);
            frame[4] = (byte)option;
            SetChecksum(ref frame);
            Escape(ref frame);
            return frame;
        }

        /// <summary>
        /// Samples start at index 13 in groups sized by the count byte at index 12, each group
        /// holding count big-endian 16-bit values. With count 2 and a 23-byte frame, groups start
        /// at 13 and 17, and one at 21 is not read because 21 + 4 is not below 23. A frame under 15
        /// bytes leaves values null, while count 0 gives an empty list and still returns true.
        /// </summary>
        public bool ParseMISOCommandExtendedMeasurement(byte[] frame, out List<List<short>> values)
        {
            var ret = false;
            values = null;
            Unescape(ref frame);
            if (frame.Length >= 15)
            {
                values = new List<List<short>>();
                var count = frame[12];
                // If count is 0 no samples are read.
                for (int i = 13; count > 0 && i + 2*count < frame.Length; i+= count * 2)
                {
                    List<short> v = new List<short>();
                    for (int s = 0; s < count*2; s+=2)
                    {
                        // The high byte comes first and the sum is cast to short, so FF 88 becomes
                        // 0xFF88, which reads as -120.
                        v.Add((short)((frame[i + s] << 8) + frame[i + s + 1]));
                    }
                    values.Add(v);
                }
                ret = true;
            }

            return ret;
        }


        #endregion

        /// <summary>
        /// A positive value gives value / factor. Otherwise the three steps below take the two's
        /// complement and negate it, so -120 with factor 60 goes through 119, 120 and -120 and
        /// returns -2.0. Zero stays 0, and the result is never null.
        /// </summary>
        public static double? ToDouble(short value, int factor)
        {
            double? result = null;
            if(value > 0)
            {
                result = (double)value / factor;
            }
            else
            {
                value ^= -1;
                value++;
                value *= -1;
                result = (double)value / factor;
            }
            return result;
        }

        #region Helper
        /// <summary>
        /// Builds a zeroed frame with 0x7E at both ends and the address, command and length filled
        /// in. Data bytes and the checksum are left for the caller and SetChecksum. Below 6 bytes
        /// the setters return false and leave the header zero.
        /// </summary>
        private byte[] CreateFrame(int size, byte address, byte command, DirectionE direction)
        {
            byte[] frame = new byte[size];
            for (int i = 0; i < frame.Length; i++)
            {
                frame[i] = 0x00;
            }
            var start = 0;
            var end = size - 1;

            frame[start] = _startStop;
            SetAddress(ref frame, address);
            SetCommand(ref frame, command);
            SetLength(ref frame, direction);
            frame[end] = _startStop;

            return frame;
        }

        private bool SetAddress(ref byte[] frame, byte address)
        {
            if(frame.Length < 6)
            {
                return false;
            }

            frame[_addressPos] = address;
            return true;
        }

        private bool SetCommand(ref byte[] frame, byte command)
        {
            if (frame.Length < 6)
            {
                return false;
            }

            frame[_commandPos] = command;
            return true;
        }

        private bool SetLength(ref byte[] frame, DirectionE direction)
        {
            if (frame.Length < 6)
            {
                return false;
            }

            var position = direction == DirectionE.MOSI ? _mosiLengthPos : _misoLengthPos;
            // The length counts data bytes only: a MOSI frame has 6 fixed bytes, and a MISO reply
            // has 7 because of its status byte.
            var value = direction == DirectionE.MOSI ? (byte)(frame.Length - 6) : (byte)(frame.Length - 7);
            frame[position] = value;
            return true;
        }

        /// <summary>
        /// Sums bytes from index 1 through length - 3, keeps the low 8 bits and stores their
        /// inverse just before the stop byte. For 7E 00 36 01 03 cs 7E the sum is 0x3A, so the
        /// checksum is 0xC5.
        /// </summary>
        private bool SetChecksum(ref byte[] frame)
        {
            if (frame.Length < 6)
            {
                return false;
            }

            // This must run before Escape, because it works on raw positions. Escape then handles
            // a checksum that is itself a special byte.
            var end = frame.Length - 3;
            var checksumPos = frame.Length - 2;
            var checksum = 0;

            for (int i = 1; i <= end; i++)
            {
                checksum += frame[i];
            }

            unchecked
            {
               frame[checksumPos] = (byte)(~(byte)(checksum & 0x00FF));
            }


            return true;
        }

        /// <summary>
        /// Each inner byte equal to 0x7E, 0x7D, 0x11 or 0x13 becomes 0x7D followed by that byte XOR
        /// 0x20, so 0x7E turns into 7D 5E. The array is replaced through ref only when more than
        /// two such bytes exist, since the two delimiters always count for two.
        /// </summary>
        private bool Escape(ref byte[] frame)
        {
            if (frame.Count(b => b == _startStop || b == _escape || b == _xon || b == _xoff) > 2)
            {
                var frameList = new List<byte>();

                for (int i = 0; i < frame.Count(); i++)
                {
                    var b = frame[i];
                    if (i != 0 && i != frame.Count() - 1)
                    {
                        if (b == _startStop || b == _escape || b == _xon || b == _xoff)
                        {
                            frameList.Add(_escape);
                            b ^= 0x20;
                        }
                    }
                   
                    frameList.Add(b);
                }

                frame = frameList.ToArray();
            }
            return true;
        }

        /// <summary>
        /// Each 0x7D is dropped and the byte after it is XORed with 0x20, so 7D 5E becomes 0x7E
        /// again. With no 0x7D present the array is kept as is.
        /// </summary>
        private bool Unescape(ref byte[] frame)
        {
            if (frame.Count(b => b == _escape) > 0)
            {
                var frameList = new List<byte>();

                for (int i = 0; i < frame.Count(); i++)
                {
                    var b = frame[i];
                    if (b == _escape)
                    {
                        i++;
                        b = frame[i];
                        b ^= 0x20;
                    }
                    frameList.Add(b);
                }

                frame = frameList.ToArray();
            }
            return true;      
        }
        #endregion
        #region Validation Tool

        /// <summary>
        /// Escapes a frame whose four inner bytes are all special and checks the 10-byte result
        /// byte by byte. It then unescapes that result and checks that the original six bytes come
        /// back, returning true only if both checks pass.
        /// </summary>
        public static bool DoTestCase()
        {
            var ret = false;
            var storage = new SensirionEKP5SDPxCommands();
            var frame = new byte[6];
            frame[0] = 0x7E;
            frame[1] = 0x7E;
            frame[2] = 0x7D;
            frame[3] = 0x11;
            frame[4] = 0x13;
            frame[5] = 0x7E;

            storage.Escape(ref frame);
            if(frame[0] == 0x7E &&
               frame[1] == 0x7D && frame[2] == (0x7E ^ 0x20) &&
               frame[3] == 0x7D && frame[4] == (0x7D ^ 0x20) &&
               frame[5] == 0x7D && frame[6] == (0x11 ^ 0x20) &&
               frame[7] == 0x7D && frame[8] == (0x13 ^ 0x20) &&
               frame[9] == 0x7E)
            {
                storage.Unescape(ref frame);
                if(frame[0] == 0x7E &&
                    frame[1] == 0x7E &&
                    frame[2] == 0x7D &&
                    frame[3] == 0x11 &&
                    frame[4] == 0x13 &&
                    frame[5] == 0x7E)
                {
                    ret = true;
                }
            }

            return ret;
        }

        #endregion

    }
}
