/*
 * Reads a UIDAQ instrument's sixteen raw channels, eight with keys starting with U and eight with
 * I, and publishes a linearly rescaled copy of each under its scaled key. The input and output
 * range of each channel sit in four parallel arrays. InitData fills them with defaults, and
 * Rescale then overwrites them from the entries of the shared channel configuration that
 * LoadConfig reads from a semicolon-separated file. The path of that file is kept in a per-serial
 * instrument config, which is deserialized in the constructor and serialized back after loads,
 * reverts and save-as. A Settings > Channels menu item opens a dialog whose file actions come back
 * through HandleCallback, and DoAdditionalWork applies the arrays each time it runs.
 */
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX;
using EldeTra.MVVM.Instruments.DRASATIX.UIDAQ;
using static DRASATIX.WPF.Tools.File.FileSystem;
using DRASATIX.WPF.Tools.Physics;
using DRASATIX.WPF.Tools.Controls.FileSelector;
using NLog;
using PCLTools.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using EldeTra.Core;
using DRASATIX.WPF.Tools.File;
using System.Windows.Media.Media3D;

namespace EldeTra.MVVM.MBWUIDAQ
{
    class MMBWUIDAQReader : MBasicInstrumentReader
    {
        private Controller controller;
        MMBWUIDAQConfig _instrumentConfig;
        /// <summary>
        /// Per-instrument config file path, built in the constructor from the application's startup
        /// folder and the device serial, as settings\UIDAQ\UIDAQ_&lt;serial&gt;.cfg.
        /// </summary>
        private string _instrumentConfigFilePath = "";

        /// <summary>
        /// The channel entries shared by the settings dialog, LoadConfig, SaveConfig and Rescale;
        /// all of them work on this one instance.
        /// </summary>
        MConfig _channelConfig = new MConfig();

        /// <summary>
        /// Factory that returns the reader only in the Ready state. An Undefined state after
        /// construction is promoted to Ready, and any other state yields null, so callers must
        /// check the result.
        /// </summary>
        public static MMBWUIDAQReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MMBWUIDAQReader instrumentReader = new MMBWUIDAQReader(iosp, data, debugMode);
            if (instrumentReader.State == StateE.Undefined)
            {
                instrumentReader.State = StateE.Ready;
            }
            if (instrumentReader.State != StateE.Ready)
            {
                return null;
            }
            return instrumentReader;
        }
        /// <summary>
        /// Parallel limit arrays indexed by channel slot. Slots 0 to 7 hold U1 to U8 and slots 10
        /// to 17 hold I1 to I8, the same offsets used by InitData, ScaleChannel and
        /// DoAdditionalWork. Each slot maps the range valuemin..valuemax onto scalemin..scalemax.
        /// </summary>
        public double[] valuemin = new double[20];
        public double[] valuemax = new double[20];
        public double[] scalemin = new double[20];
        public double[] scalemax = new double[20];
        string[] scaledKeys = new string[20];
        
