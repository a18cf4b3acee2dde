/*
 * Recognises a label line, one that starts with "::", and returns the text after it as the label
 * name. IsCommand only extracts that text through its out parameter. ToScriptLineInternal writes
 * the Label property back in the same "::" form, so a parsed label round-trips once Label is set
 * to that text.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionLabel : InstructionBase
    {
        public static string NAME { get; } = "Label";

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND
        {
            get
            {
                return "!" + NAME.ToLower();
            }
        }

        public static string COMMANDNEW
        {
            get
            {
                return "!" + NAME.ToLower() + "?";
            }
        }

        public static bool IsCommand(IScriptFx fx, string line, out string label)
        {
            label = null;

            // Matches only at line start, and everything after "::" is kept untrimmed, e.g.
            // "::retry" gives "retry". The "!label" command text plays no part in this test.
            Regex r = new Regex("^::(?<Label>.*)");

            Match m = r.Match(line);

            if (m.Success)
            {
                label = m.Groups[1].Value;

                return true;
            }

            return false;
        }

        #region Public properties

        public string Label { get; set; }

        #endregion Public properties

        public InstructionLabel(string line, int lineNr) :
            base(NAME, line, lineNr)
        {
        }

        protected override void ParseLine(IScriptFx fx)
        {
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            return "::" + Label + Environment.NewLine;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> rtn = new List<string>();

            if (withHeader)
            {
                rtn.Add(this.InstructionName + ": parameters");
            }

            // A null Label shows as "Label: ".
            rtn.Add("Label: " + this.Label);

            return rtn;
        }
    }
}
