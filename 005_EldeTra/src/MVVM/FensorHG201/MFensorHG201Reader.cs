/*
 * Drives a Fensor HG-201 over a serial link by turning setpoints into ASCII commands and writing
 * them to the device. SendSetPt takes an SI value, converts it to the matching channel's machine
 * unit, and passes it to SetControl, SetHumidity or SetTemperature. Each of those remembers the
 * last value, scales it where needed and writes it. Profiler steps feed humidity and temperature
 * setpoints into SendSetPt while holding the port lock. Writes are serialized by a static lock
 * object that all instances share. Because the constructor is private, instances come from
 * CreateObject, which adds the navigation menu and control view when a main window exists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using NLog;

using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.DataView;
using EldeTra.Core;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Profiler;

using PCLTools.Navigation;
using EldeTra.lib;
using EldeTra.MVVM.Instruments._Shared.Profiler;

namespace EldeTra.MVVM.FensorHG201
{
    /// <summary>
    /// Instance reads and writes to/from Fensor HG-201
    /// </summary>
    public class MFensorHG201Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        #region DATA

        #region Fields


        // Logger
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// lock-object for serializing Base and Parameter-PDU's
        /// </summary>
        private static Object _lockObject = new Object();

        // ProfilerModeE
        public enum ProfilerModeE
        {
            /// <summary>
            /// Channel-count choices for the profiler; the constructor stores the caller's choice
            /// in _profilerMode, which starts out as ThreeChannels.
            /// </summary>
            TwoChannels,
            ThreeChannels,
            FourChannels
        }


        // _profilerMode
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;


        #endregion // Fields

        #region Properties

        /// <summary>
        /// Last setpoints in machine units, kept so that a Set call with no argument resends the
        /// previous value. Each stays null until a first value arrives, and while it is null the
        /// matching Set method returns without writing anything.
        /// </summary>
        private double? _controlInUnitMachine;
        private double? _humidityInUnitMachine;
        private double? _temperatureInUnitMachine;

        /// <summary>
        /// The profiler data object is created here and then initialized with null in the
        /// constructor, before any views are built.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataFensorHG201();

        /// <summary>
        /// Only this class can assign these setpoint properties. Each one starts at double.MinValue
        /// until it is assigned.
        /// </summary>
        public double ControlInstrumentSetPt { get; private set; } = double.MinValue;
        public double HumidityInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double TemperatureInstrumentSetPt { get; private set; } = double.MinValue;

        #endregion Properties

        #endregion DATA

        #region METHODS

        // CreateObject
        public static MFensorHG201Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
        {
            // The constructor can leave State other than Undefined. In that case it is not
            // promoted to Ready and the factory returns null, so callers must check for null.
            var obj = new MFensorHG201Reader(iosp, data, debugMode, profilerMode);

            // Only Undefined is promoted here, and every other state is left untouched.
            if (obj.State == StateE.Undefined)
            {
                obj.State = StateE.Ready;
            }

            // A reader that is already Ready after construction also passes, because the test
            // checks the final state and not whether the promotion happened.
            return obj.State != StateE.Ready ? null : obj;
        }



        /// <summary>
        /// C'Tor
        /// </summary>
        /// <param name="iosp">IO channel (RS232, Telnet, USB etc.)</param>
        /// <param name="data">holding all instrument parameters (channels)</param>
        /// <param name="debugMode">true/false..generate debug output (switched off for productive mode)</param>
        /// <param name="profilerMode">number of channels used by the profiler</param>
        private MFensorHG201Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
            : base(iosp, data, debugMode, useNewProfiler: true, todoCleanSolution_WorkaroundForHGx01: false, suppressCommunication: false)
        {
            // The mode is stored first, so it is set before PData and the views are set up.
            _profilerMode = profilerMode;

            // Profiler
            PData.Initialize(null);

            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                // AddViews uses UC, the content host, and CreateTree reads the feature flags of
                // the controller, so both happen only when a main window exists.
                AddViews();
            }
        }

        private void AddViews()
        {
            // The menu content gets the navigation tree and PostActionHandler, so menu actions
            // that the handler covers come back into this class. The second content is the device
            // control view, whose view model is bound to this reader.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, this.CreateTree(), null, PostActionHandler));

            // GUI
            UC.AddContent(InstrumentView.ContentSection.Section3, new VFensorHG201Control(new VMFensorHG201Control(this)));
        }

        /// <summary>
        /// A channel whose Key equals the enum's name must exist, because the lookup result is
        /// dereferenced at once with no null check.
        /// </summary>
        public void SendSetPt(FensorHG201Key key, double valueInSI)
        {
            MBasicInstrumentChannel channel = _data.Channels.FirstOrDefault(c => c.Key == key.ToString());
            Physics.UnitE unitMachine = channel.UnitMachine;
            // From here on the value is in the channel's machine unit. The Set methods below may
            // apply a further per-channel Factor on top of it.
            double valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);

            // This is the same static object that the Set methods lock on. C# monitors are
            // reentrant, so taking it again on the same thread inside SetHumidity or another
            // setter does not deadlock.
            lock (_lockObject)
            {
                switch (key)
                {
                    case FensorHG201Key.SetPtControl:
                        SetControl(valueInUnitMachine);
                        break;
                    case FensorHG201Key.SetPtHumidity:
                        SetHumidity(valueInUnitMachine);
                        break;
                    case FensorHG201Key.SetPtTemperature:
                        SetTemperature(valueInUnitMachine);
                        break;
                    // Any other key is ignored, so nothing is sent and no error is raised.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// This reader has no extra per-cycle work to do.
        /// </summary>
        protected override void DoAdditionalWork()
        {
        }

        public void SetControl(double? controlInUnitMachine = null)
        {
            // A null argument keeps the stored value. For example, SetControl(1) followed by
            // SetControl() sends ":SETCTRL=1" twice.
            _controlInUnitMachine = (controlInUnitMachine != null) ? controlInUnitMachine : _controlInUnitMachine;

            // Before a value has ever been given, a call with no argument does nothing.
            if (!_controlInUnitMachine.HasValue) { return; }

            lock (_lockObject)
            {
                // The en-US culture makes a decimal value use '.' even on machines with a comma
                // locale. The control value is not scaled by a Factor and not rounded, so it is
                // sent exactly as it is stored. The reply from WriteAndRead is not used.
                SerialPort.WriteAndRead(":SETCTRL=" + Convert.ToString(_controlInUnitMachine, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")),
                                        ConcreteComm.Communication.TerminatorSend,
                                        ConcreteComm.Communication.TerminatorReceive,
                                        0,
                                        10,
                                        LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty,
                                        true,
                                        false);
            }
        }

        public void SetHumidity(double? humidityInUnitMachine = null)
        {
            // Works the same way as in SetControl: null reuses the last humidity, and the stored
            // value is the unscaled machine-unit value, not the integer that is sent.
            _humidityInUnitMachine = (humidityInUnitMachine != null) ? humidityInUnitMachine : _humidityInUnitMachine;

            // A value that was never set means nothing is written.
            if (!_humidityInUnitMachine.HasValue) { return; }

            lock (_lockObject)
            {
                // The SetPtHumidity channel must exist, because Factor is read straight from the
                // lookup result.
                double factor = _data.Channels.FirstOrDefault(c => c.Key == FensorHG201Key.SetPtHumidity.ToString()).Factor;
                // Humidity is multiplied by the channel Factor before sending, because the device
                // takes tenths of percent as integers: per the help text, 15.7 %RH is sent as 157,
                // so the Factor for this scaling is 10. The result is rounded to a whole number.
                // The control setpoint gets no factor.
                double valueInUnitMachine = Math.Round(_humidityInUnitMachine.Value * factor);

                // Math.Round uses its default midpoint rule, which rounds to even. So a product of
                // exactly 2.5 is sent as 2, and 3.5 is sent as 4.
                SerialPort.WriteAndRead(":SETRH=" + Convert.ToString(valueInUnitMachine, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")),
                                        ConcreteComm.Communication.TerminatorSend,
                                        ConcreteComm.Communication.TerminatorReceive,
                                        0,
                                        10,
                                        LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty,
                                        true,
                                        false);
            }
        }

        public void SetTemperature(double? temperatureInUnitMachine = null)
        {
            // Null reuses the last temperature, just as the humidity and control setters reuse
            // theirs.
            _temperatureInUnitMachine = (temperatureInUnitMachine != null) ? temperatureInUnitMachine : _temperatureInUnitMachine;

            // A value that was never set means nothing is written.
            if (!_temperatureInUnitMachine.HasValue) { return; }

            lock (_lockObject)
            {
                // The SetPtTemperature channel must exist, because its Factor is read directly.
                double factor = _data.Channels.FirstOrDefault(c => c.Key == FensorHG201Key.SetPtTemperature.ToString()).Factor;
                // Same scaling and rounding as humidity: per the help text, 22.4 °C is sent as 224.
                double valueInUnitMachine = Math.Round(_temperatureInUnitMachine.Value * factor);

                // Negative values keep their sign. With a factor of 10, -5.3 becomes -53 and is
                // sent as ":SETT=-53".
                SerialPort.WriteAndRead(":SETT=" + Convert.ToString(valueInUnitMachine, System.Globalization.CultureInfo.CreateSpecificCulture("en-US")),
                                        ConcreteComm.Communication.TerminatorSend,
                                        ConcreteComm.Communication.TerminatorReceive,
                                        0,
                                        10,
                                        LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty,
                                        true,
                                        false);
            }
        }

        /// <summary>
        /// Register profiling properties
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads Humidity, Temperature and Status from the step's record. Setpoints are sent only
        /// for steps that are not Completed. The step values are read as %RH and °C, turned into SI
        /// here, and then SendSetPt converts them to each channel's machine unit.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Status is fetched together with the two setpoints, so a single GetProperties call
            // supplies everything the decision and the sends need.
            List<Enum> sEnums = new List<Enum> { PropertyKeysE.Humidity, PropertyKeysE.Temperature, PropertyKeysE.Status };
            var dict = step.Record.GetProperties(sEnums);

            // The Status entry must be present in the record and must hold a value that can be
            // cast to StatusE.
            var status = (StatusE)dict[PropertyKeysE.Status].Value;

            // A Completed step leaves the device unchanged, so it keeps its current setpoints.
            if (status != StatusE.Completed)
            {
                // The port stays locked across both setpoints, so the humidity and temperature of
                // one step reach the device together. No other user of the port can send between
                // them. Unlock is in a finally, so an exception between these calls does not leave
                // the port locked.
                SerialPort.Lock("Profiler_NotificationReceived");
                try
                {
                    // Humidity is sent before temperature. Each Value must be a boxed double,
                    // because the (double) cast unboxes it.
                    SendSetPt(FensorHG201Key.SetPtHumidity, Physics.UnitMan.Instance.ToSI((double)dict[PropertyKeysE.Humidity].Value, Physics.UnitE.DimensionlessInPercent));
                    SendSetPt(FensorHG201Key.SetPtTemperature, Physics.UnitMan.Instance.ToSI((double)dict[PropertyKeysE.Temperature].Value, Physics.UnitE.TemperatureInCelsius));
                }
                finally
                {
                    SerialPort.Unlock("Profiler_NotificationReceived");
                }
            }
            // The method reports true in every case, whether the step sent setpoints or was
            // skipped as Completed.
            return true;
        }

        #endregion METHODS

        #region Navigation Tree - CreateTree()

        /// <summary>
        /// Builds the navigation menu that AddViews hands to AddContentMenu. Items that carry a
        /// ReasonE raise that reason, and some of them also carry a unit or a language name as
        /// data.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var enabled = NaviItemBase.ActivationE.Enabled;
            var activeReadOnly = NaviItemBase.ActivationE.Disabled;
            var hidden = NaviItemBase.ActivationE.Hidden;
            // Beta items show as Disabled, meaning visible but inactive, when ShowFullMenuTree is
            // on; otherwise they are Hidden. A feature whose own flag is on is shown Enabled
            // instead.
            var betaFeatureEnabled = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? activeReadOnly : hidden;

            // Menu tree
            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            {
                // The braces below only group the child items visually; they do not limit any
                // scope that matters here.
                TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", enabled));
                {
                    session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
                    session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
                    session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));
                }

                // The data variable holds the node returned by the second AddChild, and the items
                // below are added to it, under "Average and stddev" inside "Data". Both levels
                // share the EnableAverageAndStdDevClearing flag.
                TreeNode<NaviItemBase> data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaFeatureEnabled))
                                                           .AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaFeatureEnabled));
                {
                    // Each entry selects a different window for average and standard deviation: a
                    // sample count, or the last 1 to 60 minutes.
                    data.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
                    data.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
                }

                TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", enabled));
                {
                    // "Common" has no flag of its own, so it follows the beta visibility setting
                    // alone.
                    settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, betaFeatureEnabled));

                    TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", enabled));
                    {
                        TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", enabled));
                        {
                            // Unit items all raise OnUnitChanged and carry their Physics.UnitE as
                            // the data value.
                            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
                            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
                            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
                            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
                            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
                        }
                        TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", enabled));
                        {
                            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
                            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
                        }
                        TreeNode<NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", enabled));
                        {
                            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
                            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
                            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
                        }
                        TreeNode<NaviItemBase> humidity = units.AddChild(new NaviItem("Absolute humidity", enabled));
                        {
                            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
                            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
                        }
                    }

                    // Language visibility follows EnableLanguageSupport, and falls back to the
                    // beta visibility setting when that flag is off.
                    TreeNode<NaviItemBase> language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : betaFeatureEnabled));
                    {
                        // Each language item carries its name as a string payload with
                        // OnLanguageChanged.
                        language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
                        language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
                        language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
                        language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));
                    }
                }

                TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", enabled));
                {
                    // Opens a MiniTerm for the connected port.
                    tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));
                }

                TreeNode<NaviItemBase> about = root.AddChild(new NaviItem("About", enabled));
                {
                    // OnHelp is one of the reasons that PostActionHandler handles.
                    about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));
                }
            }
            return root;
        }

        /// <summary>
        /// Receives menu actions from AddContentMenu. Only OnHelp is handled in this method, and
        /// every other reason reaches the switch and leaves it with no action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    // The help text states the port settings and the '\r' terminator for each
                    // direction. It lists the command set, and its SETCTRL, SETRH and SETT set
                    // forms match the strings that SetControl, SetHumidity and SetTemperature
                    // build.
                    MessageBox.Show("Fensor HG-201\r\n" +
                                        "Communication defaults:\r\n" +
                                            "- 9600 Baud, 8 Databits, 1 Stopbit, No parity\r\n" +
                                            "- Termination for Gecko-TX: \\r\r\n" +
                                            "- Termination for instrument-TX: \\r\r\n" +
                                        "Supported commands:\r\n" +
                                            "- :ID?\r\n" +
                                            "- :SN?\r\n" +
                                            "- :FW?\r\n" +
                                            "- :CTRL?\r\n" +
                                            "- :RH? (157 for 15.7% RH)\r\n" +
                                            "- :T? (224 for 22,4°C)\r\n" +
                                            "- :SETCTRL?\r\n" +
                                            "- :SETRH? (157 for 15.7% RH)\r\n" +
                                            "- :SETT? (224 for 22,4°C)\r\n" +
                                            "- :SETCTRL=[0/1]\r\n" +
                                            "- :SETRH=[n] (157 for 15.7% RH)\r\n" +
                                            "- :SETT=[n] (224 for 22,4°C)\r\n",
                                        "FensorHG201 help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
        }

        #endregion
    }
}
