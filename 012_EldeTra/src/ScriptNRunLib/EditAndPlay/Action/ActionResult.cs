/*
 * Records the outcome of running one IAction: the step to go to next, error and warning texts, and
 * a state that can only get worse. GetSummary adds that state and both message lists to the
 * action's own summary text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ScriptNRunLib.EditAndPlay.Action
{
    public class ActionResult
    {
        /// <summary>
        /// Used only to put the action's own summary in front of the GetSummary text.
        /// </summary>
        private IAction _action;

        private StateE _state;


        public int NextStepId { get; set; }

        public List<string> Errors { get; set; } = new List<string>();

        public List<string> Warnings { get; set; } = new List<string>();


        /// <summary>
        /// The setter lets the state only get worse. From Success any value is taken, and from
        /// SuccessWithWarnings only Error is taken. Once the state is Error it never changes, so
        /// setting Success after a warning or an error is ignored.
        /// </summary>
        public StateE State
        {
            get
            {
                return this._state;
            }
            set
            {
                if (this._state == StateE.Success)
                {
                    this._state = value;
                }
                else if( this._state == StateE.SuccessWithWarnings
                    &&
                    value == StateE.Error)
                {
                    this._state = value;
                }
            }
        }

        public ActionResult(IAction action, StateE state = StateE.Success)
        {
            this._action = action;
            // _state starts at its default value, Success, so this first assignment always takes
            // the passed state.
            this.State = state;
        }

        public enum StateE
        {
            Success,
            SuccessWithWarnings,
            Error
        }

        public string GetSummary()
        {
            // An empty list is shown as "-". Several entries are printed one per line.
            string errors = (this.Errors.Count > 0) ? string.Join(Environment.NewLine, this.Errors): "-";
            string warnings = (this.Warnings.Count > 0) ? string.Join(Environment.NewLine, this.Warnings) : "-";

            return this._action.GetSummary()
                   +
                    "State          : " + this.State.ToString() + Environment.NewLine +
                    "Errors:" + Environment.NewLine +
                    errors + Environment.NewLine +
                    "Warnings:" + Environment.NewLine +
                    warnings + Environment.NewLine +
                    "---------------------------------------------------------------" + Environment.NewLine;
        }



    }
}
