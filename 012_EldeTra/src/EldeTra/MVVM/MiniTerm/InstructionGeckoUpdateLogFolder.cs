/*
 * Recognises the "!geckoupdatelogfolder" command in a script line and wraps it in an instruction
 * with no parameters. IsCommand runs IsGeneric against COMMAND with the given option marks. It
 * ignores the DummyE-keyed options map that comes back and builds the instruction from the line
 * and line number alone. ParseLine and ResolveVariables have no work, and the copy constructor
 * only carries over the name, line and line number.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    partial class InstructionGeckoUpdateLogFolder : InstructionBase
    {
        public static string NAME { get; } = "GeckoUpdateLogFolder";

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

        /// <summary>
        /// The written form, "!geckoupdatelogfolder?", is what GetCommand returns.
        /// </summary>
        public static string COMMANDNEW
        {
            get
            {
                return "!" + NAME.ToLower() + "?";
            }
        }

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionGeckoUpdateLogFolder instructionGeckoUpdateLogFolder,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionGeckoUpdateLogFolder = null;

            string cmd;
            Dictionary<DummyE, string> optionsMap;

            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionsMap,
                     optionStartMark, optionSeparator, optionEndMark))
            {
                // Built only on a match; otherwise the out value stays null and false is returned.
                instructionGeckoUpdateLogFolder = new InstructionGeckoUpdateLogFolder(line, lineNr);
            }

            return instructionGeckoUpdateLogFolder != null;
        }

        public InstructionGeckoUpdateLogFolder(string line, int lineNr) :
            base(NAME, line, lineNr)
        {
            ParseLine(null);
        }

        public InstructionGeckoUpdateLogFolder(InstructionGeckoUpdateLogFolder origin) :
            base(origin.InstructionName, origin.Line, origin.LineNr)
        {
        }

        protected override void ParseLine(IScriptFx fx)
        {

        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            
        }

        /// <summary>
        /// Returns only the optional header line, since there are no parameters; without the header
        /// the list is empty.
        /// </summary>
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
