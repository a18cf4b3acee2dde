/*
 * Connects to a Fensor HG-101 device through HG101Wrapper and publishes its readings and set
 * points as instrument channels. CreateObject runs the constructor, which registers five channels,
 * the menu and the control view, and then checks that a device answers. DoAdditionalWork reads
 * temperature and humidity, then re-sends either the cached humidity set point or manual mode,
 * depending on ManualModeSetPoint. Set points reach SetHumidity and SetManualMode directly,
 * through SendSetPt, or from profiler steps via Profiler_NotificationReceived, and all of them
 * share one static lock. Each device access opens a new wrapper and calls Connect first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.lib;
using EldeTra.lib.PropertyCollection;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Profiler;
using EldeTra.MVVM.Instruments.Fensor.HG101;
using static EldeTra.MVVM.Instruments.Generator.GeneratorTools;
using EldeTra.MVVM.Profiler;
using HG101Wrapper;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.FensorHG101
{
    public class MFensorHG101Reader : MBasicInstrumentReaderWithProfiler, IProfiler
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so every reader instance takes the same lock around device writes. C# locks are
        /// reentrant, so SendSetPt and SetManualMode can call SetHumidity while already holding it.
        /// </summary>
        private static object _lockObject = new object();
        public enum ProfilerModeE
        {
            TwoChannels,
            ThreeChannels,
            FourChannels
        }

        /// <summary>
        /// Last set point passed in, in machine units. A call without an argument re-sends this
        /// cached value, and it stays null until a value is first supplied.
        /// </summary>
        private double? _humidityInUnitMachine = null;
        private double? _manualModeInUnitMachine = null;
        /// <summary>
        /// Taken from the constructor argument.
        /// </summary>
        private ProfilerModeE _profilerMode = ProfilerModeE.ThreeChannels;
        public IProfilerData PData { get; set; } = new ProfilerDataFensorHG101();

        /// <summary>
        /// Starts at double.MinValue and can only be set inside this class.
        /// </summary>
        public double HumidityInstrumentSetPtInSI { get; private set; } = double.MinValue;
        public double ManualModeInstrumentSetPtInSI { get; private set; } = double.MinValue;

        public static MFensorHG101Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode, 
            ProfilerModeE profilerMode)
        {
            // Stays null if the constructor throws, so the catch path returns null.
            MFensorHG101Reader reader = null;

            try
            {
                reader = new MFensorHG101Reader(iosp, data, debugMode, profilerMode);

                // A fresh reader in the Undefined state is moved to Ready before the device check
                // runs.
                if (reader.State == StateE.Undefined)
                    reader.State = StateE.Ready;
                HG101Wrapper.HG101Wrapper hG101 = new HG101Wrapper.HG101Wrapper();
                // The wrapper is created only for this check. On success the state is set to
                // Ready, and on failure the user is asked to reconnect and restart.
                if (hG101.Connect() == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
                {
                    reader.State = StateE.Ready;
                }
                else
                    MessageBox.Show("Could not detect a device. Try to (re-)connect and restart the application!");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MFensorHG101Reader CreateObject");
            }

            // Callers get the reader only when its State is Ready, otherwise null.
            return (reader != null && reader.State == StateE.Ready ? reader : null);
        }

        private MFensorHG101Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode,
            ProfilerModeE profilerMode) : base(iosp, data, debugMode, true, true, false)
        {
            _profilerMode = profilerMode;

            // Registers five channels, all with factor 1.0. Humidity channels use per mille,
            // manual mode channels use percent and temperature uses Celsius. The set point methods
            // look these channels up by key, so the keys must match the FensorHG101Key names.
            data.Channels.Add(new MBasicInstrumentChannel(instruments.FensorHG101Key.ActualHumidity.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPerMille, Physics.UnitE.DimensionlessInPerMille,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.FensorHG101Key.ActualTemperature.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Temperature, Physics.UnitE.TemperatureInCelsius, Physics.UnitE.TemperatureInCelsius,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.FensorHG101Key.ActualManualMode.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.FensorHG101Key.SetPtHumidity.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPerMille, Physics.UnitE.DimensionlessInPerMille,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(instruments.FensorHG101Key.SetPtManualMode.ToString(), new OwnerInfo(this),
                Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The menu is built by CreateTree, and its Help action is handled by
            // PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));

            // PData is initialized before the control view is added.
            PData.Initialize(null, false);
            UC.AddContent(InstrumentView.ContentSection.Section3, new VFensorHG101Control(new VMFensorHG101Control(this)), false);
        }

        public SetPoint HumiditySetPoint { get; set; }
        public SetPoint ManualModeSetPoint { get; set; }

        public void SendSetPt(instruments.FensorHG101Key key, double valueInSI)
        {
            // The value is converted into the target channel's machine unit before dispatch. A key
            // with no matching channel makes FirstOrDefault return null, and reading UnitMachine
            // then throws.
            var unit = _data.Channels.FirstOrDefault(c => c.Key == key.ToString()).UnitMachine;
            double valueInUnitMachine = Physics.UnitMan.Instance.FromSI(valueInSI, unit);

            lock (_lockObject)
            {
                // Only the two set point keys lead to a device write. Any other key passes through
                // without effect.
                switch (key)
                {
                    case instruments.FensorHG101Key.SetPtHumidity:
                        SetHumidity(valueInUnitMachine);
                        break;
                    case instruments.FensorHG101Key.SetPtManualMode:
                        SetManualMode(valueInUnitMachine);
                        break;
                }
            }
        }

        /// <summary>
        /// Each pass writes results into the Data channels. The device is not held open between
        /// passes.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            HG101Wrapper.HG101Wrapper hG101 = new HG101Wrapper.HG101Wrapper();
            // Sentinel defaults. On a connect error these exact values are written: -999.999 for
            // temperature and humidity, 0 for manual mode and both set points.
            double actual_t = -999.999;
            double actual_rh = -999.999;
            int actual_mm = 0;
            int set_rh = 0;
            int set_mm = 0;
            
            // Only the ERRONEOUS result takes the early exit. Any other result goes on to the
            // reads.
            if (hG101.Connect() == HG101Wrapper.HG101Wrapper.ResultE.ERRONEOUS)
            {
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualTemperature.ToString(), actual_t);
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualHumidity.ToString(), actual_rh);
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualManualMode.ToString(), actual_mm);
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtHumidity.ToString(), set_rh);
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtManualMode.ToString(), set_mm);
                return;
            }

            // Each reading is stored only when its own read succeeds. A failed read leaves the
            // channel's previous value in place.
            if (hG101.GetTemperature(ref actual_t) == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
            {
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualTemperature.ToString(), actual_t);
            }
            if (hG101.GetRH(ref actual_rh) == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
            {
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualHumidity.ToString(), actual_rh);
            }
            // The actual manual mode channel mirrors the cached ManualModeSetPoint and is not read
            // from the device.
            Data.SetValueInUnitMachine(instruments.FensorHG101Key.ActualManualMode.ToString(), ManualModeSetPoint.SetPt);
            Console.WriteLine("Temp: " + actual_t.ToString() + " / Hr: " + actual_rh.ToString());
            // SetPt below 1 means manual mode is off, so the humidity set point is re-sent. The
            // unused set point channel is marked -999 in either branch.
            if (ManualModeSetPoint.SetPt < 1)
            {
                // Returns false only when no humidity has ever been supplied, and that case is
                // shown as -999.
                if (!SetHumidity())
                {
                    Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtHumidity.ToString(), -999);
                }
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtManualMode.ToString(), -999);
            }
            else
            {
                // As above, but for manual mode. It returns false only when no manual mode value
                // is cached.
                if (!SetManualMode())
                {
                    Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtManualMode.ToString(), -999);
                }
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtHumidity.ToString(), -999);
            }
        }

        public bool SetHumidity(double? humidityInUnitMachine = null)
        {
            // A non-null argument replaces the cache, and a null argument re-uses it.
            _humidityInUnitMachine = humidityInUnitMachine.HasValue ? humidityInUnitMachine : _humidityInUnitMachine;
            if (!_humidityInUnitMachine.HasValue)
                return false;

            lock (_lockObject)
            {
                // The factor is 1.0 as registered in the constructor. For example, 450 per mille
                // gives humValue 450.
                double factor = _data.Channels.FirstOrDefault(c => c.Key == instruments.FensorHG101Key.SetPtHumidity.ToString()).Factor;
                double humValue = _humidityInUnitMachine.Value * factor;
                // The device is written only while manual mode is off, but the set point channel
                // below is updated either way. The SetRHw result is not checked, and the method
                // returns true even if Connect fails.
                if (ManualModeSetPoint.SetPt < 1)
                {
                    HG101Wrapper.HG101Wrapper hG101 = new HG101Wrapper.HG101Wrapper();
                    if (hG101.Connect() == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
                    {
                        hG101.SetRHw(humValue);
                    }
                }
                Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtHumidity.ToString(), humValue);
            }

            return true;
        }
        public bool SetManualMode(double? manualModeInUnitMachine = null)
        {
            _manualModeInUnitMachine = manualModeInUnitMachine.HasValue ? manualModeInUnitMachine : _manualModeInUnitMachine;
            if (!_manualModeInUnitMachine.HasValue)
                return false;

            lock (_lockObject)
            {
                double factor = _data.Channels.FirstOrDefault(c => c.Key == instruments.FensorHG101Key.SetPtManualMode.ToString()).Factor;
                double mmValue = _manualModeInUnitMachine.Value * factor;
                // The scaled value is reduced to an on/off flag: 37 becomes 1, while 0 or -5
                // becomes 0.
                mmValue = mmValue > 0 ? 1 : 0;
                // ManualModeSetPoint changes only on an explicit call. Polling with no argument
                // re-sends the cached state without touching it.
                if (manualModeInUnitMachine.HasValue)
                {
                    var channel = Data.GetUnitUser(instruments.FensorHG101Key.SetPtManualMode.ToString());
                    ManualModeSetPoint.SetValueInSI(mmValue, channel);
                }
                HG101Wrapper.HG101Wrapper hG101 = new HG101Wrapper.HG101Wrapper();
                if (hG101.Connect() == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
                {
                    // ManualModeSetPoint decides the branch, and after the update above it equals
                    // mmValue. The channel is written only when the device accepts manual mode.
                    if (ManualModeSetPoint.SetPt > 0)
                    {
                        // send only when manual mode activated
                        if (hG101.SetManualMode() == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
                        {
                            Data.SetValueInUnitMachine(instruments.FensorHG101Key.SetPtManualMode.ToString(), mmValue);
                        }
                    }
                    else
                    {
                        // deactivate manual mode
                        SetHumidity();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Left empty, so this reader registers no profiler properties here.
        /// </summary>
        protected override void Profiler_RegisterProperties()
        {
        }

        public override bool Profiler_NotificationReceived(Record<PropertyWithLanguage<PropertyKeysE>> setPoint, int index, Step step)
        {
            // Humidity and status are read from the step's own record.
            List<Enum> l = new List<Enum> { PropertyKeysE.Humidity, PropertyKeysE.Status};
            Dictionary<Enum, IObservableProperty> properties = step.Record.GetProperties(l);

            // Completed steps are ignored. Any other status applies the step's humidity.
            if ((StatusE)properties[PropertyKeysE.Status].Value != StatusE.Completed)
            {
                (SerialPort as ICommunication).Lock("Profiler_NotificationReceived");
                try
                {
                    // real value has to be stored in user unit
                    var unit = Data.GetUnitUser(instruments.FensorHG101Key.SetPtHumidity.ToString());
                    // The step's humidity is taken as per mille and converted to SI.
                    // HumiditySetPoint stores it in the channel's user unit, and SendSetPt
                    // converts the same SI value back to the per mille machine unit before writing
                    // it.
                    double valueInSI = Physics.UnitMan.Instance.ToSI((double)properties[PropertyKeysE.Humidity].Value, Physics.UnitE.DimensionlessInPerMille);
                    HumiditySetPoint.SetValueInSI(valueInSI, unit);
                    SendSetPt(instruments.FensorHG101Key.SetPtHumidity, Physics.UnitMan.Instance.ToSI((double)properties[PropertyKeysE.Humidity].Value, Physics.UnitE.DimensionlessInPerMille));
                }
                finally
                {
                    (SerialPort as ICommunication).Unlock("Profiler_NotificationReceived");
                }
            }

            // Returns true whether or not the step was applied.
            return true;
        }

        private TreeNode<NaviItemBase> CreateTree()
        {
            var enabled = NaviItemBase.ActivationE.Enabled;
            var hiddenWithFullTree = NaviItemBase.ActivationE.Hidden;
            var hidden = NaviItemBase.ActivationE.Hidden;
            // Beta-gated nodes use betaActivation unless their own feature flag enables them.
            var betaActivation = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? hiddenWithFullTree : hidden;

            var root = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));

            var session = root.AddChild(new NaviItem("Session", enabled));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled, null));

            // The Data branch and its statistics submenu appear only when
            // EnableAverageAndStdDevClearing is set. Otherwise they fall back to betaActivation.
            var data = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaActivation));
            var stat = data.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : betaActivation));
            stat.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled, null));
            stat.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled, null));

            var settings = root.AddChild(new NaviItem("Settings", enabled));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, betaActivation, null));

            var unit = settings.AddChild(new NaviItem("Units", enabled));

            var pressure = unit.AddChild(new NaviItem("Pressure", enabled));
            // Unit leaves all raise OnUnitChanged and carry the chosen UnitE as their data.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            var flow = unit.AddChild(new NaviItem("Flow", enabled));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            var temperature = unit.AddChild(new NaviItem("Temperature", enabled));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            var humidity = unit.AddChild(new NaviItem("Absolute humidity", enabled));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Language leaves carry the language name string as their data.
            var language = settings.AddChild(new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : betaActivation));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            // The Tools node is created Hidden regardless of flags.
            var tools = root.AddChild(new NaviItem("Tools", hidden));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled, null));

            var about = root.AddChild(new NaviItem("About", enabled));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled, null));

            return root;
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Only Help is handled here. It opens a new wrapper to report whether a device
            // answers, and other reasons do nothing in this method.
            if (reason == NaviItem.ReasonE.OnHelp)
            {
                HG101Wrapper.HG101Wrapper hG101 = new HG101Wrapper.HG101Wrapper();
                if (hG101.Connect() == HG101Wrapper.HG101Wrapper.ResultE.SUCCESS)
                {
                    MessageBox.Show("Fensor HG-101 successfully connected." + 
                        "\r\nKeep in mind only one Fensor HG-101 instrument can be connected with EldeTra" + 
                        "\r\n", "FensorHG101 help",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                    MessageBox.Show("Fensor HG-101 not connected. Try to reconnect instrument", "FensorHG101 help",
                        MessageBoxButton.OK, MessageBoxImage.Information);

            }

        }
    }
}
