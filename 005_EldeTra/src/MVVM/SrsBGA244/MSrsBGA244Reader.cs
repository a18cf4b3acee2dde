/*
 * Polls an instrument over a serial line for one of two readings, picked by the value of this
 * reader's MSMD channel. It also forwards an external pressure, taken from a linked channel, back
 * to the device in bar. The constructor adds three channels and a navigation menu whose selections
 * return through PostActionHandler. Each poll writes both RATO and PUDL, leaving -999.999 in
 * whichever was not read or could not be parsed, then copies the linked pressure into
 * ExternalPressure. The whole poll runs inside one try block, so a failure anywhere ends that poll
 * with only a console message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.MVVM.Basic;
using EldeTra.lib.PropertyCollection;
using System.Windows;
using System.Windows.Controls;
using NLog;
using EldeTra.instruments;
using EldeTra.Core;


namespace EldeTra.MVVM.SrsBGA244
{
    class MSrsBGA244Reader : MBasicInstrumentReader
    {

        /// <summary>
        /// Returns null unless construction ends in Ready; a device still in Undefined is promoted to
        /// Ready first, so callers must check for null.
        /// </summary>
        public static MSrsBGA244Reader CreateObject(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MSrsBGA244Reader device = new MSrsBGA244Reader(iosp, data, debugMode);
            if (device.State == StateE.Undefined)
                device.State = StateE.Ready;

            if (device.State != StateE.Ready)
                return null;


            return device;
        }



        private Dictionary<InstrumentSrsBGA244Key, int> ParameterAdresses = new Dictionary<InstrumentSrsBGA244Key, int>();

        

        /// <summary>
        /// PUDL and RATO are percent channels added through the data argument. ExternalPressure, in
        /// pascal, is added through the Data property and also registered under "External
        /// pressure", the name DoAdditionalWork later looks it up by.
        /// </summary>
        private MSrsBGA244Reader(DataView.ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {

            String name = InstrumentSrsBGA244Key.PUDL.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(name, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));

            name = InstrumentSrsBGA244Key.RATO.ToString();
            data.Channels.Add(new MBasicInstrumentChannel(name, new OwnerInfo(this), Physics.CategoryE.Pressure, Physics.UnitE.DimensionlessInPercent, Physics.UnitE.DimensionlessInPercent, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue));

            name = InstrumentSrsBGA244Key.ExternalPressure.ToString();
            MBasicInstrumentChannel channel = new MBasicInstrumentChannel(name, new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.PressureInPascal, Physics.UnitE.PressureInPascal, false, "", 1, MBasicInstrumentChannel.TypeE.MeasuredValue);
            Data.Channels.Add(channel);
            AddChannel(Physics.CategoryE.Pressure, "External pressure", channel);
            // The menu is built once here, and its selections come back through PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(
                 UC, this, CreateTree(), null, PostActionHandler
                ));
        }
        static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();



        protected override void DoAdditionalWork()
        {
            try
            {
                Console.WriteLine("DoAdditionalWork");
                double valueRATO = -999.999;
                double valuePUDP = -999.999;
                // Only an MSMD value of exactly 1 or 2 triggers a query. Any other value sends
                // nothing, and both readings keep -999.999.
                double valueMSMD = _data.GetValueInUnitSI(InstrumentSrsBGA244Key.MSMD.ToString());
                if (valueMSMD == 1)
                {
                    string valueStr = SerialPort.WriteAndRead("RATO? 1", ConcreteComm.Communication.TerminatorSend,
                            ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);
                    // The first TryParse only tests the reply, and the value is taken by the
                    // second parse. A null, empty or non-numeric reply therefore leaves the
                    // default. The invariant culture means "12.5" reads as 12.5 whatever the
                    // system locale.
                    if (double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double temp))
                    {
                        double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valueRATO);
                    }
                }
                else if (valueMSMD == 2)
                {
                    
                    // PUDL? goes out without an argument, while RATO? is sent with 1. Both use the
                    // connection's send and receive terminators.
                    string valueStr = SerialPort.WriteAndRead("PUDL?", ConcreteComm.Communication.TerminatorSend,
                           ConcreteComm.Communication.TerminatorReceive, 0, 10, LockableSerialPort.ExceptionHandlingE.ReturnNullString, true, false);

                    if (double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double temp))
                    {
                        double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out valuePUDP);
                    }
                }

                // Both channels are written on every poll, so the one not queried in the current
                // mode shows -999.999 rather than an older value.
                _data.SetValueInUnitMachine(InstrumentSrsBGA244Key.RATO.ToString(), valueRATO);
                _data.SetValueInUnitMachine(InstrumentSrsBGA244Key.PUDL.ToString(), valuePUDP);
                // The channel found under "External pressure" is read from its owner reader's data
                // in SI units.
                MBasicInstrumentChannel ch = GetChannel("External pressure");
                if (ch != null)
                {
                    int invalid = -999;
                    double val = ch?.Owner.Reader.Data.GetValueInUnitSI(ch.Key) ?? invalid;

                    

                    // The value is copied into ExternalPressure as it is, including -999.
                    Data.SetValueInUnitSI(InstrumentSrsBGA244Key.ExternalPressure.ToString(), val);
                    // The comparison is exact: any value other than -999, including other negative
                    // values, is sent on.
                    if (val != invalid)
                    {
                       // Pascal to bar: 101325 Pa becomes 1.01325 and goes out as "PUSR 1.01325
                       // bar" followed by the send terminator. Nothing is read back.
                       double  val2 = val/100000;

                        // The value is formatted with the invariant culture, so the decimal
                        // separator is always a dot.
                        SerialPort.Write("PUSR " + String.Format(CultureInfo.InvariantCulture, "{0} bar", val2) + ConcreteComm.Communication.TerminatorSend);
                    }
                }
            }
            catch (Exception e) { Console.WriteLine("error"); }
        }


        /// <summary>
        /// Builds the menu with Session, Data, Settings, Tools and About under an item named
        /// "root". Items given a ReasonE report that reason when chosen, and unit and language
        /// items also carry a data value.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            PCLTools.Navigation.NaviItemBase.ActivationE menuTreeEnabled = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE menuTreeConfigurable = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE menuTreeDisabled = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            
            
            // Items using conditionalActivation are enabled only when the ShowFullMenuTree beta
            // flag is on and disabled otherwise. menuTreeConfigurable holds the same Enabled value
            // as menuTreeEnabled.
            PCLTools.Navigation.NaviItemBase.ActivationE conditionalActivation = Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ?
                menuTreeConfigurable : menuTreeDisabled;

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(
                new NaviItem("root"));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> session = root.AddChild(new NaviItem("Session"));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect));



            // Data, its average submenu and Language are enabled by their own beta flag. Without
            // it they fall back to conditionalActivation, so ShowFullMenuTree can also enable
            // them.
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> data = root.AddChild(new NaviItem(
                "Data",
                Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? menuTreeEnabled : conditionalActivation));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> averageAndStdDev = data.AddChild(new NaviItem(
                "Average and stddev",
                Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? menuTreeEnabled : conditionalActivation));

            averageAndStdDev.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev));
            averageAndStdDev.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev));

            data.AddChild(new NaviItem("Select additional channels", NaviItem.ReasonE.OnSelectAdditionalChannels));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> settings = root.AddChild(new NaviItem("Settings"));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, conditionalActivation));

            var units = settings.AddChild(new NaviItem("Units"));

            var pressure = units.AddChild(new NaviItem("Pressure"));
            // The data argument carries the unit handed over with OnUnitChanged.
            pressure.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.PressureInPascal));
            pressure.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.PressureInHectoPascal));
            pressure.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.PressureInMilliBar));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.PressureInBar));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.PressureInPsia));

            var flow = units.AddChild(new NaviItem("Flow"));
            flow.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.FlowInLitersPerMinute));
            flow.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.FlowInLitersPerHour));

            var temp = units.AddChild(new NaviItem("Temperature"));
            temp.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.TemperatureInCelsius));
            temp.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.TemperatureInKelvin));
            temp.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.TemperatureInFahrenheit));

            var humidity = units.AddChild(new NaviItem("Absolute humidity"));
            humidity.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.AbsHumidityInGrammPerLiter));
            humidity.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.AbsHumidityInGrammPerMeters3));
            humidity.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, data: Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));


            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> langTree = settings.AddChild(new NaviItem(
                "Language", Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? menuTreeEnabled : conditionalActivation));
            // Each language item passes its language name as data with OnLanguageChanged.
            langTree.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, data: "Development"));
            langTree.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, data: "English"));
            langTree.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, data: "German"));
            langTree.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, data: "French"));

            var tools = root.AddChild(new NaviItem("Tools"));
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm));

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> about = root.AddChild(new NaviItem("About"));
            about.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp));

            return root;
        }
        /// <summary>
        /// Acts only on Help and Select additional channels. Every other reason, including unit and
        /// language changes, passes through this switch with no action.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnHelp:
                    MessageBox.Show("No help", "SRS BGA244 help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case NaviItem.ReasonE.OnSelectAdditionalChannels:
                    SelectAdditionalChannels();
                    break;
            }
        }
        /// <summary>
        /// Opens a modal editor over Settings with the titles and constants hidden. Only OK, a
        /// DialogResult of true, calls DV.UpdateKeyList and saves the settings. Cancelling or
        /// closing, true not being returned, leaves both unchanged.
        /// </summary>
        public void SelectAdditionalChannels()
        {
            VMBasicInstrumentSettings vm = new VMBasicInstrumentSettings(Settings)
            {
                ShowChannelsTitle = false,
                ShowConstantsTitle = false,
                ShowConstants = false,

            };
            VBasicInstrumentSettings editor = new VBasicInstrumentSettings(vm);
            editor.ShowDialog();

            if (editor.DialogResult == true) // update device layout
            {
                DV.UpdateKeyList();
                Settings.Save();
            }
        }

    }
}
