/*
 * Models a generic Command script line. Recognition goes through IsGeneric with a CommandE map,
 * but the resulting instance is built from the line and line number alone. Command and Options are
 * never filled by parsing, so they only hold what callers assign. Variable substitution touches
 * Command only.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionCommand : InstructionBase
    {
        public static string NAME { get; } = "Command";
        protected override string GetCommand() { return COMMANDNEW; }
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        #region Static
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionCommand instructionCommand, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionCommand = null;
            // The options map IsGeneric returns is not used. The new instance receives only the
            // line and its number.
            if (IsGeneric(fx, line, lineNr, COMMAND, out string command, out Dictionary<CommandE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
                instructionCommand = new InstructionCommand(line, lineNr);
            return instructionCommand != null;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Nothing in parsing sets these. They stay null until assigned from outside.
        /// </summary>
        public string Command { get; set; }
        public List<Option> Options { get; set; }

        public class Option
        {
            public string Key { get; set; }
            public string Value { get; set; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Does not call ParseLine, unlike the sibling instructions.
        /// </summary>
        public InstructionCommand(string line, int lineNr) : base(NAME, line, lineNr)
        {
        }
        #endregion


        protected override void ParseLine(IScriptFx fx)
        {
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string s = ToScriptCommand(COMMANDNEW, multiline);
            // Writes Command, under ignoreEmpties, only when it is non-empty.
            if (!ignoreEmpties || !string.IsNullOrEmpty(Command)) s += ToScriptParameter("Command", Command, multiline, tab);
            if (!ignoreEmpties || !string.IsNullOrEmpty("!!!To do!!!")) s += ToScriptParameter("Option", "!!!To do!!!", multiline, tab);
            return s;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            // Options is not passed through variable substitution; only Command is.
            Command = fx.ReplaceVariableKeyByVariableValue(Command, false);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            var l = new List<string>();
            if (withHeader) l.Add(InstructionName + ": parameters");
            l.Add("Command: " + Command);
            l.Add($"{nameof(Options)}: {Options}");
            return l;
        }

        /// <summary>
        /// Supplies the key type for IsGeneric's options map in IsCommand.
        /// </summary>
        public enum CommandE { Command, Options }
    }
}
