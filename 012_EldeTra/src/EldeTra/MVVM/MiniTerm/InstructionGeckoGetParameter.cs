/*
 * Parses a script line that names a parameter and a variable, and writes it back out. IsCommand
 * hands the line to IsGeneric with COMMAND and the option marks, which default to "{", ":" and
 * "}". If that matches, the GeckoGetParameterE-keyed map is kept in _optionsMap, and ParseLine
 * copies its Name and Variable entries into properties. ResolveVariables then swaps variable keys
 * in both values through the IScriptFx, and ToScriptLineInternal rebuilds the line from the
 * properties.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionGeckoGetParameter : InstructionBase
    {
        /// <summary>
        /// Only the parsing constructor fills this; the copy constructor leaves it null.
        /// </summary>
        private Dictionary<GeckoGetParameterE, string> _optionsMap;

        public static string NAME { get; } = "GeckoGetParameter";

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND
        {
            get
            {
                // The lower-cased name with a "!" prefix gives "!geckogetparameter". COMMANDNEW
                // adds a trailing "?", and that form is what GetCommand and the writer use.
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

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionGeckoGetParameter instructionGeckoGetParameter,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionGeckoGetParameter = null;

            string cmd;
            Dictionary<GeckoGetParameterE, string> optionsMap;

            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionsMap,
                     optionStartMark, optionSeparator, optionEndMark))
            {
                instructionGeckoGetParameter = new InstructionGeckoGetParameter(line, lineNr, optionsMap);
            }

            return instructionGeckoGetParameter != null;
        }

        #region Public properties

        public string Name { get; set; }

        public string Variable { get; set; }

        #endregion Public properties

        public InstructionGeckoGetParameter(string line, int lineNr, Dictionary<GeckoGetParameterE, string> optionsMap) :
            base(NAME, line, lineNr)
        {
            // The map must be stored before ParseLine runs, because ParseLine reads from it.
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        public InstructionGeckoGetParameter(InstructionGeckoGetParameter origin) :
            base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            this.Name = origin.Name;
            this.Variable = origin.Variable;
        }


        protected override void ParseLine(IScriptFx fx)
        {
            // A key missing from the line leaves the matching property null rather than empty.
            if (_optionsMap.ContainsKey(GeckoGetParameterE.Name))
            {
                this.Name = _optionsMap[GeckoGetParameterE.Name];
            }

            if (_optionsMap.ContainsKey(GeckoGetParameterE.Variable))
            {
                this.Variable = _optionsMap[GeckoGetParameterE.Variable];
            }
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Parameters come out in a fixed order, Name then Variable. With ignoreEmpties set, a
            // null or empty value is left out rather than written empty.
            string rtn = ToScriptCommand(COMMANDNEW, multiline);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Name)))
                rtn += ToScriptParameter(GeckoGetParameterE.Name.ToString(), this.Name, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Variable)))
                rtn += ToScriptParameter(GeckoGetParameterE.Variable.ToString(), this.Variable, multiline, tab);

            return rtn;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            this.Name = fx.ReplaceVariableKeyByVariableValue(this.Name);
            this.Variable = fx.ReplaceVariableKeyByVariableValue(this.Variable);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            List<string> rtn = new List<string>();

            if (withHeader)
            {
                rtn.Add(this.InstructionName + ": parameters");
            }

            // A null property shows as the bare label, e.g. "Name: ".
            rtn.Add("Name: " + this.Name);
            rtn.Add("Variable: " + this.Variable);

            return rtn;
        }
    }
}