        /// <summary>
        /// Order matters here. The instrument config must be deserialized before LoadConfig can
        /// find the channel file, and InitData must register the scaled channels and default limits
        /// first. Rescale runs last so the file's limits replace those defaults. When no channel
        /// file is found, LoadConfig leaves the lists untouched and Rescale applies whatever
        /// entries the new MConfig holds.
        /// </summary>
        public MMBWUIDAQReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode)
        {
            _instrumentConfigFilePath = System.Windows.Forms.Application.StartupPath + @"\settings\UIDAQ\UIDAQ_" + iosp.Serial + ".cfg";
            controller = Controller.Instance;
            _instrumentConfig = FileSerializerBase.Deserialize<MMBWUIDAQConfig>(_instrumentConfigFilePath);
            InitData();
            // The views exist only where the program's main window is.
            if (Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
            LoadConfig();
            Rescale();
        }

        private void AddViews()
        {
            // Places this instrument's navigation menu in the third content section, with menu
            // actions reaching PreActionHandler and PostActionHandler.
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateMenuTree(), PreActionHandler, PostActionHandler));
        }

        private void PreActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Only the Settings > Channels item is handled here; every other reason passes through
            // without effect in this class.
            if (reason == NaviItem.ReasonE.OnSettingsChannels)
            {
                ShowChannelSettings();
            }
        }
        
        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // does nothing
        }

        private void ShowChannelSettings()
        {
            // Rebuilds the lists with the same arguments the New action uses. LoadConfig then
            // replaces them with the file's entries when the file exists, so these defaults remain
            // only if no file is found.
            _channelConfig.Setup(8, "U", "V", 8, "I", "mA", 1);
            // The config's own path follows the instrument config, and the Revert branch below
            // reads it back when the dialog is cancelled.
            _channelConfig.SetFilePath(_instrumentConfig.ChannelConfigFilePath);
            LoadConfig();
            List<FileFilter> fileFilters = new List<FileFilter>();
            // Limits the file selector to files with the .uidaq extension.
            fileFilters.Add(new FileFilter() {Label = "UIDAQ Config Files (*.uidaq)", Filter = "*.uidaq"});
            VMConfig uidaqConfig = new VMConfig(_channelConfig, fileFilters, "uidaq");
            // File-selector actions from the dialog are passed to HandleCallback while it is open.
            uidaqConfig.RegisterCallback(HandleCallback);
            VConfig configView = new VConfig(uidaqConfig);
            configView.ShowDialog();
            // On OK, the limits are applied and the selected file is saved through the Save
            // branch, which points the instrument config at that file in memory without
            // serializing it. On cancel, Revert rereads the config's own path and persists the
            // instrument config, discarding unsaved edits in the lists.
            if (configView.DialogResult == true)
            {
                Rescale();
                HandleCallback(VMFileSeletor.ActionE.Save, uidaqConfig.VmFileSelector.Selected.FullPath, Path.GetDirectoryName(uidaqConfig.VmFileSelector.Selected.FullPath));
            }
            else
            {
                HandleCallback(VMFileSeletor.ActionE.Revert, _channelConfig.FilePath ,Path.GetDirectoryName(_channelConfig.FilePath));
            }
        }
        /// <summary>
        /// Scaling is required for all channels.
        /// </summary>
        private void Rescale()
        {
            // Each entry's label picks its array slot in ScaleChannel. Slots with no matching
            // entry keep their previous limits, such as the InitData defaults.
            foreach (var element in _channelConfig.VoltageList)
            {
                ScaleChannel(element.Label, element.ValueMin, element.ValueMax, element.ScaleMin, element.ScaleMax);
            }

            foreach (var element in _channelConfig.CurrentList)
            {
                ScaleChannel(element.Label, element.ValueMin, element.ValueMax, element.ScaleMin, element.ScaleMax);
            }
        }
        private void HandleCallback(VMFileSeletor.ActionE action, string filePath, string directoryPath)
        {
            // A non-empty path becomes the current channel file before the switch, so every branch
            // below reads or writes that file; an empty path keeps the previous one.
            if (!string.IsNullOrEmpty(filePath))
            {
                _instrumentConfig.ChannelConfigFilePath = filePath;
            }

            switch (action)
            {
                // A selection change only retargets the path in memory; it is not written to the
                // instrument config file.
                case VMFileSeletor.ActionE.SelectionChanged:
                    {
                        break;
                    }
                case VMFileSeletor.ActionE.Loaded:
                    {
                        LoadConfig();
                        Rescale();
                        SaveInstrumentConfig();
                        break;
                    }
                case VMFileSeletor.ActionE.New:
                    {
                        // Resets the entries to the default layout without touching any file;
                        // nothing is stored until a save action.
                        _channelConfig.Setup(8, "U", "V", 8, "I", "mA", 1);
                        break;
                    }
                case VMFileSeletor.ActionE.Save:
                    {
                        // Writes the channel file and applies its limits but, unlike SaveAs, does
                        // not persist the instrument config.
                        SaveConfig();
                        Rescale();
                        break;
                    }
                case VMFileSeletor.ActionE.SaveAs:
                    {
                        // Also serializes the instrument config, so the next construction loads
                        // the newly saved file.
                        SaveConfig();
                        Rescale();
                        SaveInstrumentConfig();
                        break;
                    }
                case VMFileSeletor.ActionE.Revert:
                    {
                        // Discards in-memory edits by rereading the file, then persists the path.
                        LoadConfig();
                        Rescale();
                        SaveInstrumentConfig();
                        break;
                    }
                default:
                    break;
            }
        }

        void SaveInstrumentConfig()
        {
            // Stores the whole instrument config, including ChannelConfigFilePath, at the
            // per-serial path.
            FileSerializerBase.Serialize(_instrumentConfig, _instrumentConfigFilePath);
        }

        private void InitData()
        {
            // Registers the sixteen output channels, U1scaled to U8scaled and I1scaled to
            // I8scaled, that DoAdditionalWork fills on each pass.
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U1scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U2scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U3scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U4scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U5scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U6scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U7scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U8scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I1scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I2scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I3scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I4scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I5scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I6scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I7scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));
            _data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I8scaled.ToString(), new OwnerInfo(this), Physics.CategoryE.Voltage, Physics.UnitE.VoltageInVolts, Physics.UnitE.VoltageInVolts, false, "", 1));

            // The names only drive the count; the one they affect is I1Limits, which moves the
            // counter to 10. As a result, U1..U8 land in slots 0 to 7 and I1..I8 in slots 10 to
            // 17.
            String[] chNames = {"U1Limits", "U2Limits", "U3Limits", "U4Limits", "U5Limits", "U6Limits", "U7Limits", "U8Limits", "I1Limits", "I2Limits", "I3Limits", "I4Limits", "I5Limits", "I6Limits", "I7Limits", "I8Limits"};

            int ch = 0;
            foreach(string chName in chNames)
            {
                if (chName == "I1Limits")
                {
                    ch = 10;
                }

                String[] values = { "1.1", "2.2", "3.3", "4.4"};
                valuemin[ch] = Convert.ToDouble(values[0]);
                valuemax[ch] = Convert.ToDouble(values[1]);
                scalemin[ch] = Convert.ToDouble(values[2]);
                scalemax[ch] = Convert.ToDouble(values[3]);
            
                ch = ch + 1;
            }
        }

        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();
            Console.WriteLine("uidaq");
            try
            {
                _data.SetValueInUnitSI(UIDAQ8CHKey.U1scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U1.ToString()), 0));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U2scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U2.ToString()), 1));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U3scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U3.ToString()), 2));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U4scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U4.ToString()), 3));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U5scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U5.ToString()), 4));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U6scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U6.ToString()), 5));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U7scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U7.ToString()), 6));
                _data.SetValueInUnitSI(UIDAQ8CHKey.U8scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.U8.ToString()), 7));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I1scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I1.ToString()), 10));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I2scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I2.ToString()), 11));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I3scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I3.ToString()), 12));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I4scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I4.ToString()), 13));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I5scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I5.ToString()), 14));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I6scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I6.ToString()), 15));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I7scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I7.ToString()), 16));
                _data.SetValueInUnitSI(UIDAQ8CHKey.I8scaled.ToString(), CalculateChannel(_data.GetValueInUnitSI(UIDAQ8CHKey.I8.ToString()), 17));
            }
            catch(Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Linear map from valuemin..valuemax to scalemin..scalemax, and inputs outside the range
        /// extrapolate. With the InitData defaults, 1.65 gives (1.65 - 1.1) / 1.1 = 0.5; times 1.1
        /// that is 0.55, plus 3.3 gives 3.85. Equal valuemin and valuemax divide by zero, which for
        /// doubles yields infinity or NaN rather than an exception.
        /// </summary>
        private double CalculateChannel(double value, int chNo)
        {
             return ((value - valuemin[chNo]) / (valuemax[chNo] - (valuemin[chNo]))) * (((scalemax[chNo])) - (scalemin[chNo])) + (scalemin[chNo]);
        }

        //channelselection 
        internal void ScaleChannel(string p, double vmin, double vmax, double smin, double smax)
        {
            // The label's first character selects the kind and its second the one-based channel
            // number, so "U3" sets slot 2 and "I3" sets slot 12. A label shorter than two
            // characters, or a non-digit second character, throws here before either try block.
            string type = p.Substring(0, 1);
            int channelNumber = Convert.ToInt32(p.Substring(1, 1)) - 1;
            if (type == "U")
            {
                // A computed slot outside the arrays, such as -1 from "U0", throws on the first
                // assignment and is discarded, leaving all four arrays unchanged.
                try
                {
                    valuemin[(channelNumber)] = vmin;
                    valuemax[(channelNumber)] = vmax;
                    scalemin[(channelNumber)] = smin;
                    scalemax[(channelNumber)] = smax;
                }
                catch(Exception ex)
                {
                    
                }
            }
            else if (type == "I")
            {
                try
                {
                    // Current channels are offset by 10, matching InitData and DoAdditionalWork.
                    valuemin[(channelNumber + 10)] = vmin;                
                    valuemax[(channelNumber + 10)] = vmax;
                    scalemin[(channelNumber + 10)] = smin;
                    scalemax[(channelNumber + 10)] = smax;
                }
                catch (Exception ex)
                {

                }
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();



        #region Serializing
        internal void LoadConfig()
        {
            // A missing or unset file leaves the current lists as they are; the lists are cleared
            // only once the file has been opened.
            if (string.IsNullOrEmpty(_instrumentConfig.ChannelConfigFilePath))
            {
                return;
            }
            if (!System.IO.File.Exists(_instrumentConfig.ChannelConfigFilePath))
            {
                return;
            }
            using (StreamReader sw = new StreamReader(_instrumentConfig.ChannelConfigFilePath))
            {
                String line = "";
                _channelConfig.VoltageList.Clear();
                _channelConfig.CurrentList.Clear();
                do
                {
                    line = sw.ReadLine();
                    string[] entries;
                    if (line != null)
                    {
                        entries = line.Split(';');
                        
                        if (entries[0].Contains("U"))
                        {
                            // Units are not stored in the file; each list assigns its own, V for
                            // voltage and mA for current. Numbers are parsed with the current
                            // culture, the same one SaveConfig formats with.
                            _channelConfig.VoltageList.Add(new MConfig.Entry()
                            {
                                Label = entries[0],
                                ValueMin = Convert.ToDouble(entries[1]),
                                ValueMax = Convert.ToDouble(entries[2]),
                                ScaleMin = Convert.ToDouble(entries[3]),
                                ScaleMax = Convert.ToDouble(entries[4]),
                                Unit="V"

                            });
                        }

                        else if (entries[0].Contains("I"))
                        {
                            _channelConfig.CurrentList.Add(new MConfig.Entry()
                            {
                                Label = entries[0],
                                ValueMin = Convert.ToDouble(entries[1]),
                                ValueMax = Convert.ToDouble(entries[2]),
                                ScaleMin = Convert.ToDouble(entries[3]),
                                ScaleMax = Convert.ToDouble(entries[4]),
                                Unit = "mA"
                            });
                        }
                    }
                }
                while (line != null);
            }
        }
        internal void SaveConfig()
        {
            // Saving overwrites an existing file or creates a new one. If the path is empty or its
            // directory does not exist, nothing is written.
            if (string.IsNullOrEmpty(_instrumentConfig.ChannelConfigFilePath))
            {
                return;
            }
            // For a bare file name, Path.GetDirectoryName gives an empty string, for which
            // Directory.Exists is false, so such a path writes nothing.
            if (!System.IO.Directory.Exists(Path.GetDirectoryName(_instrumentConfig.ChannelConfigFilePath)))
            {
                return;
            }
            string output = "";
            // Voltage entries are written before current entries, one line each in the field order
            // LoadConfig expects, so loading a saved file rebuilds the same lists.
            foreach (var element in _channelConfig.VoltageList)
            {
                output = output + element.Label + ";" + element.ValueMin.ToString()+";"+element.ValueMax.ToString() +";"+ element.ScaleMin.ToString() + ";"+element.ScaleMax.ToString()+Environment.NewLine;
            }
            foreach (var element in _channelConfig.CurrentList)
            {
                output = output + element.Label + ";" + element.ValueMin.ToString() + ";" + element.ValueMax.ToString() + ";" + element.ScaleMin.ToString() + ";" + element.ScaleMax.ToString() + Environment.NewLine;
            }

            using (StreamWriter sw = new StreamWriter(_instrumentConfig.ChannelConfigFilePath))
            {
                sw.Write(output);
            }
        }


        /// <summary>
        /// structure of navi menu belongs to specific instrument.
        /// </summary>
        /// <returns>specific settings menu for UIDAQ reader</returns>
        private TreeNode<NaviItemBase> CreateMenuTree()
        {
            // Three activation levels are used. Items tied to beta features take featureSetActive,
            // which is Disabled when ShowFullMenuTree is set and Hidden otherwise.
            var visibleExpanded = NaviItemBase.ActivationE.Enabled;
            var visibleNotExpanded = NaviItemBase.ActivationE.Disabled;
            var hidden = NaviItemBase.ActivationE.Hidden;

            var featureSetActive = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? visibleNotExpanded : hidden;

            var root = new TreeNode<NaviItemBase>(new NaviItem("root", visibleExpanded));

            var se0 = root.AddChild(new NaviItem("Session", visibleExpanded));
            se0.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, visibleExpanded));
            se0.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, visibleExpanded));
            se0.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, visibleExpanded));
            // The Data branch is Enabled when EnableAverageAndStdDevClearing is set and otherwise
            // falls back to featureSetActive. Its time-window children are Enabled but sit under
            // that parent.
            var sd0 = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? visibleExpanded : featureSetActive));
            var sd1 = sd0.AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? visibleExpanded : featureSetActive));
            sd1.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, visibleExpanded));
            sd1.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, visibleExpanded));
            var se1 = root.AddChild(new NaviItem("Settings", visibleExpanded));
            // The one item PreActionHandler in this class acts on; it opens ShowChannelSettings.
            se1.AddChild(new NaviItem("Channels", NaviItem.ReasonE.OnSettingsChannels, visibleExpanded));
            // The Units branch and its pressure entries follow featureSetActive throughout.
            var se3 = se1.AddChild(new NaviItem("Units", featureSetActive));
            var pressure = se3.AddChild(new NaviItem("Pressure", featureSetActive));
            pressure.AddChild(new NaviItem("Pascal", NaviItem.ReasonE.OnUnitChanged, featureSetActive));
            pressure.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, featureSetActive));
            pressure.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, featureSetActive));
            var se4 = root.AddChild(new NaviItem("Tools", visibleExpanded));
            se4.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, visibleExpanded));
            return root;
        }
        #endregion
    }
}
