/*
 * Reads one channel value from an instrument over its serial link. CanExecute rejects a missing
 * reader or serial port before any I/O. ExecuteConcrete then holds the port lock while calling
 * GetChannelValue with the channel key after Tools.RemoveFrames. Success routes to NextStepId and
 * an exception routes to NextStepIdIfFailed. The value that is read is not stored in the result.
 */
using DRASATIX.WPF.Tools.Communication;
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionGetChannel(GetChannel config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public GetChannel Config { get; set; } = config;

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
            // The finally block releases the lock even when the read throws; the exception then
            // reaches the outer catch and yields an Error result.
            reader.SerialPort.Lock("Scripting: ActionGetPt");
            try
            {
                reader.GetChannelValue(Tools.RemoveFrames(Config.ChannelKey));
            }
            finally
            {
                reader.SerialPort.Unlock("Scripting: ActionGetChannel");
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

        // These checks guard the dereferences in ExecuteConcrete. With either one missing, the
        // step returns an Error result before touching the port, and ActionBase.Execute marks the
        // action Erroneous.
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
        // Info must be set, because a null Info throws here and nothing catches it.
        var i = Config.Info;

        return Config.StepId + ";" +
               i.Key + ";" +
               i.Serial + ";" +
               Config.MappedName + ";" +
               Config.NextStepId + ";" +
               Config.NextStepIdIfFailed + ";" +
               Config.Channel;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionParameterGetChannel(Config);
    }
}
