/*
 * Builds one action per configured step and runs them as a step graph. Starting at step 1, each
 * step's result names the next step id, and the walk ends when no action has that id. Execute
 * really runs the steps, fires a progress event before and after each one, and honours pause and
 * cancel requests from other callers through the shared State. CanExecute and CheckExecution walk
 * the same graph with the steps' pre- and post-checks and gather the outcome into the shared
 * Result. Readers are picked from the controller's readers by communication key and serial.
 */
using EldeTra.Core;
using EldeTra.instruments;
using EldeTra.MVVM.Basic;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action
{
    public class ActionSequence : ObservableClass
    {
        public delegate void ProgressEventHandler(Object sender, ProgressEventArgs e);
        public event ProgressEventHandler ProgressEvent;

        /// <summary>
        /// The step Execute is working on, so Pause, Continue and Cancel can pass through to it. It
        /// becomes null when the walk stops on a missing step id, but keeps the last step when the
        /// run ends by cancel.
        /// </summary>
        private ActionBase _currentAction;

        public Configuration.Configuration Config { get; private set; }
        public List<ActionBase> ActionList { get; set; }
        /// <summary>
        /// Shared by CanExecute and CheckExecution and never replaced. Its State therefore only
        /// worsens across calls, and each call appends its count lines again.
        /// </summary>
        public ActionResult Result { get; set; } = new ActionResult(null);
        public ObservableProperty<ActionBase.StateE> State { get; private set; } = new ObservableProperty<ActionBase.StateE>() { Content = ActionBase.StateE.Initialized };

        public class ProgressEventArgs : EventArgs
        {
            public ActionBase Action { get; set; }
        }

        private void OnProgressEvent(ProgressEventArgs e)
        {
            ProgressEvent?.Invoke(this, e);
        }

        public ActionSequence(Configuration.Configuration configuration)
        {
            Config = configuration;
            ActionList = new List<ActionBase>();
            // Actions keep the order of configuration.Actions. That order matters only when step
            // ids repeat, because a step is found as the first action with a matching StepId.
            foreach (ConfigBase actionConfig in configuration.Actions)
            {
                ActionList.Add(actionConfig.CreateInstance());
            }
        }


        /// <summary>
        /// Returns the first controller reader whose communication key and serial both match. With
        /// no match, FirstOrDefault yields a default pair whose Value is null; an exception while
        /// probing the readers also gives null.
        /// </summary>
        private MBasicInstrumentReader FindReader(InstrumentCommunications.KeyE key, string serial)
        {
            try
            {
                KeyValuePair<UniqueKey, MBasicInstrumentReader> kvr = Controller.Instance.BasicReaders.FirstOrDefault(r => r.Value.ConcreteComm.Communication.Key == key && r.Value.ConcreteComm.Serial == serial);
                return kvr.Value;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Sets the sequence state that Execute polls after each step, and forwards the pause to
        /// the step in progress.
        /// </summary>
        public void Pause()
        {
            if (_currentAction != null) _currentAction.Pause();
            State.Content = ActionBase.StateE.Paused;
        }

        public void Continue()
        {
            if (_currentAction != null) _currentAction.Continue();
            State.Content = ActionBase.StateE.Running;
        }

        public void Cancel()
        {
            if (_currentAction != null) _currentAction.Cancel();
            State.Content = ActionBase.StateE.Cancelled;
        }

        /// <summary>
        /// Runs the step graph until a step id has no action or State becomes Cancelled, and
        /// returns true in both cases. No visited-step check is made here, so a graph that loops
        /// back keeps running until it is cancelled.
        /// </summary>
        public bool Execute()
        {
            State.Content = ActionBase.StateE.Running;

            int errorCounter = 0;
            int warningCounter = 0;

            // Resets every action to Initialized so that states left over from an earlier run do
            // not show.
            foreach (ActionBase action in ActionList)
            {
                action.Initialize();
            }

            int stepId = 1; 
            while (State.Content != ActionBase.StateE.Cancelled)
            {               
                _currentAction = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
                if (_currentAction == null) break;

                InstrumentInfo info = _currentAction.Info;
                // Uses the step's configured Info, not the mapped-name lookup used by the checks.
                // Without info the step gets a null reader, and steps that need a reader report an
                // error.
                MBasicInstrumentReader reader = info != null ? FindReader(info.Key, info.Serial) : null;               

                OnProgressEvent(new ProgressEventArgs() { Action = _currentAction });
                ActionResult result = _currentAction.Execute(reader);
                OnProgressEvent(new ProgressEventArgs() { Action = _currentAction });

                errorCounter += result.Errors.Count;
                warningCounter += result.Warnings.Count;

                // On a step error, ActionBase.Execute has already replaced NextStepId with
                // NextStepIdIfFailed, so this follows the failure branch.
                stepId = result.NextStepId;

                // Blocks the calling thread in 500 ms sleeps while paused. Continue or Cancel,
                // called from another thread, ends the wait, and Cancel then also ends the outer
                // loop.
                while(State.Content == ActionBase.StateE.Paused)
                {
                    System.Threading.Thread.Sleep(500);
                }
            }

            // Running becomes Completed; a Cancelled run stays Cancelled.
            State.Content = State.Content == ActionBase.StateE.Running ? ActionBase.StateE.Completed : State.Content;
            
            return true;
        }

        /// <summary>
        /// Walks the same step graph as Execute but only calls each step's CanExecute. Results go
        /// into Result, set at construction. A NextStepId pointing back to an already checked step
        /// ends the walk.
        /// </summary>
        public ActionResult CanExecute()
        {
            // Each step is checked at most once. For example, steps 1 → 2 → 1 stop before step 1
            // is checked a second time.
            HashSet<int> visitedSteps = new HashSet<int>();
            int errorCounter = 0;
            int warningCounter = 0;

            bool exit = false;
            int stepId = 1;
            while (!exit)
            {
                ActionBase actionBase = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
                // Either a missing step id or a revisited one ends the walk.
                if (actionBase == null) break;
                if (!visitedSteps.Add(stepId)) break;

                // GetInstrumentInfo may return null; the step then gets a null reader.
                InstrumentInfo info = actionBase.GetInstrumentInfo();
                MBasicInstrumentReader reader = info != null ? FindReader(info.Key, info.Serial) : null;

                ActionResult result = actionBase.CanExecute(reader);
                // Result's setter keeps the worst state seen, so one failing step leaves Result in
                // Error.
                Result.State = result.State;
                errorCounter += result.Errors.Count;
                warningCounter += result.Warnings.Count;
                stepId = result.NextStepId;
            }

            // Only the totals are added here; the individual error texts stay in each step's own
            // result.
            if (errorCounter > 0)
            {
                Result.Errors.Add(errorCounter.ToString() + " error(s) occurred during sequence (details see above)");
            }
            if (warningCounter > 0)
            {
                Result.Warnings.Add(warningCounter.ToString() + " warning(s) occurred during sequence (details see above)");
            }

            return Result;
        }

        /// <summary>
        /// Same walk as CanExecute, using each step's CheckExecution instead and writing into the
        /// same Result object.
        /// </summary>
        public ActionResult CheckExecution()
        {
            HashSet<int> visitedSteps = new HashSet<int>();
            int errorCounter = 0;
            int warningCounter = 0;

            bool exit = false;
            int stepId = 1;
            while (!exit)
            {
                ActionBase actionBase = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
                if (actionBase == null) break;
                if (!visitedSteps.Add(stepId)) break;

                InstrumentInfo info = actionBase.GetInstrumentInfo();
                MBasicInstrumentReader reader = info != null ? FindReader(info.Key, info.Serial) : null;

                ActionResult result = actionBase.CheckExecution(reader);
                Result.State = result.State;
                errorCounter += result.Errors.Count;
                warningCounter += result.Warnings.Count;
                stepId = result.NextStepId;
            }

            if (errorCounter > 0)
            {
                Result.Errors.Add(errorCounter.ToString() + " error(s) occurred during sequence (details see above)");
            }
            if (warningCounter > 0)
            {
                Result.Warnings.Add(warningCounter.ToString() + " warning(s) occurred during sequence (details see above)");
            }

            return Result;
        }

        /// <summary>
        /// Concatenates a header with each action's summary in list order, not in step order.
        /// </summary>
        public string GetSummary()
        {
            string summary = "Action         : Action sequence" + Environment.NewLine +
                             "===============================================================" + Environment.NewLine;

            foreach (var item in ActionList)
            {
                summary += item.GetSummary();
            }

            return summary;
        }
    }
}
