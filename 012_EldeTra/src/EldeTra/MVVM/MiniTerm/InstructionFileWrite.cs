/*
 * Holds the path, content and append flag of a file-write script command, taken from a parsed
 * option map and written back as script text. ParseLine copies only the keys that are present, so
 * absent options stay null. ResolveVariables substitutes variables into all three values and
 * adapts the path against the script directory. ToStringList gives a short summary in which the
 * content is flattened and shortened.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionFileWrite : InstructionBase
    {
        /// <summary>
        /// Source of both command strings: "!filewrite" is matched by IsCommand, and "!filewrite?"
        /// is returned by GetCommand and written by ToScriptLineInternal.
        /// </summary>
        public static string NAME { get; } = "FileWrite";

        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        public string FilePath { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// A string with no default, so it is null unless the map supplies Append.
        /// </summary>
        public string Append { get; set; }

        private Dictionary<FileWriteE, string> _optionsMap = null;

        /// <summary>
        /// Parses immediately, so optionsMap must not be null when this runs.
        /// </summary>
        public InstructionFileWrite(string line, int lineNr, Dictionary<FileWriteE, string> optionsMap) : base(InstructionFileWrite.NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies only the three values; the option map stays unset on the copy.
        /// </summary>
        public InstructionFileWrite(InstructionFileWrite origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.FilePath = origin.FilePath;
            this.Content = origin.Content;
            this.Append = origin.Append;
        }

        protected override string GetCommand()
        {
            return InstructionFileWrite.COMMANDNEW;
        }

        /// <summary>
        /// Sets the out value to null first and builds an instance only when IsGeneric accepts the
        /// line for "!filewrite"; the return value reports whether one was made.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionFileWrite instructionFileWrite, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionFileWrite = null;

            if (IsGeneric(fx, line, lineNr, InstructionFileWrite.COMMAND, out string _, out Dictionary<FileWriteE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionFileWrite = new InstructionFileWrite(line, lineNr, optionsMap);
            }
            return instructionFileWrite != null;
        }
        protected override void ParseLine(IScriptFx fx)
        {
            if (this._optionsMap.ContainsKey(FileWriteE.FilePath)) { this.FilePath = this._optionsMap[FileWriteE.FilePath]; }
            if (this._optionsMap.ContainsKey(FileWriteE.Content)) { this.Content = this._optionsMap[FileWriteE.Content]; }
            if (this._optionsMap.ContainsKey(FileWriteE.Append)) { this.Append = this._optionsMap[FileWriteE.Append]; }
        }

        /// <summary>
        /// With ignoreEmpties false, all three parameters are written even when null. With it true,
        /// null or empty ones are left out.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string line = ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || !String.IsNullOrEmpty(FilePath)) { line += ToScriptParameter(FileWriteE.FilePath.ToString(), FilePath, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Content)) { line += ToScriptParameter(FileWriteE.Content.ToString(), Content, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Append)) { line += ToScriptParameter(FileWriteE.Append.ToString(), Append, multiline, tab); }

            return line;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            FilePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(FilePath, false), fx.ScriptDirectory);
            Content = fx.ReplaceVariableKeyByVariableValue(Content, false);
            Append = fx.ReplaceVariableKeyByVariableValue(Append, false);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> list = new List<string>();
            if (withHeader) { list.Add(this.InstructionName + ": parameters"); }
            list.Add("FilePath: " + FilePath);
            // Flattens line breaks to "/", keeps at most 25 characters and always appends "(...)".
            // For example, "ab" + newline + "cd" becomes "ab/cd(...)", and null content gives
            // "Content: (...)".
            string content = (Content ?? "").Replace(Environment.NewLine, "/");
            list.Add("Content: " + content.Substring(0, Math.Min(25, content.Length)) + "(...)");
            list.Add("Append: " + Append);
            return list;
        }
    }
}
