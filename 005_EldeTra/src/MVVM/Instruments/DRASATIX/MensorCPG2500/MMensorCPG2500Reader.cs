/*
 * Connects a two-channel pressure instrument over a serial link to the instrument view and its
 * navigation menu. Callers go through CreateObject, which runs the private constructor and returns
 * the reader only if it ends up in the Ready state. The constructor registers generic channels
 * under the communication key and sets channels a and b to hPa while holding the port lock. It
 * then adds a menu tree to the view, with PostActionHandler as the callback for selections. Only
 * the two automatic mirror check entries are acted on here; each becomes one command string that
 * SendCommand writes under the same port lock.
 */
using System.Windows.Controls;
using EldeTra.MVVM.Basic;
using EldeTra.Core;
using PCLTools.Navigation;
using EldeTra.DataView;
using DRASATIX.WPF.Tools.Communication;
using DRASATIX.WPF.Tools.Physics;
using NLog;

namespace EldeTra.MVVM.Instruments.DRASATIX.MensorCPG2500
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Extends the basic instrument reader; the constructor is private, so instances come only from
    /// CreateObject.
    /// </summary>
    public class MMensorCPG2500Reader : MBasicInstrumentReader, System.ComponentModel.INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static  object _lockObject = new object();

        /// <summary>
        /// A state still Undefined after construction counts as success and is promoted to Ready;
        /// any other state that is not Ready makes this return null, so callers must check for null
        /// before using the reader.
        /// </summary>
        public static MMensorCPG2500Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MMensorCPG2500Reader obj = new MMensorCPG2500Reader(iosp, data, debugMode);
            if (obj.State == StateE.Undefined)
            {
                obj.State = StateE.Ready;
            }

            if (obj.State != StateE.Ready)
            {
                return null;
            }

            return obj;
        }

        /// <summary>
        /// The order here is channel registration, then unit setup on the device, then menu
        /// creation, so the menu appears only after both channels have been switched to hPa.
        /// </summary>
        private MMensorCPG2500Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
            : base(data, iosp, debugMode, false, false)
        {
            // The communication key is converted to a string once and used both to look up the
            // help text and to register the channels.
            string key = iosp.Communication.Key.ToString();

            EldeTra.MVVM.Instruments.Basic.GenericChannels newGenericChannels =
                new EldeTra.MVVM.Instruments.Basic.GenericChannels();
            newGenericChannels.Help = EldeTra.MVVM.Instruments.Basic.GenericChannels.GetHelp(key);
            newGenericChannels.ChannelList = new List<EldeTra.MVVM.Instruments.Basic.GenericChannel>();
            // Passing data by ref lets the call replace the caller's data reference, not only
            // change its contents.
            AddGeneriChannels(ref data, key, newGenericChannels);
            ((ICommunication)SerialPort).Lock("MMensorCPG2500Reader.ctor");
            // Each channel is selected and then set to hPa, with a 200 ms pause after every write;
            // the four writes keep the port locked and block the constructor for at least 800 ms.
            // These literal commands end in CR LF rather than the configured send terminator that
            // SendCommand uses.
            SerialPort.Write("chan a\r\n", 0);
            System.Threading.Thread.Sleep(200);
            SerialPort.Write("units hpa\r\n", 0);
            System.Threading.Thread.Sleep(200);
            SerialPort.Write("chan b\r\n", 0);
            System.Threading.Thread.Sleep(200);
            SerialPort.Write("units hpa\r\n", 0);
            System.Threading.Thread.Sleep(200);
            ((ICommunication)SerialPort).Unlock("MMensorCPG2500Reader.ctor");

            // The menu goes into Section3 of the view, and the handler is passed as a delegate so
            // that selections come back to this instance.
            UC.AddContent(
                InstrumentView.ContentSection.Section3,
                new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        /// <summary>
        /// Left empty, so this reader adds nothing when the base class calls this hook.
        /// </summary>
        protected override void DoAdditionalWork()
        {
        }

        /// <summary>
        /// Builds the whole menu tree, from the root down, each time it is called. Each node's
        /// activation comes from a fixed value or from a feature flag.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            NaviItemBase.ActivationE enabledActivationE = NaviItemBase.ActivationE.Enabled;
            NaviItemBase.ActivationE disabledActivationE = NaviItemBase.ActivationE.Disabled;
            NaviItemBase.ActivationE hiddenActivationE = NaviItemBase.ActivationE.Hidden;

            // Entries gated by this value appear disabled when the full menu tree flag is set and
            // are hidden otherwise. For example, Settings > Common shows as a greyed item with the
            // flag on and is absent with it off.
            NaviItemBase.ActivationE fullMenuTree = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree
                ? disabledActivationE
                : hiddenActivationE;

            TreeNode<NaviItemBase> treeRoot = new TreeNode<NaviItemBase>(new NaviItem("root", enabledActivationE));
            TreeNode<NaviItemBase> sessionNode = treeRoot.AddChild(new NaviItem("Session", enabledActivationE));
            sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabledActivationE, null));
            sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabledActivationE, null));
            sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabledActivationE, null));
            // Data and its average child are enabled only when clearing of averages and standard
            // deviations is turned on; otherwise they follow fullMenuTree.
            TreeNode<NaviItemBase> dataNode = treeRoot.AddChild(new NaviItem(
                "Data",
                Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabledActivationE : fullMenuTree));
            // Now show average
            TreeNode<NaviItemBase> averageAndStdDevNode = dataNode.AddChild(new NaviItem(
                "Average and stddev",
                Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabledActivationE : fullMenuTree));
            // The window entries are themselves enabled, but whether they can be reached depends
            // on the activation of the parent average node.
            averageAndStdDevNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabledActivationE, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabledActivationE, null));

            TreeNode<NaviItemBase> commandNode = treeRoot.AddChild(new NaviItem("Commands", enabledActivationE));
            // Reboot is always added as disabled, whatever flags are set.
            commandNode.AddChild(new NaviItem("Reboot", NaviItem.ReasonE.OnReboot, disabledActivationE, null));

            // The two entries below are the only reasons that PostActionHandler turns into device
            // commands.
            commandNode.AddChild(new NaviItem("Automatic mirrorcheck on", NaviItem.ReasonE.OnAmcOn, enabledActivationE, null));
            commandNode.AddChild(new NaviItem("Automatic mirrorcheck off", NaviItem.ReasonE.OnAmcOff, enabledActivationE, null));

            TreeNode<NaviItemBase> settingsNode = treeRoot.AddChild(new NaviItem("Settings", enabledActivationE));
            settingsNode.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, fullMenuTree, null));
            TreeNode<NaviItemBase> unitsNode = settingsNode.AddChild(new NaviItem("Units", enabledActivationE));
            TreeNode<NaviItemBase> pressureUnit = unitsNode.AddChild(new NaviItem("Pressure", enabledActivationE));
            // Each unit entry carries its Physics.UnitE value as its data, so one OnUnitChanged
            // reason serves every unit.
            pressureUnit.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.PressureInPascal));
            pressureUnit.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.PressureInHectoPascal));
            pressureUnit.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.PressureInMilliBar));
            pressureUnit.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.PressureInBar));
            pressureUnit.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.PressureInPsia));

            TreeNode<NaviItemBase> flowUnit = unitsNode.AddChild(new NaviItem("Flow", enabledActivationE));
            flowUnit.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.FlowInLitersPerMinute));
            flowUnit.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.FlowInLitersPerHour));

            TreeNode<NaviItemBase> temperatureUnit = unitsNode.AddChild(new NaviItem("Temperature", enabledActivationE));
            temperatureUnit.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.TemperatureInCelsius));
            temperatureUnit.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.TemperatureInKelvin));
            temperatureUnit.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.TemperatureInFahrenheit));
            TreeNode<NaviItemBase> massConcentration = unitsNode.AddChild(new NaviItem("Absolute humidity", enabledActivationE));
            massConcentration.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.AbsHumidityInGrammPerLiter));
            massConcentration.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            massConcentration.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabledActivationE, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));

            // The language menu is enabled only with language support turned on; otherwise it is
            // hidden or disabled according to fullMenuTree.
            TreeNode<NaviItemBase> languageNode = settingsNode.AddChild(
                new NaviItem("Language", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport ? enabledActivationE : fullMenuTree));
            // The data object of each language entry is the language name as a string.
            languageNode.AddChild(
                new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabledActivationE, "Development"));
            languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabledActivationE, "English"));
            languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabledActivationE, "German"));
            languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabledActivationE, "French"));

            settingsNode.AddChild(new NaviItem("Set coefficients", NaviItem.ReasonE.OnSetCoefficients, enabledActivationE, null));

            TreeNode<NaviItemBase> toolsNode = treeRoot.AddChild(new NaviItem("Tools", enabledActivationE));
            toolsNode.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabledActivationE, null));

            TreeNode<NaviItemBase> aboutNode = treeRoot.AddChild(new NaviItem("About", enabledActivationE));
            aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabledActivationE, null));
            return treeRoot;
        }

        /// <summary>
        /// Dispatches on the reason alone; data and type are not read. Any reason other than the
        /// two mirror check cases falls through the switch with no effect.
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            switch (reason)
            {
                case NaviItem.ReasonE.OnAmcOn:
                    {
                        // Selecting "Automatic mirrorcheck on" sends amc.on=1, and the off entry
                        // below sends amc.on=0.
                        SendCommand("amc.on=1");
                        break;
                    }
                case NaviItem.ReasonE.OnAmcOff:
                    {
                        SendCommand("amc.on=0");
                        break;
                    }
            }
        }

        /// <summary>
        /// Send the command to the device
        /// </summary>
        /// <param name="command">The command to send to the device</param>
        private void SendCommand(string command)
        {
            ((ICommunication)SerialPort).Lock("SendCommand");
            // The configured send terminator is appended to the command, and the write happens
            // between Lock and Unlock so it cannot interleave with other locked users of the port.
            SerialPort.Write(command + ConcreteComm.Communication.TerminatorSend, 0);
            ((ICommunication)SerialPort).Unlock("SendCommand");
        }
    }
}
