using System;
using ScriptNRunLib.EditAndPlay.Configuration;
using System.Linq;
using NLog;
using EldeTra.MVVM.MiniTerm;
using EldeTra.MVVM;
using System.Timers;
using ExpressionEvaluator;
using System.Windows.Controls.Primitives;

namespace ScriptNRunLib.EditAndPlay.Action
{
    /// <summary>
    /// Contract for one script action. The runner calls CanExecute first, then Execute repeatedly,
    /// then CheckExecution after the set point is reached; a non-null result from either check
    /// stops the run.
    /// </summary>
    public interface IAction
    {
        /// <summary>
        /// This means for getting the Title attribute from the plugin config tab.
        /// </summary>
        ScriptNRunLib.EditAndPlay.Configuration.Configuration.InstrumentInfo GetInstrumentInfo(string name = "");

        /// <summary>
        /// Called before starting executing.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Called in case of aborting.
        /// </summary>
        void Cancel();
        /// <summary>
        /// Called in case of pause.
        /// </summary>
        void Pause();

        /// <summary>
        /// Called when pausing is fullfilled (no thread running anymore.
        /// </summary>
        void Continue();


        /// <summary>
        /// Does the real execution.
        /// Called in endless loop.
        /// </summary>
        /// <param name="reader">Assigned plugin.</param>
        /// <returns>Result of action (must not be null).</returns>
        ActionResult Execute(IMBasicInstrumentReader reader);

        /// <summary>
        /// Here you have chance to describe if the task can be completed.
        /// If not null is returned, the execution will not start at all.
        /// </summary>
        /// <param name="reader">Assigned plugin.</param>
        /// <returns>If null, operation starts, else canceled with error message.</returns>
        ActionResult CanExecute(IMBasicInstrumentReader reader);

        /// <summary>
        /// Called after reaching the set point.
        /// If not null is returned, the execution will be aborted with error message.
        /// </summary>
        /// <param name="reader">Assigned plugin.</param>
        /// <returns>If null, action passed, else aborting loop.</returns>
        ActionResult CheckExecution(IMBasicInstrumentReader reader);

        /// <summary>
        /// Generates xml description for one node of xml file container.
        /// </summary>
        /// <returns>xml string</returns>
        string GetSummary();
    }
}
