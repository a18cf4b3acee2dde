/*
 * Builds the instrument's navigation menu as a tree of labelled items, and carries out the command
 * picked from it. HandleCommand runs an optional pre-handler, then acts on the reason code, then
 * runs an optional post-handler. Its actions reach the reader, the global settings singleton, the
 * language manager and the unit manager. Wrapping code can therefore hook every command. Reader
 * may be null, which is why the reader commands are guarded. The class also holds two bindable
 * lists: channel selection slots, each filtered by a physical category from all instruments'
 * channels, and titled constants with a unit.
 */
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using EldeTra.Core;
using EldeTra.instruments;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.Physics;
using static DRASATIX.WPF.Tools.Physics.Physics;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EldeTra.MVVM.Basic
{
    #region MENU/TREE/SELECTIONS/CONSTANTS
    public class MBasicInstMenu : ObservableClass
    {
        /// <summary>
        /// Optional callback run at the start of HandleCommand with the same reason, data and type.
        /// Null means there is no hook.
        /// </summary>
        private Action<NaviItem.ReasonE, Object, Type> _preActionHandler;
        /// <summary>
        /// Optional callback run at the end of HandleCommand, after this class has acted. It also
        /// runs for reasons this class ignores.
        /// </summary>
        private Action<NaviItem.ReasonE, Object, Type> _postActionHandler;
        /// <summary>
        /// Tree the menu is drawn from. The constructor sets it to the caller's tree, or to the one
        /// from CreateTree if none is given.
        /// </summary>
        public TreeNode<NaviItemBase> NavigationTree { get; set; }
        /// <summary>
        /// Builds the default menu: a root with Session, Data, Settings and Tools branches. Leaf
        /// items carry a ReasonE that HandleCommand later switches on. Branch items take only a
        /// label and an activation.
        /// </summary>
        private TreeNode<NaviItemBase> CreateTree()
        {
            bool enableAllNodes = false;
            NaviItemBase.ActivationE standardActivation = NaviItemBase.ActivationE.Enabled;
            // litActivation is chosen by enableAllNodes, but both branches of the conditional give
            // Enabled, so every node built here starts enabled.
            NaviItemBase.ActivationE litActivation = enableAllNodes ? NaviItemBase.ActivationE.Enabled : NaviItemBase.ActivationE.Enabled;
            TreeNode<NaviItemBase> root = new TreeNode<NaviItemBase>(new NaviItem("root", standardActivation));
            TreeNode<NaviItemBase> session = root.AddChild(new NaviItem("Session", standardActivation));
            session.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, standardActivation, null));
            session.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, standardActivation, null));
            session.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, standardActivation, null));
            // The Data branch and its averaging submenu read the beta feature flag through the
            // controller singleton, so Controller.Instance and its FeatureSet must exist before
            // the menu is built.
            TreeNode<NaviItemBase> display = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? standardActivation : litActivation));
            TreeNode<NaviItemBase> averaging = display.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? standardActivation : litActivation));
            // Each averaging leaf maps to one AverageStddevMode in HandleCommand. For example,
            // Last 5 minutes sends On5MinAverageAndStdDev, which sets Use5Minutes.
            averaging.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, standardActivation, null));
            averaging.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, standardActivation, null));
            TreeNode<NaviItemBase> additional = display.AddChild(new NaviItem("Additional channels", standardActivation));
            // Access level leaves. HandleCommand applies them to Reader.AccessLevel only when a
            // reader is present.
            additional.AddChild(new NaviItem("Standard", NaviItem.ReasonE.OnEnableStandardChannels, standardActivation, null));
            additional.AddChild(new NaviItem("Advanced", NaviItem.ReasonE.OnEnableAdvancedChannels, standardActivation, null));
            additional.AddChild(new NaviItem("Debug", NaviItem.ReasonE.OnEnableDebugChannels, standardActivation, null));

            TreeNode<NaviItemBase> settings = root.AddChild(new NaviItem("Settings", standardActivation));
            settings.AddChild(new NaviItem("Common", NaviItem.ReasonE.OnSettingsCommon, litActivation, null));
            TreeNode<NaviItemBase> units = settings.AddChild(new NaviItem("Units", litActivation));
            TreeNode<NaviItemBase> pressure = units.AddChild(new NaviItem("Pressure", litActivation));
            // All three unit leaves share OnUnitChanged. HandleCommand acts on it only when the
            // item's data type is Physics.UnitE.
            pressure.AddChild(new NaviItem("Pascal", NaviItem.ReasonE.OnUnitChanged, litActivation, null));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, litActivation, null));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, litActivation, null));
            TreeNode<NaviItemBase> tools = root.AddChild(new NaviItem("Tools", standardActivation));
            // The view model's OnNodeSelected opens MiniTerm before this class sees the command.
            // The OnMiniTerm case in HandleCommand does nothing.
            tools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, standardActivation, null));

            return root;
        }
        /// <summary>
        /// Dispatches one menu command in three steps: pre-handler, this class's action,
        /// post-handler. An exception in any step skips the steps after it. Reasons with no case or
        /// an empty case still pass through both handlers.
        /// </summary>
        public void HandleCommand(NaviItem.ReasonE reason, object data, Type type)
        {
            //Do whatever the wrapping app should do before
            if (_preActionHandler != null)
            {
                _preActionHandler(reason, data, type);
            }
            //Do this app
            switch (reason)
            {
                case NaviItem.ReasonE.OnChangeLabel:
                    // Acts only when the item's type derives from MBasicInstrumentReader. Data is
                    // then cast to that type, and its serial is offered for editing as the label.
                    if (type.IsSubclassOf(typeof(MBasicInstrumentReader)))
                    {
                        MBasicInstrumentReader comm = data as MBasicInstrumentReader;
                        //Open change label window
                        VMTextSetter ts = new VMTextSetter("Change label", comm.ConcreteComm.Serial, false, null);
                        // The serial is written back only if the text dialog reports acceptance.
                        // Cancelling leaves it unchanged.
                        if (VMTextSetter.ExecuteTextSetter(ts))
                        {
                            comm.ConcreteComm.Serial = ts.Value.Content;
                        }

                    }
                    break;
                case NaviItem.ReasonE.OnLoad:
                    // Reader is null when the menu was built without one, for example by the
                    // parameterless view model. Every reader command is then a no-op.
                    if (Reader != null)
                    {
                        Reader.LoadSettings();
                    }
                    break;
                case NaviItem.ReasonE.OnSave:
                    if (Reader != null)
                    {
                        Reader.SaveSettings(true, true);
                    }
                    break;
                case NaviItem.ReasonE.OnDisconnect:
                    // Like the other reader commands this path is skipped when Reader is null.
                    if (Reader != null)
                    {
                        Disconnect();
                    }
                    break;
                case NaviItem.ReasonE.OnLanguageChanged:
                    // Data carries the language key. The type check keeps the string cast from
                    // producing null for other payloads.
                    if (type == typeof(string))
                    {
                        LanguageMan.Instance.LoadLanguageByKey(data as string, true);
                        LanguageMan.Instance.SetLanguage(data as string);
                    }
                    break;
                case NaviItem.ReasonE.OnUnitChanged:
                    // The type check guards the unboxing cast, which would throw for any other
                    // payload. The unit is applied under the Global scope key.
                    if (type == typeof(Physics.UnitE))
                    {
                        UnitMan.Instance.SetUserUnit((Physics.UnitE)data, "Global");
                    }
                    break;
                case NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev:
                    // The averaging cases only write the mode into the shared settings singleton.
                    // Nothing else happens here.
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.UseNumOfSamples;
                    break;
                case NaviItem.ReasonE.On1MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use1Minute;
                    break;
                case NaviItem.ReasonE.On5MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use5Minutes;
                    break;
                case NaviItem.ReasonE.On10MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use10Minutes;
                    break;
                case NaviItem.ReasonE.On15MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use15Minutes;
                    break;
                case NaviItem.ReasonE.On30MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use30Minutes;
                    break;
                case NaviItem.ReasonE.On60MinAverageAndStdDev:
                    MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.AverageStddevMode = MVVM.Settings.MSettingsData.CommonParameters.AverageStddevModeE.Use60Minutes;
                    break;
                case NaviItem.ReasonE.OnEnableStandardChannels:
                    if (Reader != null)
                    {
                        // Each access case replaces the reader's level, so the last one chosen
                        // wins.
                        Reader.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Standard;
                    }
                    break;
                case NaviItem.ReasonE.OnEnableAdvancedChannels:
                    if (Reader != null)
                    {
                        Reader.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Advanced;
                    }
                    break;
                case NaviItem.ReasonE.OnEnableDebugChannels:
                    if (Reader != null)
                    {
                        Reader.AccessLevel = MBasicInstrumentChannel.AccessLevelE.Debug;
                    }
                    break;
                case NaviItem.ReasonE.OnHelp:
                    bool success = false;
                    // The manual path is built from the application directory without an
                    // extension. The .pdf variant and then the .docx variant are checked.
                    string helpUrl = System.IO.Path.Combine(DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory, @"help\Manual\EldeTra-Manual");
                    // If both files exist, both are started, the pdf first.
                    if (System.IO.File.Exists(helpUrl + ".pdf"))
                    {
                        success = true;
                        System.Diagnostics.Process.Start(helpUrl + ".pdf");
                    }
                    if (System.IO.File.Exists(helpUrl + ".docx"))
                    {
                        success = true;
                        System.Diagnostics.Process.Start(helpUrl + ".docx");
                    }
                    // The message appears only when neither file was found. It names only the .pdf
                    // path.
                    if (success == false)
                    {
                        System.Windows.MessageBox.Show("Could not find help file " + helpUrl + ".pdf. Please contact developer.", "G1P help", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    }
                    break;
                // These reasons have no action in this class. Only the pre- and post-handlers see
                // them.
                case NaviItem.ReasonE.OnStepsChanged:
                    break;
                case NaviItem.ReasonE.OnSettingsCommon:
                    break;
                case NaviItem.ReasonE.OnSettingsChannels:
                    break;
                case NaviItem.ReasonE.OnSelectSensors:
                    break;
                case NaviItem.ReasonE.OnSettingsT12Options:
                    break;
                case NaviItem.ReasonE.OnSettingsT12Probes:
                    break;
                case NaviItem.ReasonE.OnOpenProfiler:
                    break;
                case NaviItem.ReasonE.OnMiniTerm:
                    break;
                case NaviItem.ReasonE.OnSetReferences:
                    break;
                case NaviItem.ReasonE.OnSelectAdditionalChannels:
                    break;
                case NaviItem.ReasonE.OnUseFlowCorrection:
                    break;
            }
            //Do whatever the wrapping app should do after
            if (_postActionHandler != null)
            {
                _postActionHandler(reason, data, type);
            }
        }
        /// <summary>
        /// Asks the controller to disconnect only for serial or network communication; any other
        /// type does nothing. The key combines the communication key with the instrument serial,
        /// the same serial that OnChangeLabel can edit. Callers check that Reader is set before
        /// calling.
        /// </summary>
        private void Disconnect()
        {
            if (Reader.ConcreteComm.Communication.CommunicationType == InstrumentCommunicationType.Serial || Reader.ConcreteComm.Communication.CommunicationType == InstrumentCommunicationType.Network)
            {
                Controller.Instance.DisconnectInstrument(UniqueKey.Get(Reader.ConcreteComm.Communication.Key, Reader.ConcreteComm.Serial));
            }
        }

        #endregion
        #region SELECTIONS
        /// <summary>
        /// One choice in a channel list, wrapping a single channel. Its text is the channel's full
        /// description, so Channel must be set before the item is displayed.
        /// </summary>
        public class Selection : ObservableClass
        {
            private MBasicInstrumentChannel _channel;
            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }
            public override string ToString()
            {
                return _channel.FullDescription;
            }
        }
        /// <summary>
        /// One selection slot: a titled entry bound to one physical category. It holds its own list
        /// of choices and the channel currently picked, which may be null.
        /// </summary>
        public class Selected : ObservableClass
        {
            private MBasicInstrumentChannel _channel;
            private string _title;
            private DRASATIX.WPF.Tools.Physics.Physics.CategoryE _category;
            public MBasicInstrumentChannel Channel
            {
                get { return _channel; }
                set
                {
                    _channel = value;
                    RaisePropertyChanged("Channel");
                }
            }
            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
            public DRASATIX.WPF.Tools.Physics.Physics.CategoryE Category
            {
                get { return _category; }
                set
                {
                    _category = value;
                    RaisePropertyChanged("Category");
                }
            }
            /// <summary>
            /// The choices for this slot. UpdateAvailableChannels replaces the list as a whole
            /// rather than editing it in place.
            /// </summary>
            public ObservableCollection<Selection> AvailableChannels { get; set; }
        }
        /// <summary>
        /// Slots added through the first AddChannel overload. UpdateAvailableChannels looks slots
        /// up by title, so only the first slot with a given title is ever refreshed.
        /// </summary>
        public ObservableCollection<Selected> SelectedChannels { get; private set; }
        #endregion
        #region CONSTANTS
        /// <summary>
        /// A named numeric value with a unit label, added through the second AddChannel overload.
        /// </summary>
        public class Constant : ObservableClass
        {
            private double _value;
            private string _title;
            private string _unit;
            public double Value
            {
                get { return _value; }
                set
                {
                    _value = value;
                    RaisePropertyChanged("Value");
                }
            }
            public string Title
            {
                get { return _title; }
                set
                {
                    _title = value;
                    RaisePropertyChanged("Title");
                }
            }
            public string Unit
            {
                get { return _unit; }
                set
                {
                    _unit = value;
                    RaisePropertyChanged("Unit");
                }
            }
        }
        /// <summary>
        /// Constants added by AddChannel(title, unit, value). The list is empty after construction.
        /// </summary>
        public ObservableCollection<Constant> Constants { get; private set; }
        #endregion
        #region MODEL
        /// <summary>
        /// The instrument reader that commands act on. It may be null, in which case reader
        /// commands are skipped.
        /// </summary>
        public MBasicInstrumentReader Reader { get; set; }
        /// <summary>
        /// A null tree falls back to CreateTree. A caller-supplied tree replaces the default menu
        /// entirely, but its leaf reasons still go through HandleCommand. Both bindable lists start
        /// empty.
        /// </summary>
        public MBasicInstMenu(MBasicInstrumentReader reader, TreeNode<NaviItemBase> tree = null, Action<NaviItem.ReasonE, object, Type> preActionHandler = null, Action<NaviItem.ReasonE, object, Type> postActionHandler = null)
        {
            Reader = reader;
            _preActionHandler = preActionHandler;
            _postActionHandler = postActionHandler;
            if (tree == null)
            {
                NavigationTree = CreateTree();
            }
            else
            {
                NavigationTree = tree;
            }
            Constants = new ObservableCollection<Constant>();
            SelectedChannels = new ObservableCollection<Selected>();
        }
        /// <summary>
        /// Appends a new slot with the list and channel exactly as given. Filtering by category
        /// happens only later, in UpdateAvailableChannels.
        /// </summary>
        public void AddChannel(ObservableCollection<Selection> availableChannels, string title, DRASATIX.WPF.Tools.Physics.Physics.CategoryE category, MBasicInstrumentChannel selectedChannel = null)
        {
            SelectedChannels.Add(new Selected() { Channel = selectedChannel, Title = title, Category = category, AvailableChannels = availableChannels });
        }
        /// <summary>
        /// This overload adds to Constants, not to SelectedChannels.
        /// </summary>
        public void AddChannel(string title, string unit, double value)
        {
            Constants.Add(new Constant() { Title = title, Unit = unit, Value = value });
        }
        /// <summary>
        /// Refreshes the first slot whose title matches. Its choices are rebuilt by GetEntries from
        /// the slot's stored category, and the pick is cleared if selectedChannel is not among
        /// them. Example: a slot of category X holds channel A; if A's user unit now maps to
        /// another category, A drops out of the new list and Channel becomes null. A title with no
        /// match changes nothing.
        /// </summary>
        public void UpdateAvailableChannels(ObservableCollection<Selection> availableChannels, string title, MBasicInstrumentChannel selectedChannel = null)
        {
            Selected sel = SelectedChannels.FirstOrDefault(c => c.Title == title);
            if (sel != null)
            {
                ObservableCollection<Selection> sels = GetEntries(sel.Category);
                sel.AvailableChannels = sels;
                // Compares against the selectedChannel argument, not the slot's current channel.
                // All returns true for an empty list, so a category with no channels always clears
                // the pick.
                if (sel.AvailableChannels.All(c => c.Channel != selectedChannel))
                {
                    sel.Channel = null; //Reset selected channel
                }
            }
        }
        /// <summary>
        /// Scans every channel of every instrument data set in the controller and keeps those whose
        /// user unit maps to the category. Order is controller order, then channel order. Each call
        /// returns a new collection.
        /// </summary>
        private ObservableCollection<Selection> GetEntries(Physics.CategoryE category)
        {
            ObservableCollection<Selection> availableChannels = new ObservableCollection<Selection>();
            foreach (KeyValuePair<UniqueKey, MBasicInstrumentData> kvp in Controller.Instance.BasicDatas)
            {
                foreach (MBasicInstrumentChannel channel in kvp.Value.Channels)
                {
                    if (UnitMan.Instance.GetCategory(channel.UnitUser) == category)
                    {
                        availableChannels.Add(new Selection() { Channel = channel });
                    }
                }
            }
            return availableChannels;
        }
        #endregion
    }
}
