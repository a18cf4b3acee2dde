/*
 * Reads DC voltage from a digital multimeter through a COM driver that is created from a fixed
 * class id and opened with the connection's serial as its resource name. CreateObject runs the
 * private constructor, which calls InitializeB29xx and, only when that succeeds, adds the
 * navigation menu built by CreateTree to the instrument view. The _driver field is set during
 * initialization and used by every later cycle. Each DoAdditionalWork call takes one pending
 * reading into Data as Voltage, drains the instrument error queue into an Error flag, then takes
 * one more measurement that is only printed to the console.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using DRASATIX.WPF.Tools.Physics;

using System;
using System.Windows;

namespace EldeTra.MVVM.Keysight34461A
{
    /// <summary>
    /// Measurement reader for one multimeter; the base constructor gets the data, the connection,
    /// the debug flag and two fixed flags, false and true.
    /// </summary>
    internal class MKeysight34461AReader : MBasicInstrumentReader
    {
        /// <summary>
        /// COM driver object; null until InitializeB29xx creates it, and read by DoAdditionalWork
        /// on every cycle.
        /// </summary>
        private Agilent.Ag3446x.Interop.Ag3446x _driver;
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();


        /// <summary>
        /// Hides the base CreateObject with the same name; gives null when the constructor left the
        /// state other than Undefined or Ready, or when construction threw, in which case the
        /// message is shown in a box.
        /// </summary>
        public static new MKeysight34461AReader CreateObject(ConcreteCommunication iosp, 
            MBasicInstrumentData data, bool debugMode)
        {
            try
            {
                MKeysight34461AReader obj = new MKeysight34461AReader(iosp, data, debugMode);

                // Im aktuellen Zustand könnte eine Übergabe an CSP erforderlich sein
                if (obj.State == StateE.Undefined) obj.State = StateE.Ready;
                // An object left in Undefined is promoted to Ready just above, so only other
                // states yield null.
                return (obj.State == StateE.Ready ? obj : null);
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
            return null;
        }
        /// <summary>
        /// The base call takes data before iosp, the reverse of this constructor's own parameter
        /// order.
        /// </summary>
        private MKeysight34461AReader( ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            :base( data, iosp, debugMode, false, true)
        {
            try
            {
                // On failed initialization no menu is added, the reader is marked invalid (so
                // CreateObject gives null) and the constructor returns early.
                if (!InitializeB29xx())
                {
                    MessageBox.Show("Serial number invalid", "Keysight 34461A", MessageBoxButton.OK, MessageBoxImage.Error); State = StateE.Invalid; return;
                }

                // The menu goes into Section3 of the view, and PostActionHandler is given as the
                // callback for menu actions.
                UC.AddContent(InstrumentView.ContentSection.Section3,
                              new AddContentMenu(UC, this, CreateTree(),
                                                 null,
                                                 new Action<NaviItem.ReasonE, object, Type>(PostActionHandler)));
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Creates and opens the driver, then sets up one immediately triggered DC voltage sample
        /// and arms it, so that a reading is waiting for the first DoAdditionalWork cycle; false
        /// means an empty serial or a driver exception.
        /// </summary>
        private bool InitializeB29xx()
        {
            try
            {

                _driver = (Agilent.Ag3446x.Interop.Ag3446x)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("1CE3F2F7-28D2-4605-8F66-61550D52C55E")));
                // A null or empty serial fails here, before Initialize, and the constructor then
                // reports "Serial number invalid".
                if (String.IsNullOrEmpty(ConcreteComm.Serial)) return false;
                // Send the reset command to the driver
                String resourceName = ConcreteComm.Serial ?? "";
                bool idquery = false;
                bool reset = true;
                // In the standard IVI Initialize call, these arguments skip the identity query,
                // request an instrument reset and pass no option string.
                _driver.Initialize(resourceName, idquery, reset, null);

                _driver.DCVoltage.Configure(10, 0.001); // 10Volt range, 1mV resolution
                _driver.DCVoltage.AutoZero = Agilent.Ag3446x.Interop.Ag3446xAutoZeroEnum.Ag3446xAutoZeroOnce;
                // Integration time of 0.02 power-line cycles, a short aperture that favours speed
                // over noise rejection.
                _driver.DCVoltage.NPLC = 0.02;  // Sets NPLC to be 0.02 
                // Immediate trigger, one trigger, one sample and zero delay make each Initiate
                // produce exactly one reading.
                _driver.Trigger.Source = Agilent.Ag3446x.Interop.Ag3446xTriggerSourceEnum.Ag3446xTriggerSourceImmediate;
                _driver.Trigger.Count = 1;
                _driver.Trigger.Delay = 0;
                _driver.Trigger.SampleCount = 1;
                _driver.Measurement.Initiate();
            }
            catch (Exception ex)
            {
                // Driver exceptions are shown and give false.
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

       


        /// <summary>
        /// Every step sits inside a catch with an empty body, so a driver exception, or a null
        /// _driver, silently ends the cycle at that step.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            try
            {
                base.DoAdditionalWork();

                // Removes one reading from instrument memory and stores val[0] in machine units;
                // when nothing can be removed, the resulting exception ends the cycle before the
                // error check.
                double[] val = _driver.Measurement.RemoveReadings(1);
                Data.SetValueInUnitMachine(
                    instruments.Keysight34461AKey.Voltage.ToString(),
                    val[0] );
                
                // errorNumber starts at -1 so the loop queries at least once; it repeats until the
                // queue reports code 0.
                bool isError = false;
                int errorNumber = -1;
                string errorMessage = null;

                while (errorNumber != 0)
                {
                    if (_driver != null)
                    {
                        _driver.Utility.ErrorQuery(ref errorNumber, ref errorMessage);
                    }
                    // Only positive codes set the flag; once set, it stays set for the rest of
                    // this cycle.
                    isError |= errorNumber > 0;
                }
                // The flag is written as 1 or 0 under the name taken from KeysightB2902AKey.Error.
                Data.SetValueInUnitMachine(
                    KeysightB2902AKey.Error.ToString(),
                    (isError ? 1 : 0));


                // Raises integration to 10 power-line cycles, and this setting stays in place
                // after the method returns.
                _driver.DCVoltage.Configure(10, 0.001); // 10Volt range, 1mV resolution
                _driver.DCVoltage.NPLC = 10;  // Sets NPLC to be 10 .. :( 

                Console.WriteLine("Measuring DCV...");
                // Arms the measurement, waits up to 1000 for completion and fetches with a 5000
                // timeout; the value goes only to the console and not to Data.
                _driver.Measurement.Initiate();
                _driver.System.WaitForOperationComplete(1000);
                double value = _driver.Measurement.Fetch(5000);
                Console.WriteLine("  DC Volts (10 PLC): {0} V   ", value);

            }

            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Builds the navigation tree: alw is Enabled, sit is Disabled, nev is Hidden, and all is
        /// Disabled or Hidden depending on the full-menu-tree flag. Items that carry a ReasonE
        /// raise that reason; unit items also carry their Physics unit, and language items carry
        /// the language name.
        /// </summary>
        PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            PCLTools.Navigation.NaviItemBase.ActivationE alw = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE sit = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            PCLTools.Navigation.NaviItemBase.ActivationE nev = PCLTools.Navigation.NaviItemBase.ActivationE.Hidden;

            // Items marked all show disabled only when the full menu tree is enabled, otherwise
            // they are hidden.
            PCLTools.Navigation.NaviItemBase.ActivationE all = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? sit : nev;


            var menu = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(
                new NaviItem("root", alw)); // root = not vissible

            var node1 = menu.AddChild(new NaviItem("Session", alw));
            node1.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, alw));
            node1.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, alw));
            node1.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, alw));


            // The Data branch and its average subtree are enabled only when
            // EnableAverageAndStdDevClearing is on; otherwise they take the all level.
            var data =
                menu.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? alw : all));

            var dataAvgStd =
                 data.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? alw : all));

            dataAvgStd.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, alw));
            dataAvgStd.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, alw));
            dataAvgStd.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, alw));
            dataAvgStd.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, alw));
            dataAvgStd.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, alw));
            dataAvgStd.AddChild(new NaviItem("Last 30 minutes",  NaviItem.ReasonE.On30MinAverageAndStdDev,  alw));
            dataAvgStd.AddChild(new NaviItem("Last 60 minutes",  NaviItem.ReasonE.On60MinAverageAndStdDev,  alw));

            var settings =
                menu.AddChild(new NaviItem("Settings", alw));
            // Common takes the all level, so it is hidden unless the full menu tree is shown.
            var settingsdisplay =
                settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, all));

            var settingsunit =
                settings.AddChild(new NaviItem("Units", alw));
            var settingsunitpressure = settingsunit.AddChild(new NaviItem("Pressure", alw));
            settingsunitpressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.PressureInPascal));
            settingsunitpressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.PressureInHectoPascal));
            settingsunitpressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.PressureInMilliBar));
            settingsunitpressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.PressureInBar));
            settingsunitpressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.PressureInPsia));

            var settingsunitflow = settingsunit.AddChild(new NaviItem("Flow", alw));
            settingsunitflow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.FlowInLitersPerMinute));
            settingsunitflow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.FlowInLitersPerHour));
            var settingstemperature = settingsunit.AddChild(new NaviItem("Temperature", alw));
            settingstemperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.TemperatureInCelsius));
            settingstemperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.TemperatureInKelvin));
            settingstemperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.TemperatureInFahrenheit));

            var settingsUnitAH = settingsunit.AddChild(new NaviItem("Absolute humidity", alw));
            settingsUnitAH.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.AbsHumidityInGrammPerLiter));
            settingsUnitAH.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            settingsUnitAH.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, alw, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            var languageNode = settings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? alw : all));
            languageNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, alw, "Development"));
            languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, alw, "English"));
            languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, alw, "German"));
            languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, alw, "French"));

            // Tools is created Hidden whatever the feature flags are.
            var tools =
                menu.AddChild(new NaviItem("Tools", nev));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, alw));


            var infonode = menu.AddChild(new NaviItem("About", alw));
            infonode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, alw));

            return menu;
        }

        /// <summary>
        /// Empty body, so menu actions routed here cause no further work in this class.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
        }
    }
}
