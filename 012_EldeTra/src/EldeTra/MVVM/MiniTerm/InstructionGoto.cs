/*
 * Recognises a goto line and pulls out the label it names. IsCommand tests the line with a regular
 * expression built from COMMAND and returns the label text through its out parameter without
 * building an instruction. ToScriptLineInternal writes the Label property back after COMMAND and a
 * space.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionGoto : InstructionBase
    {
        public static string NAME { get; } = "Goto";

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

            // The pattern is anchored at the start and is case-sensitive against the lower-case
            // command. Any number of "?" and whitespace may follow the command, and the rest of
            // the line becomes the label, e.g. "!goto? loop1" gives "loop1".
            Regex r = new Regex("^" + COMMAND + @"[?]*\s*(?<Label>.*)");

            Match m = r.Match(line);

            if (m.Success)
            {
                // Groups[1] is the named Label group, the only group in the pattern; trailing
                // spaces are kept.
                label = m.Groups[1].Value;

                return true;
            }

            return false;
        }

        #region Public properties

        public string Label { get; set; }

        #endregion Public properties

        public InstructionGoto(string line, int lineNr) :
            base(NAME, line, lineNr)
        {
        }

        protected override void ParseLine(IScriptFx fx)
        {
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            return COMMAND + " " + Label + Environment.NewLine;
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

            return rtn;
        }
    }
}
