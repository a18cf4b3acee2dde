/*
 * Runs a wait step of a script by summing the configured hours, minutes, seconds and milliseconds
 * into one TimeSpan. Whole seconds are slept one at a time, so a cancel is seen within about a
 * second and a pause halts the countdown; the remainder is then slept in one piece. CanExecute and
 * CheckExecution both return Success unconditionally, so ExecuteConcrete routes to NextStepId
 * unless an exception routes it to NextStepIdIfFailed. CreateViewModel hands the same Config
 * object to its editor view model.
 */
using System;
using System.Threading;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class ActionWait : ActionBase
  {
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    public Configuration.Configuration.Wait Config { get; set; }

    public ActionResult Result { get; set; }

    public ActionWait(Configuration.Configuration.Wait config)
      : base()
    {
      Config = config;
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
        // Example: 0 h, 1 min, 2 s and 500 ms give 62.5 s, so the loop below runs 62 one-second
        // sleeps and the final sleep takes 0.5 s.
        TimeSpan t = new TimeSpan(0, Config.WaitInHour, Config.WaitInMin, Config.WaitInSec, Config.WaitInMSec);

        // In this case we sleep 1 sec to not block

        if (t.TotalSeconds >= 1)
        {
          while (t.TotalSeconds >= 1 && State.Content != ActionBase.StateE.Cancelled)
          {
            System.Threading.Thread.Sleep(1000);
            // While paused the thread still sleeps but the countdown is not reduced, so the wait
            // stretches by the length of the pause.
            if (State.Content != ActionBase.StateE.Paused)
            {
              t = t.Subtract(new TimeSpan(0, 0, 1));
            }
          }

        }

        // Sleeps off the sub-second remainder, or the whole wait when it is under 1 s. After a
        // cancel the remainder is not slept.
        if (State.Content != ActionBase.StateE.Cancelled)
        {
          System.Threading.Thread.Sleep(t);
        }


        Result = CheckExecution(reader);
        // Result was just replaced by CheckExecution, so the next step id must be set after that
        // call.
        Result.NextStepId = Config.NextStepId;
      }
      catch (Exception ex)
      {
        // Any exception, such as one from Thread.Sleep on an out-of-range TimeSpan, marks the step
        // as failed. Result here is the one left by CanExecute or CheckExecution.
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
      string ret;
      // Builds a semicolon-separated line of StepId, MappedName, NextStepId and
      // NextStepIdIfFailed, then the wait fields from milliseconds up to hours, which is the
      // reverse of the order the TimeSpan constructor takes.
      ret = Config.StepId + ";";
      ret += Config.MappedName + ";";
      ret += Config.NextStepId + ";";
      ret += Config.NextStepIdIfFailed + ";";
      ret += Config.WaitInMSec + ";";
      ret += Config.WaitInSec + ";";
      ret += Config.WaitInMin + ";";
      ret += Config.WaitInHour;

      return ret;
    }

    public override string GetSummary()
    {
      return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
      return new VMActionWorkflowWait(this.Config);
    }

  }

}
