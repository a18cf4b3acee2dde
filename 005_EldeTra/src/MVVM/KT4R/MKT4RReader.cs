/*
 * Drives a temperature controller over a serial port with Modbus ASCII frames: a colon,
 * hex-encoded bytes for address 01, the function and the register, then a two-digit LRC. Each
 * DoAdditionalWork poll reads the set point from register 0x0001 and the temperature from register
 * 0x0080 into data channels, then signals completion. A new set point reaches the device through
 * ExecuteCommand, which writes register 0x0001 with function 0x06 and is called from the SetPoint
 * wrapper, the profiler callback and the instrument view model. TemperatureSetPt is a local cache
 * that uses double.MinValue as an unset marker and is reconciled with the device during polling.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using EldeTra.settings;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;

namespace EldeTra.MVVM.KT4R
{
    public class MKT4RReader : MBasicInstrumentReaderWithProfiler
    {
        /// <summary>
        /// Registers one remote set point, keyed by the TemperatureSetLocal name, in the reader's
        /// SetPoints collection.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add(InstrumentKT4RKey.TemperatureSetLocal.ToString(), new SetPoint(InstrumentKT4RKey.TemperatureSetLocal.ToString(), this));
        }

        /// <summary>
        /// Cached set point; double.MinValue marks it as not yet known.
        /// </summary>
        private double _temperatureSetPt;

        public double TemperatureSetPt
        {
            get
            {
                // On the first read after Initialize, the MinValue marker is replaced with the
                // TemperatureSetLocal channel's SI value; later reads return the cache.
                if (_temperatureSetPt.CompareTo(double.MinValue) == 0)
                {
                    _temperatureSetPt = _data.GetValueInUnitSI(InstrumentKT4RKey.TemperatureSetLocal.ToString());
                }
                return _temperatureSetPt;
            }
            set
            {
                _temperatureSetPt = value;
            }
        }


        /// <summary>
        /// Adapts the reader's set point to the ISetPt interface. Only the key
        /// "TemperatureSetLocal" is handled, which matches the enum name that RegisterSetPoints
        /// uses.
        /// </summary>
        public class SetPoint : AbstractSetPoint
        {
            private MKT4RReader _reader;

            public SetPoint(string key, MKT4RReader reader) : base(key)
            {
                _reader = reader;
            }

            public override double Get()
            {
                // -999.999 is returned for any other key.
                double temperature = -999.999;
                if (Key == "TemperatureSetLocal")
                {
                    temperature = _reader.TemperatureSetPt;
                }
                return temperature;
            }

            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            public override bool Set(double value, ref string error)
            {
                bool ret = true;

                // The value is stored in the cache before sending, because ExecuteCommand takes
                // the set point from TemperatureSetPt. Any other key returns false and sends
                // nothing.
                if (Key == "TemperatureSetLocal")
                {                    
                    _reader.TemperatureSetPt = value;
                    _reader.ExecuteCommand(KT4RCommands.SetTemperature);                    
                }
                else
                {
                    ret = false;
                }
                return ret;
            }
        }



        public MKT4RReader() : base(false)
        {            
            Initialize();
        }

        public static MKT4RReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MKT4RReader reader = new MKT4RReader(iosp, data, debugMode);
            if (reader.State == MBasicInstrumentReader.StateE.Undefined)
            {
                reader.State = MBasicInstrumentReader.StateE.Ready;
            }

            if (reader.State != MBasicInstrumentReader.StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        private MKT4RReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode = false)
            : base(iosp, data, debugMode, false, false, false)
        {
            // The view model is created first so the control panel can reuse its set-temperature
            // command and reach the reader for the profiler.
            VmKT4RInstrument vmKT4RInstrument = new VmKT4RInstrument(this);

            //Create UC
            UC = new InstrumentView(this);
            VmKT4RAddContentControlPanel vmAddContent = new VmKT4RAddContentControlPanel(vmKT4RInstrument);
            UC.AddContent(InstrumentView.ContentSection.Section3, new VKT4RAddContentControlPanel(vmAddContent));
            AddMiniTerm();

            Initialize();
        }

        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private void Initialize()
        {
            // The port is closed and reopened so the even parity and 7 data bits apply. Initialize
            // then resets the set-point cache to its marker, adds three Celsius channels and
            // pauses 500 ms.
            this.SerialPort.Close("MKT4RReader");
            this.SerialPort.Parity = Parity.Even;
            this.SerialPort.DataBits = 7;            
            this.SerialPort.Open("MKT4RReader");
            TemperatureSetPt = double.MinValue;
            _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKT4RKey.Temperature.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKT4RKey.TemperatureSetRead.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            // Only this channel is typed SetPointWithRemoteAccess; the other two hold values read
            // from the device.
            _data.Channels.Add(new MBasicInstrumentChannel(InstrumentKT4RKey.TemperatureSetLocal.ToString(), new OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, MBasicInstrumentChannel.TypeE.SetPointWithRemoteAccess));
            Thread.Sleep(500);
        }


        /// <summary>
        /// Sums the bytes modulo 256 and returns the two's complement: for 0x01, 0x03 the sum is
        /// 0x04, XOR 0xFF gives 0xFB, and adding one gives 0xFC.
        /// </summary>
        private byte ComputeCRC(byte[] bytes, int startPos, int length)
        {
            byte sum = 0;
            for (int i = startPos; i < startPos + length; i++)
            {
                sum = (byte)(bytes[i] + sum);
            }
            sum = (byte)((sum ^ 0xFF) & 0xFF);
            sum = (byte)(sum + 1);
            return sum;
        }

        /// <summary>
        /// Formats crc as decimal text and returns the character codes of its first two digits; 252
        /// gives the codes of '2' and '5'.
        /// </summary>
        private byte[] HexToAscii(byte crc)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            byte[] byteArray = asciiEncoding.GetBytes(crc.ToString());
            string asciiString = asciiEncoding.GetString(byteArray);
            return new byte[] { Convert.ToByte(asciiString[0]), Convert.ToByte(asciiString[1]) };
        }


        /// <summary>
        /// Calculates the LRC
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        public static string calculateLRC(string text)
        {
            // XORs the ASCII bytes and returns the result as decimal text; for "AB", 0x41 ^ 0x42 =
            // 3, returned as "3".
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
            byte lrc = calculateLRC(bytes);
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            bytes = asciiEncoding.GetBytes(lrc.ToString());
            return asciiEncoding.GetString(bytes);
        }

        /// <summary>
        /// Calculates the LRC
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static byte calculateLRC(byte[] bytes)
        {
            // XOR of all bytes; an empty array gives 0.
            byte LRC = 0;
            for (int i = 0; i < bytes.Length; i++)
            {
                LRC ^= bytes[i];
            }
            return LRC;
        }



        /// <summary>
        /// https://rosettacode.org/wiki/LRC_(longitudinal_redundancy_check)
        /// https://www.lookrs232.com/rs485/calc.htm#calc
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="capitalLetters"></param>
        /// <returns></returns>
        public static string CalculateLRC8BitAsString(List<byte> bytes, int startPos, int numOfBytes, bool capitalLetters = true)
        {
            // Formats the two's-complement sum as exactly two hex digits, so a result of 0x0A
            // becomes "0A" or "0a".
            byte bLrc = MKT4RReader.CalculateLRC8Bit(bytes, startPos, numOfBytes);
            if (!capitalLetters)
            {
                return bLrc.ToString("x2");
            }
            else
            {
                return bLrc.ToString("X2");
            }
        }

        public static byte CalculateLRC8Bit(List<byte> bytes, int startPos, int numOfBytes)
        {
            // Throws when the range runs past the end of the list. Sums in an int and keeps the
            // low byte of its negation: for the bytes of ":010300010001" (01 03 00 01 00 01) the
            // sum is 6 and (~6 + 1) & 0xff = 0xFA, so the frame is sent as ":010300010001FA".
            if ((startPos + numOfBytes) > bytes.Count)
            {
                throw new System.Exception("CalculateLRC: startPos + numOfBytes > bytes.Count");
            }
            int bSum = 0;
            for (int i = startPos; (i - startPos) < numOfBytes; i++)
            {
                bSum += bytes[i];
            }
            return (byte)((~bSum + 1) & 0xff);
        }


        /// <summary>
        /// Table-driven CRC-16 with the reflected polynomial 0xA001 and a default start value of
        /// 0xFFFF, the Modbus RTU CRC; results are byte-swapped by default.
        /// </summary>
        public static class Crc16
        {
            const ushort polynomial = 0xA001;
            static readonly ushort[] table = new ushort[256];

            public static string ComputeChecksumAsString(List<byte> bytes)
            {
                // Lowercase hex of the swapped CRC, where "x2" gives at least two digits.
                return ComputeChecksum(bytes.ToArray(), false, true).ToString("x2");
            }

            public static byte[] ComputeChecksumAsBytes(List<byte> bytes)
            {
                ushort crc = ComputeChecksum(bytes.ToArray(), false, true);
                // After the default swap, the first byte returned is the CRC's low byte, which is
                // the order Modbus RTU transmits.
                return new byte[] { (byte)((crc & 0xff00) >> 8), (byte)(crc & 0xff) };
            }

            public static ushort ComputeChecksum(List<byte> bytes)
            {
                return ComputeChecksum(bytes.ToArray(), false, true);
            }


            public static ushort ComputeChecksum(byte[] bytes, bool useZeroAsInitValue = false, bool swapCrcBytes = true)
            {
                ushort crc = useZeroAsInitValue ? (ushort)0x00 : (ushort)0xffff;
                for (int i = 0; i < bytes.Length; ++i)
                {                    
                    // Each byte is XORed into the low byte of the running CRC to select a table
                    // entry, which is XORed with the CRC shifted right by eight.
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ table[index]);
                }
                if (swapCrcBytes)
                {
                    crc = swapBytes(crc);
                }
                return crc;
            }

            private static byte swapNibbles(byte x)
            {
                return (byte)((byte)((x & 0xf) << 4) | (byte)((x & 0xf0) >> 4));
            }

            private static ushort swapBytes(ushort x)
            {
                return (ushort)((ushort)((x & 0xff) << 8) | (ushort)((x & 0xff00) >> 8));
            }

            static Crc16()
            {
                ushort value;
                ushort temp;
                // Each entry is the CRC register after eight reflected shifts of the index byte,
                // with 0xA001 XORed in whenever the bit shifted out is 1.
                for (ushort i = 0; i < table.Length; ++i)
                {
                    value = 0;
                    temp = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        if (((value ^ temp) & 0x0001) != 0)
                        {
                            value = (ushort)((value >> 1) ^ polynomial);
                        }
                        else
                        {
                            value >>= 1;
                        }
                        temp >>= 1;
                    }
                    table[i] = value;
                }
            }
        }


        public static byte[] HexStringToByteArray(string hexString, int startPos, int numOfChars)
        {
            // Rejects ranges past the end of the string and odd character counts, then parses each
            // pair of characters as one hex byte; ":010300010001" from position 1 with 12
            // characters gives 01 03 00 01 00 01.
            if ((startPos + numOfChars) > hexString.Length)
            {
                throw new System.Exception("HexStringToByteArray: startPos + 2 * numOfCharPairs > hexString.Length");
            }

            if (numOfChars % 2 > 0)
            {
                throw new System.Exception("HexStringToByteArray: numOfChars % 2 > 0");
            }

            byte[] ret = new byte[numOfChars / 2];
            for (int i = startPos; (i - startPos) < numOfChars; i += 2)
            {
                ret[(i - startPos) / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }
            return ret;
        }

        protected override void DoAdditionalWork()
        {
            // The port stays locked across both register reads and is released before the
            // completion calls at the end.
            this.SerialPort.Lock("KT4R-DoAdditionalWork");

            // Read holding registers (Modbus command 0x03)
            int temperatureSet = -999;

            string testStr = ":010300010001";
            // The LRC covers the six bytes after the colon; testStr.Count() - 1 leaves the colon
            // out.
            string testCRC = CalculateLRC8BitAsString(HexStringToByteArray(testStr, 1, testStr.Count() - 1).ToList(), 0, 6);
            testStr = testStr + testCRC;
            // Read: Set-point temperature (register 0x0001)
            string resultString = this.SerialPort.WriteAndRead(testStr, "\r\n", "\r\n", 1, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            // A valid reply is exactly 15 characters; characters 7–10 hold the register value as
            // four hex digits, in 16-bit two's complement. Any other length keeps -999.
            if ((resultString != null) && (resultString.Length == 15))
            {
                // The four hex digits are parsed as an int and cast to short, so "00FA" gives 250,
                // and "FF38" gives 65336, which becomes -200.
                temperatureSet = (short)Int32.Parse(Convert.ToChar(resultString[7]).ToString() + Convert.ToChar(resultString[8]).ToString() + Convert.ToChar(resultString[9]).ToString() + Convert.ToChar(resultString[10]).ToString(), NumberStyles.AllowHexSpecifier);
            }

            // -999 is stored when the reply was missing or had the wrong length.
            _data.SetValueInUnitMachine(InstrumentKT4RKey.TemperatureSetRead.ToString(), temperatureSet);
            // The device's set point is copied into the cache only while the cache holds a value
            // below -900, such as -999 from an earlier failed read; otherwise the locally chosen
            // set point is kept.
            if (TemperatureSetPt < -900)
                TemperatureSetPt = temperatureSet;
            _data.SetValueInUnitMachine(InstrumentFCRKey.TemperatureSetLocal.ToString(), TemperatureSetPt);

            // Read: temperature (register 0x0080)
            string testStrT = ":010300800001";
            int temperature = -999;

            testCRC = CalculateLRC8BitAsString(HexStringToByteArray(testStrT, 1, testStrT.Count() - 1).ToList(), 0, 6);
            testStrT = testStrT + testCRC;

            resultString = this.SerialPort.WriteAndRead(testStrT, "\r\n", "\r\n", 1, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            if ((resultString != null) && (resultString.Length == 15))
            {
                temperature = (short)Int32.Parse(Convert.ToChar(resultString[7]).ToString() + Convert.ToChar(resultString[8]).ToString() + Convert.ToChar(resultString[9]).ToString() + Convert.ToChar(resultString[10]).ToString(), NumberStyles.AllowHexSpecifier);
            }

            _data.SetValueInUnitMachine(InstrumentKT4RKey.Temperature.ToString(), temperature);

            this.SerialPort.Unlock("KT4R-DoAdditionalWork");

            // DataSetComplete closes this data set before OnDataUpdateComplete runs.
            _data.DataSetComplete();
            OnDataUpdateComplete();
        }

        /// <summary>
        /// Single command; ExecuteCommand acts only on SetTemperature.
        /// </summary>
        public enum KT4RCommands { SetTemperature }

        public void ExecuteCommand(KT4RCommands command)
        {
            string resultString = string.Empty;

            if (command == KT4RCommands.SetTemperature)
            {
                this.SerialPort.Lock("KT4R-ExecuteCommand");

                // The device takes whole degrees; for example, 25.6 is rounded to 26 and sent as
                // "001A"; negative values in 16-bit two's complement, e.g. -5 as "FFFB".
                TemperatureSetPt = Math.Round(TemperatureSetPt, 0);
                // Casting through int to ushort keeps the 16-bit two's-complement bits, which "X4"
                // writes as four uppercase hex digits.
                string asHex = ((ushort)(int)TemperatureSetPt).ToString("X4");
                string text = ":01060001"+asHex;
                // 999 is only a placeholder and is never stored, because the channels are written
                // only from a valid echo.
                int temperatureSet = 999;

                string testCRC = CalculateLRC8BitAsString(HexStringToByteArray(text, 1, text.Count() - 1).ToList(), 0, 6);
                text = text + testCRC;

                resultString = this.SerialPort.WriteAndRead(text, "\r\n", "\r\n", 3, 200, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                // The write echo is 17 characters long and carries the written value at positions
                // 9 to 12, after the address, function and register.
                if ((resultString != null) && (resultString.Length == 17))
                {
                    // uint.Parse followed by a short cast turns "FFFB" into -5; both the read and
                    // the local set-point channels take the echoed value.
                    temperatureSet = (short)uint.Parse(Convert.ToChar(resultString[9]).ToString() + Convert.ToChar(resultString[10]).ToString() + Convert.ToChar(resultString[11]).ToString() + Convert.ToChar(resultString[12]).ToString(), NumberStyles.AllowHexSpecifier);
                    _data.SetValueInUnitMachine(InstrumentKT4RKey.TemperatureSetRead.ToString(), temperatureSet);
                    _data.SetValueInUnitMachine(InstrumentKT4RKey.TemperatureSetLocal.ToString(), temperatureSet);                    
                }
                // ForceRead is set after every attempt, whether or not the echo was valid.
                ForceRead = true;
                this.SerialPort.Unlock("KT4R-ExecuteCommand");
            }

        }

        protected override void Profiler_RegisterProperties()
        {
            // Adds a Temperature property for profiler steps, with "0.0" as its default.
            TemplateRecord.AddProperty(new PropertyWithLanguage<PropertyKeysE>(PropertyKeysE.Temperature, ConfigLanguage.GetGeneratorControlText("TemperatureSetPoint"),
                "0.0", "AddParameter3"));
        }

        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Each profiler step stores its temperature, sends it to the device and polls at once,
            // so the channels show the result before true is returned.
            TemperatureSetPt = setPoint.GetDouble(PropertyKeysE.Temperature);
            ExecuteCommand(KT4RCommands.SetTemperature);
            DoAdditionalWork();
            return true;
        }
    }
}
