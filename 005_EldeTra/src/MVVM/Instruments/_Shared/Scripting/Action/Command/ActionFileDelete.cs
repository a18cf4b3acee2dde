/*
 * Step that deletes the file at the configured path. It then goes to NextStepId, or to
 * NextStepIdIfFailed when the delete throws. The reader is not used, and both checks always
 * succeed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using System;
using NLog;
using System.IO;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionFileDelete : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed Delete. Code in this class reads this property,
        /// while callers holding an ActionBase read the base one.
        /// </summary>
        public Delete Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionFileDelete(Delete config)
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
                // File.Delete does not throw when the file is missing, so a path that names no
                // file still counts as success. An empty path, a missing directory or denied
                // access throws and fails the step.
                File.Delete(Config.FilePath);
                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
                // Result is still the Success object from CanExecute or CheckExecution, so the
                // setter takes Error.
                Result.State = ActionResult.StateE.Error;
                Result.NextStepId = Config.NextStepIdIfFailed;
            }

            return Result;
        }

        public override ActionResult CanExecute(MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        public override ActionResult CheckExecution(MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        /// <summary>
        /// Semicolon-separated fields in the order step id, mapped name, next step, failure step,
        /// file path.
        /// </summary>
        public override string GetStepInfo()
        {
            return Config.StepId + ";" +
                   Config.MappedName + ";" +
                   Config.NextStepId + ";" +
                   Config.NextStepIdIfFailed + ";" +
                   Config.FilePath;
        }

        public override string GetSummary()
        {
            return "summary";
        }
        public override VMActionBase CreateViewModel()
        {
            return new VMActionFileDelete(Config);
        }

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
