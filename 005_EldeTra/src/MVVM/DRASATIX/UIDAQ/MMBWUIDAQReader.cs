/*
 * Reads sixteen raw channels (eight voltage, eight current) from the instrument's data and writes
 * a linearly scaled copy of each into its own scaled channel on every work cycle. The scaling
 * limits live in four parallel arrays, which InitData fills with defaults and Rescale/ScaleChannel
 * then overwrite from the channel configuration. That configuration is a semicolon-separated text
 * file. Its path is kept in a per-serial settings file that is deserialized at construction and
 * serialized again after some dialog actions. The constructor must run InitData, then LoadConfig,
 * then Rescale, so that file values replace the defaults. Afterwards the channel-settings dialog
 * and HandleCallback drive every later load, save and rescale.
 */
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.UIDAQ;
using EldeTra.instruments;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Tools = DRASATIX.WPF.Tools;

using EldeTra.Core;
using EldeTra.MVVM.Basic;
namespace EldeTra.MVVM.DRASATIX.UIDAQ
{
    internal class MMBWUIDAQReader : MBasicInstrumentReader
    {
        private Controller controller;
        private MMBWUIDAQConfig _instrumentConfig;

        /// <summary>
        /// Factory that turns an Undefined state after construction into Ready and returns null for
        /// any other state than Ready, so callers only get a reader they can use.
        /// </summary>
        public static MMBWUIDAQReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            var obj = new MMBWUIDAQReader(iosp, data, debugMode);
            if (obj.State == StateE.Undefined)
                obj.State = StateE.Ready;
            if (obj.State != StateE.Ready) return null;
            return obj;
        }

        /// <summary>
        /// Scaling limits shared by ScaleChannel (writer) and CalculateChannel (reader): indices 0
        /// to 7 hold voltage channels U1 to U8 and indices 10 to 17 hold current channels I1 to I8;
        /// indices 8, 9, 18 and 19 are never written and stay 0.
        /// </summary>
        public double[] valuemin = new double[20];
        public double[] valuemax = new double[20];
        public double[] scalemin = new double[20];
        public double[] scalemax = new double[20];

        string[] scaledKeys = new string[20];

        private String _instrumentConfigFilePath = "";
        /// <summary>
        /// Channel entries that the settings dialog edits, LoadConfig fills from the file, and
        /// Rescale and SaveConfig read; each entry's Label ties it to an array slot through
        /// ScaleChannel.
        /// </summary>
        private MConfig _channelConfig = new MConfig();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public MMBWUIDAQReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(data, iosp, debugMode)
        {


            // One settings file per instrument serial, under the application's startup folder, so
            // two connected units keep separate channel-config paths.
            _instrumentConfigFilePath = Application.StartupPath + "\\settings\\UIDAQ\\UIDAQ_" + iosp.Serial + ".cfg";

            controller = Controller.Instance;

            // The deserialized object supplies ChannelConfigFilePath, which LoadConfig, SaveConfig
            // and HandleCallback all read or change.
            _instrumentConfig = Tools.File.FileSerializerBase.Deserialize<MMBWUIDAQConfig>(_instrumentConfigFilePath);




            // Defaults go into the limit arrays before LoadConfig and Rescale run, so any channel
            // missing from the file keeps its default limits.
            InitData();

            // The menu tree is wired to PreActionHandler, which is how the "Channels" settings
            // item reaches ShowChannelSettings.
            UC.AddContent(InstrumentView.ContentSection.Section3,
                new AddContentMenu(
                    UC,
                    this,
                    CreateMenuTree(),
                    PreActionHandler,
                    PostActionHandler
                )
            );

            // Loads the channel file named in the settings, if it exists, and pushes its limits
            // into the arrays; without Rescale the scaled outputs would keep using the InitData
            // defaults.
            LoadConfig();
            Rescale();
        }

        private void PreActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {
            // Only the channel-settings reason is handled here; every other menu reason falls
            // through with no effect in this reader.
            if (reason == NaviItem.ReasonE.OnSettingsChannels)
            {
                ShowChannelSettings();
            }
        }

