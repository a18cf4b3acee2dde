/*
 * Recognizes script lines that add a comment to the report and turns each one into an instruction
 * carrying that comment text. CreateCommand runs a regex over the line and builds the instruction
 * only when it matches. ResolveVariables later substitutes variables in the comment, and
 * ToScriptLineInternal writes the instruction back in the question-mark form with a Comment
 * parameter.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionAddToReport : InstructionBase
    {
        // !AddToReport? Comment: Prüfung OK KeyCode: Refnr. 19
        public static string NAME { get; } = "AddToReport";
        /// <summary>
        /// COMMAND is matched against input lines; COMMANDNEW, with the trailing '?', is what
        /// GetCommand and the script writer emit.
        /// </summary>
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }
        protected override string GetCommand()
        {
            return COMMANDNEW;
        }
        public static bool CreateCommand(IScriptFx fx, string line, int lineNr, out InstructionAddToReport instruction)
        {
            instruction = null;

            // try to extract command
            string Comment;
            if (IsCommand(fx, line, out Comment))
            {
                instruction = new InstructionAddToReport(line, lineNr);
                instruction.Comment = Comment;
            }
            // True exactly when the regex matched; otherwise instruction stays null.
            return (instruction != null);
        }
        private static bool IsCommand(IScriptFx fx, string line, out string comment)
        {
            comment = "";

            // Anchored at the line start, the pattern skips any number of '?' and any whitespace
            // after the command and captures the rest of the line: "!addtoreport? Prüfung OK"
            // gives Comment "Prüfung OK".
            Regex commandRegEx = new System.Text.RegularExpressions.Regex("^" + COMMAND + "[?]*\\s*(?<Comment>.*)");
            Match match = commandRegEx.Match(line);
            
            if (match.Success)
            {
                // The named group is the only group in the pattern, so its index is 1.
                comment = match.Groups[1].Value;
                return true;
            }
            return false;
        }
        public InstructionAddToReport(string line, int lineNr)
            : base(NAME, line, lineNr)
        {
        }
        /// <summary>
        /// Left empty because CreateCommand assigns Comment directly after construction.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
        }
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string script = ToScriptCommand(COMMANDNEW, multiline);
            // With ignoreEmpties set, a null or empty Comment is left out of the script line.
            if (!ignoreEmpties || !string.IsNullOrEmpty(Comment)) script += ToScriptParameter("Comment", Comment, multiline, tab);
            return script;
        }
        protected override void ResolveVariables(IScriptFx fx)
        {
            Comment = fx.ReplaceVariableKeyByVariableValue(Comment, false);
        }
        public string Comment { get; set; }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> parameters = new List<string>();

            if (withHeader) parameters.Add(InstructionName + ": parameters");
            parameters.Add("Comment: " + Comment);

            return parameters;
        }
    }
}
