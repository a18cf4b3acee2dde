/*
 * An instrument reader derived from MMBWPF20Reader. CreateObject constructs it and returns it only
 * when its state ends up Ready. When a main window exists, the constructor also adds a content
 * menu. The menu tree from CreateTree routes selections to PostActionHandler, which opens login,
 * smart-device and config-saving dialogs. When the base class calls DoPostAdditionalWork, the
 * nested SDs list is refreshed against the connected instruments. Only if that list changed is
 * NextLogging rescheduled and a device summary passed to the data logger.
 */
using DRASATIX.WPF.Tools.Controls.UcWrapper;
using DRASATIX.WPF.Tools.Physics;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;
using EldeTra.MVVM.Instruments._Shared.SmartDevice;
using EldeTra.MVVM.Settings;
using System.Windows;
using DRASATIX.WPF.Tools.Controls.Login;
using EldeTra.MVVM.Instruments.DRASATIX.PF20;
using EldeTra.DataView;
using System.Windows.Controls;
using TelegramLib;
using EldeTra.Core;
using DRASATIX.WPF.Tools.Environment;

namespace EldeTra.MVVM.MBWCV180
{
    /// <summary>
    /// Add possibility to add content from instrument
    /// </summary>
    class MMBWCV180Reader : MMBWPF20Reader
    {
        /// <summary>
        /// Tracks the smart devices reported for this reader's instrument. Entries are identified
        /// by port plus serial, and the Active flag marks which entries were seen during the latest
        /// Update.
        /// </summary>
        public class SDs
        {
            /// <summary>
            /// One tracked device. Active matters only inside an Update pass, where it marks the
            /// entries to keep.
            /// </summary>
            public class SD
            {
                public TelegramCommunication.SmartDevice SmartDevice { get; set; }

                public bool Active
                {
                    get; set;
                }
            }

            public List<SD> SmartDevices { get; private set; } = new List<SD>();

            /// <summary>
            /// Rebuilds the list from the connected instruments and returns true when any entry was
            /// added or removed. Every entry is first marked inactive. Devices found on matching
            /// instruments are then re-activated or appended, and entries still inactive are
            /// dropped. Example: the list holds {A, B} and the query returns {A, C}, so B is
            /// removed, C is added and the result is true. If no instrument matches, every entry is
            /// removed.
            /// </summary>
            public bool Update(string instrumentId, string insrumentSN, TelegramCommunication.Instruments instruments, ITelegramCommunication serialPort)
            {
                bool modified = false;

                SmartDevices.ForEach(sd => sd.Active = false);

                DataBase dataBase = default(DataBase);
                foreach (TelegramCommunication.Instrument instrument in instruments)
                {
                    // Only instruments whose Destination equals instrumentId + "_" + serial,
                    // ignoring case, are queried for devices.
                    if (string.Compare(instrument.Destination, instrumentId + "_" + insrumentSN, true) == 0)
                    {
                        TelegramCommunication.ProgressMessages progressMessages = new TelegramCommunication.ProgressMessages();
                        List<TelegramCommunication.SmartDevice> smartDevices =
                            TelegramCommunication.GetSmartDevices(Helper.GetUniqueGeckoName(), instrument.Destination, instrument.BoardLabel, serialPort, progressMessages, out dataBase);
                        // A null answer means no device list was obtained. All entries are
                        // restored to active and false is returned at once. This leaves the list
                        // unchanged and skips any later instruments and the removal pass.
                        if (smartDevices == null)
                        {
                            SmartDevices.ForEach(sd => sd.Active = true);
                            modified = false;
                            return modified;
                        }

                        foreach (TelegramCommunication.SmartDevice device in smartDevices)
                        {
                            // Port and serial must both match, each compared ignoring case. A
                            // known port with a new serial therefore counts as a new device, and
                            // the old entry is removed later because it stays inactive.
                            SD sd = SmartDevices.FirstOrDefault(sdx => string.Compare(sdx.SmartDevice.Port, device.Port, true) == 0 &&
                                                                       string.Compare(sdx.SmartDevice.Serial, device.Serial, true) == 0);
                            if (sd != null)
                            {
                                sd.Active = true;
                            }
                            else
                            {
                                SmartDevices.Add(new SD() { SmartDevice = device, Active = true });
                                modified = true;
                            }
                        }
                    }
                }

                // Walking backwards keeps the not-yet-visited indices valid while RemoveAt shifts
                // later elements down.
                for (int i = SmartDevices.Count - 1; i >= 0; i--)
                {
                    if (!SmartDevices[i].Active)
                    {
                        SmartDevices.RemoveAt(i);
                        modified = true;
                    }
                }

                return modified;
            }
        }

