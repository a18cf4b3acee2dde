/*
 * Drives a digital multimeter over a VISA GPIB session and publishes its readings as two data
 * channels, "DC_Current" and "PD_Equiv". CreateObject is the only way in: the private constructor
 * opens the session, queries the identity, sends the setup commands, registers the two channels
 * and, when a main window exists, adds the menu view. After that the base class calls
 * DoAdditionalWork repeatedly, and each call arms one reading, fetches it and stores both values.
 * Write, Read and WriteAndRead all share the single mbSession field and report failures through
 * ShowError instead of throwing.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Physics;
using NationalInstruments.Visa;
using NLog;
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.HP3458A
{
    class MHP3458AReader : MBasicInstrumentReader
    {
        /// <summary>
        /// Returns null unless the object ends in the Ready state. A state that is still Undefined
        /// after construction counts as success and is promoted to Ready; any other state set
        /// during construction makes the caller get null.
        /// </summary>
        public static MHP3458AReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MHP3458AReader obj = new MHP3458AReader(iosp, data, debugMode);

            if (obj.State == StateE.Undefined)
                obj.State = StateE.Ready;

            return obj.State == StateE.Ready ? obj : null;
        }

        /// <summary>
        /// Set once by OpenSession and stays null if opening fails. In that case every later RawIO
        /// access throws, which Write, Read and WriteAndRead catch and pass to ShowError.
        /// </summary>
        private MessageBasedSession mbSession;

        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private MHP3458AReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode, false, true)
        {
            // VISA resource string for GPIB board 0, primary address 22; the address is fixed here
            // and cannot be configured.
            OpenSession("GPIB0::22::INSTR");

            // Both identity exchanges discard their replies. The second read ends only when the
            // reply holds "\r\n" and matches "HP.*", or when 1000 ms pass.
            WriteAndRead("ID?", "\n", "\r\n", 1000);
            Write("ID?", "\n");
            Read("\r\n", 1000, "HP.*");

            Write("PRESET NORM", "\n");
            // ASCII output format makes each reading arrive as text that DoAdditionalWork can
            // parse with double.TryParse.
            Write("OFORMAT ASCII", "\n");
            // Holds the trigger arm so that no readings are taken until DoAdditionalWork sends
            // "TARM SGL".
            Write("TARM HOLD", "\n");
            Write("DCI 10E-5", "\n");
            Write("TRIG AUTO", "\n");
            Write("NRDGS 1,AUTO", "\n");
            Write("'NPLC 1'", "\n");

            // Init values
            {
                // The key must match the string passed to Data.SetValueInUnitMachine in
                // DoAdditionalWork, or the value is not written to this channel.
                string key = "DC_Current";
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Current, Physics.UnitE.CurrentInAmperes, Physics.UnitE.CurrentInAmperes, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            }
            {
                string key = "PD_Equiv";
                data.Channels.Add(new MBasicInstrumentChannel(key, new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));
            }
            // Append AddContent item
            // The views exist only where the program's main window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();

            // The two sentinels are kept separate so the failure marker of each channel can be
            // changed independently.
            const double FAILURE_VALUE = -999.999;
            const double FAILURE_VALUE_EQUIV = -999.999;

            double dcCurrent = FAILURE_VALUE;
            double pdEquiv = FAILURE_VALUE_EQUIV;

            // Each cycle first arms one single reading, then recalls one stored reading, so the
            // reply to the following Read holds exactly one value.
            Write("MEM FIFO", "\n");
            Write("TARM SGL, 1", "\n");
            Write("RMEM 1,1,1", "\n");

            // Blocks for up to 1000 ms of polling on every cycle, so this bounds how long one
            // cycle takes when the instrument does not answer.
            string result = Read("\r\n", 1000);

            // Both channels stay at -999.999 when Read times out or returns an empty string or a
            // reply that is not a number.
            if (string.IsNullOrEmpty(result) == false && double.TryParse(result, NumberStyles.Float, CultureInfo.InvariantCulture, out double reading))
            {
                dcCurrent = reading;

                // Derived value, for example a reply of "+1.0E-04" gives 0.0001 * 120 * 1000 * 2 =
                // 24, and 24 - 4.5 = 19.5.
                pdEquiv = dcCurrent * 120 * 1000 * 2 - 4.5;
            }

            // Both channels are written on every cycle, including failed ones, so a failure shows
            // up as -999.999 rather than as a stale reading.
            Data.SetValueInUnitMachine("DC_Current", dcCurrent);
            Data.SetValueInUnitMachine("PD_Equiv", pdEquiv);
        }

        private void OpenSession(string resourceString)
        {
            // Only the ResourceManager is disposed here; the session it opened is kept in
            // mbSession and stays open after this block.
            using (var rm = new ResourceManager())
            {
                try
                {
                    // The cast throws InvalidCastException when the resource is not message-based,
                    // which is reported through its own message.
                    mbSession = (MessageBasedSession)rm.Open(resourceString);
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
            // The menu tree from CreateTree goes into Section3 of the view, and selections are
            // routed to PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        private void CloseSession()
        {
            // Throws if OpenSession failed, because mbSession is then null.
            mbSession.Dispose();
        }

        private void Write(string data, string txTermination = "\n")
        {
            try
            {
                // Escape replacement runs on the text together with its termination, so a literal
                // "\\n" inside the command is also sent as a newline.
                string sendTxt = ReplaceCommonEscapeSequences(data + txTermination);

                mbSession.RawIO.Write(sendTxt);
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }
        }

        /// <summary>
        /// Reading answer with a timeout of timeoutInMs milliseconds.
        /// </summary>
        /// <returns>
        /// Returns any received string. If the received string contains character specified
        /// by rxTermination the string until its first occurence is returned. Otherwise the string "" and
        /// error messages are returned.
        /// </returns>
        private string Read(string rxTermination = "\r\n", int timeoutInMs = 1000, string pattern = "")
        {
            // When an exception is caught, the characters collected up to that point are returned
            // rather than "".
            string answer = "";

            try
            {
                // Wait for the terminating string
                bool ready = false;
                DateTime start = DateTime.Now;
                bool timeout = false;

                do
                {
                    // Reads one character per call so that the loop can check for the terminator
                    // after each character.
                    answer += mbSession.RawIO.ReadString(1);

                    ready = answer.Contains(rxTermination);

                    // The pattern is checked only once the terminator has arrived, and it runs
                    // against the whole collected text, terminator included. A non-matching reply
                    // keeps the loop reading until a later match or the timeout.
                    if (ready && (string.IsNullOrEmpty(pattern) == false))
                    {
                        Regex r = new Regex(pattern);
                        ready = r.Match(answer).Success;
                    }

                    // The timeout is measured from the start of the loop and checked only after
                    // each read returns, so the total wait can exceed timeoutInMs by the length of
                    // one read.
                    timeout = (DateTime.Now.Subtract(start).TotalMilliseconds > timeoutInMs);

                } while ((ready == false) && (timeout == false));

                if (ready == false)
                {
                    answer = "";
                }
                else
                {
                    // Cuts at the first terminator even when the pattern matched text received
                    // later, for example "HP3458A\r\n" becomes "HP3458A".
                    answer = answer.Substring(0, answer.IndexOf(rxTermination));
                }
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }

            return answer;
        }

        /// <summary>
        /// Sending a request to instrument and reading instrument's answer with a timeout of timeoutInMs milliseconds.
        /// </summary>
        /// <param name="request">Request string to be sent to instrument.</param>
        /// <returns>
        /// Returns instrument's answer. If the received string contains the rxTermination string
        /// the complete string until first occurence is returned. Otherwise the empty
        /// string "" and error messages are returned.
        /// </returns>
        private string WriteAndRead(string request, string txTermination = "\n", string rxTermination = "\r\n", int timeoutInMs = 1000, string pattern = "")
        {
            string answer = "";

            try
            {
                // Get the configured termination strings
                string sendTxt = ReplaceCommonEscapeSequences(request + txTermination);

                // Send request term string
                mbSession.RawIO.Write(sendTxt);

                // Read instruments response till terminiation string appeard (with respect of the defined timeout)
                bool ready = false;
                DateTime start = DateTime.Now;
                bool timeout = false;

                do
                {
                    // The receive loop below behaves like the one in Read, with the same
                    // terminator, pattern and timeout rules.
                    answer += mbSession.RawIO.ReadString(1);

                    ready = answer.Contains(rxTermination);

                    if (ready && (string.IsNullOrEmpty(pattern) == false))
                    {
                        Regex r = new Regex(pattern);
                        ready = r.Match(answer).Success;
                    }

                    timeout = (DateTime.Now.Subtract(start).TotalMilliseconds > timeoutInMs);

                } while ((ready == false) && (timeout == false));

                if (ready == false)
                {
                    answer = "";
                }
                else
                {
                    answer = answer.Substring(0, answer.IndexOf(rxTermination));
                }
            }
            catch (Exception exp)
            {
                ShowError(exp.Message);
            }

            return answer;
        }

        private string ReplaceCommonEscapeSequences(string s)
        {
            // Turns the two-character texts "\\n" and "\\r" into real control characters, for
            // example "A\\r\\n" becomes "A\r\n".
            return s.Replace("\\n", "\n").Replace("\\r", "\r");
        }

        private string InsertCommonEscapeSequences(string s)
        {
            // Reverse of ReplaceCommonEscapeSequences, turning real CR and LF into their
            // two-character escape texts.
            return s.Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            NaviItem.ActivationE enabled = NaviItem.ActivationE.Enabled;
            NaviItem.ActivationE disabled = NaviItem.ActivationE.Disabled;
            NaviItem.ActivationE invisible = NaviItem.ActivationE.Hidden;
            // Restricted items are shown greyed out when the full menu tree is enabled, and hidden
            // otherwise.
            NaviItem.ActivationE restricted = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : invisible;

            var root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", enabled));

            var session = root.AddChild(new NaviItem("Session", enabled));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled, null));

            // AddChild returns the added child, so "average" refers to the "Average and stddev"
            // node under "Data", and the sample-window items hang below it.
            var average = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : restricted))
                .AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : restricted));
            average.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled, null));
            average.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled, null));

            var settings = root.AddChild(new NaviItem("Settings", enabled));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, restricted, null));

            var units = settings.AddChild(new NaviItem("Units", enabled));

            var pressure = units.AddChild(new NaviItem("Pressure", enabled));
            // Unit items carry the target unit as their data payload; items with null carry none.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));

            var flow = units.AddChild(new NaviItem("Flow", enabled));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));

            var temperature = units.AddChild(new NaviItem("Temperature", enabled));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));

            var humidity = units.AddChild(new NaviItem("Absolute humidity", enabled));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            var language = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabled : restricted));
            // Language items carry the language name as a string payload.
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));

            // The Tools branch is always hidden, so its MiniTerm item cannot be reached even
            // though it is enabled itself.
            root.AddChild(new NaviItem("Tools", invisible))
                .AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled, null));

            root.AddChild(new NaviItem("About", enabled))
                .AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled, null));

            return root;
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {

        }
    }
}
