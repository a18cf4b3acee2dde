/*
 * Reads five measurements from a humidity and dewpoint transmitter over a serial line with Modbus
 * RTU and publishes them as instrument channels. The constructor reconfigures the serial port and
 * registers one channel per key and a navigation menu. On each DoAdditionalWork call,
 * ReadChannelValue looks up a key's register address and calls ModbusRead, which sends a
 * function-3 request and collects the reply's data bytes. FromModbusFloatingPoint turns those
 * bytes into a float, and ReadChannelValue retries while the sentinel -999.999 comes back. Channel
 * names are the key names, so the registration and storage steps must use the same ToString
 * values.
 */
using DRASATIX.WPF.Tools.Physics;

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using EldeTra.instruments;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using PCLTools.Navigation;

namespace EldeTra.MVVM.EplUseEE355
{
    class MEplUseEE355Reader : MBasicInstrumentReader
    {
        /// <summary>
        /// Returns the reader only when it ends up Ready: a state left Undefined after construction
        /// is promoted to Ready, and any other state yields null, so callers must check for null.
        /// </summary>
        public static MEplUseEE355Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MEplUseEE355Reader obj = new MEplUseEE355Reader(iosp, data, debugMode);
            if (obj.State == StateE.Undefined)
            {
                obj.State = StateE.Ready;
            }

            if (obj.State != StateE.Ready)
            {
                return null;
            }

            return obj;
        }


        /// <summary>
        /// Maps each channel key to the starting register that ReadChannelValue requests; each
        /// entry is read as two registers holding one 32-bit float.
        /// </summary>
        private Dictionary<InstrumentEplUseEE355Key, int> ParameterAdresses = new Dictionary<InstrumentEplUseEE355Key, int>();

