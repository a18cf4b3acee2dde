/*
 * Implements a script step that jumps back to Config.NextStepId a set number of times and then
 * moves on to Config.NextStepIdIfEndOfLoops. A private countdown is refilled from
 * Config.NumOfLoops when State becomes Initialized, and again each time the loop ends, so the step
 * can be entered again for another full round. CanExecute and CheckExecution always succeed here,
 * so only the countdown decides which branch is taken.
 */
using System;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using NLog;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionLoop : ActionBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared with the VMActionWorkflowLoop built by CreateViewModel, so edits made in that
        /// view land in this object directly.
        /// </summary>
        public Configuration.Configuration.Loop Config { get; set; }
        public ActionResult Result { get; set; }

        /// <summary>
        /// Counts the jumps back that remain; it is 1 until the first Initialized state copies
        /// Config.NumOfLoops into it.
        /// </summary>
        private int _numOfLoops = 1;

        public ActionLoop(Configuration.Configuration.Loop config)
        {
            Config = config;
            // Subscribing in the constructor means the counter follows every later change of State
            // for the lifetime of this instance.
            State.PropertyChanged += State_PropertyChanged;
        }

        /// <summary>
        /// Any State change to Initialized reloads the counter, so an edit to NumOfLoops takes effect on
        /// the next run rather than mid-loop.
        /// </summary>
        private void State_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (State.Content == ActionBase.StateE.Initialized)
            {
                _numOfLoops = Config.NumOfLoops;
            }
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
                Result = CheckExecution(reader);

                // The counter is decremented before the test. With NumOfLoops = 2 the runs go 2→1
                // and 1→0, both to NextStepId; the third run goes 0→-1, exits to
                // NextStepIdIfEndOfLoops and refills to 2. So N gives N+1 executions, the last of
                // which leaves the loop.
                _numOfLoops--;
                if (_numOfLoops >= 0)
                {
                    Result.NextStepId = Config.NextStepId;
                }
                else
                {
                    Result.NextStepId = Config.NextStepIdIfEndOfLoops;
                    // The refill lets the next entry into this step start a fresh round without
                    // waiting for a new Initialized state.
                    _numOfLoops = Config.NumOfLoops;
                }
            }
            catch (Exception)
            {
                // Marks the object already held in Result as an error; no new result is created.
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
            // Joins the fields with semicolons in this order: StepId, MappedName, NextStepId,
            // NextStepIdIfFailed, NextStepIdIfEndOfLoops, NumOfLoops.
            return Config.StepId.ToString() + ";" + Config.MappedName + ";" + Config.NextStepId + ";" + Config.NextStepIdIfFailed
                + ";" + Config.NextStepIdIfEndOfLoops + ";" + Config.NumOfLoops;
        }

        public override string GetSummary()
        {
            return "summary";
        }

        public override VMActionBase CreateViewModel()
        {
            return new VMActionWorkflowLoop(Config);
        }
    }
}
