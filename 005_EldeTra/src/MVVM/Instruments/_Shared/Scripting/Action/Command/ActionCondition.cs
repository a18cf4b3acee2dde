/*
 * Step that evaluates a logic expression over current channel values and branches on its outcome:
 * true leads to NextStepId, false to NextStepIdIfConditionFalse. Aliases in the logic text are
 * resolved to values, then the text is compiled and evaluated. Any failure along the way marks the
 * result as an error routed to NextStepIdIfFailed. Its pre- and post-checks always succeed.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using ExpressionEvaluator;
using System;
using EldeTra.Core;
using NLog;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ActionCondition : ActionBase
    {
        /// <summary>
        /// Hides ActionBase.Config with the typed Condition. This class reads this property, while
        /// callers holding an ActionBase read the base one.
        /// </summary>
        public Condition Config { get; set; }
        /// <summary>
        /// Holds the latest result; CanExecute and CheckExecution each replace it with a new
        /// object.
        /// </summary>
        public ActionResult Result { get; set; }

        public ActionCondition(Condition config)
        {
            Config = config;
        }

        /// <summary>
        /// The reader argument is not used here; only the alias resolution supplies channel values.
        /// </summary>
        public override ActionResult ExecuteConcrete(MBasicInstrumentReader reader)
        {
            Result = CanExecute(reader);
            if (Result.State == ActionResult.StateE.Error)
            {
                return Result;
            }

            try
            {
                // Aliases in the logic text are replaced by current channel values before the text
                // is compiled; the channels are taken from the current Logic, so edits count.
                var mappedAliases = Tools.SolveChannels(Config.MappedNames, Tools.GetInstrumentChannels(Config.Logic));
                string expression = Tools.ReplaceAlias(Config.Logic, mappedAliases, Config.MappedNames);

                CompiledExpression compiledExpression = new CompiledExpression(expression);
                object result = compiledExpression.Eval();
                Console.WriteLine(result);

                Result = CheckExecution(reader);
                // The evaluated object must be a bool. Any other type, or null, makes the cast
                // throw, and the catch routes the step to NextStepIdIfFailed.
                Result.NextStepId = (bool)result ? Config.NextStepId : Config.NextStepIdIfConditionFalse;

            }
            catch (Exception)
            {
                // Result here is still a Success object from CanExecute or CheckExecution, so the
                // setter accepts Error.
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

        public override string GetStepInfo()
        {
            return Config.StepId + ";" +
                   Config.MappedName + ";" +
                   Config.NextStepId + ";" +
                   Config.NextStepIdIfFailed + ";" +
                   Config.NextStepIdIfConditionFalse + ";" +
                   Config.Logic;
        }

        public override string GetSummary()
        {
            return "summary";
        }

        public override VMActionBase CreateViewModel()
        {
            return new VMActionLogicCondition(Config);
        }

        //Logger
        private readonly static Logger Logger = LogManager.GetCurrentClassLogger();

    }
}
