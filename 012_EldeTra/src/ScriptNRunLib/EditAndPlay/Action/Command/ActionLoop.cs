/*
 * Counts passes through a loop step and chooses between repeating and leaving. The counter is
 * reset from Config.NumOfLoops when the state returns to Initialized, and each execution
 * decrements it. While it stays at or above zero, the run goes to NextStepId. Otherwise it goes to
 * NextStepIdIfEndOfLoops, and the counter is reset for the next time the loop is entered.
 */
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;
using System.ComponentModel;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionLoop : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Loop Config { get; set; }

    public ActionResult Result { get; set; }

    /// <summary>
    /// Starts at 1 until the first reset from the configuration.
    /// </summary>
    private int _numOfLoops = 1;

    public ActionLoop(Loop config)
    {
        Config = config;
        // This subscription ties the counter to ActionBase.Initialize, which
        // ActionSequence.Execute calls on every action before a run.
        State.PropertyChanged += State_PropertyChanged;
    }

    private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (State.Content == StateE.Initialized)
        {
            _numOfLoops = Config.NumOfLoops;
        }
    }

    public override ActionResult ExecuteConcrete(IMBasicInstrumentReader reader)
    {
        Result = CanExecute(reader);
        if (Result.State == ActionResult.StateE.Error)
        {
            return Result;
        }

        try
        {
            Result = CheckExecution(reader);

            _numOfLoops--;

            // Example with NumOfLoops 3: the first three executions leave 2, 1 and 0, and each
            // goes to NextStepId. The fourth leaves -1, exits and resets the counter to 3. With
            // NumOfLoops 0, the step exits on the first pass.
            if (_numOfLoops >= 0)
            {
                Result.NextStepId = Config.NextStepId;
            }
            else
            {
                Result.NextStepId = Config.NextStepIdIfEndOfLoops;
                _numOfLoops = Config.NumOfLoops;
            }
        }
        catch (Exception e)
        {
            Result.State = ActionResult.StateE.Error;
            Result.NextStepId = Config.NextStepIdIfFailed;
        }

        return Result;
    }

    public override ActionResult CanExecute(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);
        return Result;
    }

    public override ActionResult CheckExecution(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);
        return Result;
    }

    public override string GetStepInfo()
    {
        return Config.StepId + ";" +
               Config.MappedName + ";" +
               Config.NextStepId + ";" +
               Config.NextStepIdIfFailed + ";" +
               Config.NextStepIdIfEndOfLoops + ";" +
               Config.NumOfLoops;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionWorkflowLoop(Config);
    }
}
