/*
 * Writes Config.Value to an instrument channel through SetPt. After CanExecute confirms a reader
 * and a serial port, ExecuteConcrete holds the port lock around the write, passing the channel key
 * stripped by Tools.RemoveFrames. Success goes to NextStepId. An exception, including one raised
 * inside SetPt, goes to NextStepIdIfFailed and marks the result Error.
 */
using DRASATIX.WPF.Tools.Communication;
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionSetPt(SetPt config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public SetPt Config { get; set; } = config;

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
            reader.SerialPort.Lock("Scripting: ActionSetPt");
            try
            {
                // The call receives the key stripped by Tools.RemoveFrames, while GetStepInfo
                // reports the unstripped ChannelKey.
                reader.SetPt(Tools.RemoveFrames(Config.ChannelKey), Config.Value);
            }
            finally
            {
                // This runs in finally, so the lock is released whether or not SetPt throws. The
                // exception is then handled by the outer catch.
                reader.SerialPort.Unlock("Scripting: ActionSetPt");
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

    /// <summary>
    /// Only the presence of the reader and its port is checked; no check of ChannelKey or Value is
    /// made here.
    /// </summary>
    public override ActionResult CanExecute(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);

        if (reader == null)
        {
            Result.Errors.Add("Reader not initialized");
            Result.State = ActionResult.StateE.Error;
        }
        else if (reader.SerialPort == null)
        {
            Result.Errors.Add("SerialPort not initialized");
            Result.State = ActionResult.StateE.Error;
        }

        return Result;
    }

    public override ActionResult CheckExecution(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);
        return Result;
    }

    public override string GetStepInfo()
    {
        // A null Info throws a NullReferenceException here, since GetStepInfo has no catch.
        var i = Config.Info;

        return Config.StepId + ";" +
               i.Key + ";" +
               i.Serial + ";" +
               Config.MappedName + ";" +
               Config.NextStepId + ";" +
               Config.NextStepIdIfFailed + ";" +
               Config.ChannelKey + ";" +
               Config.Value;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionParameterSetPt(Config);
    }
}
