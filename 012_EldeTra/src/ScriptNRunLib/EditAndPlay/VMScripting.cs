/*
 * A view model that loads an action sequence from an XML configuration, edits it, saves it back,
 * and runs it. The commands' CanExecute checks use the sequence state (Running, Paused) and
 * whether a run has ever been started. Start runs the sequence on a BackgroundWorker. The
 * sequence's progress events are passed through ReportProgress, so CurrentStep is updated on the
 * thread that started the worker. Choosing a list item builds a fresh action view model in
 * SelectedAction.
 */
using System;
using System.Linq;
using DRASATIX.WPF.Tools.Command;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using ScriptNRunLib.EditAndPlay.Action;
using DRASATIX.WPF.Tools.File;
using ScriptNRunLib.EditAndPlay.Action.Command;

namespace ScriptNRunLib.EditAndPlay
{
	public class VMScripting
	{
		/// <summary>
		/// This is a relative path, so File.Exists in the constructor resolves it against the
		/// process's current working directory.
		/// </summary>
		public ObservableProperty<string> ConfigPath { get; set; } = new ObservableProperty<string>()
		{
			Content = ".\\settings\\script\\scripting.xml"
		};
		public ObservableProperty<string> CurrentStep { get; set; } = new ObservableProperty<string>();
		public ObservableProperty<ActionSequence> Sequence { get; set; } = new ObservableProperty<ActionSequence>();
		public ObservableProperty<ActionBase> SelectedListItem { get; set; } = new ObservableProperty<ActionBase>();
		public ObservableProperty<VMActionBase> SelectedAction { get; set; } = new ObservableProperty<VMActionBase>();

		public RelayCommand CommandSelectConfig { get; set; }
		public RelayCommand CommandSaveAsConfig { get; set; }
		public RelayCommand CommandSaveConfig { get; set; }
		public RelayCommand CommandStart { get; set; }
		public RelayCommand CommandPause { get; set; }
		public RelayCommand CommandStop { get; set; }
		public RelayCommand CommandNext { get; set; } // For test only
		/// <summary>
		/// Stays null until the first run starts. Afterwards it is kept, so the CanExecute checks
		/// then depend only on the sequence state.
		/// </summary>
		private BackgroundWorker _worker;

		public VMScripting()
		{
			// Commands
			CommandSelectConfig = new RelayCommand(OnCommandSelectConfig, CanExecuteSelectConfig);
			CommandSaveAsConfig = new RelayCommand(OnCommandSaveAsConfig, CanExecuteSaveConfig);
			CommandSaveConfig = new RelayCommand(OnCommandSaveConfig, CanExecuteSaveConfig);
			CommandStart = new RelayCommand(OnCommandStart, CanExecuteStart);
			CommandPause = new RelayCommand(OnCommandPause, CanExecutePause);
			CommandStop = new RelayCommand(OnCommandStop, CanExecuteStop);
			CommandNext = new RelayCommand(OnCommandNext);

			// Event
			SelectedListItem.PropertyChanged += SelectedListItem_PropertyChanged;

			// Load default config
			if (File.Exists(ConfigPath.Content))
			{
				// The default configuration is loaded only if the file exists. Otherwise Sequence
				// stays null until a file is opened.
				LoadConfig();
			}
		}

        private void OnCommandNext()
        {
			if (Sequence.Content == null || Sequence.Content.ActionList.Count == 0)
			{
				return;
			}
			// The first action's configuration is cast with "as", so a configuration that is not a
			// Delete reaches the view model as null. The dialog is modal.
			VMActionFileDelete action = new VMActionFileDelete(Sequence.Content.ActionList.First().Config as Configuration.Configuration.Delete);
			VAction vAction = new VAction(action);
			SelectedAction.Content = action;
			vAction.ShowDialog();
			ActionSequence a = Sequence.Content;
			// Setting null and then the same instance gives two changes, so listeners on Sequence
			// see an update after the dialog's edits.
			Sequence.Content = null;
			Sequence.Content = a;
        }

        /// <summary>
        /// This constructor wraps an existing sequence and does not load any file. It creates only
        /// five commands, so CommandSaveAsConfig and CommandNext stay null here.
        /// </summary>
        public VMScripting(ActionSequence actionSequence)
		{
			// Commands
			CommandSelectConfig = new RelayCommand(OnCommandSelectConfig, CanExecuteSelectConfig);
			CommandSaveConfig = new RelayCommand(OnCommandSaveConfig, CanExecuteSaveConfig);
			CommandStart = new RelayCommand(OnCommandStart, CanExecuteStart);
			CommandPause = new RelayCommand(OnCommandPause, CanExecutePause);
			CommandStop = new RelayCommand(OnCommandStop, CanExecuteStop);

			Sequence.Content = actionSequence;
			// Event
			SelectedListItem.PropertyChanged += SelectedListItem_PropertyChanged;
		}

		/// <summary>
		/// Every selection change builds a new view model from the selected action. Clearing the
		/// selection also clears SelectedAction.
		/// </summary>
		private void SelectedListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if(SelectedListItem == null || SelectedListItem.Content == null)
			{
				SelectedAction.Content = null;
				return;
			}
			VMActionBase action = SelectedListItem.Content.CreateViewModel();
			SelectedAction.Content = action;
		}

		private bool CanExecuteSelectConfig()
		{
			// Opening a file is allowed before any run, or once the sequence is neither running
			// nor paused.
			return _worker == null || (Sequence.Content.State.Content != ActionBase.StateE.Running && Sequence.Content.State.Content != ActionBase.StateE.Paused);
		}

