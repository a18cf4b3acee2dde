/*
 * Step that sends a raw command over the reader's serial port, reads the reply and branches on
 * whether the reply matches a regular expression. A match leads to NextStepId; no match leads to
 * NextStepIdIfFailed without marking an error. The send and receive terminators come from the
 * reader's communication settings. An exception, for example from an invalid pattern, marks the
 * result as an error.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using DRASATIX.WPF.Tools.Communication;
using NLog;
using System;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionRequest : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed Request. Code in this class reads this property,
        /// while callers holding an ActionBase read the base one.
        /// </summary>
        public Request Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionRequest(Request config)
        {
            Config = config;            
        }

        public override ActionResult ExecuteConcrete(MBasicInstrumentReader reader)
        {
            Result = CanExecute(reader);
            if (Result.State == ActionResult.StateE.Error)
            {
                return Result;
            }

            try
            {
                reader.SerialPort.Lock("Scripting: ActionRequest");
                // An empty response still goes through the pattern test below. A pattern that can
                // match empty text, such as one made only of optional parts, lets an empty
                // response pass.
                var response = reader.SerialPort.WriteAndRead(Config.CommandRaw,
                                                              reader.ConcreteComm.Communication.TerminatorSend,
                                                              reader.ConcreteComm.Communication.TerminatorReceive,
                                                              0, 1000, LockableSerialPort.ExceptionHandlingE.ReturnStringEmpty);

                reader.SerialPort.Unlock("Scripting: ActionRequest");

                // CheckExecution replaces Result with a fresh Success object before the branch is
                // chosen.
                Result = CheckExecution(reader);

                // The pattern is built on every run; an invalid pattern throws ArgumentException,
                // which the catch turns into an error result. Match searches anywhere in the
                // response, so pattern "OK" matches response "XOK1" unless it is anchored with ^
                // and $.
                Regex rx = new Regex(Config.ResponsePattern);
                if (rx.Match(response).Success)
                {
                    Result.NextStepId = Config.NextStepId;
                }
                else
                {
                    // A non-matching response is not an error: State stays Success, and only the
                    // branch changes.
                    Result.NextStepId = Config.NextStepIdIfFailed;
                }
            }
            catch (Exception)
            {
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }

            return Result;
        }

        /// <summary>
        /// Checks only that a reader and its serial port exist; the command is not sent here.
        /// </summary>
        public override ActionResult CanExecute(MBasicInstrumentReader reader)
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

        public override ActionResult CheckExecution(MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        /// <summary>
        /// Reads Config.Info directly and throws when it is null. Note that the listed field is
        /// Config.Command, while the port is sent Config.CommandRaw.
        /// </summary>
        public override string GetStepInfo()
        {
            InstrumentInfo instrumentInfo = Config.Info;
            return Config.StepId + ";" + 
                   instrumentInfo.Key + ";" +
                   instrumentInfo.Serial + ";" +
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

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();


    }
}
