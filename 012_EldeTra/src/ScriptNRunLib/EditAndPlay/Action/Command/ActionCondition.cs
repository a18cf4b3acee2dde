/*
 * Evaluates a configured logic expression and picks the next step from its truth value.
 * ExecuteConcrete fills Config.Logic from channel data through Tools.SolveChannels and
 * Tools.ReplaceAlias, then compiles it with ExpressionEvaluator. It routes to NextStepId on true,
 * NextStepIdIfConditionFalse on false, and NextStepIdIfFailed on any exception.
 */
using NLog;
using static ScriptNRunLib.EditAndPlay.Configuration.Configuration;
using System;
using ExpressionEvaluator;

namespace ScriptNRunLib.EditAndPlay.Action.Command;

public class ActionCondition(Condition config) : ActionBase
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Command action configuration
    /// </summary>
    public Condition Config { get; set; } = config;

    /// <summary>
    /// CanExecute and CheckExecution each replace this object, so after ExecuteConcrete it holds
    /// the result that was returned.
    /// </summary>
    public ActionResult Result { get; set; }

    public override ActionResult ExecuteConcrete(IMBasicInstrumentReader reader)
    {
        Result = CanExecute(reader);
        if (Result.State == ActionResult.StateE.Error)
        {
            return Result;
        }

        try
        {

            var channels = Tools.SolveChannels(Config.MappedNames, Config.InstrumentsChannels);
            string s = Tools.ReplaceAlias(Config.Logic, channels, Config.MappedNames);

            var e = new CompiledExpression(s);
            var result = e.Eval();
            Console.WriteLine(result);

            Result = CheckExecution(reader);
            // The cast throws when the expression yields a value that is not a bool, which sends
            // the run to NextStepIdIfFailed. A false result keeps the Success state and only
            // changes the route.
            Result.NextStepId = (bool)result ? Config.NextStepId : Config.NextStepIdIfConditionFalse;
        }
        catch (Exception e)
        {
            // Result is still the CanExecute object here, because CheckExecution is reached only
            // after evaluation succeeds. The Error state makes ActionBase.Execute mark the action
            // Erroneous.
            Result.State = ActionResult.StateE.Error;
            Result.NextStepId = Config.NextStepIdIfFailed;
        }

        return Result;
    }

    public override ActionResult CanExecute(IMBasicInstrumentReader reader)
    {
        Result = new ActionResult(this, ActionResult.StateE.Success);
        return Result;
    }

    public override ActionResult CheckExecution(IMBasicInstrumentReader reader)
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
}
