using Newtonsoft.Json;
using ScriptNRunLib.EditAndPlay.Configuration;
using DRASATIX.WPF.Tools.Command;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ScriptNRunLib.EditAndPlay.Action;

/// <summary>
/// Runs the steps of a configuration by following NextStepId links from step 1, not by list order.
/// </summary>
public class ActionSequence : ObservableClass
{
    private ActionBase _currentAction;
    public List<ActionBase> ActionList { get; set; }

    /// <summary>
    /// Overall result of script sequence execution
    /// </summary>
    public ActionResult Result { get; set; } = new(null);

    /// <summary>
    /// Current state of an sequence
    /// </summary>
    public ObservableProperty<ActionBase.StateE> State { get; private set; } = new() { Content = ActionBase.StateE.Initialized };

    /// <summary>
    /// ProgressEvent
    /// </summary>
    public event ProgressEventHandler ProgressEvent;

    /// <summary>
    /// Raises the ProgressEvent
    /// </summary>
    /// <param name="e"><see cref="ProgressEventArgs"/></param>
    private void OnProgressEvent(ProgressEventArgs e)
    {
        ProgressEvent?.Invoke(this, e);
    }

    /// <summary>
    /// Configuration holding all actions
    /// </summary>
    public Configuration.Configuration Config { get; private set; }

    public ActionSequence(Configuration.Configuration configuration)
    {
        Config = configuration;
        // One action is created per configured action, in configuration order. StepId alone
        // decides the run order.
        ActionList = [];
        foreach (var c in configuration.Actions)
        {
            ActionList.Add(c.CreateInstance());
        }
    }

