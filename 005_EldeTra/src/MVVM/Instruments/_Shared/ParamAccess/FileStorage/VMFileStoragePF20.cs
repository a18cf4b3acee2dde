/*
 * View model for exporting instrument parameter definitions to a chosen directory, built around
 * named presets of search settings (full code, recursive, user password, content, persistencies,
 * mode). Selecting a preset copies its values into bindable properties and into the selection
 * flags of three mapping lists. Go writes the edited values back into that same preset and raises
 * ReadConfigEvent with the preset and the output directory, and cancel raises CancelTransferEvent.
 * NotifyGoStarted and NotifyGoFinished disable and re-enable the GUI through IControlEnable and
 * post the outcome to Progress. The backup directory is read from and saved to the MGeckoSettings
 * singleton.
 */
using EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage;
using EldeTra.MVVM.Settings;
using DRASATIX.WPF.Tools.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using EldeTra.Core;
using System.Windows.Forms;
using System.IO;
using System.Collections.ObjectModel;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public class VMFileStoragePF20 : INotifyPropertyChanged, IVMFileStoragePF20, IVMFileStorageBase
    {        
        #region Properties
        /// <summary>
        /// Two presets are added in the constructor, and the first one is selected there.
        /// </summary>
        public ObservableCollection<Preset> Presets { get; set; } = new ObservableCollection<Preset>();
        /// <summary>
        /// Content and Mode are used as single choices, because SavePreset keeps only the first
        /// selected entry, while Persistencies is read as a multiple choice.
        /// </summary>
        public ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE>> Contents { get; set; } = new ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE>>();
        public ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>> Persistencies { get; set; } = new ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>>();
        public ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>> Modes { get; set; } = new ObservableCollection<Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>>();
        /// <summary>
        /// Written only through SelectedPreset, so every change also refreshes the bound controls.
        /// </summary>
        private Preset _selectedPreset;
        /// <summary>
        /// These backing fields are public, so writing them directly skips the change notification
        /// that ShowStatus and Progress raise.
        /// </summary>
        public bool _showStatus;
        public ProgressInfo _progress;

        /// <summary>
        /// Supplied by the constructor and used only to disable or enable all controls around a
        /// transfer.
        /// </summary>
        private IControlEnable _guiControls;
        #endregion Properties

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers nothing is raised; CallerMemberName supplies the calling
            // property's name.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Event being fired when instrument definitions are to be read from instrument.
        /// </summary>
        /// <remarks>Subscribed by instrument type specific dictionary providers.</remarks> 
        public event EventHandler<GoEventArgs> ReadConfigEvent;

        protected virtual void OnGo(GoEventArgs e)
        {
            ReadConfigEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Event being fired when instrument definitions transfer should be aborted.
        /// </summary>
        /// <remarks>Subscribed by instrument type specific dictionary providers.</remarks> 
        public event EventHandler CancelTransferEvent;

        protected virtual void OnCancelTransfer(EventArgs e)
        {
            CancelTransferEvent?.Invoke(this, e);
        }

        /// <summary>
        /// All four commands are created in the constructor, after the presets, so they are null
        /// until then.
        /// </summary>
        public RelayCommand SelectDirectoryCommand { get; set; }
        public RelayCommand OpenDirectoryCommand { get; set; }
        public RelayCommand GoCommand { get; set; }
        public RelayCommand CancelTransferCommand { get; set; }
        
        /// <summary>
        /// Data binding of the selected preset; selecting a preset updates the GUI controls.
        /// </summary>
        public Preset SelectedPreset
        {
            get => _selectedPreset;
            set
            {
                // The field must be set before UpdateControls, which reads SelectedPreset; a null
                // value is not accepted, because UpdateControls dereferences it.
                _selectedPreset = value;
                UpdateControls();
                // Raised after the controls are refreshed, so listeners see the new preset and
                // matching flags together.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data binding of instrument definitions export directory.
        /// </summary>
        public string InstrumentConfigBackupDirectory
        {
            get => _instrumentConfigBackupDirectory;
            set
            {
                _instrumentConfigBackupDirectory = value;
                OnPropertyChanged();
            }
        }

       
        /// <summary>
        /// Data binding of Full Code instrument definitions searching tag.
        /// </summary>
        public string FullCode
        {
            get => _fullCode;
            set
            {
                _fullCode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data binding of recursive mode searching tag.
        /// </summary>
        /// <remarks>False: search only in selected domain or node, True: search in all subdomains and nodes.</remarks>
        public bool Recursive
        {
            get => _recursive;
            set
            {
                _recursive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data binding of User Password instrument definitions searching tag.
        /// </summary>
        public string UserPassword
        {
            get => _userPassword;
            set
            {
                _userPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data binding of the visibility of status command and text message.
        /// </summary>
        public bool ShowStatus
        {
            get => _showStatus;
            set
            {
                _showStatus = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Data binding of the progress text and percentage value.
        /// </summary>
        public ProgressInfo Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies the preset's text and flag values through the property setters, so each one
        /// raises its own notification, then marks each mapping entry by key. For the Backup preset
        /// only Code-Value is selected, Persistent and Static are selected while All, Runtime and
        /// DynamicRoot are cleared, and Mode All is selected.
        /// </summary>
        private void UpdateControls()
        {
            FullCode = SelectedPreset.FullCode;
            Recursive = SelectedPreset.Recursive;
            UserPassword = SelectedPreset.UserPassword;
            foreach (Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE> c in Contents)
            {
                if (SelectedPreset.Content == c.Key)
                {
                    c.IsSelected = true;
                }
                else
                {
                    c.IsSelected = false;
                }
            }
            foreach (Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE> p in Persistencies)
            {
                // Persistency entries are matched by list membership, so several can be selected
                // at once, unlike content and mode.
                if (SelectedPreset.Persistencies.Contains(p.Key))
                {
                    p.IsSelected = true;
                }
                else
                {
                    p.IsSelected = false;
                }
            }
            foreach (Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE> m in Modes)
            {
                if (SelectedPreset.Mode == m.Key)
                {
                    m.IsSelected = true;
                }
                else
                {
                    m.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// The mapping lists must be filled before the first preset is selected, because the
        /// SelectedPreset setter walks them to set their flags.
        /// </summary>
        public VMFileStoragePF20(IControlEnable guiControls)        
        {
            _guiControls = guiControls;

            // prepare Content items
            Contents.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE>(Contents, false, TelegramLib.DataGetParamDescriptionReqV1.ContentE.All, "All", false));
            Contents.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE>(Contents, false, TelegramLib.DataGetParamDescriptionReqV1.ContentE.CodeValue, "Code-Value", false));
            Contents.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ContentE>(Contents, false, TelegramLib.DataGetParamDescriptionReqV1.ContentE.CodeDescription, "Code-Description", false));

            // prepare Persistency items
            Persistencies.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>(Persistencies, true, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.All, "All", false));
            Persistencies.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>(Persistencies, true, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.Persistent, "Persistent", false));
            Persistencies.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>(Persistencies, true, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.Static, "Static", false));
            Persistencies.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>(Persistencies, true, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.Runtime, "Runtime", false));
            Persistencies.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>(Persistencies, true, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.DynamicRoot, "DynamicRoot", false));

            // prepare Mode items
            Modes.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>(Modes, false, TelegramLib.DataGetParamDescriptionReqV1.ModeE.All, "All", false));
            Modes.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>(Modes, false, TelegramLib.DataGetParamDescriptionReqV1.ModeE.Read, "Read", false));
            Modes.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>(Modes, false, TelegramLib.DataGetParamDescriptionReqV1.ModeE.Write, "Write", false));
            Modes.Add(new Mapping<TelegramLib.DataGetParamDescriptionReqV1.ModeE>(Modes, false, TelegramLib.DataGetParamDescriptionReqV1.ModeE.ReadWrite, "ReadWrite", false));

            // prepare Presets
            Presets.Add(new Preset() { Label = "Backup", IsEditAllowed = false, FullCode = "*", Recursive = true, UserPassword = "*", Content = TelegramLib.DataGetParamDescriptionReqV1.ContentE.CodeValue, Persistencies = new List<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>() { TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.Persistent, TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.Static }, Mode = TelegramLib.DataGetParamDescriptionReqV1.ModeE.All });
            Presets.Add(new Preset() { Label = "Manual", IsEditAllowed = true, FullCode = "TCPSOCKET1", Recursive = true, UserPassword = "*", Content = TelegramLib.DataGetParamDescriptionReqV1.ContentE.CodeDescription, Persistencies = new List<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE>() { TelegramLib.DataGetParamDescriptionReqV1.PersistencyE.All }, Mode = TelegramLib.DataGetParamDescriptionReqV1.ModeE.All });
            // Assigning through the property runs UpdateControls, which initialises the bound
            // fields and flags from Backup.
            SelectedPreset = Presets[0];

            ShowStatus = true;

            Progress = new ProgressInfo(true);

            // Select and cancel are always enabled; open needs an existing directory and Go needs
            // a selected preset.
            SelectDirectoryCommand = new RelayCommand(ExecuteSelectDirectory, CanExecuteSelectDirectory);
            OpenDirectoryCommand = new RelayCommand(ExecuteOpenDirectory, CanExecuteOpenDirectory);
            GoCommand = new RelayCommand(ExecuteGo, CanExecuteGo);
            CancelTransferCommand = new RelayCommand(ExecuteCancelTransfer, CanExecuteCancelTransfer);

            // The default placeholder text is kept unless the settings hold a non-empty directory.
            if (!String.IsNullOrEmpty(MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory))
            {
                InstrumentConfigBackupDirectory = MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory;
            }
        }

        private bool CanExecuteSelectDirectory()
        {
            return true;
        }

        private void ExecuteSelectDirectory()
        {
            SelectDirectory();
        }

        public void SelectDirectory()
        {
            // The dialog opens at the saved directory; on cancel nothing changes.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = "Please select a directory for the instrument config backup data";
            dlg.SelectedPath = MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                // The path is saved to settings and serialized before the bound property is
                // updated, so the choice persists even if a listener fails.
                MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory = dlg.SelectedPath;
                MGeckoSettings.Instance.Serialize();

                InstrumentConfigBackupDirectory = MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory;
            }
        }

        private bool CanExecuteOpenDirectory()
        {
            // Open stays disabled until the path names an existing directory.
            return Directory.Exists(InstrumentConfigBackupDirectory);
        }

        private void ExecuteOpenDirectory()
        {
            // Opens the shown directory through the Controller singleton.
            Controller.Instance.OpenExplorer(InstrumentConfigBackupDirectory);
        }

        private bool CanExecuteGo()
        {
            return SelectedPreset != null;
        }

        private void ExecuteGo()
        {
            // GetResult runs while building the event arguments, so the edited values are saved
            // into the preset before any handler sees it.
            OnGo(new GoEventArgs()
            {
                OutputDirectory = InstrumentConfigBackupDirectory,
                Parameters = GetResult()
            });
        }

        private bool CanExecuteCancelTransfer()
        {
            return true;
        }

        /// <summary>
        /// Public path to the same cancel event as the bound command.
        /// </summary>
        public void CancelTransfer()
        {
            ExecuteCancelTransfer();
        }

        private void ExecuteCancelTransfer()
        {
            // Only raises the event; it changes no state here, so stopping the transfer is left to
            // subscribers.
            OnCancelTransfer(new EventArgs());
        }
    
        public void NotifyGoStarted()
        {
            // Disables every control through the injected interface while a transfer runs.
            _guiControls.DisableAll();
        }

        public void NotifyGoFinished(bool success, string message)
        {
            // Controls are re-enabled on failure as well, and the message gets a SUCCESS or ERROR
            // prefix.
            _guiControls.EnableAll();
            if (success)
            {
                Progress.Text = "SUCCESS: " + message;
            }
            else
            {
                Progress.Text = "ERROR: " + message;
            }
            // Resets the progress value to zero after every finished transfer.
            Progress.Value = 0;
        }

        /// <summary>
        /// Defaults for the bound properties, used until the constructor applies the first preset
        /// and any saved directory.
        /// </summary>
        private string _instrumentConfigBackupDirectory = "Select config directory";
        private string _fullCode = "*";
        private bool _recursive = true;
        private string _userPassword = "*";

        /// <summary>
        /// Returns the selected preset instance itself after writing the edits into it, so the
        /// built-in presets keep any values changed in the view.
        /// </summary>
        public Preset GetResult()
        {
            SavePreset();
            return SelectedPreset;
        }

        private void SavePreset()
        {
            // Text fields are stored as shown in the bound properties.
            SelectedPreset.FullCode = FullCode;
            SelectedPreset.Recursive = Recursive;
            SelectedPreset.UserPassword = UserPassword;

            // At least one content entry must be selected, otherwise FirstOrDefault gives null and
            // reading Key throws. If several are selected, list order wins, so All beats
            // Code-Value.
            SelectedPreset.Content = Contents.Where(c => c.IsSelected).FirstOrDefault().Key;

            // The preset's own list is cleared and refilled in display order, so Persistent and
            // Static are stored in that order whatever order they were ticked.
            SelectedPreset.Persistencies.Clear();
            foreach (Mapping<TelegramLib.DataGetParamDescriptionReqV1.PersistencyE> p in Persistencies)
            {
                if (p.IsSelected)
                {
                    SelectedPreset.Persistencies.Add(p.Key);
                }
            }

            // Follows the content rule: a mode must be selected, and the first selected in list
            // order is stored.
            SelectedPreset.Mode = Modes.Where(m => m.IsSelected).FirstOrDefault().Key;
        }
    }
}
