/*
 * Drives the file-selector view. It wraps an MFileSelector, turns its file list into Info rows
 * with display labels, and routes button commands through one RelayCommand whose string parameter
 * names an ActionE member. SaveAs, Delete and Folder first do their own dialog or file-system
 * work. Then any callback registered for the action runs with the affected path and the current
 * folder. Setting Selected, including from UpdateInfos, also runs the SelectionChanged callback.
 */
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.File;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static DRASATIX.WPF.Tools.File.FileSystem;

namespace DRASATIX.WPF.Tools.Controls.FileSelector
{
    public class VMFileSeletor : ObservableClass
    {
        public enum ActionE
        {
            Undefined,
            SelectionChanged,
            Loaded,
            New,
            Save,
            SaveAs,
            Revert,
            Delete,
            Folder,
            Options
        }

        public enum ShowOptionE
        {
            Undefined,
            FullPath,
            FullFilename,
            FilenameOnly
        }

        public class Info : ObservableClass
        {
            /// <summary>
            /// Placeholder shown until a real path is assigned; the view model's own initial
            /// Selected uses an empty string instead.
            /// </summary>
            private string _fullPath = "[Nothing selected]";
            public string FullPath
            {
                get
                {
                    return _fullPath;
                }

                set
                {
                    _fullPath = value;
                    RaisePropertyChanged("FullPath");
                }
            }

            private string _label = "";
            public string Label
            {
                get
                {
                    return _label;
                }
                set
                {
                    _label = value;
                    RaisePropertyChanged("Label");
                }
            }
        }

