/*
 * Holds one script argument both as written and as resolved. Solved starts equal to Raw. Solve
 * recomputes it from Raw through the script functions, and SolveCustomized overrides it and flags
 * the change as manual.
 */
namespace EldeTra.MVVM.MiniTerm
{
    public class Argument
    {
        IScriptFx _fx = null;
        public Argument(IScriptFx fx, string raw)
        {
            _fx = fx;
            Raw = raw;
            Solved = raw;
        }
        public Argument() { }
        public string Raw { get; private set; }
        public string Solved { get; private set; }
        public bool HasSolvedManuallyChanged{ get; private set; }
        public void SolveCustomized(string solved)
        {
            Solved = solved;
            HasSolvedManuallyChanged = true;
        }
        public void Solve()
        {
            // Without fx, as after the parameterless constructor, Solve changes nothing.
            if (_fx != null)
            {
                Solved = _fx.ReplaceVariableKeyByVariableValue(Raw, false);
                HasSolvedManuallyChanged = false;
            }
        }
    }
}