        /// <summary>
        /// Constructor
        /// </summary>
        private MEplUseEE355Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) :
            base(data, iosp, debugMode, false, false)
        {

         
            // Register numbers go into the request's starting address field as they are, so 25 is
            // sent as the bytes 0x00 and 0x19.
            ParameterAdresses.Add(InstrumentEplUseEE355Key.Temperature, 25);
            ParameterAdresses.Add(InstrumentEplUseEE355Key.Humidity, 27);          
            ParameterAdresses.Add(InstrumentEplUseEE355Key.Dewpoint, 31);
            ParameterAdresses.Add(InstrumentEplUseEE355Key.Frostpoint, 41);
            ParameterAdresses.Add(InstrumentEplUseEE355Key.Concentration, 59);
           

            //Setting parameter of SerialPort / default parameter setting in the sensor
            SerialPort.Close("MEplUseEE355Reader");          
            // The port is closed before its settings change and reopened afterwards. The values
            // 9600 baud, 8 data bits, even parity and one stop bit must match the sensor, as the
            // help text in PostActionHandler also lists.
            SerialPort.BaudRate = 9600; // #bps      
            SerialPort.DataBits = 8;  // #bits       
            SerialPort.StopBits = StopBits.One;
            SerialPort.Parity = Parity.Even;
            SerialPort.Open("MEplUseEE355Reader", true);     
           
            //Adding of channels
            var chName = InstrumentEplUseEE355Key.Temperature.ToString();
            // Each channel is registered under the key's ToString name, which DoAdditionalWork
            // later passes to SetValueInUnitSI; renaming one side without the other breaks
            // storage.
            data.Channels.Add(new MBasicInstrumentChannel(chName, new OwnerInfo(this),
                Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            chName = InstrumentEplUseEE355Key.Humidity.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(chName, new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            chName = InstrumentEplUseEE355Key.Dewpoint.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(chName, new OwnerInfo(this),
                Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            chName = InstrumentEplUseEE355Key.Frostpoint.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(chName, new OwnerInfo(this),
                Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            chName = InstrumentEplUseEE355Key.Concentration.ToString();
            // Concentration uses g/m3 for both unit arguments, matching the g/m3 entry offered
            // under Units in CreateTree.
            data.Channels.Add(new MBasicInstrumentChannel(chName, new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.AbsHumidityInGrammPerMeters3, Physics.UnitE.AbsHumidityInGrammPerMeters3, false, "", 1.0,
                MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The tree from CreateTree is attached to the view, with PostActionHandler as the
            // callback for chosen items.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, this.CreateTree(), null, this.PostActionHandler));

        }



        /// <summary>
        /// Reads one channel value from the sensor.
        /// </summary>
        /// <param name="repetitionsOnReadingError">The amount of retrys that will be done on an invalid reading</param>
        /// <returns>The value read, or the invalid value if no reading succeeded</returns>
        private double ReadChannelValue(InstrumentEplUseEE355Key key, int repetitionsOnReadingError)
        {
            double value = -999.999;
            // A key missing from ParameterAdresses yields the default pair, so the address becomes
            // 0 instead of raising an error.
            var kvp = ParameterAdresses.FirstOrDefault(p => p.Key == key);     
            var adress = Convert.ToInt32(kvp.Value);
          

            // The loop runs at least once and repeats while the result is below -900, which
            // catches the -999.999 sentinel. With repetitionsOnReadingError 2 the counter goes 2,
            // 1, 0, -1, so up to three requests are made before the sentinel is returned.
            do   // try to read values as often as configured
            {
                // Slave address 243, function code 3 and a quantity of two registers give four
                // data bytes when the reply is complete.
                List<byte> returnedbytes = ModbusRead(243, 3, adress, 2);
                //Calulate the physical value from the bytes
                value = FromModbusFloatingPoint(returnedbytes);
                repetitionsOnReadingError--;

            }
            while (repetitionsOnReadingError >= 0 && value < -900d);

            return value;
        }

   
        private double GetTemperature()
        {
          
            List<byte> returnedbytes = ModbusRead(243, 3, 25, 2);        
            return FromModbusFloatingPoint(returnedbytes);
        }


        private double GetHumidity()
        {
               
            List<byte> returnedbytes = ModbusRead(243, 3, 27, 2);     
            return FromModbusFloatingPoint(returnedbytes);
        }


        /// <summary>
        /// ... are called after a measurement has been recived
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // All five reads finish before any value is stored, so an exception while reading
            // leaves every channel unchanged for this cycle; the catch only writes to the console.
            try
            {
                Console.WriteLine("DoAdditionalWork");
                // Each ModbusRead call sleeps 50 + 150 + 250 = 450 ms, so one cycle takes at least
                // 5 × 450 = 2250 ms even when every first read succeeds.
                double temperature = ReadChannelValue(InstrumentEplUseEE355Key.Temperature, 2);
                // Relative humidity arrives in percent, and dividing by 100 gives the stored
                // fraction, so 45.0 becomes 0.45. A failed read stores -999.999 / 100 = -9.99999.
                double humidity = ReadChannelValue(InstrumentEplUseEE355Key.Humidity, 2)/100.0;           
                double dewpoint = ReadChannelValue(InstrumentEplUseEE355Key.Dewpoint, 2);
                double frostpoint = ReadChannelValue(InstrumentEplUseEE355Key.Frostpoint, 2);
                // Concentration arrives in g/m3 and is divided by 1000 before it is stored as the
                // SI value, so 8.0 becomes 0.008.
                double concentration = ReadChannelValue(InstrumentEplUseEE355Key.Concentration, 2) / 1000;
                                 
                _data.SetValueInUnitSI(InstrumentEplUseEE355Key.Temperature.ToString(), temperature);
                _data.SetValueInUnitSI(InstrumentEplUseEE355Key.Humidity.ToString(), humidity);
                _data.SetValueInUnitSI(InstrumentEplUseEE355Key.Dewpoint.ToString(), dewpoint);
                _data.SetValueInUnitSI(InstrumentEplUseEE355Key.Frostpoint.ToString(), frostpoint);
                _data.SetValueInUnitSI(InstrumentEplUseEE355Key.Concentration.ToString(), concentration);
            }
            catch (Exception)
            {
                Console.WriteLine("error");
            }


        }

        ///<summary>
        ///Send modbus request, 4 parameter
        ///<param name="deviceAddress">The device address</param>
        ///<param name="command">The function code 03 for read commands</param>
        ///<param name="startingAddress">MSB, LSB of the starting address we want to read</param>
        ///<param name="quantity">MSB, LSB of the number of variablse we want to read</param>
        ///<returns>The data bytes of the answer, empty if no valid answer was received</returns>
        /// </summary>
        private List<byte> ModbusRead(int deviceAddress, int command, int startingAddress, int quantity)
        {
            // Retrun value, contains the sensor output values
            List<byte> modbusReturn = new List<byte>();
            // 2 Bytes CRC, the CRC field is appended to the message and low-order byte is appended first followed by the high-order byte.
            EldeTra.lib.CRC16Modbus crc16Modbus = new EldeTra.lib.CRC16Modbus();
            // modbus request
            byte[] command_mb = new byte[8];
          
            // byte for modbus request cration
            byte deviceAddress_mb = Convert.ToByte(deviceAddress);
            // Address and quantity are split into a high byte and a low byte, high byte first; for
            // example, address 300 gives 300 / 256 = 1 and 300 % 256 = 44.
            byte command_mb_ = Convert.ToByte(command);
            long  startingAddress_long = Convert.ToInt64(startingAddress);
            long startingAddress_hb = startingAddress_long / 256;
            long startingAddress_lb = startingAddress_long % 256;
            long quantity_long = Convert.ToInt64(quantity);
            long quantity_hb = quantity_long / 256;
            long quantity_lb = quantity_long % 256;

            // modbus request 
            command_mb[0] = deviceAddress_mb;
            command_mb[1] = command_mb_;
            command_mb[2] = (byte)startingAddress_hb;
            command_mb[3] = (byte)startingAddress_lb;
            command_mb[4] = (byte)quantity_hb;
            command_mb[5] = (byte)quantity_lb;

            // The CRC covers the first six bytes. The second byte from BitConverter goes to
            // position 6 and the first to position 7, so the wire order depends on how
            // CalculateCrc16Modbus arranges its result and on host byte order.
            var crcArray = System.BitConverter.GetBytes(crc16Modbus.CalculateCrc16Modbus(command_mb, 6));
            command_mb[6] = crcArray[1];
            command_mb[7] = crcArray[0];

            //flush buffer
            SerialPort.DiscardBuffer(true, true);
            // Both buffers are emptied before writing so that the reply read below cannot mix with
            // bytes left from an earlier exchange.
            System.Threading.Thread.Sleep(50);
                   
            //Write modbus request
            ((DRASATIX.WPF.Tools.Communication.ICommunication)SerialPort).Write(command_mb, 0, command_mb.Length);

            // Sleep for sensor
            System.Threading.Thread.Sleep(150);

            //read answer     
            try
            {
                // The request buffer is reused for the first two reply bytes. Only a reply echoing
                // the same slave address and function code is accepted; otherwise the list stays
                // empty.
                command_mb[0] = (byte)SerialPort.ReadByte();
                command_mb[1] = (byte)SerialPort.ReadByte();             
                 if (command_mb[0] == deviceAddress_mb && command_mb[1] == command_mb_)
                {                
                    // The third byte is the reply's byte count, and that many data bytes are read.
                    // An exception part way through leaves a shorter list, which
                    // FromModbusFloatingPoint turns into the sentinel.
                    quantity_long = (byte)SerialPort.ReadByte();
                    for (int i = 0; i < quantity_long; i++)
                    {
                        modbusReturn.Add((byte)SerialPort.ReadByte());
                    }
                }
            }
            catch(Exception)
            {

            }

            // flush buffer
            System.Threading.Thread.Sleep(250);
            // After a pause, whatever is left is drained and then discarded, such as the two CRC
            // bytes that end a Modbus RTU reply, so the next request starts with empty buffers;
            // the drained string is not inspected.
            string existing = SerialPort.ReadExisting();

            SerialPort.DiscardBuffer(true, true);      

            // Holds only the data bytes, without header or CRC; a two-register read gives four
            // bytes.
            return modbusReturn;
        }

        private double FromModbusFloatingPoint(List<byte> bytes)
        {
            // Any count other than four, including the empty list from a failed read, gives the
            // -999.999 sentinel that ReadChannelValue retries on.
            if (bytes.Count != 4)
            {
                return -999.999;
            }
               
            // The two 16-bit registers are swapped so the second one becomes the high word, and
            // the result is read as a big-endian IEEE 754 float. For example, received bytes 00 00
            // 41 C8 are reordered to 41 C8 00 00, which is 25.0.
            byte[] retunedbytes = new byte[] { bytes[2], bytes[3], bytes[0], bytes[1]};

            if (BitConverter.IsLittleEndian)
            {
                // BitConverter uses host byte order, so on a little-endian machine the big-endian
                // array is reversed before conversion.
                Array.Reverse(retunedbytes);
            }

            return BitConverter.ToSingle(retunedbytes, 0);          
        }

        private TreeNode<NaviItemBase> CreateTree()
        {
            var active = NaviItemBase.ActivationE.Enabled;
            var passive = NaviItemBase.ActivationE.Disabled;
            var hidden = NaviItemBase.ActivationE.Hidden;
            // Items gated by beta flags fall back to debugActivation: shown but disabled when the
            // full menu tree is requested, and hidden otherwise.
            var debugActivation = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? passive : hidden;

            var root = new TreeNode<NaviItemBase>(new NaviItem("root", active));

            // SESSION
            var session = root.AddChild(new NaviItem("Session", active));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, active));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, active));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, active));

            // DATA   
            var data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? active : debugActivation));
            var stat = data.AddChild(new NaviItem("Average and stddev",  Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? active : debugActivation));
            stat.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, active));
            stat.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, active));

            // SETTINGS
            var settings = root.AddChild(new NaviItem("Settings", active));
            // Common settings are never enabled from this tree; they are only disabled or hidden,
            // according to debugActivation.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, debugActivation));

            // Units
            var units = settings.AddChild(new NaviItem("Units", active));
            // pressure
            var pressure = units.AddChild(new NaviItem("Pressure", active));
            // Unit leaves raise OnUnitChanged and carry the chosen unit value as their payload.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInPsia));

            // flow
            var flow = units.AddChild(new NaviItem("Flow", active));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.FlowInLitersPerHour));

            //temperature
            var temperature = units.AddChild(new NaviItem("Temperature", active));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInFahrenheit));

            //humidity
            var humidity = units.AddChild(new NaviItem("Absolute humidity", active));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            //language
            var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? active : debugActivation));
            // Language leaves raise OnLanguageChanged and carry the language name as their
            // payload.
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, active, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, active, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, active, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, active, "French"));

            // TOOLS
            var tools = root.AddChild(new NaviItem("Tools", active));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, active));

            // ABOUT
            var about = root.AddChild(new NaviItem("About", active));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, active));

            return root;
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {      
            // Only the help item is handled here; every other reason is ignored by this handler.
            if (NaviItem.ReasonE.OnHelp == reason)
            {
                MessageBox.Show("Important note:\r\nE+E Configuration software sets E+E protocol instead of modbus protocol. The Gecko software talks modbus rtu. To make sure modbus rtu is supported power off/on the sensor" + System.Environment.NewLine + "Com settings: Slave address 243/ Baudrate 9600/ Data bits 8/ Parity Even/ Stop bits 1", "Dewpoint Transmitter EE355 help", MessageBoxButton.OK, MessageBoxImage.Information);
            }        
        }

        /// <summary>
        /// Logger for the MEplUseEE355Reader class (using NLog).
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    }

}
