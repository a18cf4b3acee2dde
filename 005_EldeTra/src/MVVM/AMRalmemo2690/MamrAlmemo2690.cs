/*
 * Drives an Almemo 2690 data logger over a serial port as one kind of MBasicInstrumentReader.
 * CreateObject runs the private constructor, which does four things: it switches the port to RTS
 * handshaking, fills in a fixed identification, registers three measured channels keyed RH, TEMP
 * and FP_DP in the shared instrument data, and installs a navigation menu in the view's third
 * section. When DoAdditionalWork is invoked, it sends "S1" and parses the reply line by line. Each
 * recognised value is written into the channel whose key was registered in the constructor. It
 * then sends "t0" and writes whatever is left on the port to the console.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using EldeTra.MVVM.Basic;
using NLog;
using PCLTools.Navigation;

namespace EldeTra.MVVM.AMRalmemo2690
{
    /// <summary>
    /// This communication protocol for the Almemo 2690 data logger.
    /// </summary>
    public class MamrAlmemo2690: MBasicInstrumentReader
	{
		/// <summary>
        /// This function creates an object of MamrAlmemo2690 class.
        /// </summary>
        /// <param name="iosp">Attribute IoStreamReader object.</param>
        /// <param name="data">Basic instrument data.</param>
        /// <param name="debugMode">Debug mode attribute true or false.</param>
        /// <returns>Returns new MamrAlmemo2690 object.</returns>
		public static MamrAlmemo2690 CreateObject(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
		{
            var me = new MamrAlmemo2690(iosp, data, debugMode);
            // A new reader still in the Invalid state is promoted to Ready. Any other state that
            // is not Ready makes the factory return null, so callers must check the result for
            // null.
            if (me.State == StateE.Invalid) me.State = StateE.Ready;
		    return me.State != StateE.Ready ? null : me;
		}

        /// <summary>
        /// This function calls the main Constructor.
        /// </summary>
        /// <param name="iosp">Attribute IoStreamReader object.</param>
        /// <param name="data">Basic instrument data.</param>
        /// <param name="debugMode">Debug mode attribute true or false.</param>
        private MamrAlmemo2690(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
			// Set on the port before any command is sent, so every exchange in DoAdditionalWork
			// uses RTS/CTS flow control.
			SerialPort.Handshake = Handshake.RequestToSend;

			// set identification because instrument does not return a response
            SetIdentification();
			
            // Each channel key is the ToString of an InstrumentVaisalaHMT330Key value, and
            // DoAdditionalWork writes values by the same strings. A key changed here must be
            // changed there too, or the parsed value has no channel to land in. This channel
            // passes percent as both unit arguments and Unknown as its category.
            data.Channels.Add(new MBasicInstrumentChannel(
                instruments.InstrumentVaisalaHMT330Key.RH.ToString(),
                new OwnerInfo(this),
                DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Unknown,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.DimensionlessInPercent,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            // Temperature and the FP_DP channel that follows both use Celsius for both unit
            // arguments, so the numbers parsed from the reply are stored as Celsius.
            data.Channels.Add(new MBasicInstrumentChannel(
                instruments.InstrumentVaisalaHMT330Key.TEMP.ToString(),
                new OwnerInfo(this),
                DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));
            data.Channels.Add(new MBasicInstrumentChannel(
                instruments.InstrumentVaisalaHMT330Key.FP_DP.ToString(),
                new OwnerInfo(this),
                DRASATIX.WPF.Tools.Physics.Physics.CategoryE.Temperature,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,
                DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius,
                false, "", 1.0, MBasicInstrumentChannel.TypeE.MeasuredValue));

            #region Set Menu Content

            // The tree from CreateTree goes into Section3. InstrumentView.AddContent with its
            // default clear flag empties that section first and sizes it to the menu control.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
            #endregion
		}
		
        /// <summary>
        /// Set identification because instrument does not return a response.
        /// </summary>
        private void SetIdentification()
        {
            // set identification because instrument does not return a response
            ConcreteComm.Serial = "A2690-8A";
            ConcreteComm.Id = "A2690-8A";
            ConcreteComm.Communication.IdnConfirm = "A2690-8A";
        }

		#region Additional work functions

        /// <summary>
        /// This function performs additional work.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            // The base work runs first, then the instrument-specific poll.
            base.DoAdditionalWork();
            // Sends "S1" with the configured terminators and reads the reply. Splitting on both CR
            // and LF turns each CRLF pair into an empty string between the two parts. That empty
            // entry fails the Substring below and is skipped by the catch.
            foreach (var line in SerialPort.WriteAndRead("S1", ConcreteComm.Communication.TerminatorSend, ConcreteComm.Communication.TerminatorReceive, 3).Split(new[] { '\r', '\n' }))
            {
                // A failure on one line, because it is too short or its value is not numeric, is
                // swallowed. The remaining lines are still processed, and that channel keeps its
                // previous value.
                try
                {
                    // The first 13 characters of every line are dropped, the first 8 characters of
                    // what remains are parsed as the number, and the whole remainder is searched
                    // for a label. Example: 13 prefix characters followed by "   23.50 Temperatur"
                    // give content starting "   23.50", which parses to 23.5.
                    var content = line.Substring(13);


                    // Labels are tested in this order and only the first match is used. The en-US
                    // culture makes the parse expect a dot as the decimal separator whatever the
                    // machine's locale, so a value written "23,50" would not be read as 23.5.
                    if (content.Contains("Temperatur"))
                    {
                        _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.TEMP.ToString(), Convert.ToDouble(content.Substring(0, 8), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                    }
                    else if (content.Contains("Feuchte"))
                    {
                        // Stored under the RH key, the percent channel registered first in the
                        // constructor.
                        _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.RH.ToString(), Convert.ToDouble(content.Substring(0, 8), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                    }
                    else if (content.Contains("Taupunkt"))
                    {
                        _data.SetValueInUnitMachine(instruments.InstrumentVaisalaHMT330Key.FP_DP.ToString(), Convert.ToDouble(content.Substring(0, 8), System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
                    }
                    
                }
                catch (Exception)
                {
                }
            }

            // Sent only after the whole S1 reply has been parsed. Its answer is not read through
            // WriteAndRead.
            WriteToSerialPort("t0");

            // The half-second pause gives the instrument time to answer before ReadExisting takes
            // the buffered bytes and removes them from the input buffer. The text only goes to the
            // console and is not parsed into any channel.
            Thread.Sleep(500);

            Console.WriteLine(SerialPort.ReadExisting());
        }

		#endregion

		#region State machine and communication

		#region CreateTree

        /// <summary>
        /// This function creates instrument navigation tree.
        /// </summary>
        /// <returns>Return navigation tree with defined actions.</returns>
        private TreeNode<NaviItemBase> CreateTree()
        {
            var mNodeActivation = NaviItemBase.ActivationE.Enabled;
            var mNodeDeactivation = NaviItemBase.ActivationE.Disabled;
            var mNodeHidden = NaviItemBase.ActivationE.Hidden;
            // Beta-gated items fall back to this value: Disabled when the ShowFullMenuTree debug
            // flag is set, otherwise Hidden.
            var mNodeDevMode = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? mNodeDeactivation : mNodeHidden;

            // Leaf items carry a ReasonE, and unit and language leaves also carry a value. The
            // finished tree is handed to AddContentMenu together with PostActionHandler.
            var root = new TreeNode<NaviItemBase>(new NaviItem("root", mNodeActivation));
            // Session
            var nodeSession = root.AddChild(new NaviItem("Session", mNodeActivation));
            nodeSession.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, mNodeActivation));
            nodeSession.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, mNodeActivation));
            nodeSession.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, mNodeActivation));
            // Data
            var nodeData = root.AddChild(new NaviItem("Data", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? mNodeActivation : mNodeDevMode));
            // The average branch and its parent Data node test the same
            // EnableAverageAndStdDevClearing flag, so both are enabled together or both fall back
            // to mNodeDevMode.
            var nodeDataAverageStd = nodeData.AddChild(new NaviItem("Average and stddev", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? mNodeActivation : mNodeDevMode));
            nodeDataAverageStd.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, mNodeActivation));
            nodeDataAverageStd.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, mNodeActivation));
            // Settings
            var nodeSettings = root.AddChild(new NaviItem("Settings", mNodeActivation));
            // Uses mNodeDevMode, so Common is never Enabled, only Disabled or Hidden.
            nodeSettings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, mNodeDevMode));
            // Unit
            var nodeUnits = nodeSettings.AddChild(new NaviItem("Units", mNodeActivation));
            var nodePressure = nodeUnits.AddChild(new NaviItem("Pressure", mNodeActivation));
            // Each unit leaf pairs OnUnitChanged with the UnitE it selects.
            nodePressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPascal));
            nodePressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInHectoPascal));
            nodePressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInMilliBar));
            nodePressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInBar));
            nodePressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.PressureInPsia));
            var nodeFlow = nodeUnits.AddChild(new NaviItem("Flow", mNodeActivation));
            nodeFlow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerMinute));
            nodeFlow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.FlowInLitersPerHour));
            var nodeTemperature = nodeUnits.AddChild(new NaviItem("Temperature", mNodeActivation));
            nodeTemperature.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInCelsius));
            nodeTemperature.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInKelvin));
            nodeTemperature.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.TemperatureInFahrenheit));
            var nodeAbsHumidity = nodeUnits.AddChild(new NaviItem("Absolute humidity", mNodeActivation));
            nodeAbsHumidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerLiter));
            nodeAbsHumidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInGrammPerMeters3));
            nodeAbsHumidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, mNodeActivation, DRASATIX.WPF.Tools.Physics.Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
            // language support
            var nodeLanguage = nodeSettings.AddChild(new NaviItem("Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? mNodeActivation : mNodeDevMode));
            // Language leaves carry the language name as their value. Like the Data node, the
            // branch is gated by a beta flag, here EnableLanguageSupport.
            nodeLanguage.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, mNodeActivation, "Development"));
            nodeLanguage.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, mNodeActivation, "English"));
            nodeLanguage.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, mNodeActivation, "German"));
            nodeLanguage.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, mNodeActivation, "French"));
            // Tools
            var nodeTools = root.AddChild(new NaviItem("Tools", mNodeActivation));
            nodeTools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, mNodeActivation));
            return root;
        }

        #endregion

        #region PostActionHandler
        /// <summary>
        /// Handed to AddContentMenu in the constructor. With an empty body, no reason triggers
        /// extra work in this class.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, Object data, Type type)
        {
        }

        #endregion


        #endregion

        #region Logger

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        #endregion
    }
}
