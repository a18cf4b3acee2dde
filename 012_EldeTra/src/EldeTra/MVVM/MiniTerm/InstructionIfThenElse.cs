/*
 * Parses a conditional script line into eight string options keyed by IfThenElseE. IsCommand gives
 * the line to IsGeneric with COMMAND and the option marks. On a match the map is stored, and
 * ParseLine copies each entry present into its property. ResolveVariables then replaces variable
 * keys in all eight through the IScriptFx, and ToScriptLineInternal and ToStringList render them
 * in one fixed order. Nothing here evaluates the options; the instruction only carries their text.
 */
using System;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionIfThenElse : InstructionBase
    {
        /// <summary>
        /// Set by the parsing constructor before ParseLine reads it. The copy constructor leaves it
        /// null, so a copy's data lives only in its properties.
        /// </summary>
        private Dictionary<IfThenElseE, string> _optionsMap;

        public static string NAME { get; } = "IfThenElse";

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
                // The written form is "!ifthenelse?", while IsCommand matches against COMMAND,
                // "!ifthenelse", without the "?".
                return "!" + NAME.ToLower() + "?";
            }
        }

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionIfThenElse instructionIfThenElse,
            string optionStartMark = "{", string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionIfThenElse = null;

            string cmd;
            Dictionary<IfThenElseE, string> optionsMap;

            if (IsGeneric(fx, line, lineNr, COMMAND, out cmd, out optionsMap,
                     optionStartMark, optionSeparator, optionEndMark))
            {
                // The map from IsGeneric is handed over as is, and the instance keeps a reference
                // to that same dictionary.
                instructionIfThenElse = new InstructionIfThenElse(line, lineNr, optionsMap);
            }

            return instructionIfThenElse != null;
        }

        #region Public properties

        public string Expression { get; set; }

        public string RegexPattern { get; set; }

        public string RegexValue { get; set; }

        public string ContainsGroup { get; set; }

        public string ContainsMember { get; set; }

        public string ActionTrue { get; set; }

        public string ActionFalse { get; set; }

        public string ActionException { get; set; }

        #endregion Public properties

        public InstructionIfThenElse(string line, int lineNr, Dictionary<IfThenElseE, string> optionsMap) :
            base(NAME, line, lineNr)
        {
            // This must come before ParseLine, which reads every option from this field.
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        public InstructionIfThenElse(InstructionIfThenElse origin) :
            base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            // All eight values are copied as they stand, so copying after ResolveVariables gives a
            // copy with resolved text.
            this.Expression = origin.Expression;
            this.RegexPattern = origin.RegexPattern;
            this.RegexValue = origin.RegexValue;
            this.ContainsGroup = origin.ContainsGroup;
            this.ContainsMember = origin.ContainsMember;
            this.ActionTrue = origin.ActionTrue;
            this.ActionFalse = origin.ActionFalse;
            this.ActionException = origin.ActionException;
        }


        protected override void ParseLine(IScriptFx fx)
        {
            // Each option is independent and optional. A key missing from the map leaves its
            // property null; e.g. a line with only Expression and ActionTrue leaves the other six
            // null.
            if (_optionsMap.ContainsKey(IfThenElseE.Expression))
            {
                this.Expression = _optionsMap[IfThenElseE.Expression];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.RegexPattern))
            {
                this.RegexPattern = _optionsMap[IfThenElseE.RegexPattern];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.RegexValue))
            {
                this.RegexValue = _optionsMap[IfThenElseE.RegexValue];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.ContainsGroup))
            {
                this.ContainsGroup = _optionsMap[IfThenElseE.ContainsGroup];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.ContainsMember))
            {
                this.ContainsMember = _optionsMap[IfThenElseE.ContainsMember];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.ActionTrue))
            {
                this.ActionTrue = _optionsMap[IfThenElseE.ActionTrue];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.ActionFalse))
            {
                this.ActionFalse = _optionsMap[IfThenElseE.ActionFalse];
            }

            if (_optionsMap.ContainsKey(IfThenElseE.ActionException))
            {
                this.ActionException = _optionsMap[IfThenElseE.ActionException];
            }
        }

        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            // Starts from the command text in its COMMANDNEW form, passing the multiline flag on.
            // Each parameter below is appended by ToScriptParameter under its enum name.
            string rtn = ToScriptCommand(COMMANDNEW, multiline);

            // The order is Expression, RegexPattern, RegexValue, ContainsGroup, ContainsMember,
            // ActionTrue, ActionFalse, ActionException. With ignoreEmpties false, every option is
            // written, null or empty included; with it true, only options that have text are
            // written.
            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.Expression)))
                rtn += ToScriptParameter(IfThenElseE.Expression.ToString(), this.Expression, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.RegexPattern)))
                rtn += ToScriptParameter(IfThenElseE.RegexPattern.ToString(), this.RegexPattern, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.RegexValue)))
                rtn += ToScriptParameter(IfThenElseE.RegexValue.ToString(), this.RegexValue, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.ContainsGroup)))
                rtn += ToScriptParameter(IfThenElseE.ContainsGroup.ToString(), this.ContainsGroup, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.ContainsMember)))
                rtn += ToScriptParameter(IfThenElseE.ContainsMember.ToString(), this.ContainsMember, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.ActionTrue)))
                rtn += ToScriptParameter(IfThenElseE.ActionTrue.ToString(), this.ActionTrue, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.ActionFalse)))
                rtn += ToScriptParameter(IfThenElseE.ActionFalse.ToString(), this.ActionFalse, multiline, tab);

            if (!ignoreEmpties || (!string.IsNullOrEmpty(this.ActionException)))
                rtn += ToScriptParameter(IfThenElseE.ActionException.ToString(), this.ActionException, multiline, tab);

            return rtn;
        }

        protected override void ResolveVariables(IScriptFx fx)
        {
            // Each option is replaced in place, so the unresolved text is lost from this instance
            // after the call. Null options are passed to ReplaceVariableKeyByVariableValue as they
            // are.
            this.Expression = fx.ReplaceVariableKeyByVariableValue(this.Expression);
            this.RegexPattern = fx.ReplaceVariableKeyByVariableValue(this.RegexPattern);
            this.RegexValue = fx.ReplaceVariableKeyByVariableValue(this.RegexValue);
            this.ContainsGroup = fx.ReplaceVariableKeyByVariableValue(this.ContainsGroup);
            this.ContainsMember = fx.ReplaceVariableKeyByVariableValue(this.ContainsMember);
            this.ActionTrue = fx.ReplaceVariableKeyByVariableValue(this.ActionTrue);
            this.ActionFalse = fx.ReplaceVariableKeyByVariableValue(this.ActionFalse);
            this.ActionException = fx.ReplaceVariableKeyByVariableValue(this.ActionException);
        }

        public override List<string> ToStringList(bool withHeader = false)
        {
            // There is one line per option, in the same order as the script form. String
            // concatenation turns a null option into just its label, e.g. "RegexValue: ".
            List<string> rtn = new List<string>();

            if (withHeader)
            {
                // When withHeader is set, this adds a header line such as "IfThenElse:
                // parameters".
                rtn.Add(this.InstructionName + ": parameters");
            }

            rtn.Add("Expression: " + this.Expression);
            rtn.Add("RegexPattern: " + this.RegexPattern);
            rtn.Add("RegexValue: " + this.RegexValue);
            rtn.Add("ContainsGroup: " + this.ContainsGroup);
            rtn.Add("ContainsMember: " + this.ContainsMember);
            rtn.Add("ActionTrue: " + this.ActionTrue);
            rtn.Add("ActionFalse: " + this.ActionFalse);
            rtn.Add("ActionException: " + this.ActionException);

            return rtn;
        }
    }
}