    /// <summary>
    /// Find instrument reader
    /// </summary>
    /// <param name="key">Instrument key</param>
    /// <param name="serial">Instrument serial no</param>
    /// <returns>Instrument reader if found, else null</returns>
    private IMBasicInstrumentReader FindReader(string key, string serial)
    {
        try
        {
            throw new Exception("IMBasicInstrumentReader FindReader(string key, string serial): To implement!");
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Pause execution
    /// </summary>
    public void Pause()
    {
        // Pause, Continue and Cancel forward to the running step and set the sequence state. The
        // Execute loop checks that state between steps.
        if (_currentAction != null)
        {
            _currentAction.Pause();
        }
        State.Content = ActionBase.StateE.Paused;
    }

    /// <summary>
    /// Continue execution
    /// </summary>
    public void Continue()
    {
        if (_currentAction != null)
        {
            _currentAction.Continue();
        }
        State.Content = ActionBase.StateE.Running;
    }

    /// <summary>
    /// Cancel execution
    /// </summary>
    public void Cancel()
    {
        if (_currentAction != null)
        {
            _currentAction.Cancel();
        }
        State.Content = ActionBase.StateE.Cancelled;
    }

    /// <summary>
    /// Execute action sequence using instrument reader
    /// </summary>
    /// <returns>true if execution OK, else false</returns>
    public bool Execute()
    {
        State.Content = ActionBase.StateE.Running;

        int errors = 0;
        int warnings = 0;

        // Resets every step first, so loop steps reload their configured counts before each run.
        foreach (var a in ActionList)
        {
            a.Initialize();
        }

        int stepId = 1;

        // Cancel is only seen between steps, so a running step always finishes first.
        while (State.Content != ActionBase.StateE.Cancelled)
        {
            // A NextStepId that matches no step ends the sequence, for example a last step
            // pointing to 0. If two steps share an id, the first in the list wins.
            _currentAction = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
            if (_currentAction == null)
            {
                break;
            }

            var info = _currentAction.Info;
            // Steps without instrument info get a null reader. Steps that need a reader report an
            // error from their own CanExecute.
            var reader = info != null ? FindReader(info.Key, info.Serial) : null;

            // Progress is raised before and after each step, so listeners see the Running state
            // and then the final one.
            OnProgressEvent(new ProgressEventArgs { Action = _currentAction });
            var result = _currentAction.Execute(reader);
            OnProgressEvent(new ProgressEventArgs { Action = _currentAction });

            errors += result.Errors.Count;
            warnings += result.Warnings.Count;

            // Branching happens here: each step's result picks the next step.
            stepId = result.NextStepId;

            // A pause holds between steps, checking every 500 ms until Continue or Cancel changes
            // the state.
            while (State.Content == ActionBase.StateE.Paused)
            {
                Thread.Sleep(500);
            }
        }

        // Cancelled or Paused is kept; only a sequence still Running is marked Completed.
        State.Content = State.Content == ActionBase.StateE.Running ? ActionBase.StateE.Completed : State.Content;

        return errors == 0;
    }

    /// <summary>
    /// CanExecute action
    /// </summary>
    /// <returns><see cref="ActionResult"/></returns>
    public ActionResult CanExecute()
    {
        int errors = 0;
        int warnings = 0;

        var visited = new HashSet<int>();
        bool last = false;
        int stepId = 1;

        while (!last)
        {
            var action = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
            // A step reached again ends the walk, so a loop back to an earlier step does not hang.
            if (action == null || !visited.Add(stepId))
            {
                break;
            }

            var info = action.GetInstrumentInfo();
            var reader = info != null ? FindReader(info.Key, info.Serial) : null;
            var r = action.CanExecute(reader);

            // Result.State only gets worse, so it ends up holding the worst visited step's state.
            Result.State = r.State;
            errors += r.Errors.Count;
            warnings += r.Warnings.Count;

            stepId = r.NextStepId;
        }

        // One total line is added after the per-step messages, for example "2 error(s) occurred
        // during sequence (details see above)".
        if (errors > 0)
        {
            Result.Errors.Add(errors + " error(s) occurred during sequence (details see above)");
        }

        if (warnings > 0)
        {
            Result.Warnings.Add(warnings + " warning(s) occurred during sequence (details see above)");
        }

        return Result;
    }

    /// <summary>
    /// CheckExecution action
    /// </summary>
    /// <returns><see cref="ActionResult"/></returns>
    public ActionResult CheckExecution()
    {
        int errors = 0;
        int warnings = 0;

        var visited = new HashSet<int>();
        bool last = false;
        int stepId = 1;

        while (!last)
        {
            var action = ActionList.FirstOrDefault(a => a.Config.StepId == stepId);
            // A step reached again ends the walk, so a loop back to an earlier step does not hang.
            if (action == null || !visited.Add(stepId))
            {
                break;
            }

            var info = action.GetInstrumentInfo();
            var reader = info != null ? FindReader(info.Key, info.Serial) : null;
            var r = action.CheckExecution(reader);

            // As in CanExecute, the worst step's state is kept.
            Result.State = r.State;
            errors += r.Errors.Count;
            warnings += r.Warnings.Count;

            stepId = r.NextStepId;
        }

        if (errors > 0)
        {
            Result.Errors.Add(errors + " error(s) occurred during sequence (details see above)");
        }

        if (warnings > 0)
        {
            Result.Warnings.Add(warnings + " warning(s) occurred during sequence (details see above)");
        }

        return Result;
    }

    /// <summary>
    /// Return summary of action sequence
    /// </summary>
    /// <returns></returns>
    public string GetSummary()
    {
        // A header followed by each step's summary, in list order.
        var summary = $"Action         : Action sequence{Environment.NewLine}===============================================================" + Environment.NewLine;
        foreach (var a in ActionList)
        {
            summary += a.GetSummary();
        }
        return summary;
    }

    #region ProgressEvent handler class

    /// <summary>
    /// Declaration of delegate for ProgressEvents
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Event arguments carrying the action in progress
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Action in progress
        /// </summary>
        public ActionBase Action { get; set; }
    }

    #endregion
}
