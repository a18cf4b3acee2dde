/*
 * Reads a dew point instrument over a serial line and feeds four channels: dew point, frost point,
 * air temperature in °C and relative humidity in percent. A factory method builds the reader; its
 * constructor registers the channels and, when a main window exists, a navigation menu.
 * DoAdditionalWork reads one text line, parses it with a regular expression and writes values by
 * channel key, so the keys registered in the constructor must equal the keys written there. Beside
 * that text path sit a Modbus RTU read helper and a decoder for floats spread over two registers,
 * and the menu callback reacts only to the Help item.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace EldeTra.MVVM.EdgeTechDewMaster
{
    class MEdgeTechDewMaster : MBasicInstrumentReader
    {
        /// <summary>
        /// Callers must check for null: the reader is returned only if it ends up Ready. An
        /// Undefined state after construction is promoted to Ready, and any other state, for
        /// example one set by the base constructor, makes this return null.
        /// </summary>
        public static MEdgeTechDewMaster CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MEdgeTechDewMaster instrument = new MEdgeTechDewMaster(iosp, data, debugMode);
            if (instrument.State == StateE.Undefined) instrument.State = StateE.Ready;
            if (instrument.State != StateE.Ready) return null;
            return instrument;
        }

        private Dictionary<InstrumentEplUseEE355Key, int> ParameterAdresses = new Dictionary<InstrumentEplUseEE355Key, int>();

        /// <summary>
        /// The two false flags go to the base reader unchanged. All four channels are added to the
        /// shared data object here, before any reading takes place.
        /// </summary>
        private MEdgeTechDewMaster(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // Channel keys are the enum member names as strings; DoAdditionalWork looks channels
            // up by these same strings, so renaming an enum member changes both sides together.
            string channelKey = InstrumentEdgeTechDewMasterKey.Dewpoint.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(channelKey, new OwnerInfo(this),
                    Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
                    false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            channelKey = InstrumentEdgeTechDewMasterKey.Frostpoint.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(channelKey, new OwnerInfo(this),
                    Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
                    false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            channelKey = InstrumentEdgeTechDewMasterKey.Temperature.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(channelKey, new OwnerInfo(this),
                    Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
                    false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            // Humidity is the only channel that is not a temperature; it uses the dimensionless
            // category with percent for both unit arguments.
            channelKey = InstrumentEdgeTechDewMasterKey.Humidity.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(channelKey, new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent,
                    false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
       
            // The menu only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// The menu goes into content section 3 and is built from CreateTree, with
        /// PostActionHandler as the callback for chosen items.
        /// </summary>
        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        /// <summary>
        /// Each call parses one line. On an empty read nothing is stored, and any exception is
        /// caught and printed, so the channels keep their previous values.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                // Both buffers are cleared first so that the read does not return stale data
                // queued since the last call.
                SerialPort.DiscardBuffer(true, true);
                // With ReturnStringEmpty a failed read yields an empty string instead of throwing,
                // and that empty string ends this call without parsing.
                string resptohelp = SerialPort.ReadTo("\r", 0, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, true, false);

                // Once the buffer has been discarded, the first line received may have begun
                // before the discard. So when a line does arrive, the next line is read and parsed
                // in its place; if that second read fails, nothing is stored.
                if (!string.IsNullOrEmpty(resptohelp))
                {
                    resptohelp = SerialPort.ReadTo("\r", 0, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty, true, true, false);
                }

                if (!string.IsNullOrEmpty(resptohelp))
                {
                    // These sentinels are written with SetValueInUnitSI to whichever point the
                    // current line does not carry, so that channel shows -999 and not an older
                    // reading.
                    double DP = -999;
                    double FP = -999;
                    double TEMP = -999;
                    double HUMI = -999;

                    // In this pattern the "." is unescaped; the temperatures take an optional sign,
                    // so a reading below zero such as "DP=-12.3" matches too. A line gives the dew
                    // (or frost) point, temperature and humidity in the channels' units; the other
                    // point is stored as -999.
                    Regex r = new Regex(@".*DP\s*=\s*(?<dp>-?\d*.\d*)\s*C\s*AT\s*=\s*(?<temp>-?\d*.\d*)\s*C\s*RH\s*=\s*(?<rh>\d*.\d*).*");
                    // Example: for the line "DP=-12.3C AT=21.0C RH=35.2" the groups are dp
                    // "-12.3", temp "21.0" and rh "35.2". The strings go to the channels in
                    // machine units without being converted here.
                    Match m = r.Match(resptohelp);
                    if (m.Success)
                    {
                        _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Dewpoint.ToString(), m.Groups["dp"].Value);
                        _data.SetValueInUnitSI(InstrumentEdgeTechDewMasterKey.Frostpoint.ToString(), FP);
                        _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Temperature.ToString(), m.Groups["temp"].Value);
                        _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Humidity.ToString(), m.Groups["rh"].Value);
                    }
                    else
                    {
                        // A line carrying FP in place of DP is matched the same way; its point is
                        // the frost point.
                        Regex r2 = new Regex(@".*FP\s*=\s*(?<dp>-?\d*.\d*)\s*C\s*AT\s*=\s*(?<temp>-?\d*.\d*)\s*C\s*RH\s*=\s*(?<rh>\d*.\d*).*");
                        // If neither pattern matches, all four channels keep their earlier values.
                        m = r2.Match(resptohelp);
                        if (m.Success)
                        {
                            _data.SetValueInUnitSI(InstrumentEdgeTechDewMasterKey.Dewpoint.ToString(), DP);
                            _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Frostpoint.ToString(), m.Groups["dp"].Value);
                            _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Temperature.ToString(), m.Groups["temp"].Value);
                            _data.SetValueInUnitMachine(InstrumentEdgeTechDewMasterKey.Humidity.ToString(), m.Groups["rh"].Value);
                        }
                    }
                }

            }
            catch (Exception)
            {
                Console.WriteLine("error");
            }
        }

        /// <summary>
        /// Sends one Modbus RTU request of eight bytes and returns only the data bytes of the
        /// reply. An empty list means the reply header did not match; a short list means a read
        /// failed partway through.
        /// </summary>
        private List<byte> ModbusRead(int deviceAddress, int command, int startingAddress, int quantity)
        {
            List<byte> recv = new List<byte>();
            CRC16Modbus checksumCalculator = new CRC16Modbus();

            byte[] buffer = new Byte[8];                            // - - - - - - Data to send
            // Convert.ToByte throws OverflowException for values outside 0–255, and nothing in
            // this method catches it, so a bad address or function code reaches the caller.
            byte device = Convert.ToByte(deviceAddress);            // Device
            byte com = Convert.ToByte(command);                     // Command
            Int64 tempSAH = Convert.ToInt64(startingAddress);
            // The 16-bit start address is split into high and low bytes. Example: 300 gives SAH 1
            // and SAL 44. Values above 65535 lose their upper bits in the byte casts below.
            Int64 SAH = tempSAH / 256;
            Int64 SAL = tempSAH % 256;
            Int64 tempQOR = Convert.ToInt64(quantity);
            Int64 QOR = tempQOR / 256;
            Int64 QOL = tempQOR % 256;

            buffer[0] = device;
            buffer[1] = com;
            buffer[2] = (byte)SAH;
            buffer[3] = (byte)SAL;
            buffer[4] = (byte)QOR;
            buffer[5] = (byte)QOL;
            // The CRC covers the first six bytes. On a little-endian host, bytes[1] holds bits
            // 8–15 of the returned value and is sent ahead of bits 0–7.
            byte[] bytes = BitConverter.GetBytes(checksumCalculator.CalculateCrc16Modbus(buffer, 6)); //CRC
            buffer[6] = bytes[1];
            buffer[7] = bytes[0];


            SerialPort.DiscardBuffer(true, true);
            // The pauses before and after writing give the device time to answer before the first
            // ReadByte call.
            Thread.Sleep(50);
            ((ICommunication)SerialPort).Write(buffer, 0, buffer.Length);
            Thread.Sleep(150);
            try
            {
                buffer[0] = (byte)SerialPort.ReadByte();
                buffer[1] = (byte)SerialPort.ReadByte();
                // A reply that echoes both the device address and the function code is accepted.
                // Its third byte is the data byte count, and QOR is reused to hold it. Example: a
                // count of 4 reads four data bytes, which is the size FromModbusFloatingPoint
                // needs.
                if (buffer[0] == device && buffer[1] == com)
                {
                    QOR = (byte)SerialPort.ReadByte();
                    for (int i = 0; i < QOR; i++)
                    {
                        recv.Add((byte)SerialPort.ReadByte());
                    }
                }
            }
            catch (Exception)
            {
            }
            // Whatever is still pending, such as the reply's trailing CRC bytes, is drained after
            // a pause so that the next exchange starts on an empty buffer.
            Thread.Sleep(250);
            SerialPort.ReadExisting();
            SerialPort.DiscardBuffer(true, true);
            return recv;
        }

        /// <summary>
        /// Builds a single-precision float from two registers, with the low-order register first.
        /// Any list not exactly four bytes long returns -999.999.
        /// </summary>
        private double FromModbusFloatingPoint(List<byte> bytes)
        {
            if (bytes.Count != 4)
            {
                return -999.999;
            }

            // The words are swapped to get big-endian byte order. Example: {0x00,0x00,0x41,0x20}
            // becomes {0x41,0x20,0x00,0x00}, which is 0x41200000 or 10.0.
            byte[] sufle = new byte[] { bytes[2], bytes[3], bytes[0], bytes[1] };

            // BitConverter reads in host order, so on a little-endian machine the big-endian bytes
            // are reversed first.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(sufle);
            }

            return BitConverter.ToSingle(sufle, 0);
        }

        /// <summary>
        /// Builds the menu shown by AddViews. Leaf items carry a reason code, and unit and language
        /// items also carry the value that goes with it.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;
            // Items tied to beta features show as disabled when the full menu tree is switched on,
            // and are hidden otherwise.
            NaviItemBase.ActivationE pathBeta = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;
            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            TreeNode<NaviItemBase> tNodeSession = root.AddChild(new NaviItem("Session", enabled));
            tNodeSession.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            tNodeSession.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            tNodeSession.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));
            // The Data branch and its averaging submenu are enabled only when average and stddev
            // clearing is switched on; otherwise they follow pathBeta.
            TreeNode<NaviItemBase> tNodeData = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : pathBeta));
            TreeNode<NaviItemBase> tNodeAverageAndStdDev = tNodeData.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : pathBeta));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            tNodeAverageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
            TreeNode<NaviItemBase> tNodeSettings = root.AddChild(new NaviItem("Settings", enabled));
            tNodeSettings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, pathBeta));
            TreeNode<NaviItemBase> tNodeUnits = tNodeSettings.AddChild(new NaviItem("Units", enabled));
            TreeNode<NaviItemBase> tNodePressureUnits = tNodeUnits.AddChild(new NaviItem("Pressure", enabled));
            tNodePressureUnits.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            tNodePressureUnits.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            tNodePressureUnits.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            tNodePressureUnits.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            tNodePressureUnits.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            TreeNode<NaviItemBase> tNodeFlowUnits = tNodeUnits.AddChild(new NaviItem("Flow", enabled));
            tNodeFlowUnits.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            tNodeFlowUnits.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            TreeNode<NaviItemBase> tNodeTemperatureUnits = tNodeUnits.AddChild(new NaviItem("Temperature", enabled));
            tNodeTemperatureUnits.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            tNodeTemperatureUnits.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            tNodeTemperatureUnits.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            TreeNode<NaviItemBase> tNodeAbsoluteHumidityUnits = tNodeUnits.AddChild(new NaviItem("Absolute humidity", enabled));
            tNodeAbsoluteHumidityUnits.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            tNodeAbsoluteHumidityUnits.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            tNodeAbsoluteHumidityUnits.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
            // The language branch follows the same beta rule, with the language-support switch in
            // place of the averaging switch.
            TreeNode<NaviItemBase> tNodeLanguage = tNodeSettings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : pathBeta));
            tNodeLanguage.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            tNodeLanguage.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            tNodeLanguage.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            tNodeLanguage.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));
            TreeNode<NaviItemBase> tNodeTools = root.AddChild(new NaviItem("Tools", enabled));
            tNodeTools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));
            TreeNode<NaviItemBase> tNodeAbout = root.AddChild(new NaviItem("About", enabled));
            tNodeAbout.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));
            return root;
        }

        /// <summary>
        /// Only OnHelp is handled here; every other reason returns without any action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, Object data, Type type)
        {
            if (reason == NaviItem.ReasonE.OnHelp)
            {
                // The dialog is modal, so the calling thread waits until the user dismisses it.
                MessageBox.Show("Important note:\r\nE+E Configuration software sets E+E protocol instead of modbus protocol. The Gecko software talks modbus rtu. To make sure modbus rtu is supported power off/on the sensor" + Environment.NewLine + "Com settings: Slave address 243/ Baudrate 9600/ Data bits 8/ Parity Even/ Stop bits 1", "Dewpoint Transmitter EE355 help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
