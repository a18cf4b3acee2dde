/*
 * Writes a raw command to an instrument's serial port without reading a reply. CanExecute first
 * requires a reader and a serial port. ExecuteConcrete then sends Config.CommandRaw with the
 * reader's send terminator while holding the port lock. A completed send goes to NextStepId. An
 * exception from locking, sending or unlocking goes to NextStepIdIfFailed with an Error result.
 */
using DRASATIX.WPF.Tools.Communication;
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionSend(Send config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Send Config { get; set; } = config;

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
            reader.SerialPort.Lock("Scripting: ActionSend");
            try
            {
                // The send uses Config.CommandRaw, while GetStepInfo reports Config.Command. The
                // terminator comes from the reader, not from the configuration.
                reader.SerialPort.Send(Config.CommandRaw, reader.ConcreteCommTerminatorSend);
            }
            finally
            {
                reader.SerialPort.Unlock("Scripting: ActionSend");
            }

            Result = CheckExecution(reader);
            Result.NextStepId = Config.NextStepId;
        }
        catch (Exception e)
        {
            // Result is still the CanExecute object here, because CheckExecution is reached only
            // after the send and unlock succeed.
            Result.State = ActionResult.StateE.Error;
            Result.NextStepId = Config.NextStepIdIfFailed;
        }

        return Result;
    }

    public override ActionResult CanExecute(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);

        // If either check fails, the step returns before ExecuteConcrete dereferences the reader
        // or its port. A step without an instrument therefore ends as Erroneous instead of
        // throwing.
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
        var i = Config.Info;

        return Config.StepId + ";" +
               i.Key + ";" +
               i.Serial + ";" +
               Config.MappedName + ";" +
               Config.NextStepId + ";" +
               Config.NextStepIdIfFailed + ";" +
               Config.Command;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionCommunicationSend(Config);
    }
}
