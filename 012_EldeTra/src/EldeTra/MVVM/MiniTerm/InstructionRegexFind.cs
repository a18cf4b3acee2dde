/*
 * Holds the text parameters of the "!regexfind" script instruction: Pattern, MatchNumber,
 * GroupNumber, Text, Variable and Matches. IsCommand has IsGeneric collect options keyed by
 * RegexFindE. The constructor copies the options present into properties through ParseLine, and
 * absent ones keep the property initializers. ResolveVariables replaces variable keys in all six
 * without path adaptation, and ToScriptLineInternal and ToStringList render them back.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionRegexFind : InstructionBase
    {
        /// <summary>
        /// Set only by the first constructor and read by ParseLine; a copy keeps it null.
        /// </summary>
        private Dictionary<RegexFindE, string> _optionsMap;

        #region construction and destruction

        /// <summary>
        /// Property initializers run before this body, so ParseLine overwrites a default only for
        /// keys present in the map.
        /// </summary>
        public InstructionRegexFind(string line, int lineNr, Dictionary<RegexFindE, string> optionsMap) :
           base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies all six values as they stand, defaults and replaced variables included; the map
        /// is not copied.
        /// </summary>
        public InstructionRegexFind(InstructionRegexFind origin) :
       base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Pattern = origin.Pattern;
            MatchNumber = origin.MatchNumber;
            GroupNumber = origin.GroupNumber;
            Text = origin.Text;
            Variable = origin.Variable;
            Matches = origin.Matches;
        }

        #endregion construction and destruction

        #region public and private methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "RegexFind";

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionRegexFind instructionRegexFind, string optionStartMark = "{",
            string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionRegexFind = null;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string remainingLine, out Dictionary<RegexFindE, string> optionsMap, optionStartMark, optionSeparator,
                optionEndMark))
            {
                instructionRegexFind = new InstructionRegexFind(line, lineNr, optionsMap);
            }
            return instructionRegexFind != null;
        }

        /// <summary>
        /// Example: a map holding only Pattern "a(b)" leaves Pattern "a(b)", MatchNumber "1",
        /// GroupNumber "0" and Matches "0", with Text and Variable at "\r\n".
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(RegexFindE.Pattern))
            {
                Pattern = _optionsMap[RegexFindE.Pattern];
            }

            if (_optionsMap.ContainsKey(RegexFindE.MatchNumber))
            {
                MatchNumber = _optionsMap[RegexFindE.MatchNumber];
            }

            if (_optionsMap.ContainsKey(RegexFindE.GroupNumber))
            {
                GroupNumber = _optionsMap[RegexFindE.GroupNumber];
            }

            if (_optionsMap.ContainsKey(RegexFindE.Text))
            {
                Text = _optionsMap[RegexFindE.Text];
            }

            if (_optionsMap.ContainsKey(RegexFindE.Variable))
            {
                Variable = _optionsMap[RegexFindE.Variable];
            }

            if (_optionsMap.ContainsKey(RegexFindE.Matches))
            {
                Matches = _optionsMap[RegexFindE.Matches];
            }
        }

        /// <summary>
        /// Pattern also goes through replacement, so variable keys written inside the pattern text
        /// are substituted as well.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Pattern = fx.ReplaceVariableKeyByVariableValue(Pattern, false);
            MatchNumber = fx.ReplaceVariableKeyByVariableValue(MatchNumber, false);
            GroupNumber = fx.ReplaceVariableKeyByVariableValue(GroupNumber, false);
            Text = fx.ReplaceVariableKeyByVariableValue(Text, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
            Matches = fx.ReplaceVariableKeyByVariableValue(Matches, false);
        }

        /// <summary>
        /// Because most defaults are non-empty, ignoreEmpties true still writes them. An instance
        /// built from an empty map skips only Pattern, whose default is "", and writes MatchNumber
        /// 1, GroupNumber 0, Text, Variable and Matches 0.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var line = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Pattern))
            {
                line += ToScriptParameter(RegexFindE.Pattern.ToString(), Pattern, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(MatchNumber))
            {
                line += ToScriptParameter(RegexFindE.MatchNumber.ToString(), MatchNumber, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(GroupNumber))
            {
                line += ToScriptParameter(RegexFindE.GroupNumber.ToString(), GroupNumber, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Text))
            {
                line += ToScriptParameter(RegexFindE.Text.ToString(), Text, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                line += ToScriptParameter(RegexFindE.Variable.ToString(), Variable, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Matches))
            {
                line += ToScriptParameter(RegexFindE.Matches.ToString(), Matches, multiline, tab);
            }
            return line;
        }

        #endregion public and private methods

        #region properties

        /// <summary>
        /// Defaults used when an option is absent; numbers are kept as text, e.g. MatchNumber "1".
        /// </summary>
        public string Pattern { get; set; } = "";

        public string MatchNumber { get; set; } = "1";

        public string GroupNumber { get; set; } = "0";

        /// <summary>
        /// Text and Variable both default to a carriage return and line feed pair.
        /// </summary>
        public string Text { get; set; } = "\r\n";

        public string Variable { get; set; } = "\r\n";

        public string Matches { get; set; } = "0";

        #endregion propeties

        /// <summary>
        /// Lists one "Name: value" line per property after an optional header. With the default
        /// "\r\n", the Text and Variable entries each end in a line break within the same list
        /// item.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            stringList.Add("Pattern: " + Pattern);
            stringList.Add("MatchNumber: " + MatchNumber);
            stringList.Add("GroupNumber: " + GroupNumber);
            stringList.Add("Text: " + Text);
            stringList.Add("Variable: " + Variable);
            stringList.Add("Matches: " + Matches);
            return stringList;
        }
    }
}
