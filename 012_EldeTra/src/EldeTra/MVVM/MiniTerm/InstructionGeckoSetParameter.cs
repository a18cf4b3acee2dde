/*
 * Parses a script line carrying Name, Value and Variable options, and writes it back out.
 * IsCommand passes the line to IsGeneric with COMMAND and the option marks. On a match the
 * constructor stores the GeckoSetParameterE-keyed map, and ParseLine lifts each of the three
 * entries into its property. ResolveVariables replaces variable keys in all three through the
 * IScriptFx, ToScriptLineInternal regenerates the line under COMMANDNEW, and ToStringList gives
 * one "Key: value" line per property.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionGeckoSetParameter : InstructionBase
    {
        /// <summary>
        /// Only the parsing constructor sets this. A copy made by the copy constructor has it null
        /// and holds its data in the properties alone.
        /// </summary>
        private Dictionary<GeckoSetParameterE, string> _optionsMap;

        public static string NAME { get; } = "GeckoSetParameter";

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

        /// <summary>
        /// This is the written form, "!geckosetparameter?", which is COMMAND plus "?".
        /// </summary>
        public static string COMMANDNEW
        {
            get
            {
                return "!" + NAME.ToLower() + "?";
            }
        }

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionGeckoSetParameter instructionGeckoSetParameter,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionGeckoSetParameter = null;

            string cmd;
            Dictionary<GeckoSetParameterE, string> optionsMap;

            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionsMap,
                     optionStartMark, optionSeparator, optionEndMark))
            {
                // Only reached on a match, so a false return always leaves the out value null.
                instructionGeckoSetParameter = new InstructionGeckoSetParameter(line, lineNr, optionsMap);
            }

            return instructionGeckoSetParameter != null;
        }

        #region Public properties

        public string Name { get; set; }

        public string Value { get; set; }

        public string Variable { get; set; }

        #endregion Public properties

        public InstructionGeckoSetParameter(string line, int lineNr, Dictionary<GeckoSetParameterE, string> optionsMap) :
            base(NAME, line, lineNr)
        {
            // Stored first because ParseLine, called next, reads only from this map.
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        public InstructionGeckoSetParameter(InstructionGeckoSetParameter origin) :
            base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            // The copy takes the three values as they are at copy time, whether resolved or not.
            this.Name = origin.Name;
            this.Value = origin.Value;
            this.Variable = origin.Variable;
        }


        protected override void ParseLine(IScriptFx fx)
        {
            // Each key is optional; e.g. a line giving only Name and Value leaves Variable null.
            if (_optionsMap.ContainsKey(GeckoSetParameterE.Name))
            {
                this.Name = _optionsMap[GeckoSetParameterE.Name];
            }

            if (_optionsMap.ContainsKey(GeckoSetParameterE.Value))
            {
                this.Value = _optionsMap[GeckoSetParameterE.Value];
            }

            if (_optionsMap.ContainsKey(GeckoSetParameterE.Variable))
            {
                this.Variable = _optionsMap[GeckoSetParameterE.Variable];
            }
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            string rtn = ToScriptCommand(COMMANDNEW, multiline);

            // The order is fixed at Name, Value, Variable. With ignoreEmpties set, null or empty
            // values are dropped, so an instance with only Name set writes just the command and
            // Name.
            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Name)))
                rtn += ToScriptParameter(GeckoSetParameterE.Name.ToString(), this.Name, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Value)))
                rtn += ToScriptParameter(GeckoSetParameterE.Value.ToString(), this.Value, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Variable)))
                rtn += ToScriptParameter(GeckoSetParameterE.Variable.ToString(), this.Variable, multiline, tab);

            return rtn;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            // Each value is replaced in place, so after this call the unresolved text is gone from
            // this instance.
            this.Name = fx.ReplaceVariableKeyByVariableValue(this.Name);
            this.Value = fx.ReplaceVariableKeyByVariableValue(this.Value);
            this.Variable = fx.ReplaceVariableKeyByVariableValue(this.Variable);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> rtn = new List<string>();

            if (withHeader)
            {
                rtn.Add(this.InstructionName + ": parameters");
            }

            rtn.Add("Name: " + this.Name);
            rtn.Add("Value: " + this.Value);
            rtn.Add("Variable: " + this.Variable);

            return rtn;
        }
    }
}
