/*
 * Step that asks an instrument, through its reader, for a value on one channel in the configured
 * value type, holding the reader's serial-port lock for the call. CanExecute requires both a
 * reader and a serial port and otherwise fails the step before any port access. A returning call
 * leads to NextStepId, and any exception leads to NextStepIdIfFailed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using System;
using System.Net.NetworkInformation;
using NLog;
using DRASATIX.WPF.Tools.Communication;
using System.Security.Policy;



namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionGetPt : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed GetPt. Code in this class reads this property,
        /// while callers holding an ActionBase read the base one.
        /// </summary>
        public GetPt Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionGetPt(GetPt config)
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
                // Tools.RemoveFrames turns the configured ChannelKey into the key given to the
                // reader.
                string key = Tools.RemoveFrames(Config.ChannelKey);
                // The lock is held only for the call and is released even if the call throws.
                reader.SerialPort.Lock("Scripting: ActionGetPt");
                try
                {
                    reader.GetPt(key, Config.ValueType);
                }
                finally
                {
                    reader.SerialPort.Unlock("Scripting: ActionGetPt");
                }

                // A fresh Success result from CheckExecution replaces the CanExecute result before
                // the next step is set.
                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
                // The setter accepts Error because Result is still a Success object at this point.
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }

            return Result;
        }

        /// <summary>
        /// Checks only that a reader and its serial port exist; nothing is sent to the instrument.
        /// A null reader from the sequence's lookup surfaces here as "Reader not initialized".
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
        /// Reads Config.Info directly and throws when it is null. Note that the last field is
        /// Config.Channel, while the read itself uses Config.ChannelKey.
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
            return new VMActionParameterGetPt(Config);
        }

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();

    }
}
