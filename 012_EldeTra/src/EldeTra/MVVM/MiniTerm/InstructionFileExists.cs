/*
 * Represents four file commands (existence check, copy, move and delete) with one instruction
 * type, and decides the active command from the script line itself. ParseLine copies a recognised
 * line's option map into string properties and then tests the line for each command name. That
 * test records the command to write back and rewrites options, so that move becomes a copy with
 * deletion and delete forces deletion. ResolveVariables substitutes variables into all seven
 * options and adapts the three paths against the script directory. GetAllowedCommands states which
 * options each command accepts.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionFileExists : InstructionBase
    {
        /// <summary>
        /// The whole list goes to the base constructor and to IsGeneric, so this one class matches
        /// any of the four names. The "!"-prefixed constants below are the same names, used to pick
        /// the active command.
        /// </summary>
        public static List<string> NAMES { get; } = new List<string>() { "fileexists", "filecopy", "filemove", "filedelete" };
        private const string _cmdFileExists = "!fileexists";
        private const string _cmdFileCopy = "!filecopy";
        private const string _cmdFileMove = "!filemove";
        private const string _cmdFileDelete = "!filedelete";

        public string FilePath { get; set; } = "";
        public string CopyToPath { get; set; } = "";
        public string MoveToPath { get; set; } = "";
        /// <summary>
        /// Kept as a string, not a bool. Move and delete overwrite it with "True" in ParseLine
        /// whatever the option said.
        /// </summary>
        public string DeleteIfExistent { get; set; } = "false";
        public string Variable { get; set; } = "";
        public string ActionTrue { get; set; } = "";
        public string ActionFalse { get; set; } = "";
        public string Name { get; } = "";

        private Dictionary<FileExistsE, string> _optionsMap = null;
        /// <summary>
        /// Empty until ParseLine finds one of the four commands in the line. GetCommand returns it,
        /// ToScriptLineInternal writes it, and the copy constructor carries it over.
        /// </summary>
        private string _COMMANDDYN = "";
        protected override string GetCommand()
        {
            return _COMMANDDYN;
        }

        public string COMMAND { get { return "!" + this.Name.ToLower(); } }
        public string COMMANDNEW { get { return "!" + this.Name.ToLower() + "?"; } }

        /// <summary>
        /// Parses straight away, so optionsMap must not be null, because ParseLine calls
        /// ContainsKey on it.
        /// </summary>
        public InstructionFileExists(string line, int lineNr, Dictionary<FileExistsE, string> optionsMap) : base(InstructionFileExists.NAMES, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies _COMMANDDYN so that the copy writes back the same command as its origin. The
        /// option map is not copied.
        /// </summary>
        public InstructionFileExists(InstructionFileExists origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.FilePath = origin.FilePath;
            this.CopyToPath = origin.CopyToPath;
            this.MoveToPath = origin.MoveToPath;
            this.DeleteIfExistent = origin.DeleteIfExistent;
            this.Variable = origin.Variable;
            this.ActionTrue = origin.ActionTrue;
            this.ActionFalse = origin.ActionFalse;
            this._COMMANDDYN = origin._COMMANDDYN;
        }

        /// <summary>
        /// Sets the out value to null first. When IsGeneric accepts the line for any name in NAMES,
        /// an instance is built from the option map it produced, and the return value reports
        /// whether that happened.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionFileExists instructionFileExists, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionFileExists = null;

            if (IsGeneric(fx, line, lineNr, InstructionFileExists.NAMES, out string _, out Dictionary<FileExistsE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionFileExists = new InstructionFileExists(line, lineNr, optionsMap);
            }
            return instructionFileExists != null;
        }

        /// <summary>
        /// Builds a new list on each call, mapping each command to the options it accepts.
        /// !filecopy takes no DeleteIfExistent or MoveToPath. !filemove takes MoveToPath but not
        /// CopyToPath, because ParseLine derives CopyToPath itself. !filedelete takes no
        /// destination.
        /// </summary>
        public static List<CommandFilter<FileExistsE>> GetAllowedCommands()
        {
            return new List<CommandFilter<FileExistsE>>()
            {
                new CommandFilter<FileExistsE>() { Command = _cmdFileExists, AllowedOptions = new List<FileExistsE>() { FileExistsE.FilePath, FileExistsE.CopyToPath, FileExistsE.DeleteIfExistent, FileExistsE.Variable, FileExistsE.ActionTrue, FileExistsE.ActionFalse } },
                new CommandFilter<FileExistsE>() { Command = _cmdFileCopy, AllowedOptions = new List<FileExistsE>() { FileExistsE.FilePath, FileExistsE.CopyToPath, FileExistsE.Variable, FileExistsE.ActionTrue, FileExistsE.ActionFalse } },
                new CommandFilter<FileExistsE>() { Command = _cmdFileDelete, AllowedOptions = new List<FileExistsE>() { FileExistsE.FilePath, FileExistsE.DeleteIfExistent, FileExistsE.Variable, FileExistsE.ActionTrue, FileExistsE.ActionFalse } },
                new CommandFilter<FileExistsE>() { Command = _cmdFileMove, AllowedOptions = new List<FileExistsE>() { FileExistsE.FilePath, FileExistsE.MoveToPath, FileExistsE.DeleteIfExistent, FileExistsE.Variable, FileExistsE.ActionTrue, FileExistsE.ActionFalse } },
            };
        }
        /// <summary>
        /// Option values are assigned first so that the command checks below can overwrite them.
        /// The fx argument is not used.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (this._optionsMap.ContainsKey(FileExistsE.FilePath)) { this.FilePath = this._optionsMap[FileExistsE.FilePath]; }
            if (this._optionsMap.ContainsKey(FileExistsE.CopyToPath)) { this.CopyToPath = this._optionsMap[FileExistsE.CopyToPath]; }
            if (this._optionsMap.ContainsKey(FileExistsE.MoveToPath)) { this.MoveToPath = this._optionsMap[FileExistsE.MoveToPath]; }
            if (this._optionsMap.ContainsKey(FileExistsE.DeleteIfExistent)) { this.DeleteIfExistent = this._optionsMap[FileExistsE.DeleteIfExistent]; }
            if (this._optionsMap.ContainsKey(FileExistsE.Variable)) { this.Variable = this._optionsMap[FileExistsE.Variable]; }
            if (this._optionsMap.ContainsKey(FileExistsE.ActionTrue)) { this.ActionTrue = this._optionsMap[FileExistsE.ActionTrue]; }
            if (this._optionsMap.ContainsKey(FileExistsE.ActionFalse)) { this.ActionFalse = this._optionsMap[FileExistsE.ActionFalse]; }

            // Move is expressed as copy plus delete. For example, {MoveToPath:b.txt} gives
            // CopyToPath "b.txt" and DeleteIfExistent "True", even if {DeleteIfExistent:false} was
            // also given. The text is copied before variables are resolved, and ResolveVariables
            // then resolves both fields separately.
            if (this.ContainsCommand(this.Line, _cmdFileMove)) { CopyToPath = MoveToPath; DeleteIfExistent = "True"; _COMMANDDYN = _cmdFileMove; }
            if (this.ContainsCommand(this.Line, _cmdFileDelete)) { DeleteIfExistent = "True"; _COMMANDDYN = _cmdFileDelete; }
            // The four checks are independent and run in this order. If more than one matched, the
            // last would set _COMMANDDYN while the earlier checks' changes to the options
            // remained. If none match, _COMMANDDYN stays empty.
            if (this.ContainsCommand(this.Line, _cmdFileExists)) { _COMMANDDYN = _cmdFileExists; }
            if (this.ContainsCommand(this.Line, _cmdFileCopy)) { _COMMANDDYN = _cmdFileCopy; }
        }
        /// <summary>
        /// Writes _COMMANDDYN as it is, with no "?" added. For a move, CopyToPath now equals
        /// MoveToPath, and both are written. With ignoreEmpties true, the empty defaults are
        /// skipped, but DeleteIfExistent ("false" by default) is always written.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string line = ToScriptCommand(_COMMANDDYN, multiline);

            if (!ignoreEmpties || !String.IsNullOrEmpty(FilePath)) { line += ToScriptParameter(FileExistsE.FilePath.ToString(), FilePath, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(CopyToPath)) { line += ToScriptParameter(FileExistsE.CopyToPath.ToString(), CopyToPath, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(MoveToPath)) { line += ToScriptParameter(FileExistsE.MoveToPath.ToString(), MoveToPath, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(DeleteIfExistent)) { line += ToScriptParameter(FileExistsE.DeleteIfExistent.ToString(), DeleteIfExistent, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(Variable)) { line += ToScriptParameter(FileExistsE.Variable.ToString(), Variable, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(ActionTrue)) { line += ToScriptParameter(FileExistsE.ActionTrue.ToString(), ActionTrue, multiline, tab); }
            if (!ignoreEmpties || !String.IsNullOrEmpty(ActionFalse)) { line += ToScriptParameter(FileExistsE.ActionFalse.ToString(), ActionFalse, multiline, tab); }

            return line;
        }
        /// <summary>
        /// Only the three path options go through AdaptFilePath against fx.ScriptDirectory. The
        /// flag, the variable name and both actions get variable substitution only.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            FilePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(FilePath, false), fx.ScriptDirectory);
            CopyToPath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(CopyToPath, false), fx.ScriptDirectory);
            MoveToPath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(MoveToPath, false), fx.ScriptDirectory);
            DeleteIfExistent = fx.ReplaceVariableKeyByVariableValue(DeleteIfExistent, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionTrue = fx.ReplaceVariableKeyByVariableValue(ActionTrue, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
        }

        /// <summary>
        /// Lists all seven options, one "Name: value" line each, optionally after a header line;
        /// _COMMANDDYN is not included.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> list = new List<string>();
            if (withHeader) { list.Add(this.InstructionName + ": parameters"); }
            list.Add("FilePath: " + FilePath);
            list.Add("CopyToPath: " + CopyToPath);
            list.Add("MoveToPath: " + MoveToPath);
            list.Add("DeleteIfExistent: " + DeleteIfExistent);
            list.Add("Variable: " + Variable);
            list.Add("ActionTrue: " + ActionTrue);
            list.Add("ActionFalse: " + ActionFalse);
            return list;
        }

    }
}