        /// <summary>
        /// Number of seconds added to the current time to set NextLogging after a smart-device
        /// change.
        /// </summary>
        public int LogIntervalInS { get; set; } = 30;

        /// <summary>
        /// Starts at DateTime.MinValue, so it lies in the past until the first device-list change
        /// sets it.
        /// </summary>
        public DateTime NextLogging { get; set; } = DateTime.MinValue;

        /// <summary>
        /// The single device list owned by this reader; it is updated in DoPostAdditionalWork and
        /// read when the report is built.
        /// </summary>
        public SDs SmartDevices { get; private set; } = new SDs();

        /// <summary>
        /// Hides the base factory. A state left Undefined after construction is promoted to Ready.
        /// Any other state, such as InvalidRemoveReader set during base construction, makes this
        /// return null, so callers must check for null.
        /// </summary>
        public static new MMBWCV180Reader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MMBWCV180Reader obj = new MMBWCV180Reader(iosp, data, debugMode);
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

        private MMBWCV180Reader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            // When the base constructor has flagged the reader for removal, the rest of the setup
            // is skipped, and CreateObject then returns null for this instance.
            if (this.State == StateE.InvalidRemoveReader)
            {
                return;
            }

            // Only readers that were not flagged for removal get the Standard access level and the
            // flag below.
            this.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Standard;

            this._skipReadingValuesByBasicInstrumentReader = true;