		private void OnCommandSelectConfig()
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\settings\\Script";
			if (!Directory.Exists(dlg.InitialDirectory))
			{
				// The folder is created so the dialog opens in it even on first use.
				Directory.CreateDirectory(dlg.InitialDirectory);
			}
			// Set filter for file extension and default file extension
			dlg.Filter = "Script file|*.xml|All files (*.*)|*.*";
			// Display OpenFileDialog by calling ShowDialog method
			dlg.Title = "Open a Script file";
			dlg.Multiselect = false;
			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				LoadConfig(dlg.FileName);
			}
		}

		private bool CanExecuteSaveConfig()
		{
			return _worker == null || (Sequence.Content.State.Content != ActionBase.StateE.Running && Sequence.Content.State.Content != ActionBase.StateE.Paused);
		}

		private void OnCommandSaveConfig()
		{
			// Writes to the current ConfigPath, which the constructor, LoadConfig or Save As may
			// have set.
			SaveConfig();
		}

		private void OnCommandSaveAsConfig()
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.InitialDirectory = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + "\\settings\\Script";
			if (!Directory.Exists(dlg.InitialDirectory))
			{
				Directory.CreateDirectory(dlg.InitialDirectory);
			}
			// Set filter for file extension and default file extension
			dlg.Filter = "Script file|*.xml|All files (*.*)|*.*";
			dlg.Title = "Open a Script file";
			bool? result = dlg.ShowDialog();
			if (result == true)
			{
				// The chosen file becomes ConfigPath, so a later plain Save writes to it.
				SaveConfig(dlg.FileName);
			}
		}

		/// <summary>
		/// A null or empty path reloads from the current ConfigPath. If deserialisation returns
		/// null, the current sequence and ConfigPath are left unchanged.
		/// </summary>
		private void LoadConfig(string configPath = null)
		{
			string path = string.IsNullOrEmpty(configPath) ? ConfigPath.Content : configPath;
			Configuration.Configuration config = FileSerializerBase.Deserialize<Configuration.Configuration>(path, null, false);
			if (config == null)
			{
				return;
			}
			ConfigPath.Content = path;
			// The configuration is prepared by these two calls before the ActionSequence is built
			// from it.
			config.OrderStepIds();
			config.UpdateActions();
			ActionSequence seq = new ActionSequence(config);
			Sequence.Content = seq;

			// With an empty action list, SelectedAction keeps whatever it held before the load.
			if (Sequence.Content.ActionList.Count > 0)
			{
				SelectedAction.Content = Sequence.Content.ActionList.First().CreateViewModel();
			}
		}

		private void SaveConfig(string configPath = null)
		{
			if (Sequence.Content == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(configPath))
			{
				ConfigPath.Content = configPath;
			}
			// Saves the configuration object the sequence was built from, so edits made through
			// the action view models are saved only if they change that object.
			FileSerializerBase.Serialize(Sequence.Content.Config, ConfigPath.Content);
		}

		private bool CanExecuteStart()
		{
			// Start stays enabled while paused, because OnCommandStart then resumes the run
			// instead of starting a new one.
			return Sequence.Content != null && (_worker == null || Sequence.Content.State.Content != ActionBase.StateE.Running);
		}

		private void OnCommandStart()
		{
			// Resuming reuses the running worker. Any other state creates a new worker, which
			// replaces the _worker reference.
			if (Sequence.Content.State.Content == ActionBase.StateE.Paused)
			{
				Sequence.Content.Continue();
			}
			else
			{
				_worker = new BackgroundWorker();
				_worker.WorkerReportsProgress = true;
				_worker.DoWork += _worker_DoWork;
				_worker.ProgressChanged += _worker_ProgressChanged;
				_worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
				_worker.RunWorkerAsync();
			}
		}
		private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Runs on the thread that started the worker, with a timestamp such as "Last run:
			// 2000-01-31 13:05:09".
			CurrentStep.Content = "Last run: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
		}

		private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			ActionBase action = e.UserState as ActionBase;
			// Builds a status line of the form "step | next | next-if-failed | state - action
			// (Parameters: description)". Only the action passed as user state is read here; the
			// percentage is ignored.
			CurrentStep.Content = action.Config.StepId + " | " + action.Config.NextStepId + " | " + action.Config.NextStepIdIfFailed + " | " + action.State + " - " + action.Config.Action + " (Parameters: " + action.Config.Description + ")";
		}

		private void _worker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// Removing the handler first keeps repeated runs on the same sequence from
				// attaching it twice.
				Sequence.Content.ProgressEvent -= Content_ProgressEvent;
			}
			catch (Exception)
			{
			}

			Sequence.Content.ProgressEvent += Content_ProgressEvent;
			// Blocks the worker thread until the sequence finishes, then RunWorkerCompleted fires.
			Sequence.Content.Execute();
		}

		private void Content_ProgressEvent(object sender, ActionSequence.ProgressEventArgs e)
		{
			// Raised on the worker thread. ReportProgress passes the action on to
			// _worker_ProgressChanged.
			int progress = e.Action.State.Content == ActionBase.StateE.Cancelled || e.Action.State.Content == ActionBase.StateE.Cancelled ? 100 : 1;
			_worker.ReportProgress(progress, e.Action);
		}

		private bool CanExecutePause()
		{
			return Sequence.Content != null && Sequence.Content.State.Content == ActionBase.StateE.Running;
		}

		private void OnCommandPause()
		{
			Sequence.Content.Pause();
		}

		private bool CanExecuteStop()
		{
			// A paused sequence can be cancelled as well as a running one.
			return Sequence.Content != null && (Sequence.Content.State.Content == ActionBase.StateE.Running || Sequence.Content.State.Content == ActionBase.StateE.Paused);
		}

		private void OnCommandStop()
		{
			Sequence.Content.Cancel();
		}
	}
}
