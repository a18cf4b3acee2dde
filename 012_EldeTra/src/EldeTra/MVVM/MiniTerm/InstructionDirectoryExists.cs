/*
 * Handles five directory script commands with one instruction type: exists, copy, move, delete and
 * create. IsCommand matches a line against NAMES and builds an instance from the option map.
 * ParseLine copies the options into string properties, then looks in the line for the command
 * actually used, sets the flags that command implies and records the command text in _COMMANDDYN.
 * GetCommand and ToScriptLineInternal write that field back, so the script line keeps the command
 * it was parsed from. ResolveVariables rewrites the properties through IScriptFx, and ToStringList
 * lists them for display.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Options:
    /// DirectoryExists       path of directory.
    /// DirectoryCopy     path of directory.
    /// DirectoryMove     path of directory.
    /// DirectoryDelete       path of directory.
    /// DirectoryCreate       path of directory.
    /// </summary>
    public class InstructionDirectoryExists : InstructionBase
    {
        #region Line command

        //Parsing commands
        private const string _cmdDirectoryExists = "!directoryexists";
        /// <summary>
        /// Command names that ParseLine searches for in Line; together with the exists name above
        /// they make up the five.
        /// </summary>
        private const string _cmdDirectoryCopy = "!directorycopy";
        private const string _cmdDirectoryMove = "!directorymove";
        private const string _cmdDirectoryDelete = "!directorydelete";
        private const string _cmdDirectoryCreate = "!directorycreate";

        /// <summary>
        /// Set by ParseLine or taken over by the copy constructor. It stays empty when no command
        /// name is found in Line, and GetCommand then returns the empty string.
        /// </summary>
        private string _COMMANDDYN = "";
        protected override string GetCommand() => _COMMANDDYN;

        public string COMMAND => "!" + Name.ToLower();
        public string COMMANDNEW => "!" + Name.ToLower() + "?";

        #endregion

        /// <summary>
        /// Matches against all five names in NAMES at once. Which name the line holds is not taken
        /// from containedCommand here; ParseLine finds it again. Returns false with a null instance
        /// when IsGeneric does not accept the line.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionDirectoryExists instructionDirectoryExists, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionDirectoryExists = null;
            string containedCommand;
            Dictionary<DirectoryExistsE, string> options;
            if (InstructionBase.IsGeneric<DirectoryExistsE>(fx, line, lineNr, NAMES, out containedCommand, out options, optionStartMark, optionSeparator, optionEndMark))
            {
                instructionDirectoryExists = new InstructionDirectoryExists(line, lineNr, options);
            }
            return instructionDirectoryExists != null;
        }

        /// <summary>
        /// Each command has its own set of option keys. Move is the only one taking MoveToPath, and
        /// CopyToPath is allowed only for exists and copy.
        /// </summary>
        public static List<CommandFilter<DirectoryExistsE>> GetAllowedCommands()
        {
            return new List<CommandFilter<DirectoryExistsE>>()
            {
                new CommandFilter<DirectoryExistsE>() { Command = _cmdDirectoryExists, AllowedOptions = new List<DirectoryExistsE>() { DirectoryExistsE.DirectoryPath, DirectoryExistsE.CopyToPath, DirectoryExistsE.DeleteIfExistent, DirectoryExistsE.CreateIfNotExistent, DirectoryExistsE.Variable, DirectoryExistsE.ActionTrue, DirectoryExistsE.ActionFalse } },
                new CommandFilter<DirectoryExistsE>() { Command = _cmdDirectoryCopy, AllowedOptions = new List<DirectoryExistsE>() { DirectoryExistsE.DirectoryPath, DirectoryExistsE.CopyToPath, DirectoryExistsE.Variable, DirectoryExistsE.ActionTrue, DirectoryExistsE.ActionFalse } },
                new CommandFilter<DirectoryExistsE>() { Command = _cmdDirectoryDelete, AllowedOptions = new List<DirectoryExistsE>() { DirectoryExistsE.DirectoryPath, DirectoryExistsE.DeleteIfExistent, DirectoryExistsE.Variable, DirectoryExistsE.ActionTrue, DirectoryExistsE.ActionFalse } },
                new CommandFilter<DirectoryExistsE>() { Command = _cmdDirectoryMove, AllowedOptions = new List<DirectoryExistsE>() { DirectoryExistsE.DirectoryPath, DirectoryExistsE.MoveToPath, DirectoryExistsE.DeleteIfExistent, DirectoryExistsE.Variable, DirectoryExistsE.ActionTrue, DirectoryExistsE.ActionFalse } },
                new CommandFilter<DirectoryExistsE>() { Command = _cmdDirectoryCreate, AllowedOptions = new List<DirectoryExistsE>() { DirectoryExistsE.DirectoryPath, DirectoryExistsE.CreateIfNotExistent, DirectoryExistsE.Variable, DirectoryExistsE.ActionTrue, DirectoryExistsE.ActionFalse } },
            };
        }

        #region Properties

        /// <summary>
        /// DirectoryPath of the DirectoryPath to check for existence
        /// </summary>
        public string DirectoryPath
        {
            get;
            set;
        } = "";
        /// <summary>
        /// CopyToPath path of directory.
        /// </summary>
        public string CopyToPath
        {
            get;
            set;
        } = "";
        /// <summary>
        /// MoveTo path of directory.
        /// </summary>
        public string MoveToPath
        {
            get;
            set;
        } = "";
        /// <summary>
        /// Create True/False
        /// </summary>
        public string Create
        {
            // Defaults to "false"; ParseLine sets it to "True" for the create command, whatever
            // the option said.
            get;
            set;
        } = "false";
        /// <summary>
        /// Delete file if existent True/False
        /// </summary>
        public string DeleteIfExistent
        {
            // ParseLine sets this to "True" for move and delete, overriding any option value.
            get;
            set;
        } = "false";
        /// <summary>
        /// Create file if not existent True/False
        /// </summary>
        public string CreateIfNotExistent
        {
            get;
            set;
        } = "false";
        /// <summary>
        /// Variable to assign the result True/False.
        /// Confirmation: true means exist, false not exist.
        /// </summary>
        public string Variable
        {
            get;
            set;
        } = "";
        /// <summary>
        /// Action to execute if confirmed: true or yes
        /// </summary>
        public string ActionTrue
        {
            get;
            set;
        } = "";
        /// <summary>
        /// Action to execute if not confirmed
        /// </summary>
        public string ActionFalse
        {
            get;
            set;
        } = "";

        /// <summary>
        /// Lower-case names without the leading "!", used both for matching in IsCommand and in the
        /// base constructor.
        /// </summary>
        public static List<string> NAMES { get; } = new List<string>() { "directoryexists", "directorycopy", "directorymove", "directorydelete", "directorycreate" };

        public string Name { get; } = "";

        #endregion Properties

        /// <summary>
        /// Stores the map before ParseLine, which reads it. fx is null, and ParseLine here does not
        /// use it.
        /// </summary>
        public InstructionDirectoryExists(string line, int lineNr, Dictionary<DirectoryExistsE, string> optionsMap)
            : base(NAMES, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// The copy takes over the option values and the detected command; _optionsMap is not
        /// carried over.
        /// </summary>
        public InstructionDirectoryExists(InstructionDirectoryExists origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            DirectoryPath = origin.DirectoryPath;
            CopyToPath = origin.CopyToPath;
            MoveToPath = origin.MoveToPath;
            Create = origin.Create;
            DeleteIfExistent = origin.DeleteIfExistent;
            CreateIfNotExistent = origin.CreateIfNotExistent;
            Variable = origin.Variable;
            ActionTrue = origin.ActionTrue;
            ActionFalse = origin.ActionFalse;
            // Taken over because ParseLine is not run on the copy; without it the copy would write
            // back an empty command.
            _COMMANDDYN = origin._COMMANDDYN;
        }

        /// <summary>
        /// Read only by ParseLine.
        /// </summary>
        private Dictionary<DirectoryExistsE, string> _optionsMap;

        /// <summary>
        /// Options are applied first and the command checks after, so values implied by the command
        /// win over option values.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(DirectoryExistsE.DirectoryPath))
            {
                DirectoryPath = _optionsMap[DirectoryExistsE.DirectoryPath];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.CopyToPath))
            {
                CopyToPath = _optionsMap[DirectoryExistsE.CopyToPath];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.MoveToPath))
            {
                MoveToPath = _optionsMap[DirectoryExistsE.MoveToPath];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.Create))
            {
                Create = _optionsMap[DirectoryExistsE.Create];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.DeleteIfExistent))
            {
                DeleteIfExistent = _optionsMap[DirectoryExistsE.DeleteIfExistent];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.CreateIfNotExistent))
            {
                CreateIfNotExistent = _optionsMap[DirectoryExistsE.CreateIfNotExistent];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.Variable))
            {
                Variable = _optionsMap[DirectoryExistsE.Variable];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.ActionTrue))
            {
                ActionTrue = _optionsMap[DirectoryExistsE.ActionTrue];
            }
            if (_optionsMap.ContainsKey(DirectoryExistsE.ActionFalse))
            {
                ActionFalse = _optionsMap[DirectoryExistsE.ActionFalse];
            }
            // A move is handled as a copy to MoveToPath with the delete flag set. CopyToPath is
            // overwritten by MoveToPath, which is still empty if the move line gave no MoveToPath.
            // For example, a move line with MoveToPath "out" ends with CopyToPath "out" and
            // DeleteIfExistent "True".
            if (ContainsCommand(Line, _cmdDirectoryMove))
            {
                CopyToPath = MoveToPath;
                DeleteIfExistent = "True";
                _COMMANDDYN = "!directorymove?";
            }
            if (ContainsCommand(Line, _cmdDirectoryDelete))
            {
                DeleteIfExistent = "True";
                _COMMANDDYN = "!directorydelete?";
            }
            if (ContainsCommand(Line, _cmdDirectoryCreate))
            {
                Create = "True";
                _COMMANDDYN = "!directorycreate?";
            }
            // The checks run in sequence, so if Line held more than one name the later check would
            // decide _COMMANDDYN. Exists and copy imply no flags.
            if (ContainsCommand(Line, _cmdDirectoryExists))
            {
                _COMMANDDYN = "!directoryexists?";
            }
            if (ContainsCommand(Line, _cmdDirectoryCopy))
            {
                _COMMANDDYN = "!directorycopy?";
            }
        }


        /// <summary>
        /// Written with the detected command. With ignoreEmpties true, the three flag properties
        /// still appear because they default to "false", while empty paths and actions are left
        /// out. A move line writes CopyToPath and MoveToPath with the same value.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string result = ToScriptCommand(_COMMANDDYN, multiline);
            if (!ignoreEmpties || !String.IsNullOrEmpty(DirectoryPath)) { result += ToScriptParameter(DirectoryExistsE.DirectoryPath.ToString(), DirectoryPath, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(CopyToPath)) { result += ToScriptParameter(DirectoryExistsE.CopyToPath.ToString(), CopyToPath, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(MoveToPath)) { result += ToScriptParameter(DirectoryExistsE.MoveToPath.ToString(), MoveToPath, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(Create)) { result += ToScriptParameter(DirectoryExistsE.Create.ToString(), Create, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(DeleteIfExistent)) { result += ToScriptParameter(DirectoryExistsE.DeleteIfExistent.ToString(), DeleteIfExistent, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(CreateIfNotExistent)) { result += ToScriptParameter(DirectoryExistsE.CreateIfNotExistent.ToString(), CreateIfNotExistent, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(Variable)) { result += ToScriptParameter(DirectoryExistsE.Variable.ToString(), Variable, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ActionTrue)) { result += ToScriptParameter(DirectoryExistsE.ActionTrue.ToString(), ActionTrue, multiline, tab); };
            if (!ignoreEmpties || !String.IsNullOrEmpty(ActionFalse)) { result += ToScriptParameter(DirectoryExistsE.ActionFalse.ToString(), ActionFalse, multiline, tab); };           
            return result;
        }

        /// <summary>
        /// Path properties get variable replacement and are then passed with fx.ScriptDirectory to
        /// AdaptFilePath. Flags, Variable and actions get variable replacement only, and the
        /// instance is changed in place.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            DirectoryPath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(DirectoryPath, false), fx.ScriptDirectory);
            CopyToPath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(CopyToPath, false), fx.ScriptDirectory);
            MoveToPath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(MoveToPath, false), fx.ScriptDirectory);
            Create = fx.ReplaceVariableKeyByVariableValue(Create, false);
            DeleteIfExistent = fx.ReplaceVariableKeyByVariableValue(DeleteIfExistent, false);
            CreateIfNotExistent = fx.ReplaceVariableKeyByVariableValue(CreateIfNotExistent, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            ActionTrue = fx.ReplaceVariableKeyByVariableValue(ActionTrue, false);
            ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);

        }

        /// <summary>
        /// One "Name: value" line per property, preceded by a header from InstructionName when
        /// withHeader is true.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> result = new List<string>();
            if (withHeader)
            {
                result.Add(this.InstructionName + ": parameters");
            }
            result.Add("DirectoryPath: " + DirectoryPath);
            result.Add("CopyToPath: " + CopyToPath);
            result.Add("MoveToPath: " + MoveToPath);
            result.Add("Create: " + Create);
            result.Add("DeleteIfExistent: " + DeleteIfExistent);
            result.Add("CreateIfNotExistent: " + CreateIfNotExistent);
            result.Add("Variable: " + Variable);
            result.Add("ActionTrue: " + ActionTrue);
            result.Add("ActionFalse: " + ActionFalse);
            return result;
        }


    }
}