        private void PostActionHandler(NaviItem.ReasonE reason, object data, Type type)
        {

        }
        private void ShowChannelSettings()
        {
            // Resets the entries to 8 voltage channels in V and 8 current channels in mA, then
            // LoadConfig replaces them with the file contents when the file exists, so a missing
            // file leaves the dialog showing the defaults.
            _channelConfig.Setup(8, "U", "V", 8, "I", "mA", 1);
            _channelConfig.SetFilePath(_instrumentConfig.ChannelConfigFilePath);
            LoadConfig();

            List<Tools.File.FileSystem.FileFilter> lff = new List<Tools.File.FileSystem.FileFilter>();
            lff.Add(
                 new Tools.File.FileSystem.FileFilter()
                 {
                     Label = "UIDAQ Config Files (*.uidaq)",
                     Filter = "*.uidaq"
                 }
                );

            var vm = new VMConfig(
                _channelConfig,
                 lff,
                 "uidaq"
                );

            // File-selector actions raised inside the dialog (load, new, save as, directory
            // change, reset) are routed to HandleCallback while the dialog is open.
            vm.RegisterCallback(HandleCallback);

            VConfig dlg = new VConfig(vm);

            // ShowDialog blocks until the dialog closes; DialogResult is a nullable bool, so only
            // an explicit true counts as accepted, and false or null takes the cancel branch.
            dlg.ShowDialog();

            var result = dlg.DialogResult;

            if (result == true)
            {
                Rescale();
                // Accepting writes the edited entries to the selected file through the Saved
                // branch; that branch does not rewrite the per-serial settings file.
                HandleCallback(Tools.Controls.FileSelector.VMFileSeletor.ActionE.Saved, vm.VmFileSelector.Selected.FullPath, Path.GetDirectoryName(vm.VmFileSelector.Selected.FullPath));
            }
            else
            {
                // Cancelling reloads the entries from the file, which discards unsaved edits,
                // rescales, and stores the path in the settings file.
                HandleCallback(Tools.Controls.FileSelector.VMFileSeletor.ActionE.Cancel, _channelConfig.FilePath, Path.GetDirectoryName(_channelConfig.FilePath));
            }
        }

        /// <summary>
        /// Copies every voltage and current entry into the limit arrays through ScaleChannel; slots
        /// with no matching entry are not reset and keep their previous limits.
        /// </summary>
        private void Rescale()
        {
            foreach (var e in _channelConfig.VoltageList)
            {
                ScaleChannel(e.Label, e.ValueMin, e.ValueMax, e.ScaleMin, e.ScaleMax);
            }
            foreach (var e in _channelConfig.CurrentList)
            {
                ScaleChannel(e.Label, e.ValueMin, e.ValueMax, e.ScaleMin, e.ScaleMax);
            }
        }


        private void HandleCallback(Tools.Controls.FileSelector.VMFileSeletor.ActionE action, string filePath, String directoryPath)
        {
            // The path is updated before the switch, so every branch below loads or saves the
            // newly chosen file; an empty or null path keeps the old one.
            if (!String.IsNullOrEmpty(filePath))
            {
                this._instrumentConfig.ChannelConfigFilePath = filePath;
            }
            switch (action)
            {
                // Loaded and Cancel re-read the file, rescale and persist the path, while
                // DirectoryChanged re-reads and rescales without persisting the path.
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.Loaded:
                    LoadConfig();
                    Rescale();
                    SaveInstrumentConfig();
                    break;
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.DirectoryChanged:
                    LoadConfig();
                    Rescale();                 
                    break;
                // New and Reset only reset the entries; the limit arrays keep their old values
                // until a later action calls Rescale.
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.New:
                    _channelConfig.Setup(8, "U", "V", 8, "I", "mA", 1);
                    break;
                // Saved writes the file and rescales; SaveAs also persists the new path in the
                // per-serial settings file.
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.Saved:
                    SaveConfig();
                    Rescale();
                    break;
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.SaveAs:
                    SaveConfig();
                    Rescale();
                    SaveInstrumentConfig();
                    break;
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.Cancel:
                    LoadConfig();
                    Rescale();
                    SaveInstrumentConfig();
                    break;
                case Tools.Controls.FileSelector.VMFileSeletor.ActionE.Reset:
                    _channelConfig.Setup(8, "U", "V", 8, "I", "mA", 1);
                    break;
                default:
                    break;
            }

        }



