/*
 * Represents one write-then-read script instruction. It is recognised from a script line and its
 * options are copied into seven string properties. Variable references in those properties can be
 * replaced, and the instruction can be written back out as a script line or listed as text.
 * IsCommand hands the line to the generic option parser and, on success, builds the instruction
 * from the resulting option map. The constructor then fills the properties from that map, keeping
 * the defaults for options that are absent.
 */
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{

    public class InstructionWriteAndRead : InstructionBase
    {
        #region fields

        /// <summary>
        /// Option map from the parser, keyed by option name; only ParseLine reads it, called once
        /// by the parsing constructor.
        /// </summary>
        private Dictionary<WriteAndReadE, string> _optionsMap;

        #endregion fields

        #region methods

        static public string NAME { get; } = "WriteAndRead";

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        /// <summary>
        /// NAME.ToLower() gives "writeandread", so COMMAND is "!writeandread", the form IsCommand
        /// matches, while COMMANDNEW adds a trailing "?" and is the form GetCommand and
        /// ToScriptLineInternal write out.
        /// </summary>
        public static string COMMAND { get { return "!" + NAME.ToLower(); } }
        public static string COMMANDNEW { get { return "!" + NAME.ToLower() + "?"; } }

        static public bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionWriteAndRead instructionWriteAndRead,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            // Stays null unless the generic parser accepts the line for COMMAND with the given
            // marks, so the return value only reports whether an instance was built.
            instructionWriteAndRead = null;
            if (IsGeneric<WriteAndReadE>(fx, line, lineNr, InstructionWriteAndRead.COMMAND, out string commanLine, out Dictionary<WriteAndReadE, string> optionsMap,
                optionStartMark, optionSeparator, optionEndMark))
            {
                instructionWriteAndRead = new InstructionWriteAndRead(line, lineNr, optionsMap);
            }
            return instructionWriteAndRead != null;
        }

        public string Alias { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Both terminations default to carriage return plus line feed; the count and timeout below
        /// default to the string "-1", kept as text like every other option.
        /// </summary>
        public string TxTermination { get; set; } = "\r\n";
        public string RxTermination { get; set; } = "\r\n";

        public string RxNumOfChars { get; set; } = "-1";

        public string RxTimeoutInMs { get; set; } = "-1";

        public string Variable { get; set; }

        public InstructionWriteAndRead(string line, int lineNr, Dictionary<WriteAndReadE, string> optionsMap)
            : base(InstructionWriteAndRead.NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            // fx is passed as null because ParseLine reads only the option map; options missing
            // from it keep the property defaults.
            ParseLine(null);
        }

        /// <summary>
        /// Copies the seven properties but not the option map, so the copy carries the values as
        /// already parsed or resolved.
        /// </summary>
        public InstructionWriteAndRead(InstructionWriteAndRead origin)
            : base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Alias = origin.Alias;
            Data = origin.Data;
            TxTermination = origin.TxTermination; 
            RxTermination = origin.RxTermination;
            RxNumOfChars = origin.RxNumOfChars;
            RxTimeoutInMs = origin.RxTimeoutInMs;
            Variable = origin.Variable;
        }

        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(WriteAndReadE.Alias))
            {
                Alias = _optionsMap[WriteAndReadE.Alias];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.Data))
            {
                Data = _optionsMap[WriteAndReadE.Data];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.TxTermination))
            {
                TxTermination = _optionsMap[WriteAndReadE.TxTermination];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.RxTermination))
            {
                RxTermination = _optionsMap[WriteAndReadE.RxTermination];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.RxNumOfChars))
            {
                RxNumOfChars = _optionsMap[WriteAndReadE.RxNumOfChars];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.RxTimeoutInMs))
            {
                RxTimeoutInMs = _optionsMap[WriteAndReadE.RxTimeoutInMs];
            }
            if (_optionsMap.ContainsKey(WriteAndReadE.Variable))
            {
                Variable = _optionsMap[WriteAndReadE.Variable];
            }
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string line = ToScriptCommand(InstructionWriteAndRead.COMMANDNEW, multiline);
            // With ignoreEmpties false every option is written even when null or empty; with it
            // true only non-empty ones are. Example: a fresh instance with only Alias set writes
            // Alias, both terminations, RxNumOfChars and RxTimeoutInMs, because their defaults are
            // non-empty, and skips Data and Variable.
            if (!ignoreEmpties || !string.IsNullOrEmpty(Alias))
            {
                line += ToScriptParameter(WriteAndReadE.Alias.ToString(), Alias, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Data))
            {
                line += ToScriptParameter(WriteAndReadE.Data.ToString(), Data, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(TxTermination))
            {
                line += ToScriptParameter(WriteAndReadE.TxTermination.ToString(), TxTermination, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(RxTermination))
            {
                line += ToScriptParameter(WriteAndReadE.RxTermination.ToString(), RxTermination, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(RxNumOfChars))
            {
                line += ToScriptParameter(WriteAndReadE.RxNumOfChars.ToString(), RxNumOfChars, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(RxTimeoutInMs))
            {
                line += ToScriptParameter(WriteAndReadE.RxTimeoutInMs.ToString(), RxTimeoutInMs, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                line += ToScriptParameter(WriteAndReadE.Variable.ToString(), Variable, multiline, tab);
            }

            return line;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            // Every property, Variable included, goes through the script's variable substitution,
            // so values read before this call may still hold variable keys.
            Alias = fx.ReplaceVariableKeyByVariableValue(Alias, false);
            Data = fx.ReplaceVariableKeyByVariableValue(Data, false);
            TxTermination = fx.ReplaceVariableKeyByVariableValue(TxTermination, false);
            RxTermination = fx.ReplaceVariableKeyByVariableValue(RxTermination, false);
            RxNumOfChars = fx.ReplaceVariableKeyByVariableValue(RxNumOfChars, false);
            RxTimeoutInMs = fx.ReplaceVariableKeyByVariableValue(RxTimeoutInMs, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
        }

        /// <summary>
        /// Returns one "Name: value" line per option in a fixed order, seven in all, preceded by a
        /// header line only when withHeader is true.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> result = new List<string>();
            if (withHeader)
            {
                result.Add(InstructionName + ": parameters");
            }
            result.Add("Alias: " + Alias);
            result.Add("Data: " + Data);
            result.Add("TxTermination: " + TxTermination);
            result.Add("RxTermination: " + RxTermination);
            result.Add("RxNumOfChars: " + RxNumOfChars);
            result.Add("RxTimeoutInMs: " + RxTimeoutInMs);
            result.Add("Variable: " + Variable);
            return result;
        }

        #endregion methods
    }
}
