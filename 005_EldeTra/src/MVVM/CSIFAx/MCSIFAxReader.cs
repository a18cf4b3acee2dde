/*
 * Polls a humidity sensor over a serial port with Modbus read requests (function 0x03) and
 * publishes temperature, relative humidity and dew point as three measured channels. The
 * constructor reconfigures the port to 19200 baud, 8 data bits, even parity and one stop bit. It
 * then reads the device serial number into the communication object and adds the three channels.
 * Each DoAdditionalWork call runs one ReadData poll, which decodes big-endian floats from the
 * reply and writes them by channel name, so those names must stay equal to the ones added in the
 * constructor. CreateObject returns null unless the reader ends up Ready.
 */
using EldeTra.DataView;
using EldeTra.lib;
using System;
using System.IO.Ports;
using System.Threading;

namespace EldeTra.MVVM.CSIFAx
{
    using NLog;
    using static EldeTra.MVVM.Basic.MBasicInstrumentChannel;
    using static EldeTra.MVVM.Basic.MBasicInstrumentData;
    using static EldeTra.MVVM.Basic.MBasicInstrumentReader;

    internal class MCSIFAxReader : Basic.MBasicInstrumentReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// An Undefined state after construction counts as success and is promoted to Ready; any
        /// other state that is not Ready makes the factory return null instead of the reader.
        /// </summary>
        public static new MCSIFAxReader CreateObject(ConcreteCommunication iosp, Basic.MBasicInstrumentData data, bool debugMode)
        {
            MCSIFAxReader r = new(iosp, data, debugMode);
            if (r.State == Basic.MBasicInstrumentReader.StateE.Undefined)
                r.State = Basic.MBasicInstrumentReader.StateE.Ready;
            if (r.State != Basic.MBasicInstrumentReader.StateE.Ready)
                return null;
            return r;
        }

        private MCSIFAxReader(ConcreteCommunication iosp, Basic.MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // The port is closed before its settings change and is reopened afterwards, so the
            // serial read below already runs at 19200 8E1.
            SerialPort.Close("MCSIFAxReader");
            SerialPort.BaudRate = 19200;
            SerialPort.DataBits = 8;
            SerialPort.StopBits = StopBits.One;
            SerialPort.Parity = Parity.Even;
            SerialPort.Open("MCSIFAxReader", true);
            // Device address 1 is fixed here; if the reply cannot be read in full, ReadSerial
            // yields 0 and the stored serial becomes "0".
            uint serial = ReadSerial(1);
            iosp.Serial = serial.ToString();
            string name = "Temperature";
            // These channel names are the keys ReadData passes to SetValueInUnitSI, so renaming
            // one here without the other breaks that update.
            data.Channels.Add(new Basic.MBasicInstrumentChannel(name, new Basic.OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, false, "", channelType: TypeE.MeasuredValue));
            name = "RelHumidity";
            data.Channels.Add(new Basic.MBasicInstrumentChannel(name, new Basic.OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Dimensionless, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent, DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent, false, "", channelType: TypeE.MeasuredValue));
            name = "DP";
            data.Channels.Add(new Basic.MBasicInstrumentChannel(name, new Basic.OwnerInfo(this), DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius, false, "", channelType: TypeE.MeasuredValue));
        }

