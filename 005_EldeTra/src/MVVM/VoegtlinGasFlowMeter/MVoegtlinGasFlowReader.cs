/*
 * Finds devices on a Modbus serial bus and polls each one for a flow and a temperature reading.
 * The constructor runs ScanDevices once, keeps address-to-serial pairs in _sensors and adds two
 * channels per device. DoAdditionalWork then calls ReadData for each pair, which decodes two
 * big-endian floats into those channels and copies the flow into static fields of StaticHelper.
 * Serial line settings are not changed here; the port is used as the caller configured it.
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

namespace EldeTra.MVVM.VoegtlinGasFlowMeter
{
    class MVoegtlinGasFlowReader : MBasicInstrumentReader
    {
        #region Creator
        /// <summary>
        /// Returns null unless construction left the state Undefined or Ready; Undefined is
        /// promoted to Ready.
        /// </summary>
        public static MVoegtlinGasFlowReader CreateObject(ConcreteCommunication iosp,
            MBasicInstrumentData data,
            bool debugMode)
        {
            MVoegtlinGasFlowReader retVal = new MVoegtlinGasFlowReader(iosp, data, debugMode);
            if (retVal.State == StateE.Undefined)
                retVal.State = StateE.Ready;

            if (retVal.State != StateE.Ready)
                return null;
            else
                return retVal;
        }
        #endregion

        /// <summary>
        /// Address-to-serial map filled only by the scan; its order drives both channel creation
        /// and polling.
        /// </summary>
        readonly Dictionary<byte, string> _sensors = new Dictionary<byte, string>();

        MVoegtlinGasFlowReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
        {
            ScanDevices();
            foreach(var sensor in _sensors)
            {
                // Two channels per device, keyed for example "SN_66051_Temperature" and
                // "SN_66051_Flow".
                string key = GetFullKey(sensor.Value, "Temperature");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "",1));
                key = GetFullKey(sensor.Value, "Flow");
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Flow, Physics.UnitE.FlowInLitersPerHour, Physics.UnitE.FlowInLitersPerHour, false, "",1));
            }
        }

        private string GetFullKey(string serial, string key)
        {
            return "SN_" + serial + "_" + key;
        }

        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                // An exception from any device ends this pass, so devices later in the dictionary
                // are not read until the next call.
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



        void ScanDevices()
        {
            int min = 1;
            byte max = 247;
            var timeout = SerialPort.ReadTimeout;
            // A 50 ms read timeout applies only during the scan; the previous timeout is restored
            // after the loop.
            SerialPort.ReadTimeout = 50;

            // Probes addresses 1 to 100 and 247, each with a 40 ms pause, asking for 2 holding
            // registers (function 0x03) from register 30.
            for (byte i = (byte)min; i <= max; i++)
            {
                if (i <= 100 || i == 247)
                {
                    CRC16Modbus crcCalc = new CRC16Modbus();
                    byte[] sendBytes = new byte[8];
                    Int64 parameter = Convert.ToInt64(30);
                    long i1 = parameter / 256;
                    long i2 = parameter % 256;
                    byte nrRegs = Convert.ToByte(02);

                    sendBytes[0] = i;
                    sendBytes[1] = 0x03;
                    sendBytes[2] = (byte)i1;
                    sendBytes[3] = (byte)i2;
                    sendBytes[4] = 0x00;
                    sendBytes[5] = nrRegs;

                    var crc = BitConverter.GetBytes(crcCalc.CalculateCrc16Modbus(sendBytes, 6));

                    sendBytes[6] = crc[1];
                    sendBytes[7] = crc[0];

                    SerialPort.DiscardBuffer(true, true);
                    SerialPort.Write(sendBytes, 0, sendBytes.Length);

                    System.Threading.Thread.Sleep(40);

                    try
                    {

                        byte[] recvBytes = new byte[8];

                        // A reply is accepted only when all 8 bytes arrive and byte 0 echoes the
                        // probed address.
                        if (SerialPort.ReadByte(recvBytes, 0, 8) == 8 && recvBytes[0] == i)
                        {
                            // Bytes 3 to 6 form a big-endian 32-bit number shown in decimal, so 00
                            // 01 02 03 gives 66051. The sum is a signed int, so a first byte of
                            // 0x80 or more gives a negative number.
                            string serialNr = ((recvBytes[3] << 24) + (recvBytes[4] << 16) + (recvBytes[5] << 8) + recvBytes[6]).ToString();
                            _sensors.Add(i, serialNr);
                        }
                        else
                            Logger.Error("VoegtlinGasFlowMeter: Scan error. Could not parse serial number (read timeout to short?)");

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
        /// Requests 4 holding registers from register 0 and decodes two floats from the 8 data
        /// bytes.
        /// </summary>
        void ReadData(byte deviceAddress, string serial)
        {
            CRC16Modbus crcCalc = new CRC16Modbus();

            byte[] sendBytes = new byte[8];


            Int64 parameter = Convert.ToInt64(0);
            long i1 = parameter / 256;
            long i2 = parameter % 256;
            byte nrRegs = Convert.ToByte(04);


            sendBytes[0] = deviceAddress;
            sendBytes[1] = 0x03;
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

            byte[] recvBytes = new byte[16];

            // Takes 13 bytes (3 header, 8 data, 2 trailing), and a failed read ends the call with
            // no value set. Only the byte count decides acceptance; header and trailing bytes are
            // not inspected.
            for (int i = 0; i < 13; i++)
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

            // Flow comes from bytes 3-6 and temperature from bytes 7-10, each in big-endian order,
            // so both are reversed on little-endian hosts before BitConverter reads them.
            byte[] fflow = new byte[] { recvBytes[3], recvBytes[4], recvBytes[5], recvBytes[6] };
            byte[] ftemperature = new byte[] { recvBytes[7], recvBytes[8], recvBytes[9], recvBytes[10] };

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fflow);
                Array.Reverse(ftemperature);
            }

            float flow = BitConverter.ToSingle(fflow, 0);
            float temperature = BitConverter.ToSingle(ftemperature, 0);
            // Flow is stored in the channel's machine unit, while temperature is stored as SI.
            _data.SetValueInUnitMachine(GetFullKey(serial, "Flow"), flow);
            _data.SetValueInUnitSI(GetFullKey(serial, "Temperature"), temperature);

            // Every successful read sets the counter to 10 and copies the latest flow into these
            // process-wide static fields.
            Gecko.Lib.StaticHelper.VoegtlinFlowCnt = 10;
            Gecko.Lib.StaticHelper.VoegtlinFlowValue = flow;
        }

        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
