using System;
using System.Linq;
using ScriptNRunLib.EditAndPlay.Configuration;
using DRASATIX.WPF.Tools.Command;
using ScriptNRunLib.EditAndPlay.Action.Command;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;

namespace ScriptNRunLib.EditAndPlay.Action;

/// <summary>
/// Base for every script step. The state goes Initialized, then Running, then Completed or
/// Erroneous. Pause, Continue and Cancel only set the state; the caller reads it to stop or wait.
/// </summary>
public abstract class ActionBase : IAction
{
    public enum StateE
    {
        Initialized,
        Running,
        Paused,
        Cancelled,
        Completed,
        Erroneous
    }

    /// <summary>
    /// Configuration of an action
    /// </summary>
    public ConfigBase Config { get; set; }

    public InstrumentInfo Info => Config.Info;

    /// <summary>
    /// Current state of an action
    /// </summary>
    public ObservableProperty<StateE> State { get; set; } = new() { Content = StateE.Initialized };

    /// <summary>
    /// Set state
    /// </summary>
    public void Initialize()
    {
        State.Content = StateE.Initialized;
    }

    /// <summary>
    /// Cancel execution
    /// </summary>
    public void Cancel()
    {
        State.Content = StateE.Cancelled;
    }

    /// <summary>
    /// Pause execution
    /// </summary>
    public void Pause()
    {
        State.Content = StateE.Paused;
    }

    /// <summary>
    /// Continue execution
    /// </summary>
    public void Continue()
    {
        State.Content = StateE.Running;
    }

    /// <summary>
    /// Return corresponding instrument
    /// </summary>
    /// <param name="mappedName">Name to find in <see cref="Config.MappedNames"/></param>
    /// <returns><see cref="InstrumentInfo"/></returns>
    public InstrumentInfo GetInstrumentInfo(string mappedName = "")
    {
        try
        {
            // With a name given, the name is looked up in Config.MappedNames; otherwise the step's
            // own Config.MappedName is used. If nothing matches, or anything else throws, the
            // result is null rather than an exception.
            return !string.IsNullOrEmpty(mappedName)
                ? Config.MappedNames.FirstOrDefault(n => n.MappedName == mappedName)!.Info
                : Config.MappedNames.FirstOrDefault(n => n.MappedName == Config.MappedName)!.Info;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Execute action using instrument reader if necessary.
    /// </summary>
    /// <param name="reader">Instrument reader</param>
    /// <returns>corresponding action result</returns>
    public ActionResult Execute(IMBasicInstrumentReader reader)
    {
        State.Content = StateE.Running;
        var r = ExecuteConcrete(reader);
        // An error result always sets Erroneous, even if a pause or cancel was requested during
        // the step.
        if (r.State == ActionResult.StateE.Error)
        {
            State.Content = StateE.Erroneous;
            return r;
        }

        // A Paused or Cancelled state set while ExecuteConcrete ran is kept. Only a step still
        // Running becomes Completed.
        State.Content = State.Content == StateE.Running ? StateE.Completed : State.Content;
        return r;
    }

    public abstract ActionResult ExecuteConcrete(IMBasicInstrumentReader reader);

    public abstract ActionResult CanExecute(IMBasicInstrumentReader reader);

    public abstract ActionResult CheckExecution(IMBasicInstrumentReader reader);

    public abstract string GetStepInfo();

    public abstract string GetSummary();

    public abstract VMActionBase CreateViewModel();
}
