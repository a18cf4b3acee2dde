/*
 * Step that fills a text template with current channel values and appends it as one line to a
 * file. Aliases in Format are resolved the same way as in the condition step. With an empty
 * FilePath the text is built but written nowhere. Any exception fails the step toward
 * NextStepIdIfFailed, and both checks always succeed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using System;
using NLog;
using System.IO;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionLog : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed Log. Code in this class reads this property,
        /// while callers holding an ActionBase read the base one.
        /// </summary>
        public Log Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionLog(Log config)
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
                // The channels are taken from the current Format, so edits count.
                var mappedAliases = Tools.SolveChannels(Config.MappedNames, Tools.GetInstrumentChannels(Config.Format));
                string message = Tools.ReplaceAlias(Config.Format, mappedAliases, Config.MappedNames);

                // An empty FilePath skips the write but still counts as success.
                if (!String.IsNullOrEmpty(Config.FilePath))
                {
                    // The folder is created first because StreamWriter does not create missing
                    // directories. A bare file name gives an empty directory part, which the check
                    // skips.
                    string path = Path.GetDirectoryName(Config.FilePath);
                    if(!String.IsNullOrEmpty(path) && !Directory.Exists(path))
                        Directory.CreateDirectory(path);

                    // The true argument appends instead of overwriting, and using closes the file
                    // after the line, so each run of this step adds one line.
                    using (StreamWriter file = new StreamWriter(Config.FilePath, true))
                    {
                        file.WriteLine(message);
                    }
                }

                Result = CheckExecution(reader);
                Result.NextStepId = Config.NextStepId;
            }
            catch (Exception)
            {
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
        /// Semicolon-separated fields: step id, mapped name, next step, failure step, file path,
        /// format, then a fixed trailing text.
        /// </summary>
        public override string GetStepInfo()
        {
            return Config.StepId + ";" +
                   Config.MappedName + ";" +
                   Config.NextStepId + ";" +
                   Config.NextStepIdIfFailed + ";" +
                   Config.FilePath + ";" +
                   Config.Format + "; TODO Instrument-Keys";                   
        }

        public override string GetSummary()
        {
            return "summary";
        }

        public override VMActionBase CreateViewModel()
        {
            return new VMActionReportLog(Config);
        }

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
