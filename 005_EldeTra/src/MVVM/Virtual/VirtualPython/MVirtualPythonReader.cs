using System;
using System.Linq;
using System.IO;
using NLog;
using System.Windows;
using DRASATIX.WPF.Tools.Physics;

using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Virtual.VirtualBase;

using Reason = EldeTra.MVVM.Basic.NaviItem.ReasonE;
using Activation = PCLTools.Navigation.NaviItemBase.ActivationE;

namespace EldeTra.MVVM.Virtual.VirtualPython
{
    /// <summary>
    /// Virtual instrument whose channels come from the channel-definition block of a per-device
    /// Python script. If no script can be found, it uses a fixed set of default channels.
    /// </summary>
    public class MVirtualPythonReader : MVirtualBaseReader
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string HelpFolder { get { return @".\help\instruments\DRASATIX_VDPython"; } }
        public string SettingsFolder { get { return @".\settings\instruments\DRASATIX_VDPython"; } }

        /// <summary>
        /// Returns null unless the reader ends up Ready. A reader left NotInitialized counts as
        /// Ready, so it can still run with an empty configuration.
        /// </summary>
        public static MVirtualPythonReader CreateObject(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode)
        {
            MVirtualPythonReader reader = new MVirtualPythonReader(iosp, data, debugMode);

            // Check if the object was really created
            if (reader.State == StateE.Undefined)
                reader.State = MBasicInstrumentReader.StateE.Ready; // This is for calling the communication reader (service) with an empty configuration
            if (reader.State != MBasicInstrumentReader.StateE.Ready)
                return null;

            return reader;
        }

