/*
 * Drives a two-output source/measure unit through the AgB29xx driver: output 1 is set up as a
 * fixed-range voltage source at 0 and output 2 as a current source whose level follows a current
 * set point. CreateObject runs the private constructor, which takes the serial port and
 * initialises the driver; only if that succeeds does it register the data channels, the set point
 * object, the menu tree and the control view. A failed initialisation leaves the reader Invalid,
 * and CreateObject then returns null. Each DoAdditionalWork cycle reads the currents of both
 * channels, derives a converted value from channel 1, drains the instrument error queue and writes
 * all of these into the reader's data channels. Current set points arrive from the MSetPoint
 * change event, from profiler steps and from the nested SetPoint class, and every path ends in
 * SetCurrent, which clamps the value and writes it to output 2 while holding the SerialPort lock.
 */
using Agilent.AgB29xx.Interop;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Profiler;
using static DRASATIX.WPF.Tools.Communication.LockableSerialPort;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.UserControls.SetPoint;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.MVVM.KeysightB2902A
{
    /// <summary>
    /// Reader for the instrument; it can only be built through CreateObject because the constructor
    /// is private.
    /// </summary>
    public class MKeysightB2902AReader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Driver session created in InitializeB29xx; the reading cycle and SetCurrent check it for
        /// null before use.
        /// </summary>
        private AgB29xx _driver;
        /// <summary>
        /// Output names read from the driver by index 1 and 2 during initialisation; SetCurrent
        /// writes only to the second and does nothing if it is null or empty.
        /// </summary>
        private string _nameOutput1;
        private string _nameOutput2;
        /// <summary>
        /// Last requested current in the SetPtCurrent channel's machine unit, stored after
        /// clamping; it is null until the first set point, and DoAdditionalWork publishes it on
        /// LocalSetPtCurrent.
        /// </summary>
        private double? _currentInUnitMachine;

        #region Overrides of MBasicInstrumentReader

        /// <summary>
        /// Method for registering a possible set point.
        /// </summary>
        /// <param name="setPoints">Dictionary containing the reference between set point key and communication command.</param>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            // Adds one SetPoint for SetPtCurrent to the reader's SetPoints collection, keyed by
            // the enum's name; the nested SetPoint class turns that key back into the enum with
            // Enum.TryParse.
            SetPoints.Add(KeysightB2902AKey.SetPtCurrent.ToString(), new SetPoint(KeysightB2902AKey.SetPtCurrent.ToString(), this));
        }
        #endregion

        /// <summary>
        /// Created in the constructor only after driver setup succeeds, so it stays null on an
        /// Invalid reader; GetValueInUnitSI reads its local value.
        /// </summary>
        public MSetPoint MSetPointCurrent { get; set; }
        /// <summary>
        /// Value callback handed to MSetPointCurrent: the local key returns the MSetPoint's own
        /// local value, the two channel keys read the stored data in SI, and any other key yields
        /// the -999.999 placeholder. A key of another enum type makes the cast throw.
        /// </summary>
        private double GetValueInUnitSI(Enum key)
        {
            if ((KeysightB2902AKey) key == KeysightB2902AKey.LocalSetPtCurrent)
            {
                return MSetPointCurrent.LocalSetPtInUnitSI;
            }
            else if ((KeysightB2902AKey) key == KeysightB2902AKey.SetPtCurrent)
            {
                return Data.GetValueInUnitSI(KeysightB2902AKey.SetPtCurrent.ToString());
            }
            else if ((KeysightB2902AKey) key == KeysightB2902AKey.Channel2Current)
            {
                return Data.GetValueInUnitSI(KeysightB2902AKey.Channel2Current.ToString());
            }
            return -999.999;
        }
        
        /// <summary>
        /// Only a reader in Ready state is returned. The constructor sets Invalid when driver setup
        /// fails; if the state is still Undefined it is promoted to Ready, and any other state
        /// gives null, so callers must check the result.
        /// </summary>
        public static MKeysightB2902AReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MKeysightB2902AReader retVal = new MKeysightB2902AReader(iosp, data,  debugMode);
            
            // If state is still default (not set by base class constructor), set to ready state
            if (retVal.State == StateE.Undefined)
            {
                retVal.State = StateE.Ready;
            }

            // Device may not reach ready state, validate
            if (retVal.State != StateE.Ready)
            {
                return null;
            }

            return retVal;
        }

        #region IProfiler

        /// <summary>
        /// Profiler data for this instrument; the constructor initialises it with null and false
        /// after the channels and the menu are set up.
        /// </summary>
        public IProfilerData PData { get; set; } = new ProfilerDataKeysightB2902A();

        #endregion

        #region Profiler specific members

        public double CurrentInstrumentSetPt { get; private set; } = double.MinValue;

        #endregion

        #region Constructor
        /// <summary>
        /// Order matters here: the port is taken first, then the driver is initialised, and only on
        /// success are the channels, set point and views created, so an Invalid reader has no
        /// channels registered.
        /// </summary>
        private MKeysightB2902AReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode, false, false, true)
        {
            // Communication is suppressed in the base, so the reader takes its port itself; the set
            // points lock it.
            this.SerialPort = Core.Scanning.SerialCom.SerialPortManager.Instance.Get(this.ConcreteComm.PortName);

            // Runs before the channels are registered. If initialisation fails, the reader is
            // marked invalid (so CreateObject gives null) and the constructor returns early.
            if (!InitializeB29xx())
            {
                State = StateE.Invalid; return;
            }

            //Register all channels
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.LocalSetPtCurrent.ToString(), new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInMicroAmperes, Physics.UnitE.CurrentInMicroAmperes));
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.SetPtCurrent.ToString(), new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInMicroAmperes, Physics.UnitE.CurrentInMicroAmperes));
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.Channel1Current.ToString(),  new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInMicroAmperes, Physics.UnitE.CurrentInMicroAmperes));
            // The MSetPoint is keyed by Channel2Current and reads its values through
            // GetValueInUnitSI; it is given 0 and 0.02, the same numbers SetCurrent clamps to.
            MSetPointCurrent = new MSetPoint(KeysightB2902AKey.Channel2Current.ToString(),GetValueInUnitSI, KeysightB2902AKey.LocalSetPtCurrent, KeysightB2902AKey.SetPtCurrent, KeysightB2902AKey.Channel2Current, Physics.UnitE.CurrentInMicroAmperes, 0, 0.02);
            // Each change of the local set point is forwarded to SendSetPt through this handler.
            MSetPointCurrent.SetPtChangedEvent += MSetPoint_SetPtChangedEvent;
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.Channel2Current.ToString(),  new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInMicroAmperes, Physics.UnitE.CurrentInMicroAmperes));

            // Channel1Converted is registered as a pressure in kilopascals; DoAdditionalWork fills
            // it from channel 1's measured current.
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.Channel1Converted.ToString().ToString(), new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.PressureInKiloPascal, Physics.UnitE.PressureInKiloPascal));

            // Holds 1 or 0 from the error queue drain in DoAdditionalWork.
            data.Channels.Add(new MBasicInstrumentChannel(KeysightB2902AKey.Error.ToString(), new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor));

            // Menu built by CreateTree, with PostActionHandler run after each menu action.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            //PData
            PData.Initialize(null, false);

            UC.AddContent(InstrumentView.ContentSection.Section3, new VKeysightB2902AControl(new VMKeysightB2902AControl(this)), false);
        }
        
        /// <summary>
        /// Configures both outputs and starts measuring; any exception in the sequence is caught
        /// and reported as false, which the constructor turns into Invalid state.
        /// </summary>
        private bool InitializeB29xx()
        {
            try
            {
                _driver = new AgB29xx();
                
                _driver.Initialize("SMU_B2902A", false, true, null);
                _nameOutput1 = _driver.Outputs.Name[1];
                // Output 1 becomes a voltage source with auto-range off, a fixed 0.210 range,
                // level 0 and a floating low terminal.
                _driver.Outputs[_nameOutput1].Type = AgB29xxOutputTypeEnum.AgB29xxOutputTypeVoltage;
                _driver.Outputs[_nameOutput1].Voltage.AutoRangeEnabled = false;
                _driver.Outputs[_nameOutput1].Voltage.Range = 0.210;
                _driver.Outputs[_nameOutput1].Voltage.Level = 0;
                _driver.Outputs[_nameOutput1].LowTerminalState = AgB29xxOutputLowTerminalStateEnum.AgB29xxOutputLowTerminalStateFloat;

                _nameOutput2 = _driver.Outputs.Name[2];
                // Output 2 becomes a current source with auto-range off, a fixed 0.0105 range and
                // level 0; later only SetCurrent changes this level.
                _driver.Outputs[_nameOutput2].Type = AgB29xxOutputTypeEnum.AgB29xxOutputTypeCurrent;
                _driver.Outputs[_nameOutput2].Current.AutoRangeEnabled = false;
                _driver.Outputs[_nameOutput2].Current.Range = 0.0105;
                _driver.Outputs[_nameOutput2].Current.Level = 0;

                // Sets a voltage compliance of 5 on the measurement item looked up through index
                // 2.
                _driver.Measurements.Item[_driver.Measurements[2]].Voltage.ComplianceValue = 5;

                // Both outputs are enabled only after their type, range and level are set, so they
                // start at level 0.
                _driver.Outputs[_driver.Outputs.Name[1]].Enabled = true;
                _driver.Outputs[_driver.Outputs.Name[2]].Enabled = true;
                
                string channels = "1,2";
                // Starts triggering on channels 1 and 2, the same two channels the reading cycle
                // queries.
                _driver.Trigger.Initiate(channels);
            }
            catch { return false; }
            return true;
        }
        
        /// <summary>
        /// Bridges the MSetPoint change event to SendSetPt; the event's read key is cast to
        /// KeysightB2902AKey and the local value is passed as SI.
        /// </summary>
        private void MSetPoint_SetPtChangedEvent(object sender, MSetPoint.SetPtChangedEventArgs e)
        {
            SendSetPt((KeysightB2902AKey)e.ReadSetPtKey, e.LocalSetPtInUnitSI);
        }

        /// <summary>
        /// Converts an SI value into the machine unit of the channel whose key matches and applies
        /// it; only SetPtCurrent reaches the instrument, and other keys are converted and dropped.
        /// Exceptions are caught, including a key with no matching channel, where FirstOrDefault
        /// gives null and reading UnitMachine throws, and the port is unlocked afterwards.
        /// </summary>
        public void SendSetPt(KeysightB2902AKey key, double valueInSI)
        {
            // Takes the port (after a reading cycle that holds it) before the set point is written.
            SerialPort.Lock("MKeysightB2902AReader.SendSetPt");
            try
            {
                //Get unit machine from passed in key
                Physics.UnitE unitMachine = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
                
                //unit machine (eg psi) to unit SI
                double valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unitMachine);
                if (key == KeysightB2902AKey.SetPtCurrent)
                {
                    SetCurrent(valueInUnitMachine);
                        
                }
            }
            catch (Exception e)
            { }
            SerialPort.Unlock("MKeysightB2902AReader.SendSetPt");
        }

        #endregion

        /// <summary>
        /// Runs once per reading cycle after the base work and refreshes every channel this reader
        /// registered.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();

            // Placeholders used when there is no driver; the current channels then get -999.999
            // without unit conversion.
            var values = new double[] { -999.999, -999.999 };
            if (_driver != null)
            {
                // GetResults returns an object that is cast to double[]; index 0 is channel 1 and
                // index 1 is channel 2, following the order in the channel list string.
                values = (double[])(_driver.Measurements.GetResults(AgB29xxMeasurementTypeEnum.AgB29xxMeasurementTypeCurrent, "(@1,2)"));
            }

            // LocalSetPtCurrent shows the last clamped request, or the placeholder before any
            // request; SetPtCurrent always receives the placeholder.
            Data.SetValueInUnitMachine(KeysightB2902AKey.LocalSetPtCurrent.ToString(), _currentInUnitMachine ?? -999.999);
            Data.SetValueInUnitMachine(KeysightB2902AKey.SetPtCurrent.ToString(), -999.999);
            // The driver's results are in amperes; the placeholders are in the channels' machine unit.
            Data.SetValueInUnitMachine(KeysightB2902AKey.Channel1Current.ToString(), _driver != null ? Physics.UnitMan.Instance.FromSI(values[0], _data.GetUnitMachine(KeysightB2902AKey.Channel1Current.ToString())) : values[0]);
            Data.SetValueInUnitMachine(KeysightB2902AKey.Channel2Current.ToString(), _driver != null ? Physics.UnitMan.Instance.FromSI(values[1], _data.GetUnitMachine(KeysightB2902AKey.Channel2Current.ToString())) : values[1]);

            // Linear conversion of channel 1's current: 0.004 gives 0.004 × 240000 − 4.5 = 955.5,
            // stored as the kPa machine value. With no driver it is computed from the placeholder
            // as well.
            var converted = values[0] * 120 * 1000 * 2 - 4.5;
            Data.SetValueInUnitMachine(KeysightB2902AKey.Channel1Converted.ToString(), converted);
            bool error = false;
            int errorNumber = -1;
            string errorString = null;
            // Drains the error queue: ErrorQuery repeats until it returns error number 0, and any
            // positive number seen along the way sets the flag. The number starts at -1 so at
            // least one query runs; with no driver the loop is skipped and the flag stays false.
            while (errorNumber != 0 && _driver != null)
            {
                if (_driver != null)
                {
                    _driver.Utility.ErrorQuery(ref errorNumber, ref errorString);
                }

                error |= errorNumber > 0;
            }

            // 1 if any positive error code was read in this cycle, otherwise 0.
            Data.SetValueInUnitMachine(KeysightB2902AKey.Error.ToString(), error ? 1 : 0);
        }

        /// <summary>
        /// Returns the stored request, which is null before any current was set.
        /// </summary>
        public double? GetCurrentInUnitMachine()
        {
            return _currentInUnitMachine;
        }

        /// <summary>
        /// Stores and applies a current in the SetPtCurrent channel's machine unit. Passing null
        /// re-applies the stored value; if nothing is stored yet it returns without taking the
        /// lock.
        /// </summary>
        public void SetCurrent(double? currentInUnitMachine = null)
        {
            _currentInUnitMachine = currentInUnitMachine ?? _currentInUnitMachine;
            if (!_currentInUnitMachine.HasValue)
            {
                return;
            }

            // Holds the port lock while the output level is written. The Unlock is in finally, so
            // it also runs when the driver throws.
            SerialPort.Lock("SetCurrent");
            try
            {
                // Values at or below -900 are treated as the -999.999 placeholder and not sent;
                // nothing is sent either when there is no driver or no output-2 name.
                if (_currentInUnitMachine > -900.0 && _driver != null && !string.IsNullOrEmpty(_nameOutput2))
                {
                    // Clamps into 0..0.02 and keeps the clamped value: −3 becomes 0, 0.05 becomes
                    // 0.02 and 0.01 stays. The field itself changes, so the reading cycle shows
                    // the clamped value.
                    if (_currentInUnitMachine < 0)
                    {
                        _currentInUnitMachine = 0;
                    }
                    else if (_currentInUnitMachine > 0.02)
                    {
                        _currentInUnitMachine = 0.02;
                    }
                    // The driver takes the level in amperes.
                    _driver.Outputs[_nameOutput2].Current.Level = Physics.UnitMan.Instance.ToSI((double)_currentInUnitMachine, _data.GetUnitMachine(KeysightB2902AKey.SetPtCurrent.ToString()));
                }
            }
            finally
            {
                SerialPort.Unlock("SetCurrent");
            }
        }

        #region Profiler

        /// <summary>
        /// This reader registers no profiler properties.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
            
        }

        //this is called by a profiler sequence on each step
        public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Reads the step's Keysight current set point and its status from the step record; the
            // method returns true in every case.
            List<Enum> keys = new List<Enum> { PropertyKeysE.KeysightCurrentSetPoint, PropertyKeysE.Status };
            var setPointsStep = step.Record.GetProperties(keys);
            // Only a step that is not yet Completed has its set point sent, as an SI value,
            // through SendSetPt.
            if ((StatusE) setPointsStep[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                SerialPort.Lock("Profiler_NotificationReceived");
                SendSetPt(KeysightB2902AKey.SetPtCurrent, (double)setPointsStep[PropertyKeysE.KeysightCurrentSetPoint].Value);
                SerialPort.Unlock("Profiler_NotificationReceived");
            }

            return true;
        }

        #endregion

        #region Tree

        /// <summary>
        /// Builds the navigation menu. defaultItems resolves to Disabled when ShowFullMenuTree is
        /// set and to Hidden otherwise, so optional entries are either greyed out or absent.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE enabled = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE disabled = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE hidden = NaviItemBase.ActivationE.Hidden;
            NaviItemBase.ActivationE defaultItems = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : hidden;

            //Root
            var treeRoot = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            
            //Session node
            var sessionNode = treeRoot.AddChild(new NaviItem("Session", enabled));
            sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled));
            sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled));
            sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled));
            
            //Data node
            var dataNode = treeRoot.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled :  defaultItems));
            var subNode = dataNode.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : defaultItems));
            // Each averaging entry has its own reason code, so the window length is carried by the
            // reason and not by a payload.
            subNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled));
            subNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled));
            
            //Settings node
            var settingsNode = treeRoot.AddChild(new NaviItem("Settings", enabled));
            settingsNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, defaultItems));

            //Units node
            var u = settingsNode.AddChild(new NaviItem("Units", enabled));
            //          Pressure
            var p = u.AddChild(new NaviItem("Pressure", enabled));
            // All unit entries share OnUnitChanged and carry the target Physics.UnitE as their
            // payload.
            p.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            p.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            p.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            p.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            p.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            //          Flow
            var f = u.AddChild(new NaviItem("Flow", enabled));
            f.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            f.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            //          Temperature
            var t = u.AddChild(new NaviItem("Temperature", enabled));
            t.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            t.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            t.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            //          Absolute humidity
            var ah = u.AddChild(new NaviItem("Absolute humidity", enabled));
            ah.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            ah.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            ah.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Language node
            var l = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? settingsNode.AddChild(new NaviItem("Language", enabled)) : settingsNode.AddChild(new NaviItem("Language", defaultItems));
            l.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            l.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            l.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            l.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            //Tools node
            var toolsNode = treeRoot.AddChild(new NaviItem("Tools", hidden));
            toolsNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled));

            //About node
            var aboutNode = treeRoot.AddChild(new NaviItem("About", enabled));
            aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled));

            return treeRoot;
        }

        /// <summary>
        /// Gets called when action is done. Used for updating other UI elements that are affected by the action
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="data"></param>
        /// <param name="type"></param>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                default:
                    break;
            }
        }
        #endregion

        #region SetPoint
        public enum ProfilerModeE
        {
            TwoChannels = 0,
            ThreeChannels = 1,
            FourChannels = 2,
        }

        /// <summary>
        /// Set point adapter registered by RegisterSetPoints; it turns its string key back into
        /// KeysightB2902AKey, acts only for SetPtCurrent and holds the reader's port lock while it
        /// works.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            private MKeysightB2902AReader _reader;

            public SetPoint(string key, MKeysightB2902AReader reader) : base(key)
            {
                _reader = reader;
            }

            /// <summary>
            /// Reads the set point over the serial port with a query string. If the reply is not a
            /// number, including a null string returned on failure, double.TryParse writes 0 into
            /// retVal; -999.999 is returned only for another key, an unparsable key, or an
            /// exception before parsing.
            /// </summary>
            public override double Get()
            {
                double retVal = -999.999;

                _reader.SerialPort.Lock("SetPoint.Get");
                try
                {
                    if (Enum.TryParse(Key, out KeysightB2902AKey reKey))
                    {
                        if (reKey == KeysightB2902AKey.SetPtCurrent)
                        {
                            double.TryParse(_reader.SerialPort.WriteAndRead("pspid.run?", _reader.ConcreteComm.Communication.TerminatorSend, _reader.ConcreteComm.Communication.TerminatorReceive, 0, 10, ExceptionHandlingE.ReturnNullString), out retVal);
                        }
                    }
                }
                catch (Exception ex)
                { }
                _reader.SerialPort.Unlock("SetPoint.Get");
                return retVal;
            }

            /// <summary>
            /// Convenience overload whose error text is discarded.
            /// </summary>
            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            /// <summary>
            /// Takes the value in SI, converts it into the SetPtCurrent channel's machine unit and
            /// hands it to SetCurrent, which clamps and writes it. Returns false only for a parsed
            /// key other than SetPtCurrent; an unparsable key or a caught exception still returns
            /// true, and error is never written.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                var retVal = true;
                _reader.SerialPort.Lock("SetPoint.Set");
                try
                {
                    if (Enum.TryParse(Key, out KeysightB2902AKey reKey))
                    {
                        if (reKey == KeysightB2902AKey.SetPtCurrent)
                        {
                            //Get unit machine from passed in key
                            Physics.UnitE unitMachine = _reader._data.Channels.FirstOrDefault(c => c.Key == KeysightB2902AKey.SetPtCurrent.ToString()).UnitMachine;

                            //unit machine (eg psi) to unit SI
                            var unitInUnitMachine = Physics.UnitMan.Instance.FromSI(value, unitMachine);
                            _reader.SetCurrent(unitInUnitMachine);
                        }
                        else
                        {
                            retVal = false;
                        }
                    }
                }
                catch (Exception ex)
                { }
                _reader.SerialPort.Unlock("SetPoint.Set");
                return retVal;
            }
        }
        #endregion
    }
    
}
