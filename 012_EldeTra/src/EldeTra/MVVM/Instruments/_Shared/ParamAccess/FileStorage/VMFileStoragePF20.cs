/*
 * View model for a parameter read-and-store panel. The user picks a preset, adjusts its filter
 * fields and option checkboxes, chooses a backup directory and presses GO. Choosing a preset
 * copies its values into the bindable fields and mapping collections through UpdateControls. GO
 * copies them back into that same preset object through SavePreset and raises ReadConfigEvent with
 * the directory and preset. NotifyGoStarted and NotifyGoFinished let the transfer side disable and
 * re-enable the GUI controls and write the outcome into Progress. Cancelling is only forwarded as
 * CancelTransferEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Environment;

using TelegramLib;
using static TelegramLib.DataGetParamDescriptionReqV1;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
	public class VMFileStoragePF20 : System.ComponentModel.INotifyPropertyChanged, IVMFileStoragePF20, IVMFileStorageBase
	{
		private ScriptNRunLib.Gecko4ScriptNRun _geckoMiniTerm;
		public ScriptNRunLib.Gecko4ScriptNRun GeckoMiniTerm
		{
			get { return _geckoMiniTerm; }
			// Adopts the settings' saved backup directory when one is set. A null terminal, null
			// settings or an empty path leave the shown directory unchanged.
			set
			{
				_geckoMiniTerm = value;
				if (!string.IsNullOrEmpty(_geckoMiniTerm?.GeckoSettings?.CommonInstrumentConfigBackupDirectory))
					InstrumentConfigBackupDirectory = _geckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
			}
		}

		#region Notigy Property Changed

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}
		#endregion

		/// <summary>
		/// Raised by GO with the output directory and the edited preset. Handlers receive the same
		/// Preset instance that is held in Presets.
		/// </summary>
		public event System.EventHandler<GoEventArgs> ReadConfigEvent;

		protected virtual void OnGo(GoEventArgs e)
		{
			ReadConfigEvent?.Invoke(this, e);
		}

		/// <summary>
		/// Raised on cancel with empty arguments; stopping the transfer is left to the subscribers.
		/// </summary>
		public event System.EventHandler CancelTransferEvent;

		protected virtual void OnCancelTransfer(System.EventArgs e)
		{
			CancelTransferEvent?.Invoke(this, e);
		}

		#region Data

		public ObservableCollection<Preset> Presets { get; set; } = new ObservableCollection<Preset>();

		public global::DRASATIX.WPF.Tools.Command.RelayCommand SelectDirectoryCommand { get; set; }

		public global::DRASATIX.WPF.Tools.Command.RelayCommand OpenDirectoryCommand { get; set; }

		public global::DRASATIX.WPF.Tools.Command.RelayCommand GoCommand { get; set; }
		public global::DRASATIX.WPF.Tools.Command.RelayCommand CancelTransferCommand { get; set; }

		private Preset _selectedPreset;
		public Preset SelectedPreset
		{
			get { return _selectedPreset; }
			// UpdateControls runs before the notification, so listeners see the bound fields
			// already refreshed. Because it dereferences the preset, the assigned value must not
			// be null.
			set { _selectedPreset = value; UpdateControls(); OnPropertyChanged(nameof(SelectedPreset)); }
		}

		/// <summary>
		/// Placeholder text shown until a directory is chosen or taken from the terminal settings.
		/// </summary>
		private string _instrumentConfigBackupDirectory = "Select config directory";
		public string InstrumentConfigBackupDirectory
		{
			get { return _instrumentConfigBackupDirectory; }
			set { _instrumentConfigBackupDirectory = value; OnPropertyChanged(nameof(InstrumentConfigBackupDirectory)); }
		}



		/// <summary>
		/// FullCode, Recursive and UserPassword mirror the selected preset and are overwritten by
		/// UpdateControls whenever a preset is selected.
		/// </summary>
		private string _fullCode = "*";
		public string FullCode
		{
			get { return _fullCode; }
			set { _fullCode = value; OnPropertyChanged(nameof(FullCode)); }
		}

		private bool _recursive = true;
		public bool Recursive
		{
			get { return _recursive; }
			set { _recursive = value; OnPropertyChanged(nameof(Recursive)); }
		}

		private string _userPassword = "*";
		public string UserPassword
		{
			get { return _userPassword; }
			set { _userPassword = value; OnPropertyChanged(nameof(UserPassword)); }
		}

		/// <summary>
		/// Each mapping refers back to its own collection. Contents and Modes are built
		/// single-select, while Persistencies is multi-select.
		/// </summary>
		public ObservableCollection<Mapping<ContentE>> Contents { get; set; } = new ObservableCollection<Mapping<ContentE>>();
		public ObservableCollection<Mapping<PersistencyE>> Persistencies { get; set; } = new ObservableCollection<Mapping<PersistencyE>>();
		public ObservableCollection<Mapping<ModeE>> Modes { get; set; } = new ObservableCollection<Mapping<ModeE>>();

		public bool _showStatus;
		public bool ShowStatus
		{
			get { return _showStatus; }
			set { _showStatus = value; OnPropertyChanged(nameof(ShowStatus)); }
		}

		public ProgressInfo _progress;
		public ProgressInfo Progress
		{
			get { return _progress; }
			set { _progress = value; OnPropertyChanged(nameof(Progress)); }
		}

		#endregion Data

		/// <summary>
		/// Order matters here. The mapping collections are filled before SelectedPreset is set,
		/// because selecting a preset runs UpdateControls, which marks mappings from the preset and
		/// would otherwise find empty collections.
		/// </summary>
		public VMFileStoragePF20(IControlEnable guiControls)
		{
			_guiControls = guiControls;

			#region Content mapping
			// Labels are display text only; the Key is what SavePreset writes back into the
			// preset.
			Contents.Add(new Mapping<ContentE>(Contents, false, ContentE.AllInformation, "All", false));
			Contents.Add(new Mapping<ContentE>(Contents, false, ContentE.ParamCodeValue, "Code-Value", false));
			Contents.Add(new Mapping<ContentE>(Contents, false, ContentE.ParamCodeDescriptionValue, "Code-Description", false));
			#endregion Content mapping

			#region Persistency mapping
			// With multi-select on, several persistencies can be ticked together; the Backup
			// preset, for example, ticks Persistent and Static.
			Persistencies.Add(new Mapping<PersistencyE>(Persistencies, true, PersistencyE.All, "All", false));
			Persistencies.Add(new Mapping<PersistencyE>(Persistencies, true, PersistencyE.Persistent, "Persistent", false));
			Persistencies.Add(new Mapping<PersistencyE>(Persistencies, true, PersistencyE.Static, "Static", false));
			Persistencies.Add(new Mapping<PersistencyE>(Persistencies, true, PersistencyE.Runtime, "Runtime", false));
			Persistencies.Add(new Mapping<PersistencyE>(Persistencies, true, PersistencyE.DynamicRoot, "DynamicRoot", false));
			#endregion Persistency mapping

			#region Mode mapping
			Modes.Add(new Mapping<ModeE>(Modes, false, ModeE.All, "All", false));
			Modes.Add(new Mapping<ModeE>(Modes, false, ModeE.Read, "Read", false));
			Modes.Add(new Mapping<ModeE>(Modes, false, ModeE.Write, "Write", false));
			Modes.Add(new Mapping<ModeE>(Modes, false, ModeE.ReadWrite, "ReadWrite", false));
			#endregion Mode mapping

			#region Presets
			// Backup has IsEditAllowed false and requests code/value content for Persistent and
			// Static parameters in mode All, starting from code "*".
			Presets.Add(new Preset
			{
				Label = "Backup",
				IsEditAllowed = false,
				FullCode = "*",
				Recursive = true,
				UserPassword = "*",
				Content = ContentE.ParamCodeValue,
				Persistencies = new List<PersistencyE> { PersistencyE.Persistent, PersistencyE.Static },
				Mode = ModeE.All,
			});

			// Manual allows editing, starts from the code TCPSOCKET1, includes descriptions, and
			// uses persistency All.
			Presets.Add(new Preset
			{
				Label = "Manual",
				IsEditAllowed = true,
				FullCode = "TCPSOCKET1",
				Recursive = true,
				UserPassword = "*",
				Content = ContentE.ParamCodeDescriptionValue,
				Persistencies = new List<PersistencyE> { PersistencyE.All },
				Mode = ModeE.All,
			});

			// Selecting the first preset fills all bindable fields and mapping selections. With
			// Backup, UpdateControls marks Code-Value, Persistent, Static and the All mode.
			SelectedPreset = Presets[0];
			#endregion Presets

			#region Progress info
			ShowStatus = true;
			// A visible progress object with the default prompt text and a 0 to 1 range.
			Progress = new ProgressInfo(true);
			#endregion  Progress info

			#region Commands

			SelectDirectoryCommand = new RelayCommand(ExecuteSelectDirectory, CanExecuteSelectDirectory);
			OpenDirectoryCommand = new RelayCommand(ExecuteOpenDirectory, CanExecuteOpenDirectory);
			GoCommand = new RelayCommand(ExecuteGo, CanExecuteGo);
			CancelTransferCommand = new RelayCommand(ExecuteCancelTransfer, CanExecuteCancelTransfer);

			#endregion Commands

			// Initialize from MiniTerm's settings object
			if (!string.IsNullOrEmpty(GeckoMiniTerm?.GeckoSettings?.CommonInstrumentConfigBackupDirectory))
				InstrumentConfigBackupDirectory = GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
		}

		#region Commands

		private bool CanExecuteSelectDirectory()
		{
			return true;
		}

		private void ExecuteSelectDirectory()
		{
			SelectDirectory();
		}

		/// <summary>
		/// Lets the user pick the folder, starting from the one shown. On OK the path is shown and,
		/// with a mini-terminal, stored in its settings and saved; on cancel nothing changes.
		/// </summary>
		public void SelectDirectory()
		{
			System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			folderBrowserDialog.Description = "Please select a directory for the instrument config backup data";
			folderBrowserDialog.SelectedPath = InstrumentConfigBackupDirectory;
			if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				if (GeckoMiniTerm != null)
				{
					GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory = folderBrowserDialog.SelectedPath;
					GeckoMiniTerm.GeckoSettings.Serialize();
				}
				InstrumentConfigBackupDirectory = folderBrowserDialog.SelectedPath;
			}
		}

		private bool CanExecuteOpenDirectory()
		{
			// The command can run only while the shown path is an existing directory.
			return System.IO.Directory.Exists(InstrumentConfigBackupDirectory);
		}

		private void ExecuteOpenDirectory()
		{
			global::DRASATIX.WPF.Tools.Environment.StandardDialogs.OpenExplorer(InstrumentConfigBackupDirectory);
		}

		private bool CanExecuteGo()
		{
			// GO needs a preset because GetResult writes into it.
			return SelectedPreset != null;
		}

		private void ExecuteGo()
		{
			// GetResult runs while the arguments are built, so the preset is updated from the
			// bound fields before any handler sees it.
			OnGo(new GoEventArgs()
			{
				OutputDirectory = InstrumentConfigBackupDirectory,
				Parameters = GetResult(),
			});
		}

		private bool CanExecuteCancelTransfer()
		{
			return true;
		}

		/// <summary>
		/// Interface entry point that does the same as the cancel command.
		/// </summary>
		public void CancelTransfer()
		{
			ExecuteCancelTransfer();
		}

		private void ExecuteCancelTransfer()
		{
			OnCancelTransfer(new System.EventArgs());
		}

		#endregion Commands

		/// <summary>
		/// Copies the selected preset into the bound fields and sets each mapping's flag from it.
		/// The matching Content and Mode items are selected, along with every persistency contained
		/// in the preset's list. For example, the Manual preset's list {All} ticks only the "All"
		/// persistency item and clears the other four.
		/// </summary>
		private void UpdateControls()
		{
			FullCode = SelectedPreset.FullCode;
			Recursive = SelectedPreset.Recursive;
			UserPassword = SelectedPreset.UserPassword;

			foreach (Mapping<ContentE> mapping in Contents)
			{
				if (SelectedPreset.Content == mapping.Key)
					mapping.IsSelected = true;
				else
					mapping.IsSelected = false;
			}

			foreach (Mapping<PersistencyE> mapping in Persistencies)
			{
				// Requires a non-null Persistencies list on the preset.
				if (SelectedPreset.Persistencies.Contains(mapping.Key))
					mapping.IsSelected = true;
				else
					mapping.IsSelected = false;
			}

			foreach (Mapping<ModeE> mapping in Modes)
			{
				if (SelectedPreset.Mode == mapping.Key)
					mapping.IsSelected = true;
				else
					mapping.IsSelected = false;
			}
		}

		private IControlEnable _guiControls;

		/// <summary>
		/// Disables every GUI control through the injected interface while a run is in progress.
		/// </summary>
		public void NotifyGoStarted()
		{
			_guiControls.DisableAll();
		}

		/// <summary>
		/// Re-enables the controls, writes the message with a SUCCESS or ERROR prefix into the
		/// progress text, and resets the position to 0 while keeping the bounds. For example,
		/// success with "3 files" shows "SUCCESS: 3 files".
		/// </summary>
		public void NotifyGoFinished(bool success, string message)
		{
			_guiControls.EnableAll();
			if (success)
				Progress.Text = "SUCCESS: " + message;
			else
				Progress.Text = "ERROR: " + message;
			Progress.Value = 0;
		}

		#region Results

		/// <summary>
		/// Returns the selected preset itself after writing the current UI state into it, so later
		/// reads of that preset and of Presets see the edits.
		/// </summary>
		public Preset GetResult()
		{
			SavePreset();
			return SelectedPreset;
		}

		private void SavePreset()
		{
			SelectedPreset.FullCode = FullCode;
			SelectedPreset.Recursive = Recursive;
			SelectedPreset.UserPassword = UserPassword;

			// Relies on at least one Content item being selected, which UpdateControls sets up
			// through the single-select mappings.
			SelectedPreset.Content = Contents.FirstOrDefault(c => c.IsSelected).Key;

			// The preset's own list is cleared and refilled in place, in mapping order (All,
			// Persistent, Static, Runtime, DynamicRoot).
			SelectedPreset.Persistencies.Clear();
			foreach (Mapping<PersistencyE> mapping in Persistencies)
			{
				if (mapping.IsSelected)
					SelectedPreset.Persistencies.Add(mapping.Key);
			}

			// Mode follows the same single-selection rule as Content.
			SelectedPreset.Mode = Modes.FirstOrDefault(c => c.IsSelected).Key;
		}

		#endregion Results
	}
}
