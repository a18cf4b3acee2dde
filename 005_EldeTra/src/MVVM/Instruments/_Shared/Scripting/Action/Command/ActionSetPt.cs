/*
 * Step that writes the configured value to one instrument channel through its reader while holding
 * the reader's serial-port lock. CanExecute requires both a reader and a serial port and otherwise
 * fails the step before any port access. A returning write leads to NextStepId, and any exception
 * leads to NextStepIdIfFailed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using System;
using NLog;
using DRASATIX.WPF.Tools.Communication;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionSetPt : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed SetPt. Code in this class reads this property,
        /// while callers holding an ActionBase read the base one.
        /// </summary>
        public SetPt Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionSetPt(SetPt config)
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
                // Tools.RemoveFrames turns the configured ChannelKey into the key the reader
                // writes to.
                string key = Tools.RemoveFrames(Config.ChannelKey);
                // Locks the port so no other sender can interleave with this write; the port is
                // unlocked even if the write throws.
                reader.SerialPort.Lock("Scripting: ActionSetPt");
                try
                {
                    reader.SetPt(key, Config.Value);
                }
                finally
                {
                    reader.SerialPort.Unlock("Scripting: ActionSetPt");
                }

                // CheckExecution replaces Result with a fresh Success object, so nothing from
                // CanExecute carries over into the final result.
                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
                // Result is still a Success object here, so the setter accepts Error; exceptions
                // from the key conversion or the lock also end here.
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }

            return Result;
        }

        /// <summary>
        /// Checks only that a reader and its serial port exist; no value is written.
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
        /// Reads Config.Info directly and throws when it is null. Fields: step id, key, serial,
        /// mapped name, next step, failure step, channel key, value.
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

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();

    }
}
