/*
 * View model for the configuration window that joins an MConfig model with a file selector. The
 * constructor routes nine file selector actions into HandleCallback, which passes each one on to
 * every callback added through RegisterCallback. It also points the selector at the folder of the
 * model's FilePath. The Okay and Cancel commands close the window passed in as IClosable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Controls.FileSelector;
using static DRASATIX.WPF.Tools.Controls.WindowUtil;
using FileFilter = DRASATIX.WPF.Tools.File.FileSystem.FileFilter;

namespace EldeTra.MVVM.DRASATIX.UIDAQ
{
    public class VMConfig : ObservableClass
    {
        public VMFileSeletor VmFileSelector { get; set; }

        public RelayCommand<IClosable> RelayCommandCancel { get; private set; }

        public RelayCommand<IClosable> RelayCommandOkay { get; private set; }

        private List<Action<VMFileSeletor.ActionE, string, string>> _callbacks =
            new List<Action<VMFileSeletor.ActionE, string, string>>();

        public MConfig Model { get; set; } = new MConfig();

        private VMConfig()
        {
        }

        public VMConfig(MConfig config, List<FileFilter> filters, string defaultExtension = "uidaq")
        {
            Model = config;
            VmFileSelector = new VMFileSeletor(new MFileSelector());
            // All actions go to the same handler, so subscribers tell them apart by the ActionE
            // argument.
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.New, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Load, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Save, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.SaveAs, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Copy, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Rename, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Delete, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Import, HandleCallback);
            VmFileSelector.RegisterAction(VMFileSeletor.ActionE.Export, HandleCallback);
            VmFileSelector.SetDefaultExtension(defaultExtension);
            // Lists the directory of the current FilePath and also passes the full path. The
            // filters limit which files appear.
            VmFileSelector.LoadFileList(Path.GetDirectoryName(Model.FilePath), filters, Model.FilePath);
            RelayCommandCancel = new RelayCommand<IClosable>(OnRunRelayCommandCancel);
            RelayCommandOkay = new RelayCommand<IClosable>(OnRunRelayCommandOkay);
        }

        public void RegisterCallback(Action<VMFileSeletor.ActionE, string, string> callback)
        {
            _callbacks.Add(callback);
        }

        /// <summary>
        /// Callbacks run in the order they were registered. Ones added after construction are still
        /// reached because the list is read on each call. With none registered, the action has no
        /// effect.
        /// </summary>
        private void HandleCallback(VMFileSeletor.ActionE action, string filePath, string directoryPath)
        {
            if (_callbacks.Count > 0)
            {
                foreach (var callback in _callbacks)
                {
                    callback.Invoke(action, filePath, directoryPath);
                }
            }
        }

        private void OnRunRelayCommandCancel(IClosable wnd)
        {
            wnd.Close();
        }

        /// <summary>
        /// Setting DialogResult to true before closing makes ShowDialog return true. Cancel closes
        /// without setting it.
        /// </summary>
        private void OnRunRelayCommandOkay(IClosable wnd)
        {
            wnd.SetDialogResult(true);
            wnd.Close();
        }
    }
}
