/*
 * Holds the single File parameter of the "!pdfwrite" script instruction. IsGeneric collects the
 * options and the constructor takes File from them through ParseLine. ResolveVariables replaces
 * variable keys and passes the result through AdaptFilePath, and ToScriptLineInternal and
 * ToStringList render it back.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionPdfWrite : InstructionBase
    {
        /// <summary>
        /// Set only by the first constructor and read by ParseLine; a copy keeps it null.
        /// </summary>
        private Dictionary<PdfWriteE, string> _optionsMap;

        #region construction and destruction

        /// <summary>
        /// The map is stored before ParseLine runs because ParseLine reads File from it.
        /// </summary>
        public InstructionPdfWrite(string line, int lineNr, Dictionary<PdfWriteE, string> optionsMap) :
           base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        public InstructionPdfWrite(InstructionPdfWrite origin) :
       base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            File = origin.File;
        }

        #endregion construction and destruction

        #region public and private methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "PdfWrite";

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionPdfWrite instructionPdfWrite, string optionStartMark = "{",
            string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionPdfWrite = null;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string remainingLine, out Dictionary<PdfWriteE, string> optionsMap, optionStartMark, optionSeparator,
                optionEndMark))
            {
                instructionPdfWrite = new InstructionPdfWrite(line, lineNr, optionsMap);
            }
            return instructionPdfWrite != null;
        }

        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(PdfWriteE.File))
            {
                File = _optionsMap[PdfWriteE.File];
            }
        }

        /// <summary>
        /// Variables are replaced first and the result is then adapted with the script directory,
        /// so a path coming from a variable is adapted too. In the other order, AdaptFilePath would
        /// see the unreplaced variable key.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            File = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(File, false), fx.ScriptDirectory);
        }

        /// <summary>
        /// With ignoreEmpties true and File null or empty, only the command is returned.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var line =  ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(File))
            {
                line += ToScriptParameter(PdfWriteE.File.ToString(), File, multiline, tab);
            }
            return line;
        }

        #endregion public and private methods

        #region properties

        public string File { get; set; }

        #endregion propeties

        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            stringList.Add("File: " + File);
            return stringList;
        }
    }
}
