/*
 * Talks to a climate chamber over a locked serial port, turning its text replies into temperature,
 * humidity, setpoint and status channels and sending temperature and humidity setpoints back.
 * CreateObject builds the reader, which registers five channels, initializes the profiler data
 * and, when a main window exists, adds the menu and settings views. Each DoAdditionalWork cycle
 * holds the serial port lock and picks a read path by instrument key: the KambicTK50CKLT key
 * parses one fixed-format TX_ALL reply, and every other key uses a per-field regex read with a TXD
 * fallback. Setpoints arrive through SendSetPt from the settings view or from profiler steps, are
 * converted from SI to each channel's machine unit, kept in nullable fields and re-sent on later
 * read cycles. One static lock object serializes each command-and-reply exchange.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using static EldeTra.instruments.InstrumentCommunications;
using EldeTra.lib;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Profiler;
using DRASATIX.WPF.Tools.Communication;
using static DRASATIX.WPF.Tools.Communication.LockableSerialPort;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static EldeTra.MVVM.Basic.InstrumentView;

namespace EldeTra.MVVM.KambicTempChamber
{
    /// <summary>
    /// Reader for one chamber connection; it also takes part in profiler runs through
    /// Profiler_NotificationReceived, which turns each step that is not completed into setpoint
    /// commands.
    /// </summary>
    public class MKambicTempChamberReader : MBasicInstrumentReaderWithProfiler,
      IProfiler
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Chooses the read protocol in DoAdditionalWork: KambicTK50CKLT takes the TX_ALL-only
        /// path, and every other key takes ReadInfoGeneric.
        /// </summary>
        private InstrumentCommunications.KeyE _key;

        /// <summary>
        /// Static, so every instance in the process shares it. C# lock is reentrant on the same
        /// thread, so SendSetPt can hold it while SetTemperature or SetRH lock it again without
        /// deadlocking.
        /// </summary>
        private static object _lockObject = new object();

        public enum ProfilerModeE { TwoChannels, ThreeChannels, FourChannels };
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;

        public IProfilerData PData { get; set; } = new ProfilerDataKambicTempChamber();

        public double TemperatureInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public int TemperatureCnt = 0;
        public double RHInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public int RHCnt = 0;

        public double Temperature = -999.0;
        public double RH = -999.0;

        /// <summary>
        /// Last requested temperature setpoint in the channel's machine unit. Null means none was
        /// requested yet, so nothing is sent. The shown code never resets it to null, so once set
        /// it is re-sent on every later read cycle.
        /// </summary>
        private double? _temperatureInUnitMachine = null;
        private int setPtTemperatureCnt = 6;
        private double? _rhInUnitMachine = null;
        private int setPtRHCnt = 6;

        /// <summary>
        /// Returns null unless the instance ends up Ready. A state still Undefined after
        /// construction is promoted to Ready, and any other state makes the factory give up.
        /// </summary>
        public static MKambicTempChamberReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, KeyE key, bool debugMode,
          ProfilerModeE profilerMode)
        {
            MKambicTempChamberReader instance = new MKambicTempChamberReader(iosp, data, key, debugMode, profilerMode);

            if (instance.State == StateE.Undefined)
                instance.State = StateE.Ready;

            if (instance.State != StateE.Ready)
                return null;

            return instance;
        }

        private MKambicTempChamberReader(ConcreteCommunication iosp, MBasicInstrumentData data, KeyE key, bool debugMode,
          ProfilerModeE profilerMode)
            : base(iosp, data, debugMode, true, false, false)
        {
            _key = key;
            _profilerMode = profilerMode;

            // The channel key is the enum name. SetValueInUnitMachine and the lookup in SendSetPt
            // find channels by that same string, so these names must stay in step with the enum.
            // Temperature channels use Celsius for both units, and humidity channels use percent.
            data.Channels.Add(new MBasicInstrumentChannel(KambicTempChamberKey.Temperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(KambicTempChamberKey.ActualStatus.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(KambicTempChamberKey.SetPtTemperature.ToString(), new OwnerInfo(this), Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(KambicTempChamberKey.RH.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(KambicTempChamberKey.SetPtRH.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // PData is initialized before the settings control is built, so the settings view model
            // sees initialized profiler data. The views exist only where the program's main window is.
            PData.Initialize(null, false);
            // PData is initialized before this check, so a headless run still has usable profiler
            // data but gets no views.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// The menu tree's actions go to PostActionHandler. The settings control gets a view model
        /// that holds this reader so it can call SendSetPt.
        /// </summary>
        private void AddViews()
        {
            UC.AddContent(ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));       // Menu tree
            UC.AddContent(ContentSection.Section3, new VKambicTempChamberControl(new VMKambicTempChamberControl(this)), false);      // Settings
        }

        // Called from command.Execute :  Do not trigger a lot of reads until the previous one has completed. 
        // For command.Execute it is too late to know that the reader is busy.
        // Not critical anyway.
        public void SendSetPt(KambicTempChamberKey key, double valueInSI)
        {
            // The two setpoint keys handled below are registered in the constructor, so their
            // channels supply the machine unit the chamber expects.
            Physics.UnitE unit = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            // The caller's value is in SI, and the chamber commands take the machine unit, so the
            // conversion happens here, before any command is built.
            double value = DRASATIX.WPF.Tools.Physics.Physics.UnitMan.Instance.FromSI(valueInSI, unit);
            lock (_lockObject)
            {
                // Keys other than the two setpoints fall through without any command being sent.
                switch (key)
                {
                    case KambicTempChamberKey.SetPtTemperature: {
                        SetTemperature(value);
                        break;
                    }
                    case KambicTempChamberKey.SetPtRH: {
                        SetRH(value);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Holds the serial port lock for the whole cycle. The catch-all inside swallows every
        /// exception, so Unlock is always reached and the port cannot be left locked by a failed
        /// read.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            SerialPort.Lock(MethodBase.GetCurrentMethod().Name);
            Console.WriteLine("loop");

            // default
            var actuals = "";

            try
            {
                if (_key == InstrumentCommunications.KeyE.KambicTK50CKLT)
                {
                    lock (_lockObject)
                    {
                        // A null reply is treated as a communication failure and only logged. An
                        // empty reply skips parsing and the setpoint re-send below.
                        actuals = SerialPort.WriteAndRead("TX_ALL", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                        if (actuals == null)
                            Logger.Error("Read actual values (\"TX_ALL\") communication problem");
                    }

                    if (!string.IsNullOrEmpty(actuals))
                    {
                        // ReadKambicTempChamberValues returns true even when the reply does not
                        // match its pattern. So setpoints are re-sent whenever a non-empty reply
                        // parsed without throwing.
                        if (ReadKambicTempChamberValues(actuals))
                        {
                            // Called without an argument, these re-send the stored setpoints. If
                            // none was ever requested, nothing is written.
                            SetTemperature();  // Set new setpt if changed by user
                            SetRH();          // Set new setpt if changed by user
                        }
                    }
                }
                else
                {
                    // The read and both setpoint writes run under one lock hold, so a SendSetPt
                    // from another thread cannot slip in between them.
                    lock (_lockObject)
                    {
                        ReadInfoGeneric();
                        SetTemperature();
                        SetRH();
                    }
                }
            }
            catch (Exception) { }

            SerialPort.Unlock(MethodBase.GetCurrentMethod().Name);


        }


        /// <summary>
        /// Returns the first capture group's text, or an empty string when nothing matches. A .NET
        /// named group is numbered after unnamed groups, so the lone (?&lt;T&gt;…) is group 1.
        /// Example: pattern Rhc= on "Rhc= 45.2" gives "45.2".
        /// </summary>
        private string GetSingleMatch(string pattern, string text)
        {
            string firstMatch = "";
            Regex reg = new Regex(pattern);
            Match match = reg.Match(text);

            if (match.Success && match.Groups.Count >= 2)
            {
                firstMatch = match.Groups[1].Value;
            }
            return firstMatch;
        }


        /// <summary>
        /// Tries TX_ALL first and falls back to TXD when the reply is null or empty. Each field is
        /// then pulled out on its own, so fields missing from either reply format only affect their
        /// own channel.
        /// </summary>
        private void ReadInfoGeneric()
        {
            // default
            var actuals = SerialPort.WriteAndRead("TX_ALL", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            if (string.IsNullOrEmpty(actuals))
            {
                // Version 2 test
                actuals = SerialPort.WriteAndRead("TXD", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 1, 1000, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
            }
            if (!string.IsNullOrEmpty(actuals))
            {
                string match = GetSingleMatch(@"\s*T=\s*(?<T>[-+]?[\d.]+)", actuals);
                try
                {
                    var temp = Convert.ToDouble(match, CultureInfo.CreateSpecificCulture("en-US"));
                    // The parsed number only checks that the string is numeric. The raw matched
                    // string is what gets stored.
                    _data.SetValueInUnitMachine(KambicTempChamberKey.Temperature.ToString(), match, -999.0);
                }
                catch
                {
                    // Version 2 test
                    match = GetSingleMatch(@"\s*Tk=\s*(?<T>[-+]?[\d.]+)", actuals);
                    _data.SetValueInUnitMachine(KambicTempChamberKey.Temperature.ToString(), match, -999.0);
                }

                // Matches are anchored only by their field label, so the order of fields in the
                // reply does not matter.
                match = GetSingleMatch(@"\s*Rhc=\s*(?<T>[-+]?[\d.]+)", actuals);
                _data.SetValueInUnitMachine(KambicTempChamberKey.RH.ToString(), match, -999.0);
                match = GetSingleMatch(@"\s*Tset=\s*(?<T>[-+]?[\d.]+)", actuals);
                _data.SetValueInUnitMachine(KambicTempChamberKey.SetPtTemperature.ToString(), match, -999.0);
                match = GetSingleMatch(@"\s*RhSet=\s*(?<T>[-+]?[\d.]+)", actuals);
                _data.SetValueInUnitMachine(KambicTempChamberKey.SetPtRH.ToString(), match, -999.0);
                // Stored as the ActualStatus channel. Example: "RUN= 1" gives "1".
                match = GetSingleMatch(@"\s*RUN=\s*(?<T>[-+]?[\d.]+)", actuals);
                _data.SetValueInUnitMachine(KambicTempChamberKey.ActualStatus.ToString(), match, -999.0);
            }
        }

        /// <summary>
        /// A null argument keeps the stored setpoint, and a value replaces it. The en-US culture
        /// always puts a '.' decimal point in the command, so 21.5 is sent as "SETTEMP=21.5"
        /// whatever the PC's regional settings are.
        /// </summary>
        public void SetTemperature(double? temperatureInUnitMachine = null)
        {
            this._temperatureInUnitMachine = temperatureInUnitMachine == null ? this._temperatureInUnitMachine : temperatureInUnitMachine;

            if (this._temperatureInUnitMachine == null)
                return;

            lock (_lockObject)
            {
                var response = SerialPort.WriteAndRead("SETTEMP=" + Convert.ToString(this._temperatureInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (response == null)
                    Logger.Error("Set temperature (\"SETTEMP\") communication problem)");
            }
        }

        public int SetPtTemperatureCnt { get => setPtTemperatureCnt; set => setPtTemperatureCnt = value; }

        /// <summary>
        /// Same scheme as SetTemperature for humidity. For example, a stored 45 goes out as
        /// "SETRH=45", and with nothing stored nothing is sent.
        /// </summary>
        public void SetRH(double? rhInUnitMachine = null)
        {
            this._rhInUnitMachine = rhInUnitMachine == null ? this._rhInUnitMachine : rhInUnitMachine;

            if (this._rhInUnitMachine == null)
                return;

            lock (_lockObject)
            {
                var response = SerialPort.WriteAndRead("SETRH=" + Convert.ToString(this._rhInUnitMachine, CultureInfo.CreateSpecificCulture("en-US")), ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (response == null)
                    Logger.Error("Set rh (\"SETRH\") communication problem)");
            }
        }


        public int SetPtRHCnt { get => setPtRHCnt; set => setPtRHCnt = value; }

        public object SaveConfigWindowPosition { get; private set; }

        /// <param name="actuals"> example: TX_ALL: Tk= 24.65  Tset= 20.00  Tramp= 0.00  RUN= 1  HE= 1  CN= 0  ID=   </param>
        private bool ReadKambicTempChamberValues(string actuals)
        {
            if (string.IsNullOrEmpty(actuals))
                return false;
            try
            {
                Regex regex = new Regex(@"TX_ALL:\s*Tk=\s*([+-]?\d*.\d*)\s*Tset=\s*([+-]?\d*.\d*)\s*Tramp=\s*([+-]?\d*.\d*)\s*RUN=\s*(\d*)\s*HE=\s*(\d*)\s*CN=\s*(\d*)\s*ID=\s*(.*)");
                Match match = regex.Match(actuals);
                // A reply that does not match leaves every channel as it was, but the method still
                // returns true.
                if (match.Success)
                {
                    _data.SetValueInUnitMachine(KambicTempChamberKey.ActualStatus.ToString(), match.Groups[4].Value, -999.0);
                    _data.SetValueInUnitMachine(KambicTempChamberKey.Temperature.ToString(), match.Groups[1].Value, -999.0);
                    _data.SetValueInUnitMachine(KambicTempChamberKey.SetPtTemperature.ToString(), match.Groups[2].Value, -999.0);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false, which makes DoAdditionalWork skip
                // that cycle's setpoint re-send.
                Logger.Error("ReadKambicTempChamberValues: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only checks that some reply arrived. Its content is not inspected, and a null reply is
        /// only logged.
        /// </summary>
        internal void StartGenerator()
        {

            lock (_lockObject)
            {
                var response = SerialPort.WriteAndRead("START", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (response == null)
                    Logger.Error("Start instrument (\"START\")  communication problem");
            }

        }

        internal void StopGenerator()
        {
            lock (_lockObject)
            {
                var response = SerialPort.WriteAndRead("STOP", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString);
                if (response == null)
                    Logger.Error("Stop instrument (\"STOP\")  communication problem");
            }
        }

        #region Profiler Interface
        protected override void Profiler_RegisterProperties()
        {
        }

        /// <summary>
        /// Reads Temperature, RH and Status from the step's record. The indexer throws if a key is
        /// missing, and the casts need boxed doubles. For a step that is not completed, both values
        /// are sent as SI setpoints through SendSetPt, and the stored values then repeat on every
        /// read cycle. Always returns true.
        /// </summary>
        public override bool Profiler_NotificationReceived(lib.PropertyCollection.Record<PropertyWithLanguage<PropertyKeysE>> setPoint,
            int index, Step step)
        {
            List<Enum> keys = new List<Enum>() { PropertyKeysE.Temperature, PropertyKeysE.RH, PropertyKeysE.Status };
            Dictionary<Enum, DRASATIX.WPF.Tools.Command.IObservableProperty> readData = step.Record.GetProperties(keys);
            StatusE status = (StatusE)readData[PropertyKeysE.Status].Value;
            if (status != StatusE.Completed)
            {
                // The serial port lock is held across both sends, so the temperature and humidity
                // commands go out back to back.
                SerialPort.Lock(MethodBase.GetCurrentMethod().Name);
                SendSetPt(KambicTempChamberKey.SetPtTemperature, (double)readData[PropertyKeysE.Temperature].Value);
                SendSetPt(KambicTempChamberKey.SetPtRH, (double)readData[PropertyKeysE.RH].Value);
                SerialPort.Unlock(MethodBase.GetCurrentMethod().Name);
            }
            return true;
        }
        #endregion


        /// <summary>
        /// Builds the navigation menu under a virtual root. Each leaf item carries a reason, and
        /// some also carry a unit or language payload with it.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE hingidden = NaviItemBase.ActivationE.Hidden;

            // Beta-gated items are Enabled when their own flag is set. Otherwise they show greyed
            // out (Disabled) if ShowFullMenuTree is on, and are Hidden if it is off.
            NaviItemBase.ActivationE defaultShowFullMenuTree = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hingidden;

            // Root node (only virtual)
            TreeNode<NaviItemBase> rootNode = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));

            // MENU SESSION
            TreeNode<NaviItemBase> session = rootNode.AddChild(new NaviItem("Session", enabled));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));

            // MENU DATA
            TreeNode<NaviItemBase> data = rootNode.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : defaultShowFullMenuTree));
            TreeNode<NaviItemBase> dataAverageAndStdDev = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : defaultShowFullMenuTree));
            dataAverageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            dataAverageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));


            // MENU SETTINGS
            TreeNode<NaviItemBase> settings = rootNode.AddChild(new NaviItem("Settings", enabled));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, defaultShowFullMenuTree));
            TreeNode<NaviItemBase> settingsUnits = settings.AddChild(new NaviItem("Units", enabled));

            TreeNode<NaviItemBase> settingsPressureUnits = settingsUnits.AddChild(new NaviItem("Pressure", enabled));
            // Unit items all share the OnUnitChanged reason and differ only by the unit they carry
            // as payload.
            settingsPressureUnits.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            settingsPressureUnits.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            settingsPressureUnits.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            settingsPressureUnits.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            settingsPressureUnits.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> settingsVolFlow = settingsUnits.AddChild(new NaviItem("Flow", enabled));
            settingsVolFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            settingsVolFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> settingsTempUnits = settingsUnits.AddChild(new NaviItem("Temperature", enabled));
            settingsTempUnits.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            settingsTempUnits.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            settingsTempUnits.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            TreeNode<NaviItemBase> settingsHumUnits = settingsUnits.AddChild(new NaviItem("Absolute humidity", enabled));
            settingsHumUnits.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            settingsHumUnits.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            settingsHumUnits.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));


            TreeNode<NaviItemBase> settingsLanguages = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : defaultShowFullMenuTree));
            // Language items carry the language name as their payload string.
            settingsLanguages.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            settingsLanguages.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            settingsLanguages.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            settingsLanguages.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            // MENU TOOLS
            TreeNode<NaviItemBase> tools = rootNode.AddChild(new NaviItem("Tools", enabled));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

            // MENU ABOUT
            TreeNode<NaviItemBase> about = rootNode.AddChild(new NaviItem("About", enabled));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

            return rootNode;
        }

        /// <summary>
        /// In this class only OnHelp is acted on, by showing a modal information box. Every other
        /// reason passes through here with no effect.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            if (reason == NaviItem.ReasonE.OnHelp)
            {
                MessageBox.Show("Important notes\r\n- A setpoint is sent to the KambicTempChamber after changing a value (changing the mode does not send a value automatically)\r\n" +
                                "- Use the refresh button to reload the setpoints from the KambicTempChamber\r\n" +
                                "- Colors\r\n  Green: Value synchronized\r\n  Yellow: Control mode not synchronized or value setting in progress\r\n  Red: Value setting in progress or value not synchronized\r\n\r\n" +
                                "If the Gecko software is connected to the KambicTempChamber it is no longer possible to change setpoints by the KambicTempChamber user interface because the values are overwritten by the Gecko software!", "KambicTempChamber help", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }
}
