/*
 * Drives a bench multimeter over a serial line with SCPI text commands. The constructor takes the
 * port itself, sets seven data bits, even parity and two stop bits, and calls Reset, which puts
 * the meter in remote mode, resets it and configures the measurement function from _measureMode.
 * It then adds four channels and, when a main window exists, a navigation menu. Each poll clears
 * status, sends READ?, parses the reply and writes it to the channels. Choosing a mode in the menu
 * stores it in _measureMode and calls Reset again, so the menu handler, Reset and the poll all
 * share that one field.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;
using Ivi.Visa;
using NLog;
using NLog.Fluent;
using PCLTools.Navigation;

using System;
using System.IO.Ports;
using System.Threading;

namespace EldeTra.MVVM.HP34401A
{
    internal class MHP34401AReader : MBasicInstrumentReader
    {
        //for nlog
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Promotes an Undefined state to Ready; any other state than Ready yields null instead of
        /// an instance.
        /// </summary>
        public static MHP34401AReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, Boolean debugMode)
        {
            var obj = new MHP34401AReader(iosp, data, debugMode);

            if (obj.State == StateE.Undefined)
                obj.State = StateE.Ready;

            if (obj.State != StateE.Ready)
                return null;

            return obj;
        }

        /// <summary>
        /// The numeric values are published on the MeasureMode channel and appear in the menu
        /// labels.
        /// </summary>
        private enum MeasureModeE
        {
            Undefined = 0,
            VDC = 1,
            VAC = 2,
            IDC = 3,
            IAC = 4,
        };

        /// <summary>
        /// Starts at VDC, so the Reset in the constructor configures DC voltage before any menu
        /// choice.
        /// </summary>
        private MeasureModeE _measureMode = MeasureModeE.VDC;

        private MHP34401AReader(ConcreteCommunication iosp, MBasicInstrumentData data, Boolean debugMode)
            : base(data, iosp, debugMode, false, true)
        {
            // Communication is suppressed in the base, so the reader takes its port itself.
            this.SerialPort = Core.Scanning.SerialCom.SerialPortManager.Instance.Get(this.ConcreteComm.PortName);

            // The port is closed while its line settings change and reopened once they are
            // applied.
            this.SerialPort.Close(nameof(MHP34401AReader));

            // The meter's own serial settings must match this framing, or its replies cannot be
            // read.
            this.SerialPort.Parity = Parity.Even;
            this.SerialPort.DataBits = 7;
            this.SerialPort.StopBits = StopBits.Two;

            this.SerialPort.ReadTimeout = (this.ConcreteComm.Communication as SerialCommunication).ReadTimeOut;

            this.ConcreteComm.Serial = "Undefined";

            this.SerialPort.Open(nameof(MHP34401AReader), true);
            // Reset writes commands, so it must come after the port is reopened; it blocks the
            // constructor for about 4.6 s of sleeps.
            this.Reset();

            // These channel names are the keys DoAdditionalWork writes by, so renaming one here
            // means renaming it there too.
            String id = "Value";
            data.Channels.Add(new MBasicInstrumentChannel(id, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            id = "MeasureMode";
            data.Channels.Add(new MBasicInstrumentChannel(id, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            id = "Voltage";
            data.Channels.Add(new MBasicInstrumentChannel(id, new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            id = "Current";
            data.Channels.Add(new MBasicInstrumentChannel(id, new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInAmperes, Physics.UnitE.VoltageInVolts, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(),null, PostActionHandler));
        }

        /// <summary>
        /// Each command ends with a line feed. DTR is raised for the whole sequence and lowered at
        /// the end. The sequence enters remote mode, resets with *RST, waits 3.5 s, clears status
        /// with *CLS, asserts remote mode again and then sends one CONF command chosen from
        /// _measureMode.
        /// </summary>
        private void Reset()
        {
            Thread.Sleep(500);

            this.SerialPort.DtrEnable = true;
            Thread.Sleep(100);

            this.SerialPort.Write("SYST:REM\n");
            this.SerialPort.Write("*RST\n");

            Thread.Sleep(3500);

            this.SerialPort.Write("*CLS\n");
            this.SerialPort.Write("SYST:REM\n");

            switch (_measureMode) {
                case MeasureModeE.VAC:
                    this.SerialPort.Write("CONF:VOLT:AC\n");
                    break;
                case MeasureModeE.IDC:
                    this.SerialPort.Write("CONF:CURR:DC\n");
                    break;
                case MeasureModeE.IAC:
                    this.SerialPort.Write("CONF:CURR:AC\n");
                    break;
                // Undefined and any other unlisted value fall through here and configure DC
                // voltage.
                case MeasureModeE.VDC:
                default:
                    this.SerialPort.Write("CONF:VOLT:DC\n");
                    break;
            }

            this.SerialPort.DtrEnable = false;

            Thread.Sleep(500);
        }

        /// <summary>
        /// Each poll runs the base work, raises DTR, clears status and queries one reading. An
        /// exception from the exchange or from parsing skips every channel write for that poll, and
        /// execution continues in the catch below.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();

            try
            {
                // This placeholder is published when the reply is empty, because the Reset branch
                // leaves it unchanged.
                double measval = -999.999;

                Thread.Sleep(500);

                this.SerialPort.DtrEnable = true;

                this.SerialPort.Write("*CLS\n");

                Thread.Sleep(100);
                // Failures the exchange throws end up in the catch below rather than returning an
                // empty string.
                string s = SerialPort.WriteAndRead(@"READ?", "\n", "\n", 1, 1000, DRASATIX.WPF.Tools.Communication.LockableSerialPort.ExceptionHandlingE.ThrowException, true);
                if (!string.IsNullOrEmpty(s))
                {
                    // double.Parse uses the invariant culture, so the reply's decimal point is read
                    // independently of the machine's settings.
                    measval = double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // An empty reply triggers a full Reset, which reconfigures the meter from
                    // _measureMode and blocks for several seconds before the placeholder is
                    // published.
                    Reset();
                }

                this.SerialPort.DtrEnable = false;

                // The same reading goes to Value, Voltage and Current whatever the mode;
                // MeasureMode carries the mode's number (1 to 4), which tells which quantity the
                // reading is.
                this.Data.SetValueInUnitMachine("Value", measval);
                this.Data.SetValueInUnitMachine("Voltage", measval);
                this.Data.SetValueInUnitMachine("Current", measval);
                this.Data.SetValueInUnitMachine("MeasureMode", (double)_measureMode);
        }   
            catch (Exception exp)
            {
                Console.WriteLine("error");
            }
        }

        /// <summary>
        /// Builds the menu tree passed to the view in AddViews. Entries that carry a ReasonE are
        /// routed to PostActionHandler, together with the payload given as their last argument.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var active = NaviItemBase.ActivationE.Enabled;
            var selected = NaviItemBase.ActivationE.Enabled;
            var inactive = NaviItemBase.ActivationE.Disabled;

            // With the full menu tree enabled, gated entries are enabled; otherwise they show
            // disabled.
            var active_Normal = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? selected : inactive;

            var root = new TreeNode<NaviItemBase>(new NaviItem("root", active));

            #region Session
            var session = root.AddChild(new NaviItem("Session", active));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, active));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, active));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, active));
            #endregion

            #region Data
            // AddChild returns the child it added, so data refers to the 'Average and stddev' node
            // under 'Data', and the sample-count and time-window entries go beneath it; both nodes
            // are enabled when the averaging flag is set and otherwise follow active_Normal.
            var data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? active : active_Normal)).AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? active : active_Normal));
            data.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, active));
            data.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, active));
            #endregion

            #region Settings
            var settings = root.AddChild(new NaviItem("Settings", active));

            var measuremode = settings.AddChild(new NaviItem("Measurement mode", NaviItem.ReasonE.OnSettingsCommon, active));

            // Runs over the enum values 1 to 4, which gives labels such as 'VDC (mode=1)'; the
            // start bound leaves Undefined (0) out of the menu, and each number matches the value
            // published on MeasureMode.
            for (int i = (int)MeasureModeE.VDC; i <= (int)MeasureModeE.IAC; i++)
            {
                switch(i)
                {
                    case (int)MeasureModeE.VDC:
                        measuremode.AddChild(new NaviItem(string.Format("VDC (mode={0})", i), NaviItem.ReasonE.OnVDC, active));
                        break;
                    case (int)MeasureModeE.VAC:
                        measuremode.AddChild(new NaviItem(string.Format("VAC (mode={0})", i), NaviItem.ReasonE.OnVAC, active));
                        break;
                    case (int)MeasureModeE.IDC:
                        measuremode.AddChild(new NaviItem(string.Format("IDC (mode={0})", i), NaviItem.ReasonE.OnIDC, active));
                        break;
                    case (int)MeasureModeE.IAC:
                        measuremode.AddChild(new NaviItem(string.Format("IAC (mode={0})", i), NaviItem.ReasonE.OnIAC, active));
                        break;
                    default:
                        break;
                }
            }

            #region Units

            // Each unit entry carries its unit enum value as payload, with OnUnitChanged as the
            // reason.
            var units = settings.AddChild(new NaviItem("Units", active));

            var pressureUnit = units.AddChild(new NaviItem("Pressure", active));
            pressureUnit.AddChild(new NaviItem(Physics.UnitE.PressureInPascal.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInPascal));
            pressureUnit.AddChild(new NaviItem(Physics.UnitE.PressureInHectoPascal.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInHectoPascal));
            pressureUnit.AddChild(new NaviItem(Physics.UnitE.PressureInMilliBar.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInMilliBar));
            pressureUnit.AddChild(new NaviItem(Physics.UnitE.PressureInBar.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInBar));
            pressureUnit.AddChild(new NaviItem(Physics.UnitE.PressureInPsia.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.PressureInPsia));

            var flowUnit = units.AddChild(new NaviItem("Flow", active));
            flowUnit.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.FlowInLitersPerMinute));
            flowUnit.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.FlowInLitersPerHour));

            var temperatureUnit = units.AddChild(new NaviItem("Temperature", active));
            temperatureUnit.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInCelsius));
            temperatureUnit.AddChild(new NaviItem(Physics.UnitE.TemperatureInKelvin.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInKelvin));
            temperatureUnit.AddChild(new NaviItem(Physics.UnitE.TemperatureInFahrenheit.ToString(), NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.TemperatureInFahrenheit));

            var absHumidityUnit = units.AddChild(new NaviItem("Absolute humidity", active));
            absHumidityUnit.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absHumidityUnit.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absHumidityUnit.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, active, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            #endregion

            #region Language
            // Uses the same gating as the Data node; each entry carries the language name as its
            // payload.
            var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? active : active_Normal));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, active, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, active, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, active, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, active, "French"));
            #endregion

            #endregion

            #region Tools
            // The Tools node is created disabled, while its MiniTerm child is created enabled.
            var tools = root.AddChild(new NaviItem("Tools", inactive));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, active));
            #endregion

            #region About
            var about = root.AddChild(new NaviItem("About", active));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, active));
            #endregion

            return root;
        }

        /// <summary>
        /// Handles only the four measurement-mode reasons. Each one stores the new mode before
        /// calling Reset, because Reset reads _measureMode to pick the CONF command. Other reasons
        /// fall through with no effect here. Reset runs on the calling thread and blocks for about
        /// 4.6 s.
        /// </summary>
        void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnVDC:
                    _measureMode = MeasureModeE.VDC;
                    Reset();
                    break;
                case NaviItem.ReasonE.OnVAC:
                    _measureMode = MeasureModeE.VAC;
                    Reset();
                    break;
                case NaviItem.ReasonE.OnIDC:
                    _measureMode = MeasureModeE.IDC;
                    Reset();
                    break;
                case NaviItem.ReasonE.OnIAC:
                    _measureMode = MeasureModeE.IAC;
                    Reset();
                    break;
                default:
                    break;
            }
        }
    }
}
