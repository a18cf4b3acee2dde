/*
 * Holds a send instruction with two string options, an alias and the data to send. IsCommand
 * matches a line against "!send" via InstructionBase.IsGeneric, and the constructor copies the
 * present options into Alias and Data. ResolveVariables expands script variables in both, and
 * ToScriptLineInternal and ToStringList write them back out.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
	public class InstructionSend : InstructionBase
	{
		public static string NAME { get; } = "Send";
		private Dictionary<SendE, string> _optionsMap;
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

		public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionSend instructionSend, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
		{
			// Null unless IsGeneric accepts the line, and the returned bool reports whether an
			// instance exists. The error text is discarded.
			instructionSend = null;
			if (InstructionBase.IsGeneric<SendE>(fx, line, lineNr, COMMAND, out string error, out Dictionary<SendE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
				instructionSend = new InstructionSend(line, lineNr, optionsMap);
			}

			return instructionSend != null;
		}
		
		/// <summary>
		/// Neither property has a default, so an option absent from the line stays null and is
		/// omitted when ignoreEmpties is true.
		/// </summary>
		public string Alias { get; set; }

		public string Data { get; set; }

		public InstructionSend(string line, int lineNr, Dictionary<SendE, string> optionsMap) : base(NAME, line, lineNr)
		{
			// The map is assigned before ParseLine reads it.
			_optionsMap = optionsMap;
			ParseLine(null);
		}

		/// <summary>
		/// Copies Alias, Data and the base name, line and line number, but not the options map.
		/// </summary>
		public InstructionSend(InstructionSend origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
		{
			Alias = origin.Alias;
			Data = origin.Data;
		}

		protected override void ParseLine(IScriptFx fx)
		{
			if (_optionsMap.ContainsKey(SendE.Alias))
			{
				Alias = _optionsMap[SendE.Alias];
			}
			if (_optionsMap.ContainsKey(SendE.Data))
			{
				Data = _optionsMap[SendE.Data];
			}
		}

		protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
		{
			// Writes Alias then Data after the "!send?" command form. Each is skipped only when
			// ignoreEmpties is set and it is null or empty.
			string line = ToScriptCommand(COMMANDNEW, multiline);
			if (!ignoreEmpties || !string.IsNullOrEmpty(Alias))
			{
				line += ToScriptParameter(SendE.Alias.ToString(), Alias, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Data))
			{
				line += ToScriptParameter(SendE.Data.ToString(), Data, multiline, tab);
			}

			return line;
		}

		protected override void ResolveVariables(IScriptFx fx)
		{
			Alias = fx.ReplaceVariableKeyByVariableValue(Alias, false);
			Data = fx.ReplaceVariableKeyByVariableValue(Data, false);
		}

		public override List<string> ToStringList(bool withHeader = false)
		{
			List<string> instructions = new List<string>();
			if (withHeader)
			{
				// Optional header, followed by the two "Name: value" lines.
				instructions.Add(InstructionName + ": parameters");
			}

			instructions.Add("Alias: " + Alias);
			instructions.Add("Data: " + Data);

			return instructions;
		}
	}

}
