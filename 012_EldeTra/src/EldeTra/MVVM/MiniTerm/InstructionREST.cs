/*
 * Holds one script instruction that describes a REST call, built from a parsed option map and
 * turned back into script text. IsCommand hands the line to InstructionBase.IsGeneric with the
 * "!rest" command. On success it constructs an instance, and the constructor copies each present
 * option into a string property through ParseLine. ResolveVariables then rewrites those properties
 * through the script's variables, ToCommandType and ToBodyType convert the text into RestSharp
 * enum values, and ToScriptLineInternal and ToStringList render the properties back out. Every
 * option is held as a string, including the flag-like ShowErrors.
 */
using System.Collections.Generic;
using RestSharp;
using System;

namespace EldeTra.MVVM.MiniTerm
{
	public class InstructionREST : InstructionBase
	{
		public static string NAME { get; } = "REST";
		/// <summary>
		/// Options parsed from the script line. ParseLine reads this map, so it must be assigned
		/// before ParseLine runs.
		/// </summary>
		private Dictionary<RESTE, string> _optionsMap;
		protected override string GetCommand()
		{
			return COMMANDNEW;
		}

		/// <summary>
		/// Computed from NAME on each access, so for "REST" it yields "!rest". IsCommand and
		/// GetAllowedCommands use this form.
		/// </summary>
		public static string COMMAND
		{
			get
			{
				return "!" + NAME.ToLower();
			}
		}

		/// <summary>
		/// Same as COMMAND with a trailing "?", giving "!rest?". This is what GetCommand returns
		/// and what serialization writes.
		/// </summary>
		public static string COMMANDNEW
		{
			get
			{
				return "!" + NAME.ToLower() + "?";
			}
		}