        /// <summary>
        /// Any exception from the poll is caught and printed and is not passed to the caller, so a
        /// failed read leaves the previous channel values in place.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                ReadData(1);
            }
            catch (Exception)
            {
                Console.WriteLine("error");
            }
        }
        /// <summary>
        /// Sends an 8-byte request for 11 registers starting at register 0 and reads the 4-byte
        /// serial from the first two registers of the reply.
        /// </summary>
        private uint ReadSerial(byte deviceAddress)
        {
            //create an instance of the class
            CRC16Modbus CRC16M = new();

            byte[] arrayToSend = new byte[8];

            //declare variables and assign decimal values to them
            Int64 iniRegAdd = Convert.ToInt64(0);

            //convert decimal nos to RegHi, RegLo: shifting, bitmask or other ways
            Int64 RegHi = iniRegAdd / 256;
            // Splits the start register into a high and a low byte; for register 0 both are 0.
            Int64 RegLo = iniRegAdd % 256;

            byte noOfRegHi = Convert.ToByte((11));

            //arrange commands
            //Single serial no.
            arrayToSend[0] = deviceAddress;
            arrayToSend[1] = 0x03;
            arrayToSend[2] = (byte)RegHi;
            arrayToSend[3] = (byte)RegLo;
            arrayToSend[4] = 0x00;
            arrayToSend[5] = noOfRegHi;
            // The CRC covers the first six bytes, and its bytes are written as index 1 then index
            // 0 of BitConverter.GetBytes, which on a little-endian host puts the high byte of the
            // returned value first.
            byte[] CRCModbus = BitConverter.GetBytes(CRC16M.CalculateCrc16Modbus(arrayToSend, 6));
            arrayToSend[6] = CRCModbus[1];
            arrayToSend[7] = CRCModbus[0];

            SerialPort.Write(arrayToSend, 0, arrayToSend.Length);
            // Short pause after the write before the reply is read byte by byte.
            Thread.Sleep(5);

            // 27 = address, function and byte count (3) + 11 registers × 2 bytes (22) + CRC (2).
            byte[] arrayToRecv = new byte[27];
            for (int i = 0; i < 27; i++)
            {
                try
                {
                    int p = SerialPort.ReadByte();
                    arrayToRecv[i] = (byte)p;
                }
                catch (Exception)
                {
                    // Any exception while reading, such as too few bytes arriving, ends the call
                    // with 0.
                    return 0;
                }
            }
            {
                //getting data-------------------------------------------
                byte[] serial = new byte[] { arrayToRecv[3], arrayToRecv[4], arrayToRecv[5], arrayToRecv[6] };

                // The reply carries the value big-endian, high register first; reversing the four
                // bytes lets BitConverter read it correctly on a little-endian host.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(serial);
                }

                return BitConverter.ToUInt32(serial, 0);
            }
        }

        /// <summary>
        /// Requests 52 registers starting at register 1000 and writes three floats from the reply
        /// into the channel data.
        /// </summary>
        private void ReadData(byte deviceAddress)
        {
            //create an instance of the class
            CRC16Modbus CRC16M = new();

            byte[] arrayToSend = new byte[8];

            //declare variables and assign decimal values to them
            Int64 iniRegAdd = Convert.ToInt64(1000);

            //convert decimal nos to RegHi, RegLo: shifting, bitmask or other ways
            Int64 RegHi = iniRegAdd / 256;
            // Register 1000 gives RegHi = 1000 / 256 = 3 and RegLo = 1000 % 256 = 232, i.e. bytes
            // 0x03 and 0xE8.
            Int64 RegLo = iniRegAdd % 256;

            byte noOfRegHi = Convert.ToByte((52));

            //arrange commands
            arrayToSend[0] = deviceAddress;
            arrayToSend[1] = 0x03;
            arrayToSend[2] = (byte)RegHi;
            arrayToSend[3] = (byte)RegLo;
            arrayToSend[4] = 0x00;
            arrayToSend[5] = noOfRegHi;
            byte[] CRCModbus = BitConverter.GetBytes(CRC16M.CalculateCrc16Modbus(arrayToSend, 6));
            arrayToSend[6] = CRCModbus[1];
            arrayToSend[7] = CRCModbus[0];

            // Both buffers are cleared first so that bytes left over from an earlier, broken reply
            // cannot shift the 109-byte frame.
            SerialPort.DiscardBuffer(true, true);
            SerialPort.Write(arrayToSend, 0, arrayToSend.Length);
            Thread.Sleep(5);

            // 109 = 3 header bytes + 52 registers × 2 bytes (104) + 2 CRC bytes.
            byte[] arrayToRecv = new byte[109];
            for (int i = 0; i < 109; i++)
            {
                try
                {
                    int p = SerialPort.ReadByte();
                    arrayToRecv[i] = (byte)p;
                }
                catch (Exception)
                {
                    // A failed read returns without touching the channel data.
                    return;
                }
            }
            {
                //getting data-------------------------------------------
                byte[] Temperature = new byte[] { arrayToRecv[3], arrayToRecv[4], arrayToRecv[5], arrayToRecv[6] };
                byte[] RelHumidity = new byte[] { arrayToRecv[11], arrayToRecv[12], arrayToRecv[13], arrayToRecv[14] };
                byte[] DewPoint = new byte[] { arrayToRecv[15], arrayToRecv[16], arrayToRecv[17], arrayToRecv[18] };

                // Same big-endian to host conversion as in ReadSerial, applied to each of the
                // three floats.
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(Temperature);
                    Array.Reverse(RelHumidity);
                    Array.Reverse(DewPoint);
                }
                float Temperature1 = BitConverter.ToSingle(Temperature, 0);
                float RelHumidity1 = BitConverter.ToSingle(RelHumidity, 0);
                float DewPoint1 = BitConverter.ToSingle(DewPoint, 0);

                _data.SetValueInUnitSI("Temperature", Temperature1);
                // Humidity is divided by 100 before storing, e.g. 45.0 from the device becomes
                // 0.45.
                _data.SetValueInUnitSI("RelHumidity", RelHumidity1 / 100f);
                _data.SetValueInUnitSI("DP", DewPoint1);
            }
        }
    }
}
