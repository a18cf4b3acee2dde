/*
 * Drives an instrument whose saturator temperature setpoint is written with "STS=" commands, read
 * back with "STS", and started or stopped with "STC=1"/"STC=0", all as text over the reader's
 * serial communication object. The private constructor registers two channels (ActualStatus and
 * SatTempSP), the generic help channels, a navigation menu and the instrument control view. After
 * that, DoAdditionalWork polls "STS" on each pass, and the user (via SendSetPt) or the profiler
 * (via Profiler_NotificationReceived) can push a new setpoint. The last setpoint is kept in
 * _saturatorTemperatureInUnitMachine, and each poll re-sends it. Every WriteAndRead runs inside
 * the static _lockObject, so commands and their replies never interleave.
 */
using EldeTra.DataView;
using static EldeTra.instruments.InstrumentCommunications;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments.BrooksGF80;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.QrometricFPG100
{
    /// <summary>
    /// Reader for one instrument connection that also takes setpoints from the profiler through
    /// IProfiler.
    /// </summary>
    public class MQrometricFPG100Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        public int TemperatureCnt = 0;
        /// <summary>
        /// Profiler data object; its Initialize call runs in the constructor before the control
        /// view is added.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataQrometricFPG100(); //Initalize here because events are generated during init


        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
#pragma warning disable IDE1006 // Benennungsstile
        /// <summary>
        /// Backing field for SetPtTemperatureCnt, starting at 6.
        /// </summary>
        private int setPtTemperatureCnt = 6;
#pragma warning restore IDE1006 // Benennungsstile
        public double TemperatureInstrumentSetPtInSI { get; private set; } = Double.MinValue;
        /// <summary>
        /// Last saturator setpoint in the instrument's own unit; null until the first value is
        /// supplied, which keeps SetSaturatorTemperature from sending anything.
        /// </summary>
        private double? _saturatorTemperatureInUnitMachine;
        public double Temperature = -999;


        //----------------------------------------------------------------------------------
        public static MQrometricFPG100Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode)
        {
            // Construction goes through this factory because the constructor is private; callers
            // must handle a null result.
            var target = new MQrometricFPG100Reader(iosp, data, debugMode, profilerMode);
            // A freshly built reader left in Undefined is promoted to Ready; any state other than
            // Ready after that makes the factory return null.
            if (target.State == StateE.Undefined)
                target.State = StateE.Ready;
            if (target.State != StateE.Ready)
                return null;

            return target;
        }


        /// <summary>
        /// Static, so one lock is shared by every instance of this reader and serializes all
        /// command/response exchanges across them.
        /// </summary>
        static object _lockObject = new object();
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;
        /// <summary>
        /// Channels are added to the shared data object before any view is built, so the menu and
        /// control view can find them by key.
        /// </summary>
        private MQrometricFPG100Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, ProfilerModeE profilerMode) : base(iosp, data, debugMode, true)
        {
            //-- Channels --
            _profilerMode = profilerMode;

            // this channel is required for some profiler steps
            data.Channels.Add(new MBasicInstrumentChannel(
                                InstrumentQrometricFPG100.ChannelKeyE.ActualStatus.ToString(),
                                new OwnerInfo(reader: this),
                                Physics.CategoryE.Unknown,
                                Physics.UnitE.DimensionlessInPercent,
                                Physics.UnitE.DimensionlessInPercent,
                                false,
                                "",
                                1));


            // this channel is required for some profiler steps
            data.Channels.Add(new MBasicInstrumentChannel(
                                InstrumentQrometricFPG100.ChannelKeyE.SatTempSP.ToString(),
                                new OwnerInfo(reader: this),
                                Physics.CategoryE.Temperature,
                                Physics.UnitE.TemperatureInCelsius,
                                Physics.UnitE.TemperatureInCelsius,
                                false,
                                "",
                                1));




            //Store the HELP Text to the Channel
            var key = iosp.Communication.Key.ToString();
            // The help text is looked up by the communication key and stored with an empty channel
            // list.
            GenericChannels genericChannel = new()
            {
                Help = GenericChannels.GetHelp(key),
                ChannelList = new(),
            };

            AddGeneriChannels(ref data, key, genericChannel);

            // The menu tree from CreateTree is wired to PostActionHandler, which reacts to the
            // Help entry.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            PData.Initialize(null, false);

            // The control view is added last, after the channels and profiler data exist.
            UC.AddContent(InstrumentView.ContentSection.Section3, new VQrometricFPG100Control(new VMQrometricFPG100Control(this)));
            Logger.Error("Initialized");
        }


        /// <summary>
        /// Converts an SI value into the target channel's machine unit before sending. For
        /// SatTempSP that unit is Celsius, as set in the constructor. Only SatTempSP is handled;
        /// any other key returns without sending anything.
        /// </summary>
        public void SendSetPt(InstrumentQrometricFPG100.ChannelKeyE key, double valueInSI)
        {
            // Channels are matched by the enum name, as in the Add calls in the constructor.
            MBasicInstrumentChannel ch = _data.Channels.FirstOrDefault(c => c.Key == key.ToString());
            Physics.UnitE toUnitMachine = ch.UnitMachine;
            double valueinMaschineUnit = Physics.UnitMan.Instance.FromSI(valueInSI, toUnitMachine);
            // The lock is re-entered inside SetSaturatorTemperature; C# Monitor locks are
            // reentrant, so the same thread does not block itself.
            lock (_lockObject)
            {


                switch (key)
                {
                    case InstrumentQrometricFPG100.ChannelKeyE.SatTempSP:
                        SetSaturatorTemperature(valueinMaschineUnit);
                        break;

                    default:
                        return;

                }
            }
        }



        /// <summary>
        /// Polling step, run with the communication object locked by name. It reads the current
        /// saturator setpoint, stores it in the SatTempSP channel, and then re-sends the remembered
        /// setpoint.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            Comm.Lock("DoAdditionalWork");
            Console.WriteLine("loop");

            string answer = "";

            // Any exception in the exchange or parsing is caught and dropped, so execution always
            // reaches Comm.Unlock below.
            try
            {
                //In this case additional work is used for the continuious reading
                lock (_lockObject)
                {


                    // The WriteAndRead arguments are used unchanged by every command in this
                    // class. A failed exchange yields null instead of throwing, because of
                    // ReturnNullString.
                    answer = Comm.WriteAndRead($"STS", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10,
                            LockableSerialPort.ExceptionHandlingE.ReturnNullString); // These "write and receive" commands need to be perfomed sequentially (or guarded by a lock)


                    if (answer != null)
                    {
                        // The reply is parsed with en-US rules, so "21.5" becomes 21.5 regardless
                        // of the machine's locale. A non-numeric reply throws and is swallowed by
                        // the catch below.
                        _data.SetValueInUnitMachine(InstrumentQrometricFPG100.ChannelKeyE.SatTempSP.ToString(), double.Parse(answer, CultureInfo.CreateSpecificCulture("en-US")));
                        // Called with no argument, it re-sends the stored setpoint, or does
                        // nothing if none was ever set.
                        SetSaturatorTemperature();
                    }
                    else
                    {
                        Logger.Error($"Read actual values (\"STS\") communication problem");
                    }

                }
            }
            catch (Exception)
            {
            }




            Comm.Unlock("DoAdditionalWork");
        }

        /// <summary>
        /// Returns the text of the first capture group, or an empty string when there is no match
        /// or the pattern has no group. For example, pattern "STS=(\d+)" on "STS=20" gives "20".
        /// </summary>
        string GetSingleMatch(string pattern, string text)
        {
            string value = "";
            Regex regex = new(pattern);
            Match match = regex.Match(text);

            if (match.Success && match.Groups.Count >= 2)
            {
                value = match.Groups[1].Value;
            }

            return value;
        }






        /// <summary>
        /// A null argument keeps the previous value, so callers can re-send the last setpoint. A
        /// value is stored before sending, so it is remembered even if the exchange fails.
        /// </summary>
        public void SetSaturatorTemperature(double? saturatorTemperatureInUnitMachine = null)
        {
            this._saturatorTemperatureInUnitMachine = saturatorTemperatureInUnitMachine ?? this._saturatorTemperatureInUnitMachine;

            // _saturatorTemperatureInUnitMachine = null for the first call of SetSaturatorTemperature()
            if (!this._saturatorTemperatureInUnitMachine.HasValue) return;

            lock (_lockObject)
            {

                // The value is formatted with en-US rules, so 21.5 is sent as "STS=21.5" and never
                // with a decimal comma. The reply is only checked for null.
                var answer = Comm.WriteAndRead($"STS=" + Convert.ToString(_saturatorTemperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10,
                        LockableSerialPort.ExceptionHandlingE.ReturnNullString);


                // A failed exchange is only logged; the stored value is kept and is sent again on
                // the next poll.
                if (answer == null)
                {
                    Logger.Error("Set saturator temperature (\"STS\") communication problem)");
                }              
               
            }
        }
        /// <summary>
        /// Plain accessor for setPtTemperatureCnt with no validation.
        /// </summary>
        public int SetPtTemperatureCnt
        {
            get
            {
                return setPtTemperatureCnt;
            }
            set
            {
                setPtTemperatureCnt = value;
            }
        }
        public object SaveConfigWindowPosition { get; private set; }

        /// <summary>
        /// Sends "STC=1" under the shared lock; a null reply is only logged.
        /// </summary>
        internal void StartGenerator()
        {
            lock (_lockObject)
            {

                var answer = Comm.WriteAndRead($"STC=1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10,
                        LockableSerialPort.ExceptionHandlingE.ReturnNullString);

          
                if (answer == null)
                {
                    Logger.Error("Start instrument (\"STC=1\")  communication problem");
                }
                

            }
        }
        /// <summary>
        /// Sends "STC=0" under the shared lock; a null reply is only logged.
        /// </summary>
        internal void StopGenerator()
        {
            lock (_lockObject)
            {
                var answer = Comm.WriteAndRead($"STC=0", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10,
                      LockableSerialPort.ExceptionHandlingE.ReturnNullString);


                if (answer == null)
                {
                    Logger.Error("Stop instrument (\"STC=0\")  communication problem");
                }
                
                
            }
        }
        /// <summary>
        /// This reader registers no profiler properties of its own.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads the Temperature and Status properties from the step's record. Unless the step is
        /// already Completed, it sends the temperature as the saturator setpoint, treating it as an
        /// SI value via SendSetPt. It returns true in every case.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<Profiler.PropertyKeysE>> setPoint, int index, Step step)
        {
            // These keys must exist in the step record, because both are read through the indexer
            // below.
            var keys = new System.Collections.Generic.List<Enum> {
                                                                   Profiler.PropertyKeysE.Temperature,
                                                                   Profiler.PropertyKeysE.Status,
                                                                 };

            var properties = step.Record.GetProperties(keys);

            if ((StatusE)properties[Profiler.PropertyKeysE.Status].Value != StatusE.Completed)

            {
                // The named communication lock wraps the send, like the lock taken in
                // DoAdditionalWork.
                Comm.Lock("Profiler_NotificationReceived");
                SendSetPt(InstrumentQrometricFPG100.ChannelKeyE.SatTempSP, (double)properties[Profiler.PropertyKeysE.Temperature].Value); 
                Comm.Unlock("Profiler_NotificationReceived");
            }

            return true;
        }
      
        /// <summary>
        /// Builds the navigation menu attached in the constructor. Each leaf carries a reason
        /// value, and some also carry a unit or language argument.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            const NaviItemBase.ActivationE IlsActive = NaviItemBase.ActivationE.Enabled;
            const NaviItemBase.ActivationE DependsOnActivationExpert = NaviItemBase.ActivationE.Disabled;
            const NaviItemBase.ActivationE IsHidden = NaviItemBase.ActivationE.Hidden;
            // Expert-only entries are shown disabled when the full menu tree feature is on, and
            // hidden otherwise.
            var expertModeActivation = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ?
                DependsOnActivationExpert : IsHidden;

            var tree = new TreeNode<NaviItemBase>(new NaviItem("root", IlsActive));

            // Session
            var session = tree.AddChild(new NaviItem("Session", IlsActive));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, IlsActive));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, IlsActive));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, IlsActive));


            // Data
            var data = tree.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? IlsActive : expertModeActivation));
            {
                var averageStddev = data.AddChild(new NaviItem("Average and stddev",
                    Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? IlsActive : expertModeActivation));
                averageStddev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, IlsActive));
                averageStddev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, IlsActive));
            }


            // Settings
            var nodeSettings = tree.AddChild(new NaviItem("Settings", IlsActive));
            {
                nodeSettings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, expertModeActivation));


                var units = nodeSettings.AddChild(new NaviItem("Units", IlsActive));
                {
                    // Pressure
                    var nodeUnitsPressure = units.AddChild(new NaviItem("Pressure", IlsActive));
                    {
                        // The trailing unit is passed with the OnUnitChanged reason so the handler
                        // knows which unit was picked.
                        nodeUnitsPressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.PressureInPascal)); // SI unit !
                        nodeUnitsPressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.PressureInHectoPascal));
                        nodeUnitsPressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.PressureInMilliBar));
                        nodeUnitsPressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.PressureInBar));
                        nodeUnitsPressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.PressureInPsia));
                    }

                    // Flow
                    var nodeUnitsFlow = units.AddChild(new NaviItem("Flow", IlsActive));
                    {
                        nodeUnitsFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.FlowInLitersPerMinute));
                        nodeUnitsFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.FlowInLitersPerHour)); // SI Unit
                    }


                    // Temperature
                    var nodeUnitsTemperature = units.AddChild(new NaviItem("Temperature", IlsActive));
                    {
                        nodeUnitsTemperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.TemperatureInCelsius));
                        nodeUnitsTemperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.TemperatureInKelvin));
                        nodeUnitsTemperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.TemperatureInFahrenheit));
                    }

                    // Moisture mass content
                    var nodeUnitsAbsoluteHumidity = units.AddChild(new NaviItem("Absolute humidity", IlsActive));
                    {
                        nodeUnitsAbsoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.AbsHumidityInGrammPerLiter)); // SI unit !
                        nodeUnitsAbsoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                        nodeUnitsAbsoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, IlsActive, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
                    }
                }


                // Language
                var nodeLanguage = nodeSettings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? IlsActive : expertModeActivation));
                {
                    nodeLanguage.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, IlsActive, "Development"));
                    nodeLanguage.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, IlsActive, "English"));
                    nodeLanguage.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, IlsActive, "German"));
                    nodeLanguage.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, IlsActive, "French"));
                }
            }


            // Tools
            var tools = tree.AddChild(new NaviItem("Tools", IlsActive));
            {
                tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, IlsActive));
            }


            // About
            var about = tree.AddChild(new NaviItem("About", IlsActive));
            {
                about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, IlsActive));
            }
            


            return tree;
        }

        /// <summary>
        /// Only the Help reason is handled here; every other reason passes through with no effect.
        /// </summary>
        void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            if (reason == NaviItem.ReasonE.OnHelp)
            {
                // Shows a modal, fixed help text with an OK button.
                MessageBox.Show(@"Important notes
- A setpoint is sent to the QrometricFPG100 after changing a value (changing the mode does not send a value automatically)
- Use the refresh button to reload the setpoints from the QrometricFPG100
- Colors
  Green: Value synchronized
  Yellow: Control mode not synchronized or value setting in progress
  Red: Value setting in progress or value not synchronized

If the Gecko software is connected to the QrometricFPG100 it is no longer possible to change setpoints by the QrometricFPG100 user interface because the values are overwritten by the Gecko software!",
                        $"QrometricFPG100 help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }


        /// <summary>
        /// Selected through CreateObject and stored in _profilerMode by the constructor.
        /// </summary>
        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels,
        }
    }
}
