/*
 * Formats a text line from channel data and appends it to a file. Tools.SolveChannels and
 * Tools.ReplaceAlias turn Config.Format into the line, the target directory is created if needed,
 * and the line is appended. Any exception gives an Error result and routes to NextStepIdIfFailed.
 */
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;
using System.IO;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionLog(Log config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Log Config { get; set; } = config;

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
            var channels = Tools.SolveChannels(Config.MappedNames, Config.InstrumentsChannels);
            string s = Tools.ReplaceAlias(Config.Format, channels, Config.MappedNames);

            // With no FilePath, the text is still built but nothing is written, and the step
            // succeeds.
            if (!string.IsNullOrEmpty(Config.FilePath))
            {
                var dir = Path.GetDirectoryName(Config.FilePath);
                // GetDirectoryName returns an empty string for a bare file name such as "log.txt".
                // That name refers to the current directory, so no directory needs to be created.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir!);
                }

                using StreamWriter w = new StreamWriter(Config.FilePath, true);
                // The writer opens in append mode and creates the file when it is absent. The
                // using declaration flushes and closes it when the block ends, so each execution
                // adds exactly one line.
                w.WriteLine(s);
            }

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
               Config.FilePath + ";" +
               Config.Format + "; TODO Instrument-Keys";
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionReportLog(Config);
    }
}
