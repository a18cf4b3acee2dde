/*
 * Reads one or more Vaisala HMP9 probes over a binary Modbus-style serial bus, framing each
 * request with a CRC16Modbus checksum. The constructor reopens the port at 19200 baud with two
 * stop bits and scans for probes. It records each probe that answers as an address-to-serial pair,
 * then adds RH, Temperature and DPFP channels keyed by that serial. Each poll walks the recorded
 * probes, sends a register read to each, and converts the reply bytes into three floats that it
 * stores under the same serial-based keys. When a main window exists, it also installs a custom
 * navigation menu whose selections are passed to an empty handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using ScriptNRunLib;

namespace EldeTra.MVVM.VaisalaHMP9
{
    internal class MVaisalaHMP9Reader : EldeTra.MVVM.Basic.MBasicInstrumentReader

    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Returns the reader only if construction ended in state Ready, where Undefined is
        /// promoted to Ready. Any other state gives null to the caller.
        /// </summary>
        public static MVaisalaHMP9Reader CreateObject(ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
        {
            MVaisalaHMP9Reader reader = new MVaisalaHMP9Reader(iosp, data, debugMode);
            if (reader.State == StateE.Undefined)
            {
                reader.State = MBasicInstrumentReader.StateE.Ready;
            }
            if (reader.State != StateE.Ready)
            {
                return null;
            }
            return reader;
        }

        /// <summary>
        /// Maps each bus address that answered the scan to the serial text read from it. Channel
        /// keys and polling both depend on this content.
        /// </summary>
        private Dictionary<byte, string> _sensors = new Dictionary<byte, string>();

        private MVaisalaHMP9Reader(ConcreteCommunication iosp, EldeTra.MVVM.Basic.MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {

            // special setup during start
            SerialPort.Close(this.GetType().Name);
            // The port is closed and reopened with the new settings before any bytes are sent, so
            // the scan and all later reads use 19200 baud and two stop bits.
            SerialPort.BaudRate = 19200;
            SerialPort.StopBits = System.IO.Ports.StopBits.Two;
            SerialPort.Open(this.GetType().Name, true);
            SerialPort.DiscardBuffer(true, true);

            // fill list with (addr, serial) pairs
            ScanDevices();

            // For some reason, some devices get skipped in the 1st scan -> try again
            if (_sensors.Count == 0)
            {
                System.Threading.Thread.Sleep(100);
                // The second scan runs only when the first found nothing, so _sensors.Add never
                // sees an address that is already recorded.
                ScanDevices();
            }


            // Each probe gets three channels whose keys embed its serial. ReadData must build the
            // same keys with GetFullKey, or its values go to channels that do not exist.
            foreach (KeyValuePair<byte, string> device in _sensors)
            {
                // add a 'RH' channel for each device
                string RHKey = GetFullKey(device.Value, "RH");
                data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                    RHKey,
                    new EldeTra.MVVM.Basic.OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent,
                    false,
                    "",
                    1,
                    EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));

                // add a 'Temperature' channel for each device
                string TempKey = GetFullKey(device.Value, "Temperature");
                data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                    TempKey,
                    new EldeTra.MVVM.Basic.OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius,
                    false,
                    "",
                    1,

                    EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));

                // add a 'DPFP' channel for each device
                string DPFPkey = GetFullKey(device.Value, "DPFP");
                data.Channels.Add(new EldeTra.MVVM.Basic.MBasicInstrumentChannel(
                            DPFPkey,
                            new EldeTra.MVVM.Basic.OwnerInfo(this),
                            Physics.CategoryE.Temperature,
                            Physics.UnitE.TemperatureInCelsius,
                            Physics.UnitE.TemperatureInCelsius,
                            false,
                            "",
                            1,
                            EldeTra.MVVM.Basic.MBasicInstrumentChannel.TypeE.MeasuredValue));
            }

            // The views exist only where the program's main window is.
            if (Controller.Instance.HasMainWindow)
            {
                AddViews();
            }

        }

        /// <summary>
        /// Puts the menu from CreateTree into Section3 of the instrument view and routes selections
        /// to PostActionHandler.
        /// </summary>
        private void AddViews()
        {
            // Replace default menu with our own custom menu
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, new Action<NaviItem.ReasonE, object, Type>(PostActionHandler)));
        }



        /// <summary>
        /// Returns a <seealso cref="string"/> containing the full channel key
        /// </summary>
        /// <param name="serial">unique serial of instrument for 'filtering'</param>
        /// <param name="key">readable identifier for channel</param>
        private string GetFullKey(string serial, string key)
        {
            // For example, serial "X1" and key "RH" give "SN_X1_RH".
            return "SN_" + serial + "_" + key;
        }


        /// <summary>
        /// Polls the probes one after another. An exception thrown outside ReadData's own read
        /// handling ends the pass, and any probes not yet reached are skipped until the next call.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                foreach (KeyValuePair<byte, string> device in _sensors)
                {
                    ReadData(device.Key, device.Value);
                }
            }
            catch (Exception)
            {
                Console.WriteLine("error");
            }
        }

        /// <summary>
        /// Sends an identification request to each address in the range, with a 500 ms read
        /// timeout. It restores the previous timeout once the loop ends.
        /// </summary>
        private void ScanDevices()
        {
            // 240 = 0xF0
            // as per specs
            int start_addr = 0xF0;
            // Start and end are both 0xF0, so the loop runs once and only that address is probed.
            byte end_addr = 0xF0;

            // save original timeout
            int originalTimeout = SerialPort.ReadTimeout;
            // set timeout to parse faster
            SerialPort.ReadTimeout = 500;

            // scan through wanted interval, specified as hex
            for (byte i = (byte)start_addr; i <= end_addr; i++)
            {
                // A new request is built for each address: the address, four fixed bytes, then two
                // CRC bytes.
                CRC16Modbus computeCRC = new CRC16Modbus();

                byte requestByte = 0x80;
                byte[] sendBuf = new byte[7] {
                    i,
                    0x2b,
                    0x0e,
                    0x03,
                    requestByte,
                    0x00,
                    0x00
                };
                // The CRC covers the first 5 bytes. Its two bytes go into slots 5 and 6 in the
                // reverse of BitConverter.GetBytes order.
                var crc = BitConverter.GetBytes(computeCRC.CalculateCrc16Modbus(sendBuf, 5));
                sendBuf[5] = crc[1];
                sendBuf[6] = crc[0];

                SerialPort.DiscardBuffer(true, true);
                System.Threading.Thread.Sleep(100);

                SerialPort.Write(sendBuf, 0, sendBuf.Length);
                // The 1 second wait lets the reply arrive before reading starts. A silent address
                // then ends in a read timeout, which the catch below handles.
                System.Threading.Thread.Sleep(1000);

                try
                {

                    byte[] buffer = new byte[255];
                    // A valid reply starts with 8 header bytes whose first byte echoes the
                    // address. Byte 7 gives the number of objects that follow.
                    int bytesRead = SerialPort.ReadByte(buffer, 0, 8);
                    if (bytesRead == 8 && buffer[0] == i)
                    {
                        string serial = "Unknown";
                        // Each object is a 2-byte head, where byte 1 is the length, followed by
                        // that many bytes. For example, a count of 2 runs the loop twice and reads
                        // two heads and two bodies.
                        for (int index = 0, length = buffer[7]; length - index > 0; index++)
                        {
                            SerialPort.ReadByte(buffer, 0, 2);
                            int objectLength = buffer[1];

                            SerialPort.ReadByte(buffer, 0, objectLength);


                            if (index == 0) // serial number
                            {
                                // Only the first object's bytes are decoded as UTF-8 and kept as
                                // the serial. If the loop never runs, the serial stays "Unknown".
                                serial = Encoding.UTF8.GetString(buffer, 0, objectLength);

                            }

                        }

                        // clear crc from buffer
                        SerialPort.ReadByte(buffer, 0, 2);
                        // The two trailing bytes have been read and discarded, so the next request
                        // starts on an empty input.
                        _sensors.Add(i, serial);
                    }
                    else
                    {
                        // A short header or a wrong echoed address records nothing for this
                        // address. The error is logged and the input buffer is emptied.
                        Logger.Error("VaisalaHMP9: Scan error. Could not parse serial number (read timeout to short?)");
                    }
                    SerialPort.DiscardBuffer(true, true);
                }
                catch (Exception)
                {
                    // In most cases the port is empty, since no device is at the current address
                    SerialPort.DiscardBuffer(true, true);
                }
            }
            // restore timeout
            SerialPort.ReadTimeout = originalTimeout;
        }

        /// <summary>
        /// Sends a fixed 13-byte frame to one address and discards whatever comes back. It then
        /// waits 3 seconds before anything else may use the port.
        /// </summary>
        private void ResetDevice(byte address)
        {
            CRC16Modbus computeCRC = new CRC16Modbus();
            byte[] sendBuf = new byte[13]{
                address, //address
                0x10, //function
                0x06, //reset
                0x06,
                0x00,
                0x02,
                0x04,
                0x00,
                0x00,
                0x00,
                0x00,
                0x00, // CRC
                0x00,
            };
            // The CRC covers bytes 0 to 10, and its two bytes fill the last two slots in the same
            // swapped order as the scan request.
            var crc = BitConverter.GetBytes(computeCRC.CalculateCrc16Modbus(sendBuf, 11));
            sendBuf[11] = crc[1];
            sendBuf[12] = crc[0];

            SerialPort.DiscardBuffer(true, true);
            SerialPort.Write(sendBuf, 0, sendBuf.Length);

            System.Threading.Thread.Sleep(100);

            byte[] buffer = new byte[255];
            // Up to 255 reply bytes are read only to clear them from the port. They are never
            // parsed.
            SerialPort.ReadByte(buffer, 0, 255);

            // Wait for virtual com to be available again
            System.Threading.Thread.Sleep(3000);

        }

        /// <summary>
        /// Requests 8 registers starting at address 0 from one probe and expects a 21-byte reply: 3
        /// leading bytes, plus 16 data bytes (8 registers of 2 bytes), plus 2 trailing bytes. It
        /// stores three floats from that reply.
        /// </summary>
        private void ReadData(byte deviceAddress, string serial)
        {
            CRC16Modbus computeCRC = new CRC16Modbus();
            byte[] sendBufScan = new byte[8];

            long baseAddress = Convert.ToInt64(0x0000);
            // Splits the start address into a high and a low byte. Here 0 gives 0 and 0. An
            // address of 0x0102 would give 1 and 2.
            long topAdress = baseAddress / 256;
            long lowAddress = baseAddress % 256;

            byte readLength = Convert.ToByte(8);

            sendBufScan[0] = deviceAddress;
            sendBufScan[1] = 0x03;
            sendBufScan[2] = (byte)topAdress;
            sendBufScan[3] = (byte)lowAddress;
            sendBufScan[4] = 0x00; //Length High
            sendBufScan[5] = readLength; //Length Low
            // The CRC covers the first 6 bytes and is written into slots 6 and 7, high slot first,
            // as in the other requests.
            var crcScan = BitConverter.GetBytes(computeCRC.CalculateCrc16Modbus(sendBufScan, 6));
            sendBufScan[6] = crcScan[1];
            sendBufScan[7] = crcScan[0];

            SerialPort.DiscardBuffer(true, true);
            SerialPort.Write(sendBufScan, 0, sendBufScan.Length);
            //response should have 2 header bytes, addr and cmd (total 21 bytes)
            System.Threading.Thread.Sleep(5);

            byte[] headerResp = new byte[24];
            // Reads byte by byte for all 21 bytes. Any read failure, such as a timeout, leaves
            // through the catch.
            for (int index = 0; index < 21; index++)
            {
                try
                {
                    int streamInput = SerialPort.ReadByte();
                    headerResp[index] = (byte)streamInput;
                }
                catch (Exception)
                {
                    // Returning here updates none of the three channels, so they keep their last
                    // values.
                    return;
                }
            }
            // Each float spans two registers, and the two bytes of each register are swapped. Wire
            // bytes A B C D at indexes 3 to 6 become {B, A, D, C} for BitConverter.ToSingle.
            // Indexes 11 to 14 are not used.
            byte[] rhBytes = { headerResp[4], headerResp[3], headerResp[6], headerResp[5] };
            byte[] tBytes = { headerResp[8], headerResp[7], headerResp[10], headerResp[9] };
            byte[] fpBytes = { headerResp[16], headerResp[15], headerResp[18], headerResp[17] };
            float rh = BitConverter.ToSingle(rhBytes, 0);
            float temp = BitConverter.ToSingle(tBytes, 0);
            float fp = BitConverter.ToSingle(fpBytes, 0);

            // The keys match the ones the constructor built from the same serial with GetFullKey.
            _data.SetValueInUnitMachine(GetFullKey(serial, "RH"), rh);
            _data.SetValueInUnitMachine(GetFullKey(serial, "Temperature"), temp);
            _data.SetValueInUnitMachine(GetFullKey(serial, "DPFP"), fp);
        }

        /// <summary>
        /// Builds the custom menu tree. Items carry a ReasonE and, for unit and language entries, a
        /// payload value. Each item gets an activation state from three presets: Hidden, Enabled or
        /// Disabled.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE hideSubMenu = NaviItemBase.ActivationE.Hidden;
            NaviItemBase.ActivationE highlight = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE forceDisable = NaviItemBase.ActivationE.Disabled;

            // Items that use switch_featureSet are Enabled when the ShowFullMenuTree beta flag is
            // set and Disabled otherwise.
            NaviItemBase.ActivationE switch_featureSet = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? highlight : forceDisable;

            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", hideSubMenu));

            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", hideSubMenu));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, hideSubMenu));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, hideSubMenu));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, hideSubMenu));

            // Both the "Data" node and its "Average and stddev" child are Hidden when
            // EnableAverageAndStdDevClearing is set. Otherwise they follow switch_featureSet.
            TreeNode<NaviItemBase> ave_stddev = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? hideSubMenu : switch_featureSet)).AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? hideSubMenu : switch_featureSet));
            ave_stddev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, hideSubMenu));
            ave_stddev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, hideSubMenu));

            // "Commands" itself is Disabled, while its "Reboot" child is Enabled.
            TreeNode<NaviItemBase> commands = root.AddChild(new NaviItem("Commands", forceDisable));
            commands.AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, highlight));
            commands.AddChild(new NaviItem("Automatic mirrorcheck on", NaviItem.ReasonE.OnAmcOn, hideSubMenu));
            commands.AddChild(new NaviItem("Automatic mirrorcheck off", NaviItem.ReasonE.OnAmcOff, hideSubMenu));

            TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", hideSubMenu));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, switch_featureSet));
            TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", hideSubMenu));
            TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", hideSubMenu));
            // Each unit entry passes its Physics.UnitE value with OnUnitChanged.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", hideSubMenu));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", hideSubMenu));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.TemperatureInFahrenheit));

            TreeNode<NaviItemBase> absoluteHumitity = units.AddChild(new NaviItem("Absolute humidity", hideSubMenu));
            absoluteHumitity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absoluteHumitity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absoluteHumitity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, hideSubMenu, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // The Language node is Hidden when EnableLanguageSupport is set and otherwise follows
            // switch_featureSet. Each language item passes its own name as the payload.
            TreeNode<NaviItemBase> language = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? hideSubMenu : switch_featureSet));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, hideSubMenu, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, hideSubMenu, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, hideSubMenu, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, hideSubMenu, "French"));

            settings.AddChild(new NaviItem("Set coefficients", NaviItem.ReasonE.OnSetCoefficients, hideSubMenu));

            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", hideSubMenu));
            TreeNode<NaviItemBase> miniTerm = tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, hideSubMenu));

            TreeNode<NaviItemBase> about = root.AddChild(new NaviItem("About", hideSubMenu));
            TreeNode<NaviItemBase> help = about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, hideSubMenu));

            return root;
        }


        /// <summary>
        /// Receives the menu's reason, payload and type and returns without acting on them.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // not used
        }

    }
}
