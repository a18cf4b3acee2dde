/*
 * View model for a configuration dialog that picks a channel configuration file and edits voltage
 * and current channel entries. The constructor hooks six file-selector actions to one handler,
 * which forwards each action, file path and directory to every callback the owner registered. It
 * then lists files from the folder of the model's current path. The OK command sets the dialog
 * result to true before closing the window, while Cancel only closes it. MConfig keeps the target
 * path, creating its folder when a new path is set, and rebuilds both entry lists in Setup.
 */
namespace EldeTra.MVVM.MBWUIDAQ
{
    using DRASATIX.WPF.Tools.Command;
    using DRASATIX.WPF.Tools.Controls.FileSelector;
    using static DRASATIX.WPF.Tools.Controls.WindowUtil;
    using static DRASATIX.WPF.Tools.File.FileSystem;
    using System.Collections.Generic;
    using System.IO;

    public class VMConfig : ObservableClass
    {
        public MConfig Model { get; set; } = new();
        public VMFileSeletor VmFileSelector { get; set; }

        #region Commands
        public RelayCommand<IClosable> RelayCommandCancel { get; private set; }
        public RelayCommand<IClosable> RelayCommandOkay { get; private set; }
        #endregion

        private VMConfig() { }
        public VMConfig(MConfig config, List<FileFilter> filters, string defaultExtension = "uidaq")
        {
            #region vmFileSelector
            Model = config;
            VmFileSelector = new VMFileSeletor(new MFileSelector());
            // Every action kind goes to HandleCallback, which passes the kind on, so a single
            // registered callback can tell loads, saves, deletes and the rest apart.
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Loaded, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Save, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Folder, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.New, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Delete, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.SaveAs, HandleCallback);
            VmFileSelector.SetDefaultExtension(defaultExtension);
            // Lists the files in the folder that holds the model's current file path, passing that
            // path along too.
            VmFileSelector.LoadFileList(Path.GetDirectoryName(Model.FilePath), filters, Model.FilePath);
            #endregion

            RelayCommandCancel = new RelayCommand<IClosable>(OnRunRelayCommandCancel);
            RelayCommandOkay = new RelayCommand<IClosable>(OnRunRelayCommandOkay);
        }

        #region callback
        /// <summary>
        /// Callbacks run in registration order each time an action fires; adding the same delegate
        /// twice makes it run twice, and no method removes one.
        /// </summary>
        private List<System.Action<VMFileSeletor.ActionE, string, string>> _callbacks = new();

        public void RegisterCallback(System.Action<VMFileSeletor.ActionE, string, string> callback)
        {
            _callbacks.Add(callback);
        }
        private void HandleCallback(VMFileSeletor.ActionE action, string filePath, string directoryPath)
        {
            // With no callbacks registered, an action is simply dropped.
            if (_callbacks.Count > 0)
                foreach (var callback in _callbacks)
                {
                    callback(action, filePath, directoryPath);
                }
        }
        #endregion

        #region commands
        private void OnRunRelayCommandCancel(IClosable wnd)
        {
            wnd.Close();
        }
        private void OnRunRelayCommandOkay(IClosable wnd)
        {
            // The result is set before Close so it is already in place when the window closes;
            // Cancel leaves it unset.
            wnd.SetDialogResult(true);
            wnd.Close();
        }
        #endregion
    }

    public class MConfig
    {
        /// <summary>
        /// Default file lies under the application directory in Settings\UIDAQ.
        /// </summary>
        public string FilePath { get; private set; } = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\Settings\\UIDAQ\\ChannelConfig.uidaq";

        /// <summary>
        /// Creates the folder of the new path if it is missing, then stores the path; the file
        /// itself is not created here.
        /// </summary>
        public void SetFilePath(string filePath)
        {
            var dir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            FilePath = filePath;
        }
        public Basic.MBasicInstrumentReader Reader { get; set; }

        /// <summary>
        /// Bindable row for one channel, holding a label, a unit, and value and scale ranges; the
        /// ranges start at 0 for every new entry.
        /// </summary>
        public class Entry : ObservableClass
        {
            private string _label = "label";
            private double _valueMin;
            private double _valueMax;
            private double _scaleMin;
            private double _scaleMax;
            private string _unit = "unit";

            public string Label { get => _label; set { _label = value; RaisePropertyChanged(nameof(Label)); } }
            public double ValueMin { get => _valueMin; set { _valueMin = value; RaisePropertyChanged(nameof(ValueMin)); } }
            public double ValueMax { get => _valueMax; set { _valueMax = value; RaisePropertyChanged(nameof(ValueMax)); } }
            public double ScaleMin { get => _scaleMin; set { _scaleMin = value; RaisePropertyChanged(nameof(ScaleMin)); } }
            public double ScaleMax { get => _scaleMax; set { _scaleMax = value; RaisePropertyChanged(nameof(ScaleMax)); } }
            public string Unit { get => _unit; set { _unit = value; RaisePropertyChanged(nameof(Unit)); } }
        }
        /// <summary>
        /// Clears both lists and refills them with numbered entries. For example, 3 voltage
        /// channels with prefix "U" and indexStart 1 give U1, U2 and U3. A count of zero or less
        /// leaves that list empty, and earlier ranges are lost.
        /// </summary>
        public void Setup(int numOfVoltageChannels, string voltagePrefix, string voltageUnit, int numOfCurrentChannels, string currentPrefix, string currentUnit, int indexStart = 1)
        {
            VoltageList.Clear();
            for (int i = indexStart; i < numOfVoltageChannels + indexStart; i++)
            {
                VoltageList.Add(new Entry() { Label = voltagePrefix + i, Unit = voltageUnit });
            }
            CurrentList.Clear();
            for (int i = indexStart; i < numOfCurrentChannels + indexStart; i++)
            {
                CurrentList.Add(new Entry() { Label = currentPrefix + i, Unit = currentUnit });
            }
        }

        /// <summary>
        /// Setup clears and refills these same instances rather than replacing them, so bindings to
        /// them stay attached.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Entry> VoltageList { get; set; } = new();
        public System.Collections.ObjectModel.ObservableCollection<Entry> CurrentList { get; set; } = new();
    }
}
