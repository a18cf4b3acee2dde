/*
 * Implements a script step that writes one configured command to the reader's serial port and then
 * continues at Config.NextStepId. ExecuteConcrete first runs CanExecute, which rejects a null
 * reader or a null SerialPort with an error message and returns before anything is sent. Only
 * after that check is the port locked, written to and unlocked. Any exception during the send
 * turns the result into an error routed to Config.NextStepIdIfFailed.
 */
using System;
using NLog;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionSend : ActionBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Configuration.Configuration.Send Config { get; set; }
        /// <summary>
        /// CanExecute and CheckExecution each overwrite this property, and ExecuteConcrete returns
        /// whatever object is left here.
        /// </summary>
        public ActionResult Result { get; set; }

        public ActionSend(Configuration.Configuration.Send config)
        {
            Config = config;
        }

        public override ActionResult ExecuteConcrete(MVVM.Basic.MBasicInstrumentReader reader)
        {
            Result = CanExecute(reader);
            if (Result.State == ActionResult.StateE.Error)
            {
                return Result;
            }

            try
            {
                // The lock is taken around the single send so other users of the port cannot
                // interleave; it is released even if Send throws.
                reader.SerialPort.Lock("Scripting: ActionSend");
                try
                {
                    // Sends CommandRaw followed by the terminator from the reader's communication
                    // settings; no reply is read.
                    reader.SerialPort.Send(Config.CommandRaw, reader.ConcreteComm.Communication.TerminatorSend);
                }
                finally
                {
                    reader.SerialPort.Unlock("Scripting: ActionSend");
                }

                // Replaces the CanExecute result with a fresh Success result before the next step
                // id is set.
                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
                // If the send threw, Result is still the object from CanExecute, so that object is
                // the one turned into an error; no message is added to Errors.
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }
            return Result;
        }

        public override ActionResult CanExecute(MVVM.Basic.MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);

            // The checks run in order, so a null reader gives only the first message and
            // SerialPort is never touched.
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

        public override ActionResult CheckExecution(MVVM.Basic.MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        public override string GetStepInfo()
        {
            // Joins the fields with semicolons in this order: StepId, Info.Key, Info.Serial,
            // MappedName, NextStepId, NextStepIdIfFailed, Command.
            return Config.StepId.ToString() + ";" + Config.Info.Key.ToString() + ";" + Config.Info.Serial + ";" + Config.MappedName + ";" + Config.NextStepId + ";" + Config.NextStepIdIfFailed + ";" + Config.Command;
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
}