        /// <summary>
        /// The script is named after the device serial, so each device keeps its own editable copy.
        /// A file that already exists is never overwritten by the example.
        /// </summary>
        private MVirtualPythonReader(ConcreteCommunication iosp, MBasicInstrumentData data, bool debugMode) : base(iosp, data, debugMode)
        {
            // Look if there is already a copy of the python script in the settings folder
            // indexed by serial. If not, make one
            if (!Directory.Exists(SettingsFolder))
            {
                Directory.CreateDirectory(SettingsFolder);
            }

            // Look if python file is present
            string path = Path.Combine(SettingsFolder, "VDPython_" + data.Serial + ".py");
            if (!File.Exists(path))
            {
                // not there, copy example file from help folder
                string source = Path.Combine(HelpFolder, "VDPython_Example.py");
                // A failed copy only reports an error. Construction carries on, and the File.Exists
                // check below then chooses the default channels.
                try
                {
                    File.Copy(source, path);
                }
                catch (Exception)
                {
                    ShowError("Could not copy example python script from" + Environment.NewLine + source + Environment.NewLine + "to" + Environment.NewLine + path + Environment.NewLine + "Is the source file missing?");
                }
            }

            // At this point, a python script (hopefully error-free) resides in the settings folder
            // Open the file and take the section between the channel definition markers. What's in there,
            // defines the channels.
            if (File.Exists(path))
            {
                // The whole file is read on every construction, so edits to the script take effect
                // the next time the instrument is created.
                string content = File.ReadAllText(path);
                int begin = content.IndexOf("#BEGIN_CHANNEL_DEFINITION");
                int end = content.IndexOf("#END_CHANNEL_DEFINITION");

                // The slice starts at the BEGIN marker and stops before the END marker. The marker
                // line itself falls into the first piece but has no '|' and is ignored. Splitting
                // on both '\r' and '\n' accepts either line ending, and the checks below use
                // Contains rather than equality. Without both markers in order, no channels are read.
                foreach(string l in ((begin >= 0 && end > begin) ? content.Substring(begin, end - begin) : string.Empty).Split('\r', '\n'))
                {
                    // Fields are split on '|' as written. A channel name keeps any surrounding
                    // spaces, and that exact text becomes the channel key.
                    string[] lineTokens = l.Split('|');

                    // Lines with "IN|...|Constant|..." define constant channels
                    if (lineTokens.Length == 4 && lineTokens[0].Contains("IN") && lineTokens[2].Contains("Constant"))
                    {
                        // Spaces are stripped so the unit parses as an enum name, e.g. "Deg C"
                        // becomes "DegC". The match is case-sensitive.
                        if (Enum.TryParse<Physics.UnitE>(lineTokens[3].Replace(" ", string.Empty), out var unit))
                        {
                            // The constant is stored and displayed in the script's own unit, not
                            // in SI.
                            Physics.CategoryE category = Physics.UnitMan.Instance.GetCategory(unit);
                            Physics.UnitE unitSI = Physics.UnitMan.Instance.GetSI(category);
                            AddConstantChannel(lineTokens[1], Physics.UnitMan.Instance.GetUnitString(unit), 0.0);
                            Data.Channels.Add(new MBasicInstrumentChannel(lineTokens[1], new OwnerInfo(this), category, unit, unit, false));
                        }
                        else
                        {
                            // An unknown unit still creates the constant, but without unit or
                            // category.
                            AddConstantChannel(lineTokens[1], "", 0.0);
                            Data.Channels.Add(new MBasicInstrumentChannel(lineTokens[1], new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false));
                        }
                    }

                    // Three fields mean either a measured input, e.g. "IN|Dewpoint|DegC", or a
                    // result, e.g. "RETURN|Result|K".
                    if (lineTokens.Length == 3)
                    {
                        // Lines with "IN|" need to be added to the reader
                        if (lineTokens[0].Contains("IN"))
                        {
                            if (Enum.TryParse<Physics.UnitE>(lineTokens[2].Replace(" ", string.Empty), out var unit))
                            {
                                Physics.CategoryE category = Physics.UnitMan.Instance.GetCategory(unit);
                                Physics.UnitE unitSI = Physics.UnitMan.Instance.GetSI(category);
                                // The category chosen here comes from the unit, so a temperature
                                // unit gives a temperature input.
                                AddChannel(category, lineTokens[1]);
                                // Values are held in SI and shown in the script's unit. For
                                // example, with DegC the SI unit is whatever UnitMan gives for
                                // temperature.
                                Data.Channels.Add(new MBasicInstrumentChannel(lineTokens[1], new OwnerInfo(this), category, unitSI, unit, false));
                            }
                            else
                            {
                                // An input whose unit does not parse turns into a unitless
                                // constant channel rather than a measured one.
                                AddConstantChannel(lineTokens[1], "", 0.0);
                                Data.Channels.Add(new MBasicInstrumentChannel(lineTokens[1], new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false));
                            }
                        }

                        // Lines with "RETURN|" need to be added to the reader, and the deviation to its value is a virtual channel
                        if (lineTokens[0].Contains("RETURN"))
                        {
                            // A RETURN line with an unparsable unit adds nothing, neither the
                            // channel nor its deviation.
                            if (Enum.TryParse<Physics.UnitE>(lineTokens[2].Replace(" ", string.Empty), out var unit))
                            {
                                Physics.CategoryE category = Physics.UnitMan.Instance.GetCategory(unit);

                                // The result channel has no data source

                                Data.Channels.Add(new MBasicInstrumentChannel(lineTokens[1], new OwnerInfo(this), category, unit, unit, false));

                                // Add a virtual channel for the deviation of the result
                                Data.AddCalculatedValue(new MVirtualPythonCalculatedValueDeviation(this, lineTokens[1]));
                            }
                        }
                    }
                }
            }
            else
            {
                // Without a script the instrument still gets five inputs, five constants and one
                // result, so it stays usable.
                AddChannel(Physics.CategoryE.Temperature, "Channel 1");
                AddChannel(Physics.CategoryE.Dimensionless, "Channel 2");
                AddChannel(Physics.CategoryE.Pressure, "Channel 3");
                AddChannel(Physics.CategoryE.Flow, "Channel 4");
                AddChannel(Physics.CategoryE.Unknown, "Channel 5");

                AddConstantChannel("Constant 1", "", 0.0);
                AddConstantChannel("Constant 2", "", 0.0);
                AddConstantChannel("Constant 3", "", 0.0);
                AddConstantChannel("Constant 4", "", 0.0);
                AddConstantChannel("Constant 5", "", 0.0);

                // This is the value loaded into the result channel and will be displayed there
                Data.Channels.Add(new MBasicInstrumentChannel("Result", new OwnerInfo(this), Physics.CategoryE.Dimensionless, Physics.UnitE.DimensionlessWithNoFactor, Physics.UnitE.DimensionlessWithNoFactor, false));

                // Add a virtual channel for the deviation of the result
                Data.AddCalculatedValue(new MVirtualPythonCalculatedValueDeviation(this, "Result"));
            }

            // The menu is added only after all channels exist, and only where the program's main
            // window is.
            if (Core.Controller.Instance.HasMainWindow)
            {
                AddViews();
            }
        }

        private void AddViews()
        {
            UC.AddContent(InstrumentView.ContentSection.Section3, new AddContentMenu(UC, this, CreateTree(), null, PostActionHandler));
        }