		public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionREST instruction, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
		{
			// Reset first so a line that fails to match leaves the caller with null and the method
			// returns false. The error text from IsGeneric is discarded.
			instruction = null;
			if (InstructionBase.IsGeneric<RESTE>(fx, line, lineNr, COMMAND, out string error, out Dictionary<RESTE, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
				instruction = new InstructionREST(line, lineNr, optionsMap);
			}

			return instruction != null;
		}

		public string ApiServerUrl { get; set; }
		
		public string CommandType { get; set; } // http command

		/// <summary>
		/// Upper-cases the text before a case-sensitive Enum.Parse, so "post" is looked up as
		/// "POST". A name with no matching Method member throws ArgumentException, and a null
		/// CommandType throws before parsing.
		/// </summary>
		public Method ToCommandType()
		{
			return (Method)Enum.Parse(typeof(Method), CommandType.ToUpper());
		}
		
		public string Command { get; set; }
		
		public string BodyType { get; set; }

		public enum BodyTypeE
		{
			Json
		}

		/// <summary>
		/// Normalizes casing first, so "JSON" becomes "Json", then parses it as a DataFormat name.
		/// Unknown names throw.
		/// </summary>
		public DataFormat ToBodyType()
		{
			return (DataFormat)Enum.Parse(typeof(DataFormat), CapitalizeFirstLetter(BodyType));
		}
		
		public string Body { get; set; }
		
		public string ShowErrors { get; set; } = "false";
		
		public string Variable { get; set; } = "";


		public string ActionFalse { get; set; } = "";

		/// <summary>
		/// Upper-cases the first character and lower-cases the rest, so "jSON" gives "Json". An
		/// empty or null string throws at text[0].
		/// </summary>
		public static string CapitalizeFirstLetter(string text)
		{
			text = char.ToUpper(text[0]) + text.Substring(1).ToLower();
			return text;
		}

		/// <summary>
		/// Builds a new list on each call holding one filter, for the "!rest" command, that permits
		/// all eight REST options.
		/// </summary>
		public static List<CommandFilter<RESTE>> GetAllowedCommands()
		{
			List<CommandFilter<RESTE>> allowedCommands = new List<CommandFilter<RESTE>>() {
				new CommandFilter<RESTE>() {
					Command = InstructionREST.COMMAND,
					AllowedOptions = new List<RESTE>() {
						RESTE.ApiServerUrl,
						RESTE.CommandType,
						RESTE.Command,
						RESTE.BodyType,
						RESTE.Body,
						RESTE.ShowErrors,
						RESTE.Variable,
						RESTE.ActionFalse
					}
				}
			};

			return allowedCommands;
		}

		public InstructionREST(string line, int lineNr, Dictionary<RESTE, string> optionsMap) : base(NAME, line, lineNr)
		{
			// Stored before ParseLine because ParseLine reads the map. fx is passed as null since
			// parsing uses only the map.
			_optionsMap = optionsMap;
			ParseLine(null);
		}

		/// <summary>
		/// Copies the eight option properties plus the base name, line and line number. The options
		/// map stays unset in the copy.
		/// </summary>
		public InstructionREST(InstructionREST origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
		{
			ApiServerUrl = origin.ApiServerUrl;
			CommandType = origin.CommandType;
			Command = origin.Command;
			BodyType = origin.BodyType;
			Body = origin.Body;
			ShowErrors = origin.ShowErrors;
			Variable = origin.Variable;
			ActionFalse = origin.ActionFalse;
		}

		protected override void ParseLine(IScriptFx fx)
		{
			// Only keys present in the map overwrite a property, so absent options keep their
			// initializers. ShowErrors stays "false", Variable and ActionFalse stay empty, and the
			// rest stay null.
			if (_optionsMap.ContainsKey(RESTE.ApiServerUrl))
			{
				ApiServerUrl = _optionsMap[RESTE.ApiServerUrl];
			}
			if (_optionsMap.ContainsKey(RESTE.CommandType))
			{
				CommandType = _optionsMap[RESTE.CommandType];
			}
			if (_optionsMap.ContainsKey(RESTE.Command))
			{
				Command = _optionsMap[RESTE.Command];
			}
			if (_optionsMap.ContainsKey(RESTE.BodyType))
			{
				BodyType = _optionsMap[RESTE.BodyType];
			}
			if (_optionsMap.ContainsKey(RESTE.Body))
			{
				Body = _optionsMap[RESTE.Body];
			}
			if (_optionsMap.ContainsKey(RESTE.ShowErrors))
			{
				ShowErrors = _optionsMap[RESTE.ShowErrors];
			}
			if (_optionsMap.ContainsKey(RESTE.Variable))
			{
				Variable = _optionsMap[RESTE.Variable];
			}
			if (_optionsMap.ContainsKey(RESTE.ActionFalse))
			{
				ActionFalse = _optionsMap[RESTE.ActionFalse];
			}
		}

		protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
		{
			// Starts from the "!rest?" form. With ignoreEmpties false, each of the eight
			// parameters is appended in this fixed order even when null. With it true, null or
			// empty ones are skipped, though ShowErrors' default "false" is still written because
			// it is non-empty.
			string line = ToScriptCommand(COMMANDNEW, multiline);
			if (!ignoreEmpties || !string.IsNullOrEmpty(ApiServerUrl))
			{
				line += ToScriptParameter(RESTE.ApiServerUrl.ToString(), ApiServerUrl, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(CommandType))
			{
				line += ToScriptParameter(RESTE.CommandType.ToString(), CommandType, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Command))
			{
				line += ToScriptParameter(RESTE.Command.ToString(), Command, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(BodyType))
			{
				line += ToScriptParameter(RESTE.BodyType.ToString(), BodyType, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Body))
			{
				line += ToScriptParameter(RESTE.Body.ToString(), Body, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ShowErrors))
			{
				line += ToScriptParameter(RESTE.ShowErrors.ToString(), ShowErrors, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
			{
				line += ToScriptParameter(RESTE.Variable.ToString(), Variable, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse))
			{
				line += ToScriptParameter(RESTE.ActionFalse.ToString(), ActionFalse, multiline, tab);
			}

			return line;
		}

		protected override void ResolveVariables(IScriptFx fx)
		{
			// Each property is replaced in place, so after this runs ToCommandType and ToBodyType
			// see the substituted text rather than variable keys.
			ApiServerUrl = fx.ReplaceVariableKeyByVariableValue(ApiServerUrl, false);
			CommandType = fx.ReplaceVariableKeyByVariableValue(CommandType, false);
			Command = fx.ReplaceVariableKeyByVariableValue(Command, false);
			BodyType = fx.ReplaceVariableKeyByVariableValue(BodyType, false);
			Body = fx.ReplaceVariableKeyByVariableValue(Body, false);
			ShowErrors = fx.ReplaceVariableKeyByVariableValue(ShowErrors, false);
			Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
			ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
		}

		public override List<string> ToStringList(bool withHeader = false)
		{
			// Optional header line, then one "Name: value" line per property in serialization
			// order. A null value concatenates as nothing, giving for example "Body: ".
			List<string> instructions = new List<string>();
			if (withHeader)
			{
				instructions.Add(InstructionName + ": parameters");
			}

			instructions.Add("ApiServerUrl: " + ApiServerUrl);
			instructions.Add("CommandType: " + CommandType);
			instructions.Add("Command: " + Command);
			instructions.Add("BodyType: " + BodyType);
			instructions.Add("Body: " + Body);
			instructions.Add("ShowErrors: " + ShowErrors);
			instructions.Add("Variable: " + Variable);
			instructions.Add("ActionFalse: " + ActionFalse);

			return instructions;
		}
	}

}