            // The views exist only where the program's main window is.
            if (Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        /// <summary>
        /// Add menu to load/save channel settings, etc.
        /// </summary>
        private void AddViews()
        {
            // The menu is placed in section 3 of the instrument view, and its selections are
            // passed to PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }
        public string DualRefResModuleSN { get; private set; }
        public string MirrorModuleSN { get; private set; }
        public string OpticModuleSN { get; private set; }


        /// <summary>
        /// Compares the devices now reported by the connected instruments with the tracked list.
        /// Logging is rescheduled and a report is written only when Update signals a change.
        /// </summary>
        protected override void DoPostAdditionalWork()
        {
            if (SmartDevices.Update(ConcreteComm.Communication.Id, ConcreteComm.Serial, _connectedInstruments, Comm))
            {
                NextLogging = DateTime.Now.AddSeconds(LogIntervalInS);
                // Because the report already starts with Id_Serial, each device is preceded by
                // "|"; e.g. "ID_42|P1 (S1)|P2 (S2)".
                string report = ConcreteComm.Communication.Id + "_" + ConcreteComm.Serial;
                foreach (SDs.SD sd in SmartDevices.SmartDevices)
                {
                    if (report.Length > 0)
                    {
                        report += "|";
                    }
                    report += sd.SmartDevice.Port + " (" + sd.SmartDevice.Serial + ")";
                }
                Controller.Instance.DataLogger.AddToReport(report, true);
            }
        }

        /// <summary>
        /// Setup content menu
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            PCLTools.Navigation.NaviItemBase.ActivationE enabled = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE disabled = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            PCLTools.Navigation.NaviItemBase.ActivationE invisibleWhenDisabled = PCLTools.Navigation.NaviItemBase.ActivationE.Hidden;
            // Items given visibleWhenDisabled show greyed out when the ShowFullMenuTree beta
            // setting is on, and are hidden otherwise. Units, Language and About are created with
            // Hidden directly, whatever that setting is.
            PCLTools.Navigation.NaviItemBase.ActivationE visibleWhenDisabled = EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? disabled : invisibleWhenDisabled;
            TreeNode<NaviItemBase> tree = new TreeNode<NaviItemBase>(new NaviItem("root", enabled));
            TreeNode<NaviItemBase> sessionNode = tree.AddChild(new NaviItem("Session", enabled));
            sessionNode.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, enabled, null));
            sessionNode.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, enabled, null));
            sessionNode.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, enabled, null));
            // The Data node and its average/stddev submenu are enabled only with the
            // EnableAverageAndStdDevClearing beta feature. The submenu's own entries are always
            // created enabled.
            TreeNode<NaviItemBase> dataNode = tree.AddChild(new NaviItem("Data", EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : visibleWhenDisabled));
            TreeNode<NaviItemBase> averageAndStdDevNode = dataNode.AddChild(new NaviItem("Average and stddev", EldeTra.Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? enabled : visibleWhenDisabled));
            averageAndStdDevNode.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, enabled, null));
            averageAndStdDevNode.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, enabled, null));
            dataNode.AddChild(new NaviItem("Select additional channels", NaviItem.ReasonE.OnSelectAdditionalChannels, enabled, null));
            TreeNode<NaviItemBase> channelsNode = dataNode.AddChild(new NaviItem("Channels 'Standard'", enabled));
            channelsNode.AddChild(new NaviItem("Standard", NaviItem.ReasonE.OnEnableStandardChannels, enabled, null));
            channelsNode.AddChild(new NaviItem("Advanced", NaviItem.ReasonE.OnEnableAdvancedChannels, enabled, null));
            channelsNode.AddChild(new NaviItem("Debug", NaviItem.ReasonE.OnEnableDebugChannels, enabled, null));
            TreeNode<NaviItemBase> settingsNode = tree.AddChild(new NaviItem("Settings", enabled));
            // The user-level item is stored in the _userLevel field as well as added under
            // Settings.
            _userLevel = new NaviItem("Userlevel 'Normal'", NaviItem.ReasonE.OnSettingsUserLevel, enabled, null);
            settingsNode.AddChild(_userLevel);
            TreeNode<NaviItemBase> unitsNode = settingsNode.AddChild(new NaviItem("Units", invisibleWhenDisabled));
            TreeNode<NaviItemBase> temperatureNode = unitsNode.AddChild(new NaviItem("Temperature", enabled));
            // Each unit item carries its Physics.UnitE value as data and uses the reason
            // OnUnitChanged. PostActionHandler has no case for that reason, so it does nothing for
            // these items.
            temperatureNode.AddChild(new NaviItem("°C", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInCelsius));
            temperatureNode.AddChild(new NaviItem("K", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInKelvin));
            temperatureNode.AddChild(new NaviItem("F", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.TemperatureInFahrenheit));
            TreeNode<NaviItemBase> pressureNode = unitsNode.AddChild(new NaviItem("Pressure", enabled));
            pressureNode.AddChild(new NaviItem("Pa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPascal));
            pressureNode.AddChild(new NaviItem("hPa", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInHectoPascal));
            pressureNode.AddChild(new NaviItem("mBar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInMilliBar));
            pressureNode.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInBar));
            pressureNode.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.PressureInPsia));
            TreeNode<NaviItemBase> flowNode = unitsNode.AddChild(new NaviItem("Flow", enabled));
            flowNode.AddChild(new NaviItem("L/Min", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerMinute));
            flowNode.AddChild(new NaviItem("L/Hour", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.FlowInLitersPerHour));
            TreeNode<NaviItemBase> absHumidityNode = unitsNode.AddChild(new NaviItem("Absolute humidity", enabled));
            absHumidityNode.AddChild(new NaviItem("g/L", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerLiter));
            absHumidityNode.AddChild(new NaviItem("g/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInGrammPerMeters3));
            absHumidityNode.AddChild(new NaviItem("mg/m3", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
            TreeNode<NaviItemBase> currentNode = unitsNode.AddChild(new NaviItem("Current", enabled));
            currentNode.AddChild(new NaviItem("uA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMicroAmperes));
            currentNode.AddChild(new NaviItem("mA", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInMilliAmperes));
            currentNode.AddChild(new NaviItem("A", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.CurrentInAmperes));
            TreeNode<NaviItemBase> voltageNode = unitsNode.AddChild(new NaviItem("Voltage", enabled));
            voltageNode.AddChild(new NaviItem("mV", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInMilliVolts));
            voltageNode.AddChild(new NaviItem("V", NaviItem.ReasonE.OnUnitChanged, enabled, Physics.UnitE.VoltageInVolts));
            TreeNode<NaviItemBase> languageNode = settingsNode.AddChild(new NaviItem("Language", invisibleWhenDisabled));
            // Language items carry the language name string as their data.
            languageNode.AddChild(new NaviItem("Development", NaviItem.ReasonE.OnLanguageChanged, enabled, "Development"));
            languageNode.AddChild(new NaviItem("English", NaviItem.ReasonE.OnLanguageChanged, enabled, "English"));
            languageNode.AddChild(new NaviItem("German", NaviItem.ReasonE.OnLanguageChanged, enabled, "German"));
            languageNode.AddChild(new NaviItem("French", NaviItem.ReasonE.OnLanguageChanged, enabled, "French"));
            settingsNode.AddChild(new NaviItem("SmartDevice", NaviItem.ReasonE.OnOpenSmartDeviceDialog, enabled, null));
            settingsNode.AddChild(new NaviItem("Save config", NaviItem.ReasonE.OnSaveConfig, enabled, null));
            // The Tools node holds one item, MiniTerm, and is added through NaviItem.AddChildren
            // instead of AddChild.
            NaviItem.AddChildren(tree, new NaviItem("Tools", enabled), new List<NaviItemBase>() { new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, enabled, null) }, true);
            TreeNode<NaviItemBase> aboutNode = tree.AddChild(new NaviItem("About", invisibleWhenDisabled));
            aboutNode.AddChild(new NaviItem("Help", NaviItem.ReasonE.OnHelp, enabled, null));
            return tree;
        }

        /// <summary>
        /// Set userlevel, debug conditions
        /// Open smart device dialog
        /// Save config
        /// </summary>
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Reacts to content-menu selections. Reasons without a case here, such as OnLoad,
            // OnUnitChanged or OnMiniTerm, do nothing in this method.
            switch (reason)
            {
                case NaviItem.ReasonE.OnSettingsUserLevel:
                    {
                        // Credentials are checked by IsUserValid, which receives the login model
                        // and the closing flag. The user-name field is hidden.
                        UcLogin ucLogin = new UcLogin(new VmLogin("User level", (mLogin, closing) =>
                        {
                            return IsUserValid(mLogin, closing);
                        }) { ShowUserName = false });

                        Window wndLogin = new WndUcWrapper(ucLogin, "CV180 login", SizeToContent.WidthAndHeight, WindowStartupLocation.CenterOwner);

                        // modal dialog
                        wndLogin.ShowDialog();
                    }
                    break;

                case NaviItem.ReasonE.OnOpenSmartDeviceDialog:
                    // Non-modal: Show returns at once, so the dialog stays open alongside the
                    // menu. It receives the same communication, the same source name used by
                    // SDs.Update, and the connected instruments as destinations. It does not
                    // receive this reader's SmartDevices list.
                    VSmartDevices vSmartDevices = new VSmartDevices();
                    vSmartDevices.Model.Title = ConcreteComm.Communication.IdnConfirm + "_" + ConcreteComm.Serial + ": Smart devices";
                    vSmartDevices.Model.SmartDevices.SetCommunication(Comm);
                    vSmartDevices.Model.SmartDevices.SetSource(Helper.GetUniqueGeckoName());
                    vSmartDevices.Model.SmartDevices.SetDestinations(_connectedInstruments);
                    vSmartDevices.Model.SmartDevices.SetExportDir(MGeckoSettings.Instance.CommonInstrumentConfigBackupDirectory);
                    vSmartDevices.Model.SmartDevices.SetMainInstrument(ConcreteComm.Id, ConcreteComm.Serial);
                    vSmartDevices.Show();
                    break;

                case NaviItem.ReasonE.OnSaveConfig:
                    // The serial is passed as both the first and third argument, with Id between
                    // them.
                    FileStoragePF20 fileStorage = new FileStoragePF20(ConcreteComm.Serial, ConcreteComm.Id, ConcreteComm.Serial);

                    // Uses the send and receive terminators of this communication. The backup
                    // directory comes from MSettingsData.Common, whereas the smart-device dialog
                    // exports to CommonInstrumentConfigBackupDirectory.
                    fileStorage.ShowSettings(
                        null,
                        Comm,
                        ConcreteComm.Communication.TerminatorSend,
                        ConcreteComm.Communication.TerminatorReceive,
                        MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory,
                        false,
                        false);
                    break;

                case NaviItem.ReasonE.OnHelp:
                    // Help only shows a placeholder message box.
                    MessageBox.Show("(in work...)", "BasicInstrument help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
        }
    }
}
