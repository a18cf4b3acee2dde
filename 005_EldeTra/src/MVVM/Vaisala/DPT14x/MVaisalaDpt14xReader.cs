/*
 * Drives a dew-point transmitter over a serial port and publishes its readings as instrument
 * channels. The private constructor reconfigures the port to 19200 baud 8N1, sends setup and
 * identification commands, registers five channels and, when a main window exists, attaches a
 * menu. CreateObject wraps the constructor and hands out only readers whose state ends up Ready.
 * Each DoAdditionalWork call sends one "send" request, splits the reply into a temperature and a
 * status field, and derives ppmv and a standard-pressure value from the temperature and the static
 * DMTPressure. The nested DataForm class supplies the format string that the help dialog shows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DRASATIX.PCL.Tools;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Vaisala.DPT14x
{
    class MVaisalaDpt14xReader : MBasicInstrumentReader
    {
        /// <summary>
        /// Sensor pressure in bar, shared by every instance because it is static. DoAdditionalWork
        /// writes it to the SensorP channel and multiplies it by 100000 to get pascals for the ppmv
        /// formula.
        /// </summary>
        public static double DMTPressure = 2.5;
        public static double DMTGISPressure = 5;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #region static methods

        // The only access to create an instance of the instrument - own version at factory
        public static MVaisalaDpt14xReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            // The constructor does not throw on port failure; it sets State to Invalid, and the
            // check below turns that into a null result.
            var instance = new MVaisalaDpt14xReader(iosp, data, debugMode);

            // A new instance that is still Undefined is promoted to Ready. Any other state, set by
            // the base or by a failed port setup, makes this return null instead of an instance.
            if (instance.State == MBasicInstrumentReader.StateE.Undefined)
                instance.State = MBasicInstrumentReader.StateE.Ready;

            if (instance.State != MBasicInstrumentReader.StateE.Ready)
                return null;
            
            return instance;
        }

        #endregion variables

        /// <summary>
        /// allows only the creation of an instance by invoking static CreateObject
        /// </summary>
        private MVaisalaDpt14xReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode)
        {
            // Any exception during port setup or the format command below marks the reader
            // Invalid, but the channels after this block are still added.
            try
            {
                // The port is closed before its settings change and reopened afterwards, so the
                // new baud rate, framing and handshake take effect.
                SerialPort.Close(GetType().Name);
                SerialPort.BaudRate = 19200;
                SerialPort.DataBits = 8;
                SerialPort.StopBits = StopBits.One;
                SerialPort.Parity = Parity.None;
                SerialPort.Handshake = Handshake.None;
                SerialPort.Open(GetType().Name, true);

                // Failures of the identification queries are swallowed here, so a device that
                // gives no usable serial-number reply does not make the reader Invalid.
                try
                {
                    SerialPort.DiscardBuffer(true, true);
                    Thread.Sleep(50);
                    // Whatever this command sends back is cleared by the discard that follows, so
                    // it cannot prefix the SNUM reply.
                    WriteToSerialPort("form");
                    Thread.Sleep(50);
                    SerialPort.DiscardBuffer(true, true);
                    Thread.Sleep(50);
                    Thread.Sleep(50);
                    // The reply is split on ':' and the second part becomes the serial number; a
                    // reply such as "Serial : A1" gives "A1". A reply without ':' makes rec[1]
                    // throw, which the inner catch absorbs.
                    var rec = SerialPort.WriteAndRead("SNUM", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0).Split(':');
                    ConcreteComm.Serial = rec[1].Trim();
                    // Copies the serial number back to the communication object the caller passed
                    // in, so the caller can read it too.
                    iosp.Serial = ConcreteComm.Serial;
                    Thread.Sleep(50);

                    var ver = SerialPort.WriteAndRead("VERS", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0).Trim();
                    Thread.Sleep(50);
                }
                catch
                {
                    // do nothing
                }

                // test autodetection here
                var test = SerialPort.WriteAndRead("form 3.2 Tdf \" | \"STAT", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0);
                // The format command is sent outside the inner try, so if it throws, the outer
                // catch marks the reader Invalid. Its reply is only written to the console.
                Console.WriteLine(test); 
            }
            catch
            {
                State = StateE.Invalid;
            }

            // Channels are registered under the enum key names; DoAdditionalWork and Data look
            // them up by the same ToString() keys, so renaming an enum member changes the channel
            // name.
            Data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDPT14xKey.FP_DP.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            Data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDPT14xKey.Tdfstd.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            Data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDPT14xKey.PPMV.ToString(), new OwnerInfo(this), Physics.CategoryE.AbsHumidity, Physics.UnitE.DimensionlessInPPM, Physics.UnitE.DimensionlessInPPM, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            Data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDPT14xKey.SensorP.ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInBar, Physics.UnitE.PressureInBar, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            // The Status channel holds a code from 1 to 4, set in DoAdditionalWork and listed in
            // the help dialog.
            Data.Channels.Add(new MBasicInstrumentChannel(InstrumentVaisalaDPT14xKey.Status.ToString(), new OwnerInfo(this), Physics.CategoryE.AbsHumidity, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The menu exists only where the program's main window is.
            if (Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            // The menu tree from CreateTree goes into Section3, and PostActionHandler is passed as
            // the callback for item actions.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }
        #region Methods

        /// <summary>
        /// Runs one poll cycle after the base work. Every step sits in one try, so a failure
        /// partway keeps the values already set in this call; for example, Status can be updated
        /// while a bad temperature leaves FP_DP unchanged.
        /// </summary>
        protected override void DoAdditionalWork()
        {
                        base.DoAdditionalWork();
            Console.WriteLine("Vaisala DPT 14x");
            try
            {
                // request dp
                WriteToSerialPort("send");
                // ReadExisting takes only what arrived during this 50 ms wait, and the discard
                // that follows clears the rest so it cannot prefix the next poll.
                Thread.Sleep(50);
                string rec = SerialPort.ReadExisting();
                SerialPort.DiscardBuffer(true, true);
                Console.WriteLine("send: " + rec);

               string temperature = "";
                // A reply such as "-40.12 | h" splits into "-40.12 " and " h". The default number
                // styles accept the trailing space when the text is converted. A reply without '|'
                // makes vals[1] throw, and the catch handles it.
                var vals = rec.Trim().Split('|');
                temperature = vals[0];
                string status = vals[1];
                // Contains is case-sensitive, and the checks run in order, so "h" takes priority:
                // a status containing both "h" and "A" gives 2. If no letter matches, the code is
                // 1.
                if(status.Contains("h"))
                {
                    Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Status.ToString(), 2);
                }
                else if(status.Contains("H"))
                {
                    Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Status.ToString(), 3);
                }
                else if (status.Contains("A"))
                {
                    Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Status.ToString(), 4);
                }
                else
                {
                    Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Status.ToString(), 1);
                }
                Console.WriteLine("FP | status: " + temperature + " | " + status);

                // set the temperature value
                Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.FP_DP.ToString(), Convert.ToDouble(temperature, CultureInfo.CreateSpecificCulture("en-US")));
                // also set sensor pressure ( from last setting)
                Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.SensorP.ToString(), DMTPressure);
                // SensorP is written in machine units (bar) and read back in SI, so the console
                // line shows the same pressure in both units, for example 2.5 and its pascal
                // value.
                Console.WriteLine(DMTPressure.ToString() + " .. " + Data.GetValueInUnitSI(InstrumentVaisalaDPT14xKey.SensorP.ToString()).ToString());
                // calculate ppmv
                
                var e = HumidityCalc.E(Convert.ToDouble(temperature, CultureInfo.CreateSpecificCulture("en-US")));
                // The temperature is parsed with the en-US culture, so a '.' decimal point is read
                // correctly whatever the system locale is. With x = e·F and P = DMTPressure·100000
                // Pa, ppmv = x / (P − x) · 10^6; at 2.5 bar and x = 250 Pa this gives 250 / 249750
                // · 10^6 ≈ 1001.
                var ppmv = e * HumidityCalc.F(Convert.ToDouble(temperature, CultureInfo.CreateSpecificCulture("en-US")), DMTPressure * 100000) / (DMTPressure * 100000 - e * HumidityCalc.F(Convert.ToDouble(temperature, CultureInfo.CreateSpecificCulture("en-US")), DMTPressure * 100000)) * 1000000;
                Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.PPMV.ToString(), ppmv);
                Console.WriteLine(e.ToString() + " .. " + ppmv.ToString());

                // Standard-pressure dew point: divides the vapour pressure by the sensor pressure
                // in bar (e / 2.5 at the default) and converts back to a dew or frost point. The
                // factor 1 leaves the quotient unchanged.
                Data.SetValueInUnitMachine(InstrumentVaisalaDPT14xKey.Tdfstd.ToString(), HumidityCalc.GetFPDP(e / DMTPressure*1));
            }
            catch (Exception e2)
            {
                // Errors are only printed, and the exception does not leave this method, so the
                // polling caller keeps running after a bad reply.
                Console.WriteLine(e2.Message);
            }
        }
        #endregion Methods

        #region Menu
        /// <summary>
        /// Builds the menu as a tree of NaviItem nodes. Items given a ReasonE are reported to
        /// PostActionHandler when chosen; items without one act only as containers.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var activationNormal = NaviItemBase.ActivationE.Enabled;
            var activationUnavailable = NaviItemBase.ActivationE.Disabled;
            var activationHidden = NaviItemBase.ActivationE.Hidden;

            // Gated items are disabled when the full menu tree is requested, and hidden otherwise.
            var activationUnavailableOrHidden = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree
                ? activationUnavailable
                : activationHidden;

            var root = new TreeNode<NaviItemBase>(new NaviItem("root", activationNormal));

            #region  Session 
            var session = root.AddChild(new NaviItem("Session", activationNormal));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, activationNormal));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, activationNormal));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, activationNormal));
            #endregion Session

            #region  Data 
            // The whole Data branch follows the average and stddev beta flag, so its child items
            // only become reachable when that flag is on.
            var data = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activationNormal : activationUnavailableOrHidden));
            var naviAvgAndStdDev = data.AddChild(new NaviItem("Average and stddev", (Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activationNormal : activationUnavailableOrHidden)));
            naviAvgAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, activationNormal));
            naviAvgAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, activationNormal));
            #endregion Data

            #region  Settings 
            var settings = root.AddChild(new NaviItem("Settings", activationNormal));
            // Common never uses activationNormal, so it is always disabled or hidden.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, activationUnavailableOrHidden));

            #region UNITS
            var units = settings.AddChild(new NaviItem("Units", activationNormal));
            var pressure = units.AddChild(new NaviItem("Pressure", activationNormal));
            // Each unit item carries its target unit as an extra argument, which arrives with the
            // OnUnitChanged reason.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.PressureInPsia));

            var flow = units.AddChild(new NaviItem("Flow", activationNormal));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.FlowInLitersPerHour));

            var temperature = units.AddChild(new NaviItem("Temperature", activationNormal));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.TemperatureInFahrenheit));

            var absoluteHumidity = units.AddChild(new NaviItem("Absolute humidity", activationNormal));
            absoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, activationNormal, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            #endregion UNITS

            #region LANGUAGE
            var language = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? activationNormal : activationUnavailableOrHidden));
            // Each language item carries the language name string that comes with
            // OnLanguageChanged.
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, activationNormal, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, activationNormal, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, activationNormal, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, activationNormal, "French"));
            #endregion LANGUAGE

            #endregion Settings 
            #region  Tools 
            var tools = root.AddChild(new NaviItem("Tools", activationNormal));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, activationNormal));

            #endregion Tools

            #region  About 
            var about = root.AddChild(new NaviItem("About", activationNormal));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, activationNormal));
            #endregion About
            return root;
        }

        /// <summary>
        /// Holds the supported data formats as a lazily filled, static enum-to-string map.
        /// </summary>
        private class DataForm
        {
            private static Dictionary<DataFormE, string> _dataForms;
            public static Dictionary<DataFormE, string> DataForms {
                get
                {
                    // The map is rebuilt when it is null or empty; since GetSupportedForms returns
                    // one entry, in practice it is built once on first access.
                    if(_dataForms == null || _dataForms.Count == 0)
                    {
                        _dataForms = GetSupportedForms();
                    }
                    return _dataForms;
                }      
            } 
            /// <summary>
            /// Trims only the input, not the stored values, and compares with string.CompareTo,
            /// which is culture-sensitive. The first equal value wins, and no match gives Unknown.
            /// A null argument throws at data.Trim().
            /// </summary>
            public static DataFormE CheckDataform(string data)
            {
                foreach(KeyValuePair<DataFormE, string> kvp in DataForms)
                {
                    if(kvp.Value.CompareTo(data.Trim()) == 0)
                    {
                        return kvp.Key;
                    }
                }
                return DataFormE.Unknown;
            }
            private static Dictionary<DataFormE, string> GetSupportedForms()

            {

                // The FormA text is the same format string the constructor sends after "form ".
                return new Dictionary<DataFormE, string>
                {
                    { DataFormE.FormA, "3.2 Tdf \" | \"STAT" }
                };
            }
            /// <summary>
            /// Joins the values with the separator, or with a newline when it is null. For example,
            /// values "a" and "b" with ", " give "a, b". The single entry here returns just that
            /// string, and an empty map gives "".
            /// </summary>
            public static string DataFormsAsString(string separator = null)
            {
                string ret = "";
                var sep = separator == null ? Environment.NewLine : separator;
                foreach(var kvp in DataForms)
                {
                    if(ret.Length > 0)
                    {
                        ret += sep;
                    }
                    ret += kvp.Value;
                }
                return ret;
            }
            /// <summary>
            /// Unknown = 0 is the value CheckDataform returns when no stored format matches.
            /// </summary>
            public enum DataFormE
            {
                Unknown = 0,
                FormA = 1
            }
        }
        /// <summary>
        /// Acts only on OnHelp; every other reason falls through to default and does nothing. The
        /// dialog lists the format prefixed with "form " and the status codes 1 to 4 that
        /// DoAdditionalWork writes to the Status channel.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, System.Type type)
        {
            switch(reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    {
                        MessageBox.Show("Autodetection does not work for Vaisala DPT143." + Environment.NewLine +
                                $"Supported data format:" + Environment.NewLine +
                                $"form " + DataForm.DataFormsAsString() + Environment.NewLine +
                                $"Status:" + Environment.NewLine +
                                $"1: Measurement" + Environment.NewLine +
                                $"2: Sensor heating active" + Environment.NewLine +
                                $"3: Purge active" + Environment.NewLine +
                                $"4: Autocalibration active",
                                $"Vaisala DPT14x", MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }
        #endregion Menu
    }
}
