/*
 * Holds the settings of a script instruction naming an executable to start, with arguments, a
 * working directory and a hidden flag, all kept as strings. IsCommand checks a line against
 * "!runexecutable" through InstructionBase.IsGeneric and builds an instance whose constructor
 * copies the parsed options into properties. ResolveVariables expands variables in each property
 * and also passes the two path properties through fx.AdaptFilePath with the script's directory.
 * ToScriptLineInternal and ToStringList render the properties back, and no process is started in
 * this class.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
	public class InstructionRunExecutable : InstructionBase
	{
		public static string NAME { get; } = "RunExecutable";
		private Dictionary<RunExecutableE, string> _optionsMap;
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

		public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionRunExecutable instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
		{
			// Stays null when IsGeneric rejects the line, which makes the method return false. The
			// error string is dropped.
			instruction = null;
			if (InstructionBase.IsGeneric<RunExecutableE>(fx, line, lineNr, COMMAND, out string error, out Dictionary<RunExecutableE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
				instruction = new InstructionRunExecutable(line, lineNr, optionsMap);
			}

			return instruction != null;
		}
		
		/// <summary>
		/// None of the four properties has a default, so an option missing from the line leaves its
		/// property null.
		/// </summary>
		public string ExecutablePath { get; set; }
		
		public string Arguments { get; set; }
		
		public string WorkingDirectory { get; set; }
		
		public string Hidden { get; set; }

		public InstructionRunExecutable(string line, int lineNr, Dictionary<RunExecutableE, string> optionsMap) : base(NAME, line, lineNr)
		{
			// Set before ParseLine, which reads the map and nothing else.
			_optionsMap = optionsMap;
			ParseLine(null);
		}

		public InstructionRunExecutable(InstructionRunExecutable origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
		{
			// Copies the four properties and the base name, line and line number. The options map
			// is not copied.
			ExecutablePath = origin.ExecutablePath;
			Arguments = origin.Arguments;
			WorkingDirectory = origin.WorkingDirectory;
			Hidden = origin.Hidden;
		}

		protected override void ParseLine(IScriptFx fx)
		{
			if (_optionsMap.ContainsKey(RunExecutableE.ExecutablePath))
			{
				ExecutablePath = _optionsMap[RunExecutableE.ExecutablePath];
			}
			if (_optionsMap.ContainsKey(RunExecutableE.Arguments))
			{
				Arguments = _optionsMap[RunExecutableE.Arguments];
			}
			if (_optionsMap.ContainsKey(RunExecutableE.WorkingDirectory))
			{
				WorkingDirectory = _optionsMap[RunExecutableE.WorkingDirectory];
			}
			if (_optionsMap.ContainsKey(RunExecutableE.Hidden))
			{
				Hidden = _optionsMap[RunExecutableE.Hidden];
			}
		}

		protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
		{
			string line = ToScriptCommand(COMMANDNEW, multiline);
			// With ignoreEmpties true, any option that was never given is null and left out.
			// Otherwise all four are written in this order.
			if (!ignoreEmpties || !string.IsNullOrEmpty(ExecutablePath))
			{
				line += ToScriptParameter(RunExecutableE.ExecutablePath.ToString(), ExecutablePath, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Arguments))
			{
				line += ToScriptParameter(RunExecutableE.Arguments.ToString(), Arguments, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(WorkingDirectory))
			{
				line += ToScriptParameter(RunExecutableE.WorkingDirectory.ToString(), WorkingDirectory, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Hidden))
			{
				line += ToScriptParameter(RunExecutableE.Hidden.ToString(), Hidden, multiline, tab);
			}

			return line;
		}

		protected override void ResolveVariables(IScriptFx fx)
		{
			// Variables are expanded first, and the result is then adapted against
			// fx.ScriptDirectory. The same two steps apply to WorkingDirectory, while Arguments
			// and Hidden get substitution only.
			ExecutablePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(ExecutablePath, false), fx.ScriptDirectory);
			Arguments = fx.ReplaceVariableKeyByVariableValue(Arguments, false);
			WorkingDirectory = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(WorkingDirectory, false), fx.ScriptDirectory);
			Hidden = fx.ReplaceVariableKeyByVariableValue(Hidden, false);
		}

		public override List<string> ToStringList(bool withHeader = false)
		{
			// Optional header, then one "Name: value" line per property. A null value shows as
			// nothing after the colon.
			List<string> instructions = new List<string>();
			if (withHeader)
			{
				instructions.Add(InstructionName + ": parameters");
			}

			instructions.Add("ExecutablePath: " + ExecutablePath);
			instructions.Add("Arguments: " + Arguments);
			instructions.Add("WorkingDirectory: " + WorkingDirectory);
			instructions.Add("Hidden: " + Hidden);

			return instructions;
		}

	}
}
