/*
 * Drives a Fluke 8558A meter over a VISA message-based session and feeds two channels: a DC
 * current and a power value derived from the same reading. The constructor opens the session,
 * queries the identity, resets the meter and registers both channels, then adds the context menu
 * when a main window exists. Each time the base reader calls DoAdditionalWork, one current
 * measurement is queried, parsed and written to both channels, with -999.999 when nothing usable
 * came back. Write, Read and WriteAndRead all go through the single session field and report
 * failures through ShowError instead of throwing.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;
using NationalInstruments.Visa;
using NLog;
using PCLTools.Navigation;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Fluke8558A
{
    class MFluke8558AReader : MBasicInstrumentReader
    {
        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Opened in the constructor; if OpenSession fails it stays null, and every later Write or
        /// Read then ends in its catch and reports through ShowError.
        /// </summary>
        private MessageBasedSession mbSession;

        /// <summary>
        /// Returns the reader only in Ready state; a reader left Undefined by construction is
        /// promoted to Ready first, any other state gives null.
        /// </summary>
        public static MFluke8558AReader? CreateObject(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MFluke8558AReader p = new MFluke8558AReader(iosp, data, debugMode);
            if (p.State == StateE.Undefined)
                p.State = StateE.Ready;

            return p.State == StateE.Ready ? p : null;
        }

        private MFluke8558AReader(EldeTra.DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, true)
        {
            // The session must be open before the identity query and setup writes below, since
            // they all go through mbSession.
            OpenSession("USB0::0x0F7E::0x8009::456175069::INSTR");

            string onIdn = WriteAndRead("*IDN?");

            Write("*IDN?");
            // Keeps reading until a line feed has arrived and the buffered text also contains the
            // identity header, or until one second has passed.
            Read(pattern: "FLUKE.*"); // Read id header

            Write("*CLS;*RST");  // Clear errors, load default setup
            Write("*ESE 0");    // Disable event summary bits
            Write("*SRE 191");  // Enable status byte bits

            // These key strings must match the ones DoAdditionalWork passes to GetUnitMachine and
            // SetValueInUnitMachine.
            string key = "DC_Current";
            data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInMicroAmperes, Physics.UnitE.CurrentInMicroAmperes, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            key = "PD_Equiv";
            data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Power, Physics.UnitE.PowerInMilliWatts, Physics.UnitE.PowerInMilliWatts, false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));


            // Add the content menu
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }

     



        }

        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork(); // For storing and setting average values

            // -999.999 is written to both channels whenever the read times out or returns nothing
            // or no number.
            double dcCurrent = -999.999;
            double pdEquiv = -999.999;

            // Asks for one DC current measurement, giving range and resolution arguments; the
            // reply is read as one line ending in a line feed.
            Write(":MEASure:CURRent:DC? 0.1, 0.000001 ");
            string read = Read();
            // The meter's decimal point is read with the invariant culture.
            if (!string.IsNullOrEmpty(read) && double.TryParse(read, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double reading))
            {
                // The reading is treated as SI and converted to the channel's machine unit,
                // microamperes as registered in the constructor, so 0.0001 becomes 100.
                dcCurrent = Physics.UnitMan.Instance.FromSI(reading, Data.GetUnitMachine("DC_Current"));
                // Uses the raw reading, not dcCurrent: 0.0001 gives 0.0001 * 120 * 1000 * 2 = 24,
                // minus 4.5 gives 19.5.
                pdEquiv = reading * 120.0 * 1000 * 2 - 4.5;  // 120=120mV/mA, x2 because light goes 2 times over the sensor chip, -4.5 mW offset
            }

            // Both channels are written on every cycle, so a failed read appears as -999.999 in
            // both.
            Data.SetValueInUnitMachine("DC_Current", dcCurrent);
            Data.SetValueInUnitMachine("PD_Equiv", pdEquiv);
        }


        private void OpenSession(string resourceString)
        {
            // The resource manager is only needed to open the session and is disposed when the
            // block ends; the opened session is kept in mbSession for later reads and writes.
            using (var rmSession = new ResourceManager())
            {
                try
                {
                    mbSession = (MessageBasedSession)rmSession.Open(resourceString);
                }
                catch (InvalidCastException)
                {
                    ShowError("Resource selected must be a message-based session");
                }
                catch (Exception exp)
                {
                    ShowError(exp.Message);
                }
            }
        }
        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        private void CloseSession()
        {
            mbSession.Dispose();
        }


        /// <summary>
        /// Appends the terminator and turns literal backslash-n and backslash-r text into control
        /// characters, so commands may carry escaped line endings.
        /// </summary>
        private void Write(string data, string txTermination = "\n")
        {
            try
            {
                string cmdToSend = data + txTermination;
                mbSession.RawIO.Write(ReplaceCommonEscapeSequences(cmdToSend)); 
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }
        }



        /// <summary>
        /// Reads one character per call until the terminator appears and, if a pattern is given,
        /// the accumulated text also matches it; then returns the text before the first terminator,
        /// or an empty string on timeout. With the defaults, 1.2E-5 followed by a line feed yields
        /// 1.2E-5.
        /// </summary>
        private string Read(string rxTermination = "\n", int timeoutInMs = 1000, string pattern = "")
        {
            string stringRead = "";
            try
            {
               
                bool bTerminationFound = false;
                DateTime dateTime = DateTime.Now;
                bool timeout = false;
                do
                {
                    stringRead += mbSession.RawIO.ReadString(1);

                    // Check for term.
                    bTerminationFound = stringRead.Contains(rxTermination);
                    if (bTerminationFound && !string.IsNullOrEmpty(pattern))
                    {
                        // The regex is applied to the whole buffer, so the pattern may match
                        // anywhere in it, not only at the start.
                        Regex regexObj = new Regex(pattern);
                        bTerminationFound = regexObj.Match(stringRead).Success;
                    }

                    // Check for timeout
                    timeout = DateTime.Now.Subtract(dateTime).TotalMilliseconds > timeoutInMs;

                } while (!bTerminationFound && !timeout);

                // Without a terminator, or without a pattern match, the partial text is dropped;
                // otherwise everything from the first terminator on is cut off.
                if (!bTerminationFound)
                    stringRead = "";
                else
                    stringRead = stringRead.Substring(0, stringRead.IndexOf(rxTermination));
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }
            return stringRead;
        }

        /// <summary>
        /// Behaves like a write of the request followed by Read with the same terminator, timeout
        /// and pattern rules, but inside one try block, so a failed write skips the read.
        /// </summary>
        private string WriteAndRead(string request, string txTermination = "\n", string rxTermination = "\n", int timeoutInMs = 1000, string pattern = "")
        {
            string stringRead = "";
            try
            {
                string cmdToSend = ReplaceCommonEscapeSequences(request + txTermination);
                mbSession.RawIO.Write(cmdToSend);

                bool bTerminationFound = false;
                DateTime dateTime = DateTime.Now;
                bool timeout = false;
                do
                {

                    stringRead += mbSession.RawIO.ReadString(1);

                    // Check for term.
                    bTerminationFound = stringRead.Contains(rxTermination);
                    if(bTerminationFound && !string.IsNullOrEmpty(pattern))
                    {
                        Regex regexObj = new Regex(pattern);
                        bTerminationFound = regexObj.Match(stringRead).Success;
                    }

                    // Check for timeout
                    timeout = DateTime.Now.Subtract(dateTime).TotalMilliseconds > timeoutInMs;

                } while (!bTerminationFound && !timeout);

                if (!bTerminationFound)
                    stringRead = "";
                else
                    stringRead = stringRead.Substring(0, stringRead.IndexOf(rxTermination));
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }
            return stringRead;
        }

        /// <summary>
        /// Converts the two-character text sequences backslash-n and backslash-r into newline and
        /// carriage-return characters.
        /// </summary>
        private string ReplaceCommonEscapeSequences(string s)
        {
            return s.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        /// <summary>
        /// Inverse of ReplaceCommonEscapeSequences, turning control characters back into visible
        /// escape text.
        /// </summary>
        private string InsertCommonEscapeSequences(string s)
        {
            return s.Replace("\n", "\\n").Replace("\r", "\\r");
        }



        /// <summary>
        /// activationReleased (Enabled) marks normal items and activationDevelopment (Hidden)
        /// development items, while toggleMenuVisibility selects Disabled when the ShowFullMenuTree
        /// beta flag is set and Hidden otherwise.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE activationReleased = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE activationProduction = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE activationDevelopment = NaviItemBase.ActivationE.Hidden;

            NaviItemBase.ActivationE toggleMenuVisibility = (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? activationProduction : activationDevelopment);

            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", activationReleased));

            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", activationReleased));
            // Leaf items pair a ReasonE with a payload; session items need none, so it is null.
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, activationReleased, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, activationReleased, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, activationReleased, null));

            // The Data branch and its average node are Enabled when EnableAverageAndStdDevClearing
            // is set and otherwise follow toggleMenuVisibility.
            TreeNode<NaviItemBase> data = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activationReleased : toggleMenuVisibility));

            TreeNode<NaviItemBase> data_avgstddev = data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? activationReleased : toggleMenuVisibility));
            data_avgstddev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, activationReleased, null));
            data_avgstddev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, activationReleased, null));


            TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", activationReleased));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, toggleMenuVisibility, null));


            TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", activationReleased));

            TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", activationReleased));
            // Unit items share the OnUnitChanged reason and pass the target Physics unit as
            // payload, so one reason covers every unit category.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", activationReleased));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> temp = units.AddChild(new NaviItem("Temperature", activationReleased));
            temp.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.TemperatureInCelsius));
            temp.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.TemperatureInKelvin));
            temp.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.TemperatureInFahrenheit));

            TreeNode<NaviItemBase> humidity = units.AddChild(new NaviItem("Absolute humidity", activationReleased));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, activationReleased, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));


            // The branch depends on EnableLanguageSupport; each language item passes its language
            // name string as payload.
            TreeNode<NaviItemBase> lang = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? activationReleased : toggleMenuVisibility));
            lang.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, activationReleased, "Development"));
            lang.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, activationReleased, "English"));
            lang.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, activationReleased, "German"));
            lang.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, activationReleased, "French"));

            // Tools is Hidden regardless of the beta flags, even though its MiniTerm entry is
            // Enabled.
            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", activationDevelopment));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, activationReleased, null));

            TreeNode<NaviItemBase> about = root.AddChild(new NaviItem("About", activationReleased));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, activationReleased, null));

            return root;
        }
        void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {

        }


    }
}
