/*
 * Sends a command to an instrument, reads the reply and routes on whether the reply matches a
 * regular expression. Under the serial port lock, WriteAndRead sends Config.CommandRaw using the
 * reader's send and receive terminators. Config.ResponsePattern is then tested against the
 * returned text, and the outcome picks NextStepId or NextStepIdIfFailed.
 */
using DRASATIX.WPF.Tools.Communication;
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;
using System.Text.RegularExpressions;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionRequest(Request config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Request Config { get; set; } = config;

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
            reader.SerialPort.Lock("Scripting: ActionRequest");
            string r;
            try
            {
                r = reader.SerialPort.WriteAndRead(Config.CommandRaw, reader.ConcreteCommTerminatorSend, reader.ConcreteCommTerminatorReceive);
            }
            finally
            {
                reader.SerialPort.Unlock("Scripting: ActionRequest");
            }

            // The pattern is compiled on every execution. An invalid pattern throws
            // ArgumentException, and a null reply makes Match throw; both end in the catch with an
            // Error result.
            Regex p = new Regex(Config.ResponsePattern);

            int nextStepId;
            // A partial match is enough, since Match searches anywhere in the reply: the pattern
            // "OK" accepts both "OK" and "NOK". A mismatch keeps the Success state but routes to
            // NextStepIdIfFailed, so only an exception marks the action Erroneous.
            if (p.Match(r).Success)
            {
                nextStepId = Config.NextStepId;
            }
            else
            {
                nextStepId = Config.NextStepIdIfFailed;
            }

            // The branch is chosen first and kept in a local variable, because CheckExecution
            // replaces Result with a new object.
            Result = CheckExecution(reader);
            Result.NextStepId = nextStepId;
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
               Config.Command + ";" +
               Config.ResponsePattern;
    }

    public override string GetSummary()
    {
        return "summary";
    }

    public override VMActionBase CreateViewModel()
    {
        return new VMActionCommunicationRequest(Config);
    }
}
