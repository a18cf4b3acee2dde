/*
 * Queries a value from an instrument through GetPt, passing the channel key after
 * Tools.RemoveFrames together with the configured ValueType. The call runs under the serial port's
 * lock, after CanExecute has confirmed that a reader and a port exist. Success selects NextStepId
 * and an exception selects NextStepIdIfFailed. The returned value is discarded, so the step
 * records only whether the query completed.
 */
using DRASATIX.WPF.Tools.Communication;
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionGetPt(GetPt config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public GetPt Config { get; set; } = config;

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
            // Lock and Unlock are paired through try/finally, so Unlock runs even if GetPt throws.
            reader.SerialPort.Lock("Scripting: ActionGetPt");
            try
            {
                reader.GetPt(Tools.RemoveFrames(Config.ChannelKey), Config.ValueType);
            }
            finally
            {
                reader.SerialPort.Unlock("Scripting: ActionGetPt");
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

        // The reader is checked before reader.SerialPort, so the second test never dereferences
        // null, and only the first failing check adds a message.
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
        // The fields are joined with semicolons: step 4 becomes
        // "4;key;serial;name;next;failed;channel". A null Info throws here.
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
        return new VMActionParameterGetPt(Config);
    }
}
