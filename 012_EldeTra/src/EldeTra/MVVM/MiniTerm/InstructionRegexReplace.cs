/*
 * Holds the parameters of a regex replace instruction in a script: pattern, replacement, input
 * text, target variable and a match count, all as strings. IsCommand checks the line against
 * "!regexreplace" through InstructionBase.IsGeneric and builds an instance whose constructor fills
 * the properties from the option map via ParseLine. ResolveVariables expands script variables in
 * every property, and ToScriptLineInternal and ToStringList render them back out. No regular
 * expression is evaluated in this class.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
	public class InstructionRegexReplace : InstructionBase
	{
		/// <summary>
		/// Lower-cased when building the command strings, giving "!regexreplace" and
		/// "!regexreplace?".
		/// </summary>
		public static string NAME { get; } = "RegexReplace";
		private Dictionary<RegexReplaceE, string> _optionsMap;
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

		public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionRegexReplace instructionRegexReplace, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
		{
			// Left null unless IsGeneric accepts the line, so the return value reports whether an
			// instance was built. The error text is dropped.
			instructionRegexReplace = null;
			if (InstructionBase.IsGeneric<RegexReplaceE>(fx, line, lineNr, COMMAND, out string error, out Dictionary<RegexReplaceE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
				instructionRegexReplace = new InstructionRegexReplace(line, lineNr, optionsMap);
			}

			return instructionRegexReplace != null;
		}

		public string Pattern { get; set; } = "";
		
		public string Replacement { get; set; } = "";
		
		/// <summary>
		/// Text and Variable both default to a carriage return plus line feed, and Matches to "0".
		/// These defaults survive when the option is absent and, being non-empty, are written even
		/// with ignoreEmpties.
		/// </summary>
		public string Text { get; set; } = "\r\n";
		
		public string Variable { get; set; } = "\r\n";
		
		public string Matches { get; set; } = "0";

		public InstructionRegexReplace(string line, int lineNr, Dictionary<RegexReplaceE, string> optionsMap) : base(NAME, line, lineNr)
		{
			// Assigned first because ParseLine reads it.
			_optionsMap = optionsMap;
			ParseLine(null);
		}

		public InstructionRegexReplace(InstructionRegexReplace origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
		{
			Pattern = origin.Pattern;
			Replacement = origin.Replacement;
			Text = origin.Text;
			Variable = origin.Variable;
			Matches = origin.Matches;
		}

		protected override void ParseLine(IScriptFx fx)
		{
			// Only present keys overwrite, so an absent Pattern or Replacement stays empty rather
			// than null.
			if (_optionsMap.ContainsKey(RegexReplaceE.Pattern))
			{
				Pattern = _optionsMap[RegexReplaceE.Pattern];
			}
			if (_optionsMap.ContainsKey(RegexReplaceE.Replacement))
			{
				Replacement = _optionsMap[RegexReplaceE.Replacement];
			}
			if (_optionsMap.ContainsKey(RegexReplaceE.Text))
			{
				Text = _optionsMap[RegexReplaceE.Text];
			}
			if (_optionsMap.ContainsKey(RegexReplaceE.Variable))
			{
				Variable = _optionsMap[RegexReplaceE.Variable];
			}
			if (_optionsMap.ContainsKey(RegexReplaceE.Matches))
			{
				Matches = _optionsMap[RegexReplaceE.Matches];
			}
		}

		protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
		{
			// The five parameters are appended in a fixed order. ignoreEmpties can drop only
			// Pattern or Replacement, unless the line set one of the others to empty.
			string line = ToScriptCommand(COMMANDNEW, multiline);
			if (!ignoreEmpties || !string.IsNullOrEmpty(Pattern))
			{
				line += ToScriptParameter(RegexReplaceE.Pattern.ToString(), Pattern, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Replacement))
			{
				line += ToScriptParameter(RegexReplaceE.Replacement.ToString(), Replacement, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Text))
			{
				line += ToScriptParameter(RegexReplaceE.Text.ToString(), Text, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
			{
				line += ToScriptParameter(RegexReplaceE.Variable.ToString(), Variable, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Matches))
			{
				line += ToScriptParameter(RegexReplaceE.Matches.ToString(), Matches, multiline, tab);
			}

			return line;
		}

		protected override void ResolveVariables(IScriptFx fx)
		{
			// Substitution runs on all five properties, Pattern included, so a variable's value
			// becomes part of the pattern.
			Pattern = fx.ReplaceVariableKeyByVariableValue(Pattern, false);
			Replacement = fx.ReplaceVariableKeyByVariableValue(Replacement, false);
			Text = fx.ReplaceVariableKeyByVariableValue(Text, false);
			Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
			Matches = fx.ReplaceVariableKeyByVariableValue(Matches, false);
		}

		public override List<string> ToStringList(bool withHeader = false)
		{
			List<string> instructions = new List<string>();
			if (withHeader)
			{
				instructions.Add(InstructionName + ": parameters");
			}

			instructions.Add("Pattern: " + Pattern);
			instructions.Add("Replacement: " + Replacement);
			instructions.Add("Text: " + Text);
			instructions.Add("Variable: " + Variable);
			instructions.Add("Matches: " + Matches);

			return instructions;
		}
	}
}