        /// <summary>
        /// Runs on each cycle. Constants are written first, then the values copied from the
        /// selected sources.
        /// </summary>
        protected override void DoAdditionalWork()
        {
            foreach(MVirtualBaseSettings.Constant constant in Model.Constants)
            {
                // Look in settings for the value of the constant. If it is null, use -999.999.
                double? value = GetConstant(constant.Title);
                // -999.999 marks a constant that has no stored value, so the channel still gets a
                // number.
                double constantValue = (value.HasValue) ? value.Value : -999.999;

                // Constants are set in the machine unit, while source values below are set in SI.
                Data.SetValueInUnitMachine(constant.Title, constantValue);
            }

            foreach (MVirtualBaseSettings.Selected selChannel in Model.SelectedChannels)
            {
                MBasicInstrumentChannel sourceChannel = selChannel.Channel;
                // A selection with no source channel assigned is skipped and leaves the target
                // unchanged.
                if (sourceChannel == null)
                    continue;

                // If one source fails to deliver a value, it is skipped silently. Its target keeps
                // its last value and the other selections still update.
                try
                {
                    double valueSI = sourceChannel.Owner.Reader.Data.GetValueInUnitSI(sourceChannel.Key);
                    Data.SetValueInUnitSI(selChannel.Title, valueSI);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Creates the navigation tree for the context menu.
        /// </summary>
        /// <returns></returns>
        private PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> CreateTree()
        {
            Activation normalAccess = Activation.Enabled;
            Activation fullMenuTreeAccess = Activation.Enabled;
            Activation connectedWithoutHardware = Activation.Disabled;
            // The beta flag ShowFullMenuTree switches items between enabled and disabled. Every
            // item given this activation follows that flag.
            Activation disconnectedWithoutHardware = (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.ShowFullMenuTree) ? fullMenuTreeAccess : connectedWithoutHardware;
            
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviTree = new PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase>(new NaviItem("root"));

            // Level 1: Top level
            //
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviSession = naviTree.AddChild(new NaviItem("Session"));
            {
                naviSession.AddChild(new NaviItem("Load channel settings", Reason.OnLoad));
                naviSession.AddChild(new NaviItem("Save channel settings", Reason.OnSave));
                naviSession.AddChild(new NaviItem("Disconnect", Reason.OnDisconnect, disconnectedWithoutHardware));
            }

            // The Data menu and its averaging submenu are fully enabled only when
            // EnableAverageAndStdDevClearing is set.
            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviData = naviTree.AddChild(new NaviItem("Data", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? normalAccess : disconnectedWithoutHardware));
            {
                PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> avgNow = naviData.AddChild(new NaviItem("Average and stddev", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableAverageAndStdDevClearing) ? normalAccess : disconnectedWithoutHardware));
                avgNow.AddChild(new NaviItem("Num of samples", Reason.OnNumOfSamplesAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 1 minutes", Reason.On1MinAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 5 minutes", Reason.On5MinAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 10 minutes", Reason.On10MinAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 15 minutes", Reason.On15MinAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 30 minutes", Reason.On30MinAverageAndStdDev));
                avgNow.AddChild(new NaviItem("Last 60 minutes", Reason.On60MinAverageAndStdDev));
            }

            PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviSettings = naviTree.AddChild(new NaviItem("Settings"));
            {
                naviSettings.AddChild(new NaviItem("Common", Reason.OnSettingsCommon, disconnectedWithoutHardware));
                naviSettings.AddChild(new NaviItem("Channels", Reason.OnSettingsChannels));

                PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviDisplayUnits = naviSettings.AddChild(new NaviItem("Units"));
                {
                    {
                        PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviDisplayUnitsPressure = naviDisplayUnits.AddChild(new NaviItem("Pressure"));
                        naviDisplayUnitsPressure.AddChild(new NaviItem("Pa", Reason.OnUnitChanged, normalAccess, Physics.UnitE.PressureInPascal));
                        naviDisplayUnitsPressure.AddChild(new NaviItem("hPa", Reason.OnUnitChanged, normalAccess, Physics.UnitE.PressureInHectoPascal));
                        naviDisplayUnitsPressure.AddChild(new NaviItem("mBar", Reason.OnUnitChanged, normalAccess, Physics.UnitE.PressureInMilliBar));
                        naviDisplayUnitsPressure.AddChild(new NaviItem("Bar", Reason.OnUnitChanged, normalAccess, Physics.UnitE.PressureInBar));
                        naviDisplayUnitsPressure.AddChild(new NaviItem("PSI", Reason.OnUnitChanged, normalAccess, Physics.UnitE.PressureInPsia));
                    }
                    {
                        PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviDisplayUnitsFlow = naviDisplayUnits.AddChild(new NaviItem("Flow"));
                        naviDisplayUnitsFlow.AddChild(new NaviItem("L/Min", Reason.OnUnitChanged, normalAccess, Physics.UnitE.FlowInLitersPerMinute));
                        naviDisplayUnitsFlow.AddChild(new NaviItem("L/Hour", Reason.OnUnitChanged, normalAccess, Physics.UnitE.FlowInLitersPerHour));
                    }
                    {
                        PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviDisplayUnitsTemperature = naviDisplayUnits.AddChild(new NaviItem("Temperature"));
                        naviDisplayUnitsTemperature.AddChild(new NaviItem("°C", Reason.OnUnitChanged, normalAccess, Physics.UnitE.TemperatureInCelsius));
                        naviDisplayUnitsTemperature.AddChild(new NaviItem("K", Reason.OnUnitChanged, normalAccess, Physics.UnitE.TemperatureInKelvin));
                        naviDisplayUnitsTemperature.AddChild(new NaviItem("F", Reason.OnUnitChanged, normalAccess, Physics.UnitE.TemperatureInFahrenheit));
                    }
                    {
                        PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviDisplayUnitsAbsHumidity = naviDisplayUnits.AddChild(new NaviItem("Absolute humidity"));
                        // The label "g/L" maps to UnitE.AbsHumidityInGrammPerMeters3, not UnitE.AbsHumidityInGrammPerMeters3. The menu text and
                        // the enum value must be kept together if either changes.
                        naviDisplayUnitsAbsHumidity.AddChild(new NaviItem("g/L", Reason.OnUnitChanged, normalAccess, Physics.UnitE.AbsHumidityInGrammPerLiter));
                        naviDisplayUnitsAbsHumidity.AddChild(new NaviItem("g/m3", Reason.OnUnitChanged, normalAccess, Physics.UnitE.AbsHumidityInGrammPerMeters3));
                        naviDisplayUnitsAbsHumidity.AddChild(new NaviItem("mg/m3", Reason.OnUnitChanged, normalAccess, Physics.UnitE.AbsHumidityInMilliGrammPerMeters3));
                    }
                }

                // Language items are fully enabled only when EnableLanguageSupport is set. The
                // string passed with each item is the language name handed to the handler.
                PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviLanguages = naviSettings.AddChild(new NaviItem("Language", (Core.Controller.Instance.FeatureSet.DebugSettings.BetaFeatures.EnableLanguageSupport) ? normalAccess : disconnectedWithoutHardware));
                naviLanguages.AddChild(new NaviItem("Development", Reason.OnLanguageChanged, normalAccess, "Development"));
                naviLanguages.AddChild(new NaviItem("English", Reason.OnLanguageChanged, normalAccess, "English"));
                naviLanguages.AddChild(new NaviItem("German", Reason.OnLanguageChanged, normalAccess, "German"));
                naviLanguages.AddChild(new NaviItem("French", Reason.OnLanguageChanged, normalAccess, "French"));
            }

            {
                PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviTools = naviTree.AddChild(new NaviItem("Tools"));
                // MiniTerm always uses the hidden-but-enabled activation, whatever the beta flags
                // say.
                naviTools.AddChild(new NaviItem("MiniTerm", Reason.OnMiniTerm, fullMenuTreeAccess));
            }

            {
                PCLTools.Navigation.TreeNode<PCLTools.Navigation.NaviItemBase> naviAbout = naviTree.AddChild(new NaviItem("About"));
                naviAbout.AddChild(new NaviItem("Help", Reason.OnHelp));
            }

            return naviTree;
        }

        /// <summary>
        /// Gets called after the user has selected an item in the context menu.
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="data"></param>
        /// <param name="type"></param>
        private void PostActionHandler(Reason reason, object data, Type type)
        {
            // Only the channel settings and help reasons are handled here. Every other reason is
            // ignored by this handler.
            switch (reason)
            {
                case Reason.OnSettingsChannels:
                    SetChannels();
                    break;
                case Reason.OnHelp:
                    // This path must match the file name built in the constructor, or the help
                    // text points to the wrong script.
                    MessageBox.Show("Python script for the device with label '" + Data.Serial + "' is stored under" + Environment.NewLine + SettingsFolder + @"\VDPython_" + Data.Serial + ".py", "Virtual Phyton help", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
            }
        }

        public void SetChannels()
        {
            VMVirtualBaseSettings vm = new VMVirtualBaseSettings(Model);
            VVirtualBaseSettings w = new VVirtualBaseSettings(vm);
            w.ShowDialog();
            if (w.DialogResult == true)
            {
                // The key list is refreshed only when the dialog is confirmed. Cancelling leaves
                // the displayed keys as they were.
                DV.UpdateKeyList();
            }
        }

    }
}
