/*
 * Implements a script step that blocks the calling thread for a configured time and then continues
 * at Config.NextStepId. The hour, minute, second and millisecond settings are added into one
 * TimeSpan. That span is counted down in one-second sleeps, so State can cancel the wait or pause
 * the countdown between ticks, and the remainder under a second is slept at the end. Any exception
 * routes the result to Config.NextStepIdIfFailed.
 */
using System;
using System.Threading;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;
using NLog;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionWait : ActionBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public Configuration.Configuration.Wait Config { get; set; }
        public ActionResult Result { get; set; }

        public ActionWait(Configuration.Configuration.Wait config)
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
                // TimeSpan(days, hours, minutes, seconds, milliseconds) adds the parts without
                // needing them in range: 0 h, 1 min, 90 s, 500 ms gives 150.5 s. A total beyond
                // TimeSpan's range throws and takes the failure path.
                TimeSpan waitTs = new TimeSpan(0, Config.WaitInHour, Config.WaitInMin, Config.WaitInSec, Config.WaitInMSec);
                if (waitTs.TotalSeconds >= 1)
                {
                    while ((waitTs.TotalSeconds >= 1) && (State.Content != ActionBase.StateE.Cancelled))
                    {
                        // A cancel is only noticed between ticks, so it can take up to one second
                        // to take effect.
                        Thread.Sleep(1000);
                        // While Paused, the tick is slept but not subtracted, so a pause makes the
                        // whole wait longer by its own length. Example: an unpaused 2.3 s runs two
                        // ticks (2.3 to 1.3 to 0.3) and then sleeps 0.3 s.
                        if (State.Content != ActionBase.StateE.Paused)
                        {
                            waitTs = waitTs.Subtract(new TimeSpan(0, 0, 1));
                        }
                    }
                }
                // Sleeps the sub-second remainder left by the loop, or the whole span when it was
                // under one second; after a cancel it is skipped. A negative span makes Sleep throw,
                // which routes to NextStepIdIfFailed.
                if (State.Content != ActionBase.StateE.Cancelled)
                {
                    Thread.Sleep(waitTs);
                }

                // A cancelled wait also reaches this line, so it reports Success and NextStepId
                // just like a wait that ran to the end.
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

        public override ActionResult CanExecute(MVVM.Basic.MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        public override ActionResult CheckExecution(MVVM.Basic.MBasicInstrumentReader reader)
        {
            Result = new ActionResult(this, ActionResult.StateE.Success);
            return Result;
        }

        public override string GetStepInfo()
        {
            return Config.StepId.ToString() + ";" + Config.MappedName + ";" + Config.NextStepId + ";" + Config.NextStepIdIfFailed
                + ";" + Config.WaitInMSec + ";" + Config.WaitInSec + ";" + Config.WaitInMin + ";" + Config.WaitInHour;
        }

        public override string GetSummary()
        {
            return "summary";
        }

        public override VMActionBase CreateViewModel()
        {
            return new VMActionWorkflowWait(Config);
        }
    }
}
