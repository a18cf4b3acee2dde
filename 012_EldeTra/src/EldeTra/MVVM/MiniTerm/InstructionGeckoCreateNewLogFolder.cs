/*
 * Recognises the "!geckocreatenewlogfolder" command in a script line and turns it into an
 * instruction that carries no options. IsCommand asks the shared IsGeneric matcher to accept the
 * line against COMMAND. On success it builds the instruction from the raw line and its line
 * number, and it discards the DummyE-keyed options map that IsGeneric returns. Parsing and
 * variable resolution have nothing to do, so the instruction holds only its name, line and line
 * number.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    partial class InstructionGeckoCreateNewLogFolder : InstructionBase
    {
        public static string NAME { get; } = "GeckoCreateNewLogFolder";

        /// <summary>
        /// Written scripts use the question-mark form, e.g. "!geckocreatenewlogfolder?", while
        /// IsCommand matches against COMMAND without the "?".
        /// </summary>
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

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionGeckoCreateNewLogFolder instructionGeckoCreateNewLogFolder,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionGeckoCreateNewLogFolder = null;

            string cmd;
            Dictionary<DummyE, string> optionsMap;

            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionsMap,
                     optionStartMark, optionSeparator, optionEndMark))
            {
                instructionGeckoCreateNewLogFolder = new InstructionGeckoCreateNewLogFolder(line, lineNr);
            }

            return instructionGeckoCreateNewLogFolder != null;
        }

        #region Public properties

        public string LogFolderPath { get; set; }

        #endregion Public properties

        public InstructionGeckoCreateNewLogFolder(string line, int lineNr):
            base(NAME, line, lineNr)
        {
            ParseLine(null);
        }

        public InstructionGeckoCreateNewLogFolder(InstructionGeckoCreateNewLogFolder origin):
            base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.LogFolderPath = origin.LogFolderPath;
        }

        protected override void ParseLine(IScriptFx fx)
        {

        }

        protected override void ResolveVariables(IScriptFx fx)
        {

        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            // With withHeader false the list is empty, because the instruction has no parameters
            // to show.
            List<string> rtn = new List<string>();

            if (withHeader)
            {
                rtn.Add(this.InstructionName + ": parameters");
            }

            return rtn;
        }
    }
}
