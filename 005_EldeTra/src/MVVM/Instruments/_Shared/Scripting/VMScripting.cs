/*
 * Backs a WPF scripting panel. A Configuration is read from XML into an ActionSequence, the
 * selected list item gets an editor view model, and commands save, start, pause, resume and stop
 * the sequence. Start runs ActionSequence.Execute on a BackgroundWorker, and the sequence's
 * progress events go through ReportProgress, so CurrentStep is written by the ProgressChanged
 * handler rather than by the executing thread. CanExecute predicates read the sequence State:
 * loading and saving are blocked while a run is running or paused, and starting only while
 * running. ConfigPath is shared state: a successful load sets it, and a plain save writes back to
 * it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.File;
using Microsoft.Win32;
using System.IO;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;

namespace EldeTra.MVVM.Instruments._Shared.Scripting
{
    public class VMScripting 
    {
        public RelayCommand CommandSelectConfig { get; set; }
        public RelayCommand CommandSaveAsConfig { get; set; }
        public RelayCommand CommandSaveConfig { get; set; }
        public RelayCommand CommandStart { get; set; }
        public RelayCommand CommandPause { get; set; }
        public RelayCommand CommandStop { get; set; }
        public RelayCommand CommandNext { get; set; }
        /// <summary>
        /// Relative path, resolved against the process working directory rather than the
        /// application directory used by the file dialogs.
        /// </summary>
        public ObservableProperty<string> ConfigPath { get; set; } = new ObservableProperty<string>() { Content = @".\settings\script\scripting.xml" };
        /// <summary>
        /// Current step to be run or pause
        /// </summary>
        public ObservableProperty<string> CurrentStep { get; set; } = new ObservableProperty<string>();
        /// <summary>
        /// ActionSequence
        /// </summary>
        public ObservableProperty<Action.ActionSequence> Sequence { get; set; } = new ObservableProperty<Action.ActionSequence>();
        /// <summary>
        /// Selected action in list of actions
        /// </summary>
        public ObservableProperty<Action.ActionBase> SelectedListItem { get; set; } = new ObservableProperty<Action.ActionBase>();
        /// <summary>
        /// View model of the selected action
        /// </summary>
        public ObservableProperty<Action.Command.VMActionBase> SelectedAction { get; set; } = new ObservableProperty<Action.Command.VMActionBase>();

        /// <summary>
        /// Created on each fresh Start and never cleared. Once a run has begun, the CanExecute
        /// checks depend only on the sequence state.
        /// </summary>
        private BackgroundWorker _worker;
      

        public VMScripting()
        {
            CommandSelectConfig = new RelayCommand(OnCommandSelectConfig, CanExecuteSelectConfig);
            CommandSaveAsConfig = new RelayCommand(OnCommandSaveAsConfig, CanExecuteSaveConfig);
            CommandSaveConfig = new RelayCommand(OnCommandSaveConfig, CanExecuteSaveConfig);
            CommandStart = new RelayCommand(OnCommandStart, CanExecuteStart);
            CommandPause = new RelayCommand(OnCommandPause, CanExecutePause);
            CommandStop = new RelayCommand(OnCommandStop, CanExecuteStop);
            CommandNext = new RelayCommand(OnCommandNext);

            SelectedListItem.PropertyChanged += SelectedListItem_PropertyChanged;


            // The default script is loaded only if the file exists; otherwise Sequence stays null
            // until a file is chosen.
            if (File.Exists(ConfigPath.Content))
            {
                LoadConfig();
            }

        }

        private void OnCommandNext()
        {
            // Opens the editor for the first action as a Delete configuration. Does nothing unless
            // the sequence is loaded and holds at least one action.
            if (Sequence.Content == null || Sequence.Content.ActionList.Count == 0)
            {
                return;
            }
            Action.Command.VMActionFileDelete deleteCommand = new Action.Command.VMActionFileDelete(Sequence.Content.ActionList.First().Config as Configuration.Configuration.Delete);
            Action.Command.VAction view = new Action.Command.VAction(deleteCommand);
            SelectedAction.Content = deleteCommand;
            view.ShowDialog();
            // Assigning null and then the same instance changes Content twice. Anything observing
            // Sequence therefore receives the sequence again after the dialog may have edited its
            // first action.
            var tmp = Sequence.Content;
            Sequence.Content = null;
            Sequence.Content = tmp;
        }

        /// <summary>
        /// Uses a sequence built elsewhere instead of reading ConfigPath from disk.
        /// </summary>
        public VMScripting(Action.ActionSequence actionSequence)
        {
            CommandSelectConfig = new RelayCommand(OnCommandSelectConfig, CanExecuteSelectConfig);
            CommandSaveConfig = new RelayCommand(OnCommandSaveConfig, CanExecuteSaveConfig);
            CommandStart = new RelayCommand(OnCommandStart, CanExecuteStart);
            CommandPause = new RelayCommand(OnCommandPause, CanExecutePause);
            CommandStop = new RelayCommand(OnCommandStop, CanExecuteStop);
            Sequence.Content = actionSequence;
            SelectedListItem.PropertyChanged += SelectedListItem_PropertyChanged;
        }

        private void SelectedListItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Clearing the selection clears the editor. Any other selection builds a new view
            // model from the chosen action.
            if (SelectedListItem == null || SelectedListItem.Content == null)
            {
                SelectedAction.Content = null;
                return;
            }

            SelectedAction.Content = ((Action.ActionBase)SelectedListItem.Content).CreateViewModel();
        }

        private bool CanExecuteSelectConfig()
        {
            // True before any run has started. After that, true only while the sequence is neither
            // running nor paused.
            return _worker == null || (Sequence.Content.State.Content != Action.ActionBase.StateE.Running && (Sequence.Content.State.Content != Action.ActionBase.StateE.Paused));
        }

        private void OnCommandSelectConfig()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = global::DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Script";
            // The folder is created if missing, so the dialog can open in it.
            if (!Directory.Exists(ofd.InitialDirectory))
            {
                Directory.CreateDirectory(ofd.InitialDirectory);
            }
            ofd.Filter = "Script file|*.xml|All files (*.*)|*.*";
            ofd.Title = "Open a Script file";

            ofd.Multiselect = false;

            if (ofd.ShowDialog() == true)
            {
                LoadConfig(ofd.FileName);
            }
        }

        private bool CanExecuteSaveConfig()
        {
            // Same rule as CanExecuteSelectConfig, shared by Save and Save As.
            return _worker == null || (Sequence.Content.State.Content != Action.ActionBase.StateE.Running && (Sequence.Content.State.Content != Action.ActionBase.StateE.Paused));
        }

        private void OnCommandSaveConfig()
        {
            SaveConfig();
        }

        private void OnCommandSaveAsConfig()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = global::DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Script";
            if (!Directory.Exists(sfd.InitialDirectory))
            {
                Directory.CreateDirectory(sfd.InitialDirectory);
            }
           
            sfd.Filter = "Script file|*.xml|All files (*.*)|*.*";
            sfd.Title = "Open a Script file";
            if (sfd.ShowDialog() == true)
            {
                SaveConfig(sfd.FileName);
            }
        }


        private void LoadConfig(string configPath = null)
        {
            // A null or empty argument falls back to ConfigPath, which is how the default
            // constructor loads the stored path.
            string path = string.IsNullOrEmpty(configPath) ? ConfigPath.Content : configPath;

            // A null result from deserialization leaves the current sequence and ConfigPath
            // untouched.
            Scripting.Configuration.Configuration configuration = FileSerializerBase.Deserialize<Scripting.Configuration.Configuration>(path);
            if (configuration == null)
            {
                return;
            }
            // ConfigPath changes only after a successful read, so a later plain Save writes back
            // to the file just loaded.
            ConfigPath.Content = path;
            // Step ids are ordered and actions updated before the configuration is handed to the
            // ActionSequence constructor.
            configuration.OrderStepIds();

            configuration.UpdateActions();
            Action.ActionSequence sequence = new Action.ActionSequence(configuration);

            Sequence.Content = sequence;
            // The first action's editor is shown after loading. With an empty list, SelectedAction
            // keeps its previous value.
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
            // A Save As path becomes the new ConfigPath before writing, so later plain Save calls
            // go to the same file.
            if (!string.IsNullOrEmpty(configPath))
            {
                ConfigPath.Content = configPath;
            }
            // Writes the configuration object held by the sequence.
            FileSerializerBase.Serialize(Sequence.Content.Config, ConfigPath.Content);
        }

        #region Workflow commands

        private bool CanExecuteStart()
        {
            // Start stays enabled while paused, because OnCommandStart then resumes the run
            // instead of starting over.
            return _worker == null || Sequence.Content.State.Content != Action.ActionBase.StateE.Running;
        }

        private void OnCommandStart()
        {
            if (Sequence.Content == null)
            {
                return;
            }
            // When paused, Continue resumes the existing run and no new worker is created.
            if(Sequence.Content.State.Content == Action.ActionBase.StateE.Paused)
            {
                Sequence.Content.Continue();
                return;
            }

            _worker = new BackgroundWorker();
            // ReportProgress throws InvalidOperationException unless WorkerReportsProgress is set.
            _worker.WorkerReportsProgress = true;
            _worker.DoWork += _worker_DoWork;
            _worker.ProgressChanged += _worker_ProgressChanged;
            _worker.RunWorkerCompleted += _worker_RunWorkerCompleted;
  
            _worker.RunWorkerAsync();
        }

        private void _worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Replaces the last step text with the finish time. BackgroundWorker raises this event
            // both when Execute returns and when it throws.
            CurrentStep.Content = "Last run: " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void _worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the action passed in by Content_ProgressEvent.
            Action.ActionBase action = e.UserState as Action.ActionBase;

            // Layout example: "3 | 4 | 9 | state - action (Parameters: description)", meaning step
            // id, next step id, and next step id on failure.
            CurrentStep.Content = action.Config.StepId.ToString() + " | "
                + action.Config.NextStepId.ToString() + " | "
                + action.Config.NextStepIdIfFailed.ToString() + " | "
                + action.State?.ToString() + " - " + action.Config.Action + " (Parameters: " + action.Config.Description + ")";

        }

        private void _worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Detaching before attaching keeps exactly one handler when the same sequence is
                // started again.
                Sequence.Content.ProgressEvent -= Content_ProgressEvent;
            } catch (Exception){
            }
            Sequence.Content.ProgressEvent += Content_ProgressEvent;
            // Execute blocks the worker thread until the sequence ends. Pause and Stop act on the
            // sequence from the UI in the meantime.
            Sequence.Content.Execute();

        }

        private void Content_ProgressEvent(object sender, Action.ActionSequence.ProgressEventArgs e)
        {

            // Cancelled reports 100 and any other state reports 1. ProgressChanged ignores the
            // percentage and reads only the action.
            var progressState = (e.Action.State.Content == Action.ActionBase.StateE.Cancelled || e.Action.State.Content == Action.ActionBase.StateE.Cancelled) ? 100 : 1;//smallest possible progress
           // Called on the worker thread; ReportProgress raises ProgressChanged on the thread that
           // created the worker when that thread has a synchronization context, such as the UI
           // thread.
           _worker.ReportProgress(progressState, e.Action);
        }

        private bool CanExecutePause()
        {
            // Pause is allowed only while running. CanExecuteStop also accepts Paused, so a paused
            // run can still be cancelled.
            return (Sequence.Content != null && Sequence.Content.State.Content == Action.ActionBase.StateE.Running);
        }

        private void OnCommandPause()
        {
            Sequence.Content.Pause();
        }

        private bool CanExecuteStop()
        {
            return (Sequence.Content != null && (Sequence.Content.State.Content == Action.ActionBase.StateE.Running || Sequence.Content.State.Content == Action.ActionBase.StateE.Paused));
        }


        private void OnCommandStop()
        {
            Sequence.Content.Cancel();
        }
        #endregion
    }
}