        /// <summary>
        /// Serializes the settings object, including ChannelConfigFilePath, back to the per-serial
        /// file so the next construction loads the same channel file.
        /// </summary>
        private void SaveInstrumentConfig()
        {
            Tools.File.FileSerializerBase.Serialize<MMBWUIDAQConfig>(_instrumentConfig, _instrumentConfigFilePath);
        }
        private void InitData()
        {
            // Registers the sixteen scaled output channels that DoAdditionalWork writes; each one
            // is created with the Pressure category and kPa as both units.
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U1scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U2scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U3scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U4scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U5scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U6scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U7scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.U8scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I1scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I2scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I3scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I4scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I5scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I6scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I7scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));
            data.Channels.Add(new MBasicInstrumentChannel(UIDAQ8CHKey.I8scaled.ToString(), new OwnerInfo(this), Tools.Physics.Physics.CategoryE.Pressure, Tools.Physics.Physics.UnitE.kPa, Tools.Physics.Physics.UnitE.kPa));

            // The sixteen keys only drive the loop count and the jump at I1Limits; their values
            // are never used to look anything up.
            string[] limitKeys = new string[] {"U1Limits","U2Limits","U3Limits","U4Limits","U5Limits","U6Limits","U7Limits","U8Limits",
                                        "I1Limits","I2Limits","I3Limits","I4Limits","I5Limits","I6Limits","I7Limits","I8Limits"};
            int i = 0;

            foreach (string limitKey in limitKeys)
            {
                // Moves from the voltage slots to the current slots: U1 to U8 take indices 0 to 7,
                // i ends at 8, and I1 to I8 take indices 10 to 17, matching the +10 offset in
                // ScaleChannel.
                if (limitKey == "I1Limits")
                {
                    i = 10;
                }
                string[] defaults = new string[] { "1.1", "2.2", "3.3", "4.4" };
                this.valuemin[i] = Convert.ToDouble(defaults[0]);
                this.valuemax[i] = Convert.ToDouble(defaults[1]);
                this.scalemin[i] = Convert.ToDouble(defaults[2]);
                this.scalemax[i] = Convert.ToDouble(defaults[3]);
                i += 1;
            }
        }
        protected override void DoAdditionalWork()
        {
            base.DoAdditionalWork();
            Console.WriteLine("uidaq");
            // Any exception stops the remaining channels for this cycle and is swallowed, so
            // channels later in the list keep their previous scaled values.
            try
            {
                data.SetValueInUnitSI(UIDAQ8CHKey.U1scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U1.ToString()), 0));
                data.SetValueInUnitSI(UIDAQ8CHKey.U2scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U2.ToString()), 1));
                data.SetValueInUnitSI(UIDAQ8CHKey.U3scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U3.ToString()), 2));
                data.SetValueInUnitSI(UIDAQ8CHKey.U4scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U4.ToString()), 3));
                data.SetValueInUnitSI(UIDAQ8CHKey.U5scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U5.ToString()), 4));
                data.SetValueInUnitSI(UIDAQ8CHKey.U6scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U6.ToString()), 5));
                data.SetValueInUnitSI(UIDAQ8CHKey.U7scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U7.ToString()), 6));
                data.SetValueInUnitSI(UIDAQ8CHKey.U8scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.U8.ToString()), 7));
                // Current channels read slots 10 to 17, the same offset ScaleChannel applies to
                // "I" labels.
                data.SetValueInUnitSI(UIDAQ8CHKey.I1scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I1.ToString()), 10));
                data.SetValueInUnitSI(UIDAQ8CHKey.I2scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I2.ToString()), 11));
                data.SetValueInUnitSI(UIDAQ8CHKey.I3scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I3.ToString()), 12));
                data.SetValueInUnitSI(UIDAQ8CHKey.I4scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I4.ToString()), 13));
                data.SetValueInUnitSI(UIDAQ8CHKey.I5scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I5.ToString()), 14));
                data.SetValueInUnitSI(UIDAQ8CHKey.I6scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I6.ToString()), 15));
                data.SetValueInUnitSI(UIDAQ8CHKey.I7scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I7.ToString()), 16));
                data.SetValueInUnitSI(UIDAQ8CHKey.I8scaled.ToString(), CalculateChannel(data.GetValueInUnitSI(UIDAQ8CHKey.I8.ToString()), 17));
            }
            catch (Exception e)
            {
            }
        }


        private double CalculateChannel(double value, int chNo)
        {
            // Linear map of [valuemin, valuemax] onto [scalemin, scalemax]: with limits 0, 10, 0,
            // 100 a raw 2.5 gives 2.5 / 10 * 100 + 0 = 25; equal valuemin and valuemax divide by
            // zero in double arithmetic and yield infinity or NaN instead of throwing.
            return (value - valuemin[chNo]) / (valuemax[chNo] - valuemin[chNo]) * (scalemax[chNo] - scalemin[chNo]) + scalemin[chNo];
        }

       
        /*******************************************************************************************
         * RESCALE Channels
         * 
         ******************************************************************************************/
        internal void ScaleChannel(String p, double vmin, double vmax, double smin, double smax)
        {
            // Only the first two label characters are read: "U3" maps to slot 2 and "I5" to slot 4
            // + 10 = 14; a label shorter than two characters or without a digit in second place
            // throws here, outside the try blocks, to the caller.
            String type = p.Substring(0, 1);
            int no = Convert.ToInt32(p.Substring(1, 1)) - 1;

            // A label starting with anything other than "U" or "I" changes no slot.
            if (type == "U")
            {
                // A digit of 0 gives slot -1, which throws IndexOutOfRangeException; it is
                // swallowed here and the arrays stay unchanged.
                try
                {
                    this.valuemin[no] = vmin;
                    this.valuemax[no] = vmax;
                    this.scalemin[no] = smin;
                    this.scalemax[no] = smax;
                }
                catch (Exception e)
                {
                }
            }
            else if (type == "I")
            {
                try
                {
                    // The +10 offset keeps current channels in slots 10 to 17, clear of the
                    // voltage slots.
                    this.valuemin[no + 10] = vmin;
                    this.valuemax[no + 10] = vmax;
                    this.scalemin[no + 10] = smin;
                    this.scalemax[no + 10] = smax;
                }
                catch (Exception e)
                {
                }
            }
        }

        /*******************************************************************************************
        * FILE OPERATIONS
        * 
        ******************************************************************************************/
        internal void LoadConfig()
        {


            // With no path or no file the current entries are left untouched, so the dialog or
            // InitData defaults remain in effect.
            if (String.IsNullOrEmpty(_instrumentConfig.ChannelConfigFilePath) || !File.Exists(_instrumentConfig.ChannelConfigFilePath))
            {
                return;
            }

            using (StreamReader sr = new StreamReader(_instrumentConfig.ChannelConfigFilePath))
            {
                String line = "";
               

                // Both lists are emptied before parsing; a line that throws (fewer than five
                // fields or a non-numeric value) leaves only the entries read so far.
                _channelConfig.VoltageList.Clear();
                _channelConfig.CurrentList.Clear();
                //read csv file
                do
                {
                    line = sr.ReadLine();
                    if (line != null)
                    {
                        //split line into values counted from 0
                        string[] temparr = line.Split(';');
                        // Contains, not a prefix test, picks the list, so any label holding a "U"
                        // is treated as voltage even if it also holds an "I"; lines with neither
                        // letter are skipped.
                        if( (temparr[0].Contains("U")))
                        {
                            _channelConfig.VoltageList.Add(new MConfig.Entry() { 
                                    Label = temparr[0], 
                                    ValueMin = Convert.ToDouble(temparr[1]), 
                                    ValueMax = Convert.ToDouble(temparr[2]),                            
                                    ScaleMin = Convert.ToDouble(temparr[3]),
                                    ScaleMax = Convert.ToDouble(temparr[4]),
                                    Unit ="V"
                            });
                        }
                        else if (temparr[0].Contains("I"))
                        {
                            _channelConfig.CurrentList.Add(new MConfig.Entry()
                            {
                                Label = temparr[0],
                                ValueMin = Convert.ToDouble(temparr[1]),
                                ValueMax = Convert.ToDouble(temparr[2]),
                                ScaleMin = Convert.ToDouble(temparr[3]),
                                ScaleMax = Convert.ToDouble(temparr[4]),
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
            // An empty path writes nothing. A path that does not exist yet is created by the
            // StreamWriter below.
            if (String.IsNullOrEmpty(_instrumentConfig.ChannelConfigFilePath))
            {
                return;
            }

            String contents = "";

            // Writes voltage entries first, then current entries, one
            // "label;valuemin;valuemax;scalemin;scalemax" line each, using the current culture's
            // number format just as LoadConfig parses it.
            foreach (var e in _channelConfig.VoltageList)
            {
                contents += e.Label + ";" + e.ValueMin.ToString() + ";" + e.ValueMax.ToString() + ";" + e.ScaleMin.ToString() + ";" + e.ScaleMax.ToString() + Environment.NewLine;
            }

            foreach (var e in _channelConfig.CurrentList)
            {
                contents += e.Label + ";" + e.ValueMin.ToString() + ";" + e.ValueMax.ToString() + ";" + e.ScaleMin.ToString() + ";" + e.ScaleMax.ToString() + Environment.NewLine;
            }

            // StreamWriter replaces any existing file content with the rebuilt text.
            using (StreamWriter sw = new StreamWriter(_instrumentConfig.ChannelConfigFilePath))
            {                
                sw.Write(contents);                
            }
        }

        /// <summary>
        /// Builds the instrument's navigation menu; each item carries the reason passed to the pre
        /// and post handlers and an activation level chosen from three values.
        /// </summary>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateMenuTree()
        {

            PCLTools.Navigation.NaviItemBase.ActivationE ignore = PCLTools.Navigation.NaviItemBase.ActivationE.Disabled;
            PCLTools.Navigation.NaviItemBase.ActivationE always = PCLTools.Navigation.NaviItemBase.ActivationE.Enabled;
            PCLTools.Navigation.NaviItemBase.ActivationE status = PCLTools.Navigation.NaviItemBase.ActivationE.Status;

            // Items using this level are fully enabled when the ShowFullMenuTree beta flag is set
            // and otherwise use the Status activation.
            PCLTools.Navigation.NaviItemBase.ActivationE levelIGTS = Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree ? always : status;

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> root = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root", ignore));

            // Session
            var nsession = root.AddChild(new NaviItem("Session", ignore));
            nsession.AddChild(new NaviItem("Load channel settings", NaviItem.ReasonE.OnLoad, levelIGTS));
            nsession.AddChild(new NaviItem("Save channel settings", NaviItem.ReasonE.OnSave, levelIGTS));
            nsession.AddChild(new NaviItem("Disconnect", NaviItem.ReasonE.OnDisconnect, ignore));


            // Data
            var ndata = root.AddChild(new NaviItem("Data", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? ignore : levelIGTS))
                               .AddChild(new NaviItem("Average and stddev", Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing ? ignore : levelIGTS));


            // ndata holds what the second chained AddChild returned, the "Average and stddev"
            // item, so these entries sit one level below "Data"; both of those parents are
            // disabled when EnableAverageAndStdDevClearing is true.
            ndata.AddChild(new NaviItem("Num of samples", NaviItem.ReasonE.OnNumOfSamplesAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 1 minutes", NaviItem.ReasonE.On1MinAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 5 minutes", NaviItem.ReasonE.On5MinAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 10 minutes", NaviItem.ReasonE.On10MinAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 15 minutes", NaviItem.ReasonE.On15MinAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 30 minutes", NaviItem.ReasonE.On30MinAverageAndStdDev, ignore));
            ndata.AddChild(new NaviItem("Last 60 minutes", NaviItem.ReasonE.On60MinAverageAndStdDev, ignore));

            // Settings
            var nsettings = root.AddChild(new NaviItem("Settings", ignore));
            // This item carries the OnSettingsChannels reason that PreActionHandler turns into
            // ShowChannelSettings.
            nsettings.AddChild(new NaviItem("Channels", NaviItem.ReasonE.OnSettingsChannels, ignore));
            var nunits = nsettings.AddChild(new NaviItem("Units", levelIGTS)).AddChild(new NaviItem("Pressure", levelIGTS));

            // The three unit entries share the OnUnitChanged reason, so the item label is what
            // tells them apart.
            nunits.AddChild(new NaviItem("Pascal", NaviItem.ReasonE.OnUnitChanged, levelIGTS));

            nunits.AddChild(new NaviItem("Bar", NaviItem.ReasonE.OnUnitChanged, levelIGTS));

            nunits.AddChild(new NaviItem("PSI", NaviItem.ReasonE.OnUnitChanged, levelIGTS));


            // Tools
            var ntools = root.AddChild(new NaviItem("Tools", ignore));
            ntools.AddChild(new NaviItem("MiniTerm", NaviItem.ReasonE.OnMiniTerm, ignore));

            return root;
        }
    }
}
