/*
 * Step that reads one channel value from an instrument through its reader while holding the
 * reader's serial-port lock. CanExecute requires both a reader and a serial port; if either is
 * missing, the step reports an error before any port access. A read that returns goes to
 * NextStepId, and any exception goes to NextStepIdIfFailed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using System;
using NLog;
using DRASATIX.WPF.Tools.Communication;
using System.Security.Policy;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionGetChannel : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed GetChannel. Code in this class reads this
        /// property, while callers holding an ActionBase read the base one.
        /// </summary>
        public GetChannel Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionGetChannel(GetChannel config)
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
                // Tools.RemoveFrames turns the configured ChannelKey into the key passed to the
                // reader.
                string key = Tools.RemoveFrames(Config.ChannelKey);
                // The port is locked so no other user writes to it during the read. Unlock
                // runs even if GetChannelValue throws.
                reader.SerialPort.Lock("Scripting: ActionGetPt");
                try
                {
                    reader.GetChannelValue(key);
                }
                finally
                {
                    reader.SerialPort.Unlock("Scripting: ActionGetChannel");
                }

                // CheckExecution replaces Result with a fresh Success object, so nothing from
                // CanExecute is carried into the final result.
                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
                // Any exception lands here, including one from RemoveFrames or from the lock, and
                // the setter accepts Error because Result is still Success.
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }

            return Result;
        }



        /// <summary>
        /// Checks only that a reader and its serial port exist; nothing is sent. The sequence's
        /// check walk calls this with the reader it found, so a missing reader shows up as "Reader
        /// not initialized".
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
        /// Reads Config.Info directly, so a step without instrument info throws here. Fields: step
        /// id, key, serial, mapped name, next step, failure step, channel.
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

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();


    }
}
