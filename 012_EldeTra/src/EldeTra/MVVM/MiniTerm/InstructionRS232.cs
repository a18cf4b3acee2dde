/*
 * Holds the settings of a script instruction for a serial port under an alias, with timeouts, a
 * result variable and actions for true and false outcomes. IsCommand matches the line against
 * "!rs232" through InstructionBase.IsGeneric. When that succeeds, the constructor stores the
 * option map and ParseLine copies each present option into a string property. ResolveVariables
 * substitutes script variables into every property, while ToScriptLineInternal and ToStringList
 * write the properties back as script text or display lines. Numeric settings such as BaudRate and
 * the timeouts stay strings, and no conversion happens in this class.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
	public class InstructionRS232 : InstructionBase
	{
		public static string NAME { get; } = "RS232";
		/// <summary>
		/// Option values keyed by RS232E. Only ParseLine reads them, and the copy constructor does
		/// not copy them.
		/// </summary>
		private Dictionary<RS232E, string> _optionsMap;
		protected override string GetCommand()
		{
			return COMMANDNEW;
		}

		/// <summary>
		/// "!rs232", computed from NAME on each access. IsCommand matches against this form.
		/// </summary>
		public static string COMMAND
		{
			get
			{
				return "!" + NAME.ToLower();
			}
		}

		/// <summary>
		/// "!rs232?", the form GetCommand returns and ToScriptLineInternal writes.
		/// </summary>
		public static string COMMANDNEW
		{
			get
			{
				return "!" + NAME.ToLower() + "?";
			}
		}

		public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionRS232 instructionRS232, string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
		{
			// Null by default so a non-matching line yields false with a null out value. The error
			// message from IsGeneric is not passed on.
			instructionRS232 = null;
			if (InstructionBase.IsGeneric<RS232E>(fx, line, lineNr, COMMAND, out string error, out Dictionary<RS232E, string> optionsMap, optionStartMark, optionSeparator, optionEndMark)) {
				instructionRS232 = new InstructionRS232(line, lineNr, optionsMap);
			}

			return instructionRS232 != null;
		}
		
		public string Alias { get; set; }
		
		public string ComPort { get; set; }
		
		public string BaudRate { get; set; }
		
		public string DataBits { get; set; }
		
		public string StopBits { get; set; }
		
		/// <summary>
		/// Kept as text, not a number. "500" stays when the line has no ReadTimeout option, and
		/// WriteTimeout below behaves the same way.
		/// </summary>
		public string ReadTimeout { get; set; } = "500";
		
		public string WriteTimeout { get; set; } = "500";
		
		/// <summary>
		/// Variable, ActionTrue and ActionFalse default to empty rather than null, so with
		/// ignoreEmpties these three are omitted unless set.
		/// </summary>
		public string Variable { get; set; } = "";


		public string ActionTrue { get; set; } = "";


		public string ActionFalse { get; set; } = "";

		public InstructionRS232(string line, int lineNr, Dictionary<RS232E, string> optionsMap) : base(NAME, line, lineNr)
		{
			// The map must be assigned before ParseLine, which reads it. ParseLine ignores its fx
			// argument, so null is passed.
			_optionsMap = optionsMap;
			ParseLine(null);
		}

		/// <summary>
		/// Copies the ten option properties plus the base name, line and line number.
		/// </summary>
		public InstructionRS232(InstructionRS232 origin) : base(origin.InstructionName, origin.Line, origin.LineNr)
		{
			Alias = origin.Alias;
			ComPort = origin.ComPort;
			BaudRate = origin.BaudRate;
			DataBits = origin.DataBits;
			StopBits = origin.StopBits;
			ReadTimeout = origin.ReadTimeout;
			WriteTimeout = origin.WriteTimeout;
			Variable = origin.Variable;
			ActionTrue = origin.ActionTrue;
			ActionFalse = origin.ActionFalse;
		}

		protected override void ParseLine(IScriptFx fx)
		{
			// Each option overwrites its property only when present. A line without timeouts keeps
			// both at "500", and an absent Alias, ComPort, BaudRate, DataBits or StopBits stays
			// null.
			if (_optionsMap.ContainsKey(RS232E.Alias))
			{
				Alias = _optionsMap[RS232E.Alias];
			}
			if (_optionsMap.ContainsKey(RS232E.ComPort))
			{
				ComPort = _optionsMap[RS232E.ComPort];
			}
			if (_optionsMap.ContainsKey(RS232E.BaudRate))
			{
				BaudRate = _optionsMap[RS232E.BaudRate];
			}
			if (_optionsMap.ContainsKey(RS232E.DataBits))
			{
				DataBits = _optionsMap[RS232E.DataBits];
			}
			if (_optionsMap.ContainsKey(RS232E.StopBits))
			{
				StopBits = _optionsMap[RS232E.StopBits];
			}
			if (_optionsMap.ContainsKey(RS232E.ReadTimeout))
			{
				ReadTimeout = _optionsMap[RS232E.ReadTimeout];
			}
			if (_optionsMap.ContainsKey(RS232E.WriteTimeout))
			{
				WriteTimeout = _optionsMap[RS232E.WriteTimeout];
			}
			if (_optionsMap.ContainsKey(RS232E.Variable))
			{
				Variable = _optionsMap[RS232E.Variable];
			}
			if (_optionsMap.ContainsKey(RS232E.ActionTrue))
			{
				ActionTrue = _optionsMap[RS232E.ActionTrue];
			}
			if (_optionsMap.ContainsKey(RS232E.ActionFalse))
			{
				ActionFalse = _optionsMap[RS232E.ActionFalse];
			}
		}

		protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
		{
			// Parameters are appended in a fixed order. With ignoreEmpties true, null or empty
			// ones are skipped, yet the two "500" timeouts are written unless changed, since they
			// are non-empty.
			string line = ToScriptCommand(COMMANDNEW, multiline);
			if (!ignoreEmpties || !string.IsNullOrEmpty(Alias))
			{
				line += ToScriptParameter(RS232E.Alias.ToString(), Alias, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ComPort))
			{
				line += ToScriptParameter(RS232E.ComPort.ToString(), ComPort, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(BaudRate))
			{
				line += ToScriptParameter(RS232E.BaudRate.ToString(), BaudRate, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(DataBits))
			{
				line += ToScriptParameter(RS232E.DataBits.ToString(), DataBits, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(StopBits))
			{
				line += ToScriptParameter(RS232E.StopBits.ToString(), StopBits, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ReadTimeout))
			{
				line += ToScriptParameter(RS232E.ReadTimeout.ToString(), ReadTimeout, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(WriteTimeout))
			{
				line += ToScriptParameter(RS232E.WriteTimeout.ToString(), WriteTimeout, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
			{
				line += ToScriptParameter(RS232E.Variable.ToString(), Variable, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ActionTrue))
			{
				line += ToScriptParameter(RS232E.ActionTrue.ToString(), ActionTrue, multiline, tab);
			}
			if (!ignoreEmpties || !string.IsNullOrEmpty(ActionFalse))
			{
				line += ToScriptParameter(RS232E.ActionFalse.ToString(), ActionFalse, multiline, tab);
			}

			return line;
		}

		protected override void ResolveVariables(IScriptFx fx)
		{
			// Every property, the numeric ones included, goes through variable substitution, so a
			// timeout given as a variable key becomes that variable's value here.
			Alias = fx.ReplaceVariableKeyByVariableValue(Alias, false);
			ComPort = fx.ReplaceVariableKeyByVariableValue(ComPort, false);
			BaudRate = fx.ReplaceVariableKeyByVariableValue(BaudRate, false);
			DataBits = fx.ReplaceVariableKeyByVariableValue(DataBits, false);
			StopBits = fx.ReplaceVariableKeyByVariableValue(StopBits, false);
			ReadTimeout = fx.ReplaceVariableKeyByVariableValue(ReadTimeout, false);
			WriteTimeout = fx.ReplaceVariableKeyByVariableValue(WriteTimeout, false);
			Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
			ActionTrue = fx.ReplaceVariableKeyByVariableValue(ActionTrue, false);
			ActionFalse = fx.ReplaceVariableKeyByVariableValue(ActionFalse, false);
		}

		public override List<string> ToStringList(bool withHeader = false)
		{
			// The header is optional. After it comes one "Name: value" line per property, in
			// serialization order, with null values shown as an empty right side.
			List<string> instructions = new List<string>();
			if (withHeader)
			{
				instructions.Add(InstructionName + ": parameters");
			}

			instructions.Add("Alias: " + Alias);
			instructions.Add("ComPort: " + ComPort);
			instructions.Add("BaudRate: " + BaudRate);
			instructions.Add("DataBits: " + DataBits);
			instructions.Add("StopBits: " + StopBits);
			instructions.Add("ReadTimeout: " + ReadTimeout);
			instructions.Add("WriteTimeout: " + WriteTimeout);
			instructions.Add("Variable: " + Variable);
			instructions.Add("ActionTrue: " + ActionTrue);
			instructions.Add("ActionFalse: " + ActionFalse);

			return instructions;
		}
	}
}
