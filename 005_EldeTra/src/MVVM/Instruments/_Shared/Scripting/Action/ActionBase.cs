/*
 * Base class for one scripted step. It holds the step's configuration and an observable run state,
 * and wraps each concrete run so that the state and the failure routing are set in one place. A
 * runner calls Initialize, then Execute. Execute sets Running, calls the subclass's
 * ExecuteConcrete and maps the returned result to Completed or Erroneous. Pause, Continue and
 * Cancel only change the state. Subclasses supply the run, the pre-check, the post-check, the text
 * descriptions and a view model.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command;
using static EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration;
using DRASATIX.WPF.Tools.Command;
using System;
using System.Linq;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action
{
    public abstract class ActionBase : IAction
    {
        public ConfigBase Config { get; set; }
        /// <summary>
        /// Starts as Initialized. Within this class it is written by Initialize, Execute, Pause,
        /// Continue and Cancel.
        /// </summary>
        public ObservableProperty<StateE> State { get; set; } = new ObservableProperty<StateE>() { Content = StateE.Initialized };
        
        public enum StateE
        {
            Initialized,
            Running,
            Paused,
            Cancelled,
            Completed,
            Erroneous
        }

        /// <summary>
        /// Reads straight through Config, so it throws if Config is null. Unlike GetInstrumentInfo,
        /// it does no mapped-name lookup.
        /// </summary>
        public InstrumentInfo Info 
        { 
            get
            {
                return Config.Info;
            }
        }

        public void Initialize()
        {
            State.Content = StateE.Initialized;
        }

        /// <summary>
        /// Only records the request. A step already inside ExecuteConcrete keeps running unless its
        /// own code checks State.
        /// </summary>
        public void Cancel()
        {
            State.Content = StateE.Cancelled;
        }

        public void Pause()
        {
            State.Content = StateE.Paused;
        }

        public void Continue()
        {
            State.Content = StateE.Running;
        }

        /// <summary>
        /// Looks up the instrument in Config.MappedNames, by mappedName when one is given and
        /// otherwise by the step's own Config.MappedName. When no entry matches, FirstOrDefault
        /// gives null and reading .Info throws, which the catch turns into a null return. A null
        /// Config or a null MappedNames list ends the same way.
        /// </summary>
        public InstrumentInfo GetInstrumentInfo(string mappedName = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(mappedName))
                {
                    return Config.MappedNames.FirstOrDefault(n => n.MappedName == mappedName).Info;
                }
                else
                {
                    return Config.MappedNames.FirstOrDefault(n => n.MappedName == Config.MappedName).Info;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Marks the step Running, runs it, then picks the final state. Error in the result always
        /// wins over a pause or cancel set meanwhile, and sends the run to NextStepIdIfFailed.
        /// </summary>
        public ActionResult Execute(MBasicInstrumentReader reader)
        {
            State.Content = StateE.Running;
            ActionResult result = ExecuteConcrete(reader);
            if (result.State == ActionResult.StateE.Error)
            {
                State.Content = StateE.Erroneous;
                result.NextStepId = Config.NextStepIdIfFailed;
            }
            else
            {
                // A Pause or Cancel that arrived during ExecuteConcrete is kept. Only a step that
                // is still Running becomes Completed, so Paused stays Paused and Cancelled stays
                // Cancelled.
                State.Content = State.Content == StateE.Running ? StateE.Completed : State.Content;
            }

            return result;
        }

        public abstract ActionResult ExecuteConcrete(MBasicInstrumentReader reader);
        public abstract ActionResult CanExecute(MBasicInstrumentReader reader);
        public abstract ActionResult CheckExecution(MBasicInstrumentReader reader);
        public abstract string GetStepInfo();
        public abstract string GetSummary();
        public abstract VMActionBase CreateViewModel();
    }
}
