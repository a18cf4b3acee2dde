/*
 * Discovers devices on a Modbus serial bus and polls each one for seven floating-point readings.
 * The constructor reconfigures the port, runs ScanDevices once to fill _sensors with
 * address-to-serial pairs, and registers seven channels per device found. DoAdditionalWork later
 * walks the same dictionary and calls ReadData, which writes into those channels. Channel keys are
 * built by GetFullKey in both places, so the names created at construction and the names written
 * at read time stay identical. Scanning runs only in the constructor, so the device list is fixed
 * once the object exists.
 */
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Settings;
using Gecko.Lib;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;

namespace EldeTra.MVVM.GDHT20
{
    class MGDHT20Reader : MBasicInstrumentReader
    {
        /// <summary>
        /// Builds the reader and promotes an Undefined state to Ready; any other state left by
        /// construction makes the method return null, so callers must handle a null result.
        /// </summary>
        public static MGDHT20Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MGDHT20Reader retVal = new MGDHT20Reader(iosp, data, debugMode);
            if (retVal.State == StateE.Undefined)
                retVal.State = StateE.Ready;

            if (retVal.State != StateE.Ready)
                return null;
            else
                return retVal;
        }
        /// <summary>
        /// Maps a bus address to the serial-number text read during the scan; filled only by
        /// ScanDevices and iterated in the same order for channel creation and polling.
        /// </summary>
        readonly Dictionary<byte, string> _sensors = new Dictionary<byte, string>();
        MGDHT20Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) 
            : base(data, iosp, debugMode, false, false)
        {
            // The port is closed before the line settings change and reopened afterwards, so this
            // reader runs at 19200 baud, 8 data bits, no parity and one stop bit whatever the port
            // was set to before.
            SerialPort.Close("MGDHT20Reader");
            SerialPort.BaudRate = 19200;
            SerialPort.DataBits = 8;
            SerialPort.StopBits = StopBits.One;
            SerialPort.Parity = Parity.None;
            SerialPort.Open("MGDHT20Reader", true);

            // The scan must run before the loop below, because channels are created only for
            // addresses that answered; with no replying device no channel is added.
            ScanDevices();

            foreach (var sensor in _sensors)
            {
                // Each device gets seven channels; for a serial of "AB12" the first key is
                // "SN_AB12_Pressure". The four FP_ channels are declared as temperatures in
                // degrees Celsius.
                string key = GetFullKey(sensor.Value, "Pressure");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInHectoPascal, Physics.UnitE.PressureInHectoPascal, false, "",1));
                key = GetFullKey(sensor.Value , "Temperature");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "",1));
                key = GetFullKey(sensor.Value , "GasDensity");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Density, Physics.UnitE.DensityInKilogramsPerCubicMeter, Physics.UnitE.DensityInKilogramsPerCubicMeter, false, "",1));
                key = GetFullKey(sensor.Value, "FP_Atm_SF6");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1));
                key = GetFullKey(sensor.Value , "FP_Tank_SF6");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1));
                key = GetFullKey(sensor.Value, "FP_Atm_N2");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1));
                key = GetFullKey(sensor.Value , "FP_Tank_N2");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1));

            }
        }

        /// <summary>
        /// Shared key format for channel creation and ReadData; changing it in one place only would
        /// make SetValueInUnitSI target names that do not exist.
        /// </summary>
        private string GetFullKey(string serial, string key)
        {
            return "SN_" + serial + "_" + key;
        }

        /// <summary>
        /// Polls every scanned device in turn; an exception from one device ends the whole pass, so
        /// later devices in the dictionary are skipped until the next call.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                foreach (var sensor in _sensors)
                {
                    ReadData(sensor.Key, sensor.Value);
                    
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("error");
            }
        }



        /// <summary>
        /// Probes addresses 1 to 100 plus 247 with a Modbus function 0x03 request for 4 holding
        /// registers starting at register 106; with the 40 ms pause per probe, the 101 probes take
        /// at least about 4 seconds.
        /// </summary>
        void ScanDevices()
        {
            int min = 1;
            byte max = 247;
            var timeout = SerialPort.ReadTimeout;
            // The read timeout is changed only for the scan and put back at the end, so ReadData
            // uses the port's normal timeout.
            SerialPort.ReadTimeout = 0;

            for (byte i = (byte)min; i <= max; i++)
            {
                if (i <= 100 || i == 247)
                {
                    CRC16Modbus crcCalc = new CRC16Modbus();
                    byte[] sendBytes = new byte[8];
                    Int64 parameter = Convert.ToInt64(106);
                    // The start register is split into high byte 106 / 256 = 0 and low byte 106 %
                    // 256 = 106, the big-endian address field of the request.
                    long i1 = parameter / 256;
                    long i2 = parameter % 256;
                    byte nrRegs = Convert.ToByte(04);

                    sendBytes[0] = i;
                    sendBytes[1] = 0x03;
                    sendBytes[2] = (byte)i1;
                    sendBytes[3] = (byte)i2;
                    sendBytes[4] = 0x00;
                    sendBytes[5] = nrRegs;

                    // CRC over the six header bytes; the two CRC bytes are stored as crc[1] then
                    // crc[0], the same order ReadData uses when checking replies.
                    var crc = BitConverter.GetBytes(crcCalc.CalculateCrc16Modbus(sendBytes, 6));

                    sendBytes[6] = crc[1];
                    sendBytes[7] = crc[0];

                    // Clearing both buffers keeps leftover bytes from a previous probe from being
                    // taken as this address's reply.
                    SerialPort.DiscardBuffer(true, true);
                    SerialPort.Write(sendBytes, 0, sendBytes.Length);

                    System.Threading.Thread.Sleep(40);

                    try
                    {

                        byte[] recvBytes = new byte[12];

                        // A reply is accepted only when all 12 bytes arrive and byte 0 echoes the
                        // probed address; bytes 3 to 10 are then decoded as eight characters of
                        // serial text with the system default encoding.
                        if (SerialPort.ReadByte(recvBytes, 0, 12) == 12 && recvBytes[0] == i)
                        {
                            string serialNr = Encoding.Default.GetString(recvBytes, 3, 8);
                            _sensors.Add(i, serialNr);
                        }
                        else
                            Logger.Error("GDHT20: Scan error. Could not parse serial number (read timeout to short?)");

                        SerialPort.DiscardBuffer(true, true);

                    }
                    catch (Exception ex)
                    {
                        SerialPort.DiscardBuffer(true, true);
                    }
                }
            }

            SerialPort.ReadTimeout = timeout;
        }

        /// <summary>
        /// Reads 54 input registers (function 0x04) from register 0, which is 108 data bytes, so a
        /// full reply is 3 header bytes + 108 + 2 CRC bytes = 113 bytes.
        /// </summary>
        void ReadData(byte deviceAddress, string serial)
        {
            CRC16Modbus crcCalc = new CRC16Modbus();

            byte[] sendBytes = new byte[8];


            Int64 parameter = Convert.ToInt64(0);
            long i1 = parameter / 256;
            long i2 = parameter % 256;
            byte nrRegs = Convert.ToByte(54);


            sendBytes[0] = deviceAddress;
            sendBytes[1] = 0x04;
            sendBytes[2] = (byte)i1;
            sendBytes[3] = (byte)i2;
            sendBytes[4] = 0x00;
            sendBytes[5] = nrRegs;

            var crc = BitConverter.GetBytes(crcCalc.CalculateCrc16Modbus(sendBytes, 6));

            sendBytes[6] = crc[1];
            sendBytes[7] = crc[0];

            SerialPort.DiscardBuffer(true, true);
            SerialPort.Write(sendBytes, 0, sendBytes.Length);

            System.Threading.Thread.Sleep(5);

            byte[] recvBytes = new byte[113];

            // Any failed byte read ends the call without setting values, so a partial reply never
            // reaches the channels.
            for (int i = 0; i < 113; i++)
            {
                try
                {
                    int byteRead = SerialPort.ReadByte();
                    recvBytes[i] = (byte)byteRead;
                }
                catch (Exception ex)
                {
                    return;
                }
            }

            // The reply is used only if address, function code, byte count 108 and the CRC over
            // its first 111 bytes all match.
            var recvCrc = BitConverter.GetBytes(crcCalc.CalculateCrc16Modbus(recvBytes, 111));
            if (recvBytes[0] != deviceAddress || recvBytes[1] != 0x04 || recvBytes[2] != 108
                || recvBytes[111] != recvCrc[1] || recvBytes[112] != recvCrc[0])
                return;

            // Each float spans two registers at byte offset 3 + 2 × register, and the code treats
            // the second register as the high word, so bytes 5-6 go before 3-4 to form a
            // big-endian single; temperature at bytes 27-30 is registers 12 and 13.
            byte[] epressure = new byte[] { recvBytes[5], recvBytes[6], recvBytes[3], recvBytes[4] };
            byte[] etemperature = new byte[] { recvBytes[29], recvBytes[30], recvBytes[27], recvBytes[28] };
            byte[] gasdensity = new byte[] { recvBytes[41], recvBytes[42], recvBytes[39], recvBytes[40] };
            byte[] FP_Atm_SF6 = new byte[] { recvBytes[53], recvBytes[54], recvBytes[51], recvBytes[52] };
            byte[] FP_Tank_SF6 = new byte[] { recvBytes[61], recvBytes[62], recvBytes[59], recvBytes[60] };
            byte[] FP_Atm_N2 = new byte[] { recvBytes[69], recvBytes[70], recvBytes[67], recvBytes[68] };
            byte[] FP_Tank_N2 = new byte[] { recvBytes[77], recvBytes[78], recvBytes[75], recvBytes[76] };

            // The assembled arrays are big-endian while BitConverter reads in host order, so they
            // are reversed on little-endian hosts.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(epressure);
                Array.Reverse(etemperature);
                Array.Reverse(gasdensity);
                Array.Reverse(FP_Atm_SF6);
                Array.Reverse(FP_Tank_SF6);
                Array.Reverse(FP_Atm_N2);
                Array.Reverse(FP_Tank_N2);
            }

            float pressure = BitConverter.ToSingle(epressure, 0);
            float temperature = BitConverter.ToSingle(etemperature, 0);
            float p_gasdensity = BitConverter.ToSingle(gasdensity, 0);
            float p_FP_Atm_SF6 = BitConverter.ToSingle(FP_Atm_SF6, 0);
            float p_FP_Tank_SF6 = BitConverter.ToSingle(FP_Tank_SF6, 0);
            float p_FP_Atm_N2 = BitConverter.ToSingle(FP_Atm_N2, 0);
            float p_FP_Tank_N2 = BitConverter.ToSingle(FP_Tank_N2, 0);
            _data.SetValueInUnitSI(GetFullKey(serial, "Pressure"), pressure);
            _data.SetValueInUnitSI(GetFullKey(serial, "Temperature"), temperature);
            _data.SetValueInUnitSI(GetFullKey(serial, "GasDensity"), p_gasdensity);
            _data.SetValueInUnitSI(GetFullKey(serial, "FP_Atm_SF6"), p_FP_Atm_SF6);
            _data.SetValueInUnitSI(GetFullKey(serial, "FP_Tank_SF6"), p_FP_Tank_SF6);
            _data.SetValueInUnitSI(GetFullKey(serial, "FP_Atm_N2"), p_FP_Atm_N2);
            _data.SetValueInUnitSI(GetFullKey(serial, "FP_Tank_N2"), p_FP_Tank_N2);
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
