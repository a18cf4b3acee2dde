/*
 * Outcome record of one step or of a whole sequence: a state that can only worsen, the id of the
 * step to run next, error and warning texts, and a printable summary that starts with the owning
 * action's summary.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action
{
    public class ActionResult
    {
        public enum StateE
        {
            Success,
            SuccessWithWarnings,
            Error,            
        }

        private IAction _action;
        /// <summary>
        /// Starts at Success, the enum's default value, which lets the constructor's write through
        /// State take any value.
        /// </summary>
        private StateE _state;

        public int NextStepId { get; set; }        
        public StateE State 
        {
            get => _state;
            // The state can only worsen. From Success any value is taken, from SuccessWithWarnings
            // only Error, and Error is never left. For example, Success, then SuccessWithWarnings,
            // then Success (ignored), then Error gives Error.
            set
            {
                if(_state == StateE.Success)
                {
                    _state = value;
                }
                else if(_state == StateE.SuccessWithWarnings && value == StateE.Error)
                {
                    _state = value;
                }
            }
        }
        public List<string> Errors { get; set; } = new List<string>();
        public List<string> Warnings { get; set; } = new List<string>();

        public ActionResult(IAction action, StateE state = StateE.Success)
        { 
            _action = action;
            State = state;   
        }

        /// <summary>
        /// Empty lists print as "-". Entries are joined with newlines under their headings, and a
        /// separator line closes the block.
        /// </summary>
        public string GetSummary()
        {
            string errors = Errors.Count > 0 ? string.Join(System.Environment.NewLine, Errors) : "-";
            string warnings = Warnings.Count > 0 ? string.Join(System.Environment.NewLine, Warnings) : "-";
            return _action.GetSummary() + "State          : " + State.ToString() + System.Environment.NewLine +
                    "Errors:" + System.Environment.NewLine + errors + System.Environment.NewLine +
                    "Warnings:" + System.Environment.NewLine + warnings + System.Environment.NewLine +
                    "---------------------------------------------------------------" + System.Environment.NewLine;
        }
    }
}