        public RelayCommand<string> RelayCommandAction { get; }
        private Dictionary<ActionE, Action<ActionE, string, string>> ActionRegistry = new Dictionary<ActionE, Action<ActionE, string, string>>();
        private void OnCommandAction(string reason)
        {
            string saveFilePath = "";
            // The command parameter must be an exact ActionE member name, such as "SaveAs"; any
            // other string makes Enum.Parse throw.
            ActionE action = (ActionE)Enum.Parse(typeof(ActionE), reason);
            switch (action)
            {
                case ActionE.SaveAs:
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = FileSystem.ConvertFilter(Model.Filters, true);
                    sfd.InitialDirectory = Model.DirectoryPath;
                    // Cancelling the dialog returns at once, so no callback runs and the list is
                    // not reloaded.
                    if (sfd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    // A name typed without an extension gets DefaultExtension appended, so
                    // "report" with extension "xml" becomes "report.xml".
                    saveFilePath = Path.HasExtension(sfd.FileName) ? sfd.FileName : sfd.FileName + "." + Model.DefaultExtension;

                    // The file is created empty when it is missing, so it exists on disk for the
                    // callback and appears in the reload below.
                    if (!System.IO.File.Exists(saveFilePath))
                    {
                        using (System.IO.File.Create(saveFilePath)) { }
                    }

                    break;

                case ActionE.Delete:
                    if (System.IO.File.Exists(Selected.FullPath))
                    {
                        System.IO.File.Delete(Selected.FullPath);
                    }
                    // Reloading after the delete drops the file from Files and Infos before the
                    // callback runs.
                    LoadFileList();
                    break;

                case ActionE.Folder:
                    FolderBrowserDialog fbd = new FolderBrowserDialog();
                    fbd.SelectedPath = Model.DirectoryPath;
                    if (fbd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    LoadFileList(fbd.SelectedPath, Model.Filters);
                    break;
            }

            // Only actions with a registered callback go further here; New, Revert, Save, Options
            // and the rest do nothing in this class without one.
            if (ActionRegistry.ContainsKey(action))
            {
                // For SaveAs the callback gets the new file path; every other action gets the
                // selected path, or an empty string when Selected is null.
                if (!string.IsNullOrEmpty(saveFilePath))
                {
                    ActionRegistry[action](action, saveFilePath, Model.DirectoryPath);
                }
                else
                {
                    ActionRegistry[action](action, Selected != null ? Selected.FullPath : "", Model.DirectoryPath);
                }
            }

            // The reload comes after the callback, so the folder is read once the caller has had a
            // chance to write the file, and the saved file ends up selected.
            if (action == ActionE.SaveAs)
            {
                LoadFileList(Path.GetDirectoryName(saveFilePath), Model.Filters, saveFilePath);
            }
        }

        private bool CanExecuteCommandAction(string reason)
        {
            bool result = true;

            ActionE action = (ActionE)Enum.Parse(typeof(ActionE), reason);

            // Without a selection, only Folder, New, Options and SaveAs stay enabled; Delete, Save
            // and every other action are disabled.
            if (Selected == null || string.IsNullOrEmpty(Selected.FullPath))
            {
                switch (action)
                {
                        case ActionE.Folder:
                        case ActionE.New:
                        case ActionE.Options:
                        case ActionE.SaveAs:
                            break;

                        default:
                            return false;
                }
            }
            return result;
        }

        public void RegisterAction(ActionE action, Action<ActionE, string, string> callback)
        {
            // Dictionary.Add allows one callback per action; registering the same action twice
            // throws.
            ActionRegistry.Add(action, callback);
        }

        private MFileSelector _model = new MFileSelector();
        public MFileSelector Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        public ObservableCollection<Info> Infos { get; set; } = new ObservableCollection<Info>();

        private ShowOptionE _option = ShowOptionE.FilenameOnly;
        private Info _selected = new Info() { FullPath = "", Label = "" };
        public Info Selected
        {
            get { return _selected; }
            // Every assignment, even of the same object, raises the SelectionChanged action and so
            // its registered callback.
            set
            {
                _selected = value;
                RaisePropertyChanged("Selected");
                OnCommandAction(ActionE.SelectionChanged.ToString());
            }
        }

        public VMFileSeletor(MFileSelector model)
        {
            RelayCommandAction = new RelayCommand<string>(OnCommandAction, CanExecuteCommandAction);
            _model = model;
            // Fills Infos from whatever files the supplied model already holds, using the stored
            // display option.
            UpdateInfos(ShowOptionE.Undefined);
        }

        public void SetDefaultExtension(string extension)
        {
            Model.DefaultExtension = extension;
        }

        public void LoadFileList(string directoryPath = "", List<FileFilter> filters = null, string selectedFilePath = "")
        {
            Model.LoadFileList(directoryPath, filters, selectedFilePath);
            UpdateInfos(ShowOptionE.Undefined);
        }

        public void UpdateInfos(ShowOptionE option = ShowOptionE.Undefined)
        {
            // Undefined falls back to the stored option, which starts as FilenameOnly.
            ShowOptionE optionToShow = (option == ShowOptionE.Undefined ? _option : option);            
            switch (optionToShow)
            {
                // For a file "C:\data\a.txt", FullFilename labels it "a.txt", FilenameOnly labels
                // it "a", and the default branch shows the full string.
                case ShowOptionE.FullFilename:
                    Infos.Clear();
                    foreach (string file in Model.Files)
                    {
                        Infos.Add(new Info() { FullPath = file, Label = Path.GetFileName(file) });
                    }
                    break;

                case ShowOptionE.FilenameOnly:
                    Infos.Clear();
                    foreach (string file in Model.Files)
                    {
                        Infos.Add(new Info() { FullPath = file, Label = Path.GetFileNameWithoutExtension(file) });
                    }
                    break;

                case ShowOptionE.Undefined:
                default:
                    Infos.Clear();
                    foreach (string file in Model.Files)
                    {
                        Infos.Add(new Info() { FullPath = file, Label = file });
                    }
                    break;
            }

            // Restores the model's selected path as the selected row when it is listed; with no
            // match, Selected keeps its previous value.
            if (Infos.FirstOrDefault(i=> i.FullPath == Model.SelectedFilePath) is Info selected)
            {
                Selected = selected;
            }
        }
    }
}
