/*
 * Drives an x73 instrument over a lockable serial port. A factory builds the reader, which loads
 * its config, adds generic channels and, when a main window exists, a menu whose actions reach
 * PostActionHandler. Set points and menu commands become text commands written through
 * SendCommand. The set-coefficients action reads R0 from the instrument and opens a modal dialog
 * whose buttons call back into the read and save methods for the mirror and external PT100
 * sensors; those methods use mirrorCoeff and extCoeff, which stay null until that action has run
 * once. Every serial access here is wrapped in Lock and Unlock on the port, and DoAdditionalWork
 * derives a corrected mirror temperature for two communication keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.x73;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Communication;
using NLog;
using DRASATIX.WPF.Tools.Physics;
using PCLTools.Navigation;
using static EldeTra.MVVM.Basic.NaviItem;
using static DRASATIX.WPF.Tools.Physics.Physics;

namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
    public class MX73Reader : MBasicInstrumentReader
    {
        /// <summary>
        /// A set point that turns one of the keys "Pump", "MirrorCheck" or "Control" into a Key=0
        /// or Key=1 command sent through the owning reader.
        /// </summary>
        public class SetPoint : MBasicInstrumentReader.AbstractSetPoint
        {
            private MX73Reader _reader;
            public SetPoint(string key, MX73Reader reader) : base(key.ToString())
            {
                _reader = reader;
            }
            /// <summary>
            /// No instrument query is made: the three known keys yield a fixed 1.0 and any other
            /// key yields -999.999.
            /// </summary>
            public override double Get()
            {
                double value = -999.999;
                switch (Key)
                {
                    case "Pump":
                        value = 1.0;
                        break;
                    case "MirrorCheck":
                        value = 1.0;
                        break;
                    case "Control":
                        value = 1.0;
                        break;
                }
                return value;
            }

            /// <summary>
            /// Delegates to the overload below with a throwaway error string, so only the boolean
            /// result reaches the caller.
            /// </summary>
            public override bool Set(double value)
            {
                string error = "";
                return Set(value, ref error);
            }

            /// <summary>
            /// Any value above zero becomes 1, while zero, negatives and NaN become 0; for example
            /// Set(0.5) on "Pump" sends "Pump=1". An unknown key sends nothing and returns false,
            /// and error is left as passed in. True only means the command was handed to
            /// SendCommand, which reads no reply.
            /// </summary>
            public override bool Set(double value, ref string error)
            {
                bool returnValue = true;
                int wire = (value > 0.0) ? 1 : 0;
                switch (Key)
                {
                    case "Pump":
                        _reader.SendCommand($"Pump={wire}");
                        break;
                    case "MirrorCheck":
                        _reader.SendCommand($"MirrorCheck={wire}");
                        break;
                    case "Control":
                        _reader.SendCommand($"Control={wire}");
                        break;
                    default:
                        returnValue = false;
                        break;
                }
                return returnValue;
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static object _lockObject = new object();
        private MX73Config _config;

        /// <summary>
        /// Coefficient models for the mirror and external PT100. They are null until the
        /// set-coefficients menu action creates them, and the read and save methods below require
        /// them to exist.
        /// </summary>
        MCoefficients mirrorCoeff;
        MCoefficients extCoeff;

        /// <summary>
        /// Adds one SetPoint per supported key to the inherited SetPoints collection, each bound to
        /// this reader so that its Set goes through SendCommand.
        /// </summary>
        public override void RegisterSetPoints(Dictionary<string, ISetPt> setPoints)
        {
            SetPoints.Add("Pump", new SetPoint("Pump", this));
            SetPoints.Add("MirrorCheck", new SetPoint("MirrorCheck", this));
            SetPoints.Add("Control", new SetPoint("Control", this));
        }

        /// <summary>
        /// The constructor is private, so this factory is the way to get an instance. A reader
        /// still Undefined after construction is promoted to Ready; any other state left by the
        /// base constructor makes the factory return null instead of the reader.
        /// </summary>
        public static MX73Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var returnValue = new MX73Reader(iosp, data, debugMode);
            if (returnValue.State == StateE.Undefined)
                returnValue.State = StateE.Ready;
            var result = returnValue.State == StateE.Ready
                ? returnValue
                : null;
            return result;
        }

        private MX73Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode)
        {
            _config = MX73Config.Deserialize();

            //Now add the instrument specific view
            string comm = iosp.Communication.Key.ToString();
            // The channel list starts empty and the help text is chosen by the communication key
            // string; AddGeneriChannels then receives this container together with the data and
            // the same key.
            var gc = new GenericChannels();
            gc.Help = GenericChannels.GetHelp(comm);
            gc.ChannelList = new List<GenericChannel>();
            AddGeneriChannels(ref data, comm, gc);
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            // Puts the menu tree into section 3 of the instrument view, with PostActionHandler as
            // the callback for chosen items.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        protected override void DoAdditionalWork()
        {
            // Mirror temperature correction runs only for the DRASATIX473 communication keys; other x73
            // variants leave MirrorTempCorrected untouched.
            if (this.ConcreteComm.Communication.Key == InstrumentCommunications.KeyE.DRASATIX473 ||
                this.ConcreteComm.Communication.Key == InstrumentCommunications.KeyE.DRASATIX473LedTest)
            {
                // Channel keys are matched ignoring case. If any of the three channels is absent,
                // the correction is skipped and MirrorTempCorrected is not written.
                var mirrorTempCorrected = _data.Channels.FirstOrDefault(c => String.Compare(c.Key, "MirrorTempCorrected", true) == 0);
                var mirrorTemp = _data.Channels.FirstOrDefault(c => String.Compare(c.Key, "MirrorTemp", true) == 0);
                var headTemp = _data.Channels.FirstOrDefault(c => String.Compare(c.Key, "HeadTemp", true) == 0);

                if (mirrorTempCorrected != null && mirrorTemp != null && headTemp != null)
                {
                    //Temp correction
                    var mTemp = _data.GetValueInUnitMachine(mirrorTemp.Key);
                    var hTemp = _data.GetValueInUnitMachine(headTemp.Key);
                    // Both readings are in machine units, and the correction is zero when the head
                    // is exactly 30 warmer than the mirror. Example: mirror 10 and head 25 give 30
                    // - 15 = 15, times 0.0005 = 0.0075, so the corrected value is 9.9925; a head
                    // of 50 gives 30 - 40 = -10 and a corrected 10.005.
                    var mTempCorrected = mTemp - (30 - (hTemp - mTemp)) * 0.0005;
                    _data.SetValueInUnitMachine(mirrorTempCorrected.Key, mTempCorrected);
                }
            }
        }
        /// <summary>
        /// Builds the menu that AddViews installs. Leaves carry a ReasonE for the handler passed
        /// with the tree; unit leaves also carry a UnitE as their data, and language leaves carry
        /// the language name.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var enabled = NaviItemBase.ActivationE.Enabled;
            var disabled = NaviItemBase.ActivationE.Disabled;
            var hidden = NaviItemBase.ActivationE.Hidden;
            // Beta-gated items fall back to this activation: visible but disabled when
            // ShowFullMenuTree is set, hidden otherwise.
            var supportedAdvancedFeatures = (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree) ? disabled : hidden;
            var tree = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            //Session
            var session = tree.AddChild(new NaviItem("Session", enabled));
            session.AddChild(new NaviItem("Load channel settings", ReasonE.OnLoad, enabled, null));
            session.AddChild(new NaviItem("Save channel settings", ReasonE.OnSave, enabled, null));
            session.AddChild(new NaviItem("Disconnect", ReasonE.OnDisconnect, enabled, null));
            //Data
            var data = tree.AddChild(new NaviItem("Data", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? enabled : supportedAdvancedFeatures));
            var aav = data.AddChild(new NaviItem("Average and stddev", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? enabled : supportedAdvancedFeatures));
            aav.AddChild(new NaviItem("Num of samples", ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 1 minutes", ReasonE.On1MinAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 5 minutes", ReasonE.On5MinAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 10 minutes", ReasonE.On10MinAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 15 minutes", ReasonE.On15MinAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 30 minutes", ReasonE.On30MinAverageAndStdDev, enabled, null));
            aav.AddChild(new NaviItem("Last 60 minutes", ReasonE.On60MinAverageAndStdDev, enabled, null));
            //Commands
            var cmd = tree.AddChild(new NaviItem("Commands", enabled));
            // Reboot is always added disabled.
            cmd.AddChild(new NaviItem("Reboot", ReasonE.OnReboot, disabled, null));
            cmd.AddChild(new NaviItem("Automatic mirrorcheck on", ReasonE.OnAmcOn, enabled, null));
            cmd.AddChild(new NaviItem("Automatic mirrorcheck off", ReasonE.OnAmcOff, enabled, null));
            //Settings
            var eeprom = tree.AddChild(new NaviItem("Settings", enabled));
            eeprom.AddChild(new NaviItem("Common", ReasonE.OnSettingsCommon, supportedAdvancedFeatures, null));
            var units = eeprom.AddChild(new NaviItem("Units", enabled));
            var pressure = units.AddChild(new NaviItem("Pressure", enabled));
            pressure.AddChild(new NaviItem("Pa", ReasonE.OnUnitChanged, enabled, UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", ReasonE.OnUnitChanged, enabled, UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", ReasonE.OnUnitChanged, enabled, UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", ReasonE.OnUnitChanged, enabled, UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", ReasonE.OnUnitChanged, enabled, UnitE.PressureInPsia));
            var flow = units.AddChild(new NaviItem("Flow", enabled));
            flow.AddChild(new NaviItem("L/Min", ReasonE.OnUnitChanged, enabled, UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", ReasonE.OnUnitChanged, enabled, UnitE.FlowInLitersPerHour));
            var temperature = units.AddChild(new NaviItem("Temperature", enabled));
            temperature.AddChild(new NaviItem("°C", ReasonE.OnUnitChanged, enabled, UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", ReasonE.OnUnitChanged, enabled, UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", ReasonE.OnUnitChanged, enabled, UnitE.TemperatureInFahrenheit));
            var absHumidity = units.AddChild(new NaviItem("Absolute humidity", enabled));
            absHumidity.AddChild(new NaviItem("g/L", ReasonE.OnUnitChanged, enabled, UnitE.AbsHumidityInGrammPerLiter));
            absHumidity.AddChild(new NaviItem("g/m3", ReasonE.OnUnitChanged, enabled, UnitE.AbsHumidityInGrammPerMeters3));
            absHumidity.AddChild(new NaviItem("mg/m3", ReasonE.OnUnitChanged, enabled, UnitE.AbsHumidityInMilliGrammPerMeters3));
            // Language is gated by EnableLanguageSupport, with the same fallback as the other beta
            // items.
            var lang = eeprom.AddChild(new NaviItem("Language", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport) ? enabled : supportedAdvancedFeatures));
            lang.AddChild(new NaviItem("Development", ReasonE.OnLanguageChanged, enabled, "Development"));
            lang.AddChild(new NaviItem("English", ReasonE.OnLanguageChanged, enabled, "English"));
            lang.AddChild(new NaviItem("German", ReasonE.OnLanguageChanged, enabled, "German"));
            lang.AddChild(new NaviItem("French", ReasonE.OnLanguageChanged, enabled, "French"));

            eeprom.AddChild(new NaviItem("Set coefficients", ReasonE.OnSetCoefficients, enabled, null));
      
            //Tools
            var tools = tree.AddChild(new NaviItem("Tools", enabled));
            tools.AddChild(new NaviItem("MiniTerm", ReasonE.OnMiniTerm, enabled, null));
            //About
            var about = tree.AddChild(new NaviItem("About", enabled));
            about.AddChild(new NaviItem("Help", ReasonE.OnHelp, NaviItemBase.ActivationE.Enabled, null));
            return (tree);
        }

        /// <summary>
        /// Only the two automatic-mirrorcheck commands and the coefficient dialog are acted on
        /// here; any other reason leaves the switch with nothing done in this method.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnAmcOn:
                    {
                        SendCommand("amc.on=1");
                        break;
                    }
                case NaviItem.ReasonE.OnAmcOff:
                    {
                        SendCommand("amc.on=0");
                        break;
                    }
                case NaviItem.ReasonE.OnSetCoefficients:
                    {
                        // The lock covers only the single R0 query and is released before the
                        // dialog opens; the dialog's read and save callbacks each lock the port
                        // again themselves.
                        SerialPort.Lock(nameof(PostActionHandler));

                        double rmit;
                        try
                        {
                            // The reply is parsed with en-US rules, so a decimal point is
                            // expected; for example "100.25" gives 100.25. A failed read or an
                            // unparsable reply throws out of the handler, and no dialog is shown.
                            rmit = Double.Parse(SerialPort.WriteAndRead("mirrortempcal.r0?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException), CultureInfo.CreateSpecificCulture("en-US"));
                        }
                        finally
                        {
                            // Also when the read throws on timeout or the parse fails.
                            SerialPort.Unlock(nameof(PostActionHandler));
                        }

                        // Only R0 comes from the instrument here. A, B and C of the mirror set and
                        // all four external values start as the fixed numbers below until the
                        // dialog's read action replaces them.
                        mirrorCoeff = new MCoefficients
                        {
                            Title = "Mirror PT100",
                            R0 = rmit,
                            A = 2,
                            B = 3,
                            C = 4,
                            ReadFromInstrument = ReadFromInstrumentMirrorPt100,
                            SaveVolatile = SaveVolatileMirrorPt100,
                            SavePersistent = SavePersistentMirrorPt100,
                        };
                        extCoeff = new MCoefficients
                        {
                            Title = "External PT100",
                            R0 = 10,
                            A = 20,
                            B = 30,
                            C = 40,
                            ReadFromInstrument = ReadFromInstrumentExtPt100,
                            SaveVolatile = SaveVolatileExtPt100,
                            SavePersistent = SavePersistentExtPt100,
                        };
                        // The same instances stay in mirrorCoeff and extCoeff, which the read and
                        // save callbacks read and write.
                        var cfg = new MX73Config(mirrorCoeff, extCoeff);
                        var vCfg = new VmX73Config(cfg);
                        var frmConfig = new VX73Config(vCfg);
                        // ShowDialog blocks this handler until the user closes the window.
                        frmConfig.ShowDialog();
                        break;
                    }
            }
        }

        /// <summary>
        /// Queries R0, A, B and C in that order and parses each en-US reply into mirrorCoeff, which
        /// must already have been created by the set-coefficients action. The lock is taken under
        /// the PostActionHandler label, the same one the handler uses.
        /// </summary>
        private void ReadFromInstrumentMirrorPt100()
        {
            SerialPort.Lock(nameof(PostActionHandler));

            try
            {
                string ret;

                ret = SerialPort.WriteAndRead("mirrortempcal.r0?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                // Each query must succeed in turn; with ThrowOnAll any failure stops the sequence
                // (the port is still unlocked), and coefficients read earlier keep their new values.
                mirrorCoeff.R0 = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("mirrortempcal.a?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                mirrorCoeff.A = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("mirrortempcal.b?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                mirrorCoeff.B = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("mirrortempcal.c?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                mirrorCoeff.C = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));
            }
            finally
            {
                SerialPort.Unlock(nameof(PostActionHandler));
            }
        }

        /// <summary>
        /// Same sequence as the mirror read, with exttempcal queries writing into extCoeff.
        /// </summary>
        private void ReadFromInstrumentExtPt100()
        {
            SerialPort.Lock(nameof(PostActionHandler));

            try
            {
                string ret;

                ret = SerialPort.WriteAndRead("exttempcal.r0?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                extCoeff.R0 = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("exttempcal.a?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                extCoeff.A = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("exttempcal.b?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                extCoeff.B = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));

                ret = SerialPort.WriteAndRead("exttempcal.c?", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 0, 1000, LockableSerialPort.ExceptionHandlingE.ThrowException);
                extCoeff.C = Double.Parse(ret, CultureInfo.CreateSpecificCulture("en-US"));
            }
            finally
            {
                SerialPort.Unlock(nameof(PostActionHandler));
            }
        }

        /// <summary>
        /// Writes the four mirror values as name=value commands and reads no replies.
        /// FormattableString.Invariant keeps a decimal point in any culture, so R0 = 100.5 is sent
        /// as "mirrortempcal.r0=100.5".
        /// </summary>
        private void SaveVolatileMirrorPt100()
        {
            SerialPort.Lock(nameof(PostActionHandler));

            SerialPort.Write(FormattableString.Invariant($"mirrortempcal.r0={mirrorCoeff.R0}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"mirrortempcal.a={mirrorCoeff.A}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"mirrortempcal.b={mirrorCoeff.B}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"mirrortempcal.c={mirrorCoeff.C}") + ConcreteComm.Communication.TerminatorSend, 200);

            SerialPort.Unlock(nameof(PostActionHandler));
        }

        /// <summary>
        /// Same four writes for the external sensor under the exttempcal names.
        /// </summary>
        private void SaveVolatileExtPt100()
        {
            SerialPort.Lock(nameof(PostActionHandler));

            SerialPort.Write(FormattableString.Invariant($"exttempcal.r0={extCoeff.R0}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"exttempcal.a={extCoeff.A}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"exttempcal.b={extCoeff.B}") + ConcreteComm.Communication.TerminatorSend, 200);
            SerialPort.Write(FormattableString.Invariant($"exttempcal.c={extCoeff.C}") + ConcreteComm.Communication.TerminatorSend, 200);

            SerialPort.Unlock(nameof(PostActionHandler));
        }

        /// <summary>
        /// Sends the current four values first and then, under a second lock period, the save
        /// command. That command is save= followed by the communication's IdnConfirm value and the
        /// send terminator.
        /// </summary>
        private void SavePersistentMirrorPt100()
        {
            SaveVolatileMirrorPt100();

            SerialPort.Lock(nameof(PostActionHandler));

            SerialPort.Write($"{"save"}={ConcreteComm.Communication.IdnConfirm}" + ConcreteComm.Communication.TerminatorSend, 200);

            SerialPort.Unlock(nameof(PostActionHandler));
        }

        /// <summary>
        /// Same as the mirror variant: the external values are written before the save command.
        /// </summary>
        private void SavePersistentExtPt100()
        {
            SaveVolatileExtPt100();

            SerialPort.Lock(nameof(PostActionHandler));

            SerialPort.Write($"{"save"}={ConcreteComm.Communication.IdnConfirm}" + ConcreteComm.Communication.TerminatorSend, 200);

            SerialPort.Unlock(nameof(PostActionHandler));
        }

        /// <summary>
        /// Appends the send terminator and writes under a lock labeled SendCommand, reading no
        /// reply; set points and the mirrorcheck menu items both go through here.
        /// </summary>
        private void SendCommand(string command)
        {
            SerialPort.Lock(nameof(SendCommand));

            SerialPort.Write($"{command}" + ConcreteComm.Communication.TerminatorSend, 0);

            SerialPort.Unlock(nameof(SendCommand));
        }
    }
}
