/*
 * Deletes the file named by Config.FilePath as one script step. It moves to NextStepId on success,
 * and to NextStepIdIfFailed with an Error result when the delete throws.
 */
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;
using System.IO;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionFileDelete(Delete config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Delete Config { get; set; } = config;

    public ActionResult Result { get; set; }

    public override ActionResult ExecuteConcrete(IMBasicInstrumentReader reader)
    {
        Result = CanExecute(reader);
        if (Result.State == ActionResult.StateE.Error)
        {
            return Result;
        }

        try
        {
            // File.Delete does not throw when the file is absent, so a missing file still counts
            // as success. A null or empty path, a missing directory or a locked file throws and
            // ends in the catch.
            File.Delete(Config.FilePath);

            Result = CheckExecution(reader);
            Result.NextStepId = Config.NextStepId;
        }
        catch (Exception e)
        {
            Result.State = ActionResult.StateE.Error;
            Result.NextStepId = Config.NextStepIdIfFailed;
        }

        return Result;
    }

    /// <summary>
    /// No precondition is checked here, so the sequence's CanExecute walk always reports this step
    /// as passing.
    /// </summary>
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
               Config.FilePath;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionFileDelete(Config);
    }
}
