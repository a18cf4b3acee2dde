/*
 * Handles comment lines beginning with "///". IsCommand extracts the text after the marker but,
 * unlike the other instructions, builds no instance. The constructor leaves Comment unset, so the
 * caller must assign it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Creates a line with a comment (visible in the editor).
    /// </summary>
    public class InstructionComment : InstructionBase
    {
        public static string NAME { get; } = "///";
        protected override string GetCommand() { return COMMANDNEW; }
        public static string COMMAND { get { return NAME.ToLower(); } }
        /// <summary>
        /// NAME has no letters, so ToLower leaves it "///" and both command forms are equal.
        /// </summary>
        public static string COMMANDNEW { get { return NAME.ToLower(); } }

        #region Static
        public static bool IsCommand(IScriptFx fx, string line, out string comment)
        {
            comment = null;
            // Anchored at the start, so " ///x" does not match. The named group is the only group,
            // making Groups[1] the text after the marker: "///hello" gives "hello".
            Regex rgx = new Regex(@"^///(?<Comment>.*)");
            Match m = rgx.Match(line);
            if (m.Success)
            {
                comment = m.Groups[1].Value;
                return true;
            }
            return false;
        }
        #endregion

        #region Properties
        public string Comment { get; set; }
        #endregion

        #region Constructor
        public InstructionComment(string line, int lineNr) : base(NAME, line, lineNr)
        {
        }
        #endregion

        protected override void ParseLine(IScriptFx fx)
        {
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Ignores all three flags and inserts a space. So "hello" is written as "/// hello",
            // and rereading that line yields " hello".
            return "/// " + Comment + Environment.NewLine;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("Comment: " + Comment);
            return l;
        }
    }



}
