/*
 * Reads up to 32 humidity/temperature sensors over a serial connection and shows them as
 * instrument channels with a navigation menu. Construction loads the sensor selection from
 * MHytConfig, builds two channels per selected sensor and attaches the menu tree. DoAdditionalWork
 * then polls each selected sensor: it selects the sensor, waits, requests a measurement and stores
 * the parsed values. Choosing "Select sensors" in the menu edits the same _config object, saves it
 * and rebuilds the channels, so the polling loop and the channel list both follow the new
 * selection.
 */
using System;
using System.Threading;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.IST.HYT;
using DRASATIX.WPF.Tools;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.Hyt
{
    public class MHytReader : MBasicInstrumentReader, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Sensor selection shared by SetupChannels, DoAdditionalWork and the sensor dialog; the
        /// dialog edits this instance in place, so later polling passes read the changed selection.
        /// </summary>
        readonly MHytConfig  _config;

        /// <summary>
        /// Callers must handle a null result, because the factory returns null whenever the new
        /// reader did not reach Ready.
        /// </summary>
        public static MHytReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            
            MHytReader o = new MHytReader(iosp, data, debugMode);
            // Only an Undefined reader is moved to Ready. Any other state is left as it is, so the
            // factory returns null.
            if (o.State == StateE.Undefined)
            {
                o.State = StateE.Ready;
            }
            return o.State != StateE.Ready ? null : o;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static object _lockObject = new object();

        private MHytReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
           
            // The configuration has to be loaded before SetupChannels, because that method reads
            // _config.Checkboxes to decide which sensors get channels.
            _config = MHytConfig.Deserialize();
        
            SetupChannels();
            // Menu leaves go through PostActionHandler; that method here only handles the
            // sensor-selection reason.
            UC.AddContent(InstrumentView.ContentSection.Section3,
                new AddContentMenu(UC, this, CreateTree(), null, (reason, data, type) => PostActionHandler(reason, data, type)));
        }

        private void SetupChannels()
        {
            // The 32 slots must match channelCount in DoAdditionalWork, so that channel slot i and
            // sensor index i refer to the same sensor.
            int count = 32;
        
            // Clearing first lets this method run again after the sensor dialog without
            // duplicating channels.
            Data.Channels.Clear();  
            for (int i = 0; i < count; ++i)
            {
                // Unselected slots return null and are skipped, so the channel list holds two
                // entries for each selected slot and none for the others.
                MHytConfig.Channel channel = MHytConfig.Channel.GetIfSelected(MHytConfig.Channel.ToArray(_config.Checkboxes), i);
                if (channel == null)
                    continue;
                MBasicInstrumentChannel ch;
                // Relative humidity channel, named from the label plus "RH", in percent both as
                // the machine unit and as the display unit.
                ch = new MBasicInstrumentChannel(
                    channel.Label + "RH", new OwnerInfo(this),
                    Physics.CategoryE.Dimensionless,
                    Physics.UnitE.DimensionlessInPercent,
                    Physics.UnitE.DimensionlessInPercent, false,
                    "",
                    1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
                Data.Channels.Add(ch);
                
                // Temperature channel for the same sensor, in Celsius, added directly after its RH
                // channel.
                ch = new MBasicInstrumentChannel( 
                    channel.Label + "Temperature", new OwnerInfo(this),
                    Physics.CategoryE.Temperature,
                    Physics.UnitE.TemperatureInCelsius,
                    Physics.UnitE.TemperatureInCelsius, false,
                    "",
                    1.0, MBasicInstrumentChannel.TypeE.MeasuredValue);
                Data.Channels.Add(ch);
            }
        }

        protected override void DoAdditionalWork()
        {
            try
            {
                // Sensor i is addressed by the character '!' + i: i = 0 gives "c!", i = 1 gives
                // "c\"", i = 2 gives "c#".
                int firstChar = (int)'!';
                int channelCount = 32;
                for (int i = 0;i < channelCount; ++i)
                {
                    MHytConfig.Channel channel = MHytConfig.Channel.GetIfSelected(MHytConfig.Channel.ToArray(_config.Checkboxes), i);
                    if (channel == null)
                        continue;
                    // The port is locked only around each single exchange and released during the
                    // pause, so other users of the port can work between the two commands.
                    SerialPort.Lock("MHytReader.DoAdditionalWork");
                    SerialPort.Write("c" + ((char)(firstChar + i)).ToString() + "\r\n");
                    SerialPort.Unlock("MHytReader.DoAdditionalWork");
                    // A 250 ms pause between selecting the sensor and requesting the measurement;
                    // a full pass over n selected sensors takes at least n × 250 ms.
                    Thread.Sleep(250);
                    SerialPort.Lock("MHytReader.DoAdditionalWork");
                    // Sends "m" and reads until the configured receive terminator; the reply is
                    // expected in the form shown in the comment below.
                    string response = SerialPort.WriteAndRead("m\r\n", "", ConcreteComm.Communication.TerminatorReceive);
                    SerialPort.Unlock("MHytReader.DoAdditionalWork");
                    if (!string.IsNullOrEmpty(response))
                    {
                        //"54.22%rH, Temperature:  21.15*C"
                        System.Text.RegularExpressions.Regex reRH = new System.Text.RegularExpressions.Regex("^(?<value>\\d*.\\d*)%rH");
                        System.Text.RegularExpressions.Match m = reRH.Match(response);
                        if (m.Success)
                        {
                            // Keys are "Hyt" plus the one-based index padded to two digits: sensor
                            // index 0 writes "Hyt01RH", index 11 writes "Hyt12RH".
                            Data.SetValueInUnitMachine("Hyt" + (i + 1).ToString("D2") + "RH", double.Parse(m.Groups[1].Value));
                        }
                        // The leading ".*" lets the temperature appear anywhere after the RH part;
                        // for the sample reply the group captures "21.15".
                        System.Text.RegularExpressions.Regex reT = new System.Text.RegularExpressions.Regex(".*Temperature:\\s*(?<value>\\d*.\\d*)");
                        m = reT.Match(response);
                        if (m.Success)
                        {
                            // If only one regex matches, only that value is updated and the other
                            // keeps its previous value.
                            Data.SetValueInUnitMachine("Hyt" + (i + 1).ToString("D2") + "Temperature", double.Parse(m.Groups[1].Value));
                        }
                    }
                    else
                    {
                        // An empty or null reply marks both values of the sensor with -999.999,
                        // written in SI units rather than machine units.
                        Data.SetValueInUnitSI("Hyt" + (i + 1).ToString("D2") + "RH", -999.999);
                        Data.SetValueInUnitSI("Hyt" + (i + 1).ToString("D2") + "Temperature", -999.999);
                    }
                }
            }
            catch(Exception e)
            {
                // Releases the port lock so that an exception thrown during an exchange does not
                // leave the port locked.
                SerialPort.Unlock("MHytReader.DoAdditionalWork");
            }
        }

        /// <summary>
        /// Builds the navigation tree; every leaf carries a reason and an optional payload (a unit
        /// or a language name) that the menu passes on to its handlers.
        /// </summary>
        TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE normal = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE ifBetaFeatures = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE ifNotBetaFeatures = NaviItemBase.ActivationE.Hidden;
            // Beta-gated items are shown disabled when the full menu tree is enabled and are
            // hidden otherwise.
            NaviItemBase.ActivationE toggleBetaFeatures = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? ifBetaFeatures : ifNotBetaFeatures;

            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", normal));

            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", normal));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, normal, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, normal, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, normal, null));

            // Data and its average subtree are fully enabled when their feature flag is on;
            // otherwise they follow the beta toggle above.
            TreeNode<NaviItemBase> data = root.AddChild(new NaviItem("Data",
                Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? normal : toggleBetaFeatures));
            TreeNode<NaviItemBase> average = data.AddChild(new NaviItem("Average and stddev",
                Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? normal : toggleBetaFeatures));
            average.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, normal, null));
            average.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, normal, null));

            TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", normal));

            // "Common" always follows the beta toggle, so it is never shown as enabled.
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon,toggleBetaFeatures, null));
            
            TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", normal));

            TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", normal));
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> flow = units.AddChild(new NaviItem("Flow", normal));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> temperature = units.AddChild(new NaviItem("Temperature", normal));
            temperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.TemperatureInCelsius));
            temperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.TemperatureInKelvin));
            temperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.TemperatureInFahrenheit));
            
            TreeNode<NaviItemBase> absoluteHumidity = units.AddChild(new NaviItem("Absolute humidity", normal));
            absoluteHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absoluteHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absoluteHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, normal, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // Language follows the same rule as Data: enabled by its own flag, otherwise
            // beta-gated.
            TreeNode<NaviItemBase> language = settings.AddChild(new NaviItem("Language",
                Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? normal : toggleBetaFeatures));
            language.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, normal, "Development"));
            language.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, normal, "English"));
            language.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, normal, "German"));
            language.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, normal, "French"));

            // This is the only leaf whose reason PostActionHandler acts on.
            settings.AddChild(new NaviItem("Select sensors", NaviItem.ReasonE.OnSelectSensors, normal, null));

            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", normal));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, normal, null));

            TreeNode<NaviItemBase> about = root.AddChild(new NaviItem("About", normal));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, normal, null));

            return root;
        }

        /// <summary>
        /// Every other reason passes through unchanged here.
        /// </summary>
        void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            if(reason == NaviItem.ReasonE.OnSelectSensors)
            {
                VHytConfig v = new VHytConfig(new VmHytConfig(_config));
                // The dialog is modal, so saving and rebuilding only happen after it has closed,
                // whether or not the user changed anything.
                v.ShowDialog();
                // The selection is saved before the channels are rebuilt, so the stored file
                // matches the channels the reader now provides.
                MHytConfig.Serialize(_config);
                SetupChannels();
                // Runs after SetupChannels so that the data view's key list is built from the new
                // channel set.
                DV.UpdateKeyList();
            }
        }

    }
}
