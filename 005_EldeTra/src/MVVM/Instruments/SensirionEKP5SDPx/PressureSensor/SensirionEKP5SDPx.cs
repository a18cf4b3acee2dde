/*
 * Runs one sensor at address 0 as an instrument with a pressure channel and a temperature channel.
 * Construction registers both channels, adds a menu view when a main window exists, and tries
 * InitializeSensor up to five times. Each try reopens the serial port, stops measurement, reads
 * the sensor type and part name, derives a serial number and restarts continuous measurement.
 * CreateObject wraps the private constructor and returns null unless the instance ends up Ready.
 * DoAdditionalWork reads the newest buffered sample group and writes two scaled values into the
 * channels.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.Sensirion.EK_P5;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace EldeTra.MVVM.Instruments.SensirionEKP5SDPx.PressureSensor
{
    class SensirionEKP5SDPx : MBasicInstrumentReader
    {
        private class SensorInfo
        {
            public string Serial { get; set; }
            public List<SensirionEKP5SDPxKey> ChannelKeys { get; set; }
        }

        private byte _address = 0;
        /// <summary>
        /// Maps a bus address to its channel keys and serial. The constructor adds a single entry
        /// for address 0, and _address selects it for channel names and commands.
        /// </summary>
        private Dictionary<byte, SensorInfo> _addresses = new Dictionary<byte, SensorInfo>();

        private SensirionEKP5SDPx(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, false)
        {
            _addresses.Add(0x00, new SensorInfo() { ChannelKeys = new List<SensirionEKP5SDPxKey>() { SensirionEKP5SDPxKey.DifferentialPressure, SensirionEKP5SDPxKey.Temperature }, Serial = "0000" });

            data.Channels.Add(new MBasicInstrumentChannel(_addresses[_address].ChannelKeys[0].ToString(), new OwnerInfo(this), 
                Physics.CategoryE.Pressure, Physics.UnitE.PressureInKiloPascal, Physics.UnitE.PressureInKiloPascal, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(_addresses[_address].ChannelKeys[1].ToString(), new OwnerInfo(this),
                Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));


            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }

            var initialized = false;
            // Up to five attempts, with a 500 ms pause after each one, the successful one
            // included. If all of them fail, an error box is shown but construction still
            // completes.
            for(var x = 5; !initialized && x > 0; x--)
            {
                initialized = InitializeSensor();
                Thread.Sleep(500);
            }

            if(!initialized)
            {
                ShowConnectError();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        private static void ShowConnectError()
        {
            MessageBox.Show("Could not connect to EKP5SDPx correctly. Please try again.", "Error connecting instrument", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private bool InitializeSensor()
        {
            byte[] tx;
            byte[] rx;
            var commands = new SensirionEKP5SDPxCommands();

            SerialPort.Close("InitializeSensor");
            Thread.Sleep(500);
            SerialPort.Open("InitializeSensor", true);

            // Stop continuous measurement if it is still running
            tx = commands.CreateMOSICommandStop(0x00);
            // The 0x7E passed here equals the start/stop byte of the frames. None of the parse
            // results in this method are checked, so a failure shows only as a missing serial.
            rx = SerialPort.WriteAndRead(tx, 0x7E, true, 2000, false, false);
            commands.ParseMISOCommandStop(rx);

            // Get the sensor type
            var sensorType = SensirionEKP5SDPxCommands.SensorTypeE.NotAvailable;
            tx = commands.CreateMOSICommandGetSensorType(0x00);
            rx = SerialPort.WriteAndRead(tx, 0x7E, true, 1000, false, false);
            commands.ParseMISOCommandGetSensorType(rx, out sensorType);

            // If it's a SF06 -> get the serial number
            tx = commands.CreateMOSICommandGetSensorPartName(0x00);
            rx = SerialPort.WriteAndRead(tx, 0x7E, true, 1000, false, false);
            string partName;
            commands.ParseMISOCommandGetSensorPartName(rx, out partName);
            // serialNumber stays null unless the type is SF06 and the part name has at least 24
            // characters. That null is what makes this attempt return false.
            SensirionEKP5SDPxCommands.SplitPartName(ref partName, sensorType, out var productId, out var serialNumber);
            ConcreteComm.Serial = serialNumber;
            try
            {
                // A hex serial is stored as its decimal value, so "0000000000001A2B" becomes
                // "6699". If parsing throws, for a null, non-hex or too-large string, the text set
                // just above is kept.
                var val = int.Parse(serialNumber, System.Globalization.NumberStyles.HexNumber);
                ConcreteComm.Serial = val.ToString();
            }
            catch (Exception)
            { }

            // Start continuous measurement with default command
            tx = commands.CreateMOSICommandStartContinuousWithCommand(0x00);
            rx = SerialPort.WriteAndRead(tx, 0x7E, true, 1000, false, false);
            commands.ParseMISOCommandStartContinuousWithCommand(rx);

            // Success depends only on a serial having been found.
            return ConcreteComm.Serial != null;

        }

        public static SensirionEKP5SDPx CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            // Construction blocks through every initialization attempt, at least one second each
            // from the two sleeps plus any serial timeouts.
            var myInstance = new SensirionEKP5SDPx(iosp, data, debugMode);
            // An Undefined state after construction counts as Ready. Any other non-Ready state
            // returns null.
            if (myInstance.State == StateE.Undefined)
            {
                myInstance.State = StateE.Ready;
            }
            if (myInstance.State != StateE.Ready)
            {
                // There was a problem with the communication init.
                return null;
            }
            return myInstance;
        }


        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();

            Console.WriteLine("SensirionEKP5");

            var commands = new SensirionEKP5SDPxCommands();
            var tx = commands.CreateMOSICommandGetSensorType(_address);
            var rx = SerialPort.WriteAndRead(tx, 0x7E, true, 1000, false, false);
            commands.ParseMISOCommandGetSensorType(rx, out var sensorType);
            // CreateMOSICommandExtendedMeasurement builds a GetOldest frame only for SF06. If no
            // sample group is parsed, both channels get -999.
            tx = commands.CreateMOSICommandExtendedMeasurement(_address, sensorType, SensirionEKP5SDPxCommands.ExtendedMeasurementBufferE.GetOldest);
            rx = SerialPort.WriteAndRead(tx, 0x7E, true, 1000, false, false);
            commands.ParseMISOCommandExtendedMeasurement(rx, out var values);
            double error = -999;
            double val1 = error;
            double val2 = error;
            if (values != null && values.Count > 0)
            {
                var results = new List<double>();
                // Only the last group is used: its first value divided by 60 and its second
                // divided by 200, so 120 gives 2.0 and 5000 gives 25.0. Values past index 1 have
                // no scale and become -999.
                var lastValues = values.Last();
                for (var i = 0; i < lastValues.Count; i++)
                {
                    double? valueInt = null;
                    if (i == 0)
                    {
                        // Pressure
                        valueInt = SensirionEKP5SDPxCommands.ToDouble(lastValues[i], 60);
                    }
                    else if (i == 1)
                    {
                        valueInt = SensirionEKP5SDPxCommands.ToDouble(lastValues[i], 200);
                    }

                    if (!valueInt.HasValue)
                    {
                        valueInt = error;
                    }
                    results.Add(valueInt.Value);
                }
                val1 = results[0];
                val2 = results[1];
            }

            // Channel names come from the key names, the same strings used when the constructor
            // registered the channels.
            _data.SetValueInUnitMachine(_addresses[_address].ChannelKeys[0].ToString(), val1);
            _data.SetValueInUnitMachine(_addresses[_address].ChannelKeys[1].ToString(), val2);
        }

        /// <summary>
        /// Builds the section menu: Session holds load, save and disconnect, About holds Help, and
        /// every item is enabled.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var active = NaviItemBase.ActivationE.Enabled;
            var showFullMenuTree = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree;
            var root = new TreeNode<NaviItemBase>(new NaviItem("root", active));
            var session = root.AddChild(new NaviItem("Session", active));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, active));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, active));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, active));

            var about = root.AddChild(new NaviItem("About", active));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, active));

            return root;
        }

        /// <summary>
        /// Only OnShowChannelDetails is handled. It lists each _addresses entry as a two-digit hex
        /// address with its stored Serial, giving "Address 00 - SerialNo 0000" for the entry added
        /// in the constructor.
        /// </summary>
        void PostActionHandler(NaviItem.ReasonE reason, object data, System.Type type)
        {
            if (reason == NaviItem.ReasonE.OnShowChannelDetails)
            {
                var info = "Connected SensirionEKP5SDPx sensors:" + Environment.NewLine;
                foreach (var item in _addresses)
                {
                    info += "Address " + string.Format("{0,2:X2}", item.Key) + " - SerialNo " + item.Value.Serial + Environment.NewLine;
                }
                MessageBox.Show(info, "SensirionEKP5SDPx sensors", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
