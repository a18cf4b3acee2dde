/*
 * Recognises a "!parameter" script line and splits it into a ParameterE name and a free-text
 * value. Unlike the option-map instructions, IsCommand matches with its own regular expression and
 * hands back the name, the value and a ParseResultE instead of building an instance. ParseLine and
 * ResolveVariables do nothing. ToScriptLineInternal writes Parameter and Value back, and the
 * constructor does not set either of them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionParameter : InstructionBase
    {
        #region enums

        public enum ParameterE
        {
            Undefined,
            Size,
            WriteToLogInS,
            WriteToReportInS,
            ReadFromInstrumentInS,
            ReadTimeLimitInS,

        };

        #endregion enums

        private Dictionary<ParameterE, string> _optionsMap;

        #region construction and destruction

        public InstructionParameter(string line, int lineNr) :
           base(NAME, line, lineNr)
        {
        }

        #endregion construction and destruction

        #region public and private methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "Parameter";

        /// <summary>
        /// Example: "!parameter? Size 10" gives Size, "10" and Detected. "!parameter? Speed 5"
        /// matches, but "Speed" is no ParameterE name, so it returns true with DetectedButErronous.
        /// A line not starting with "!parameter" returns false with NotDetected. Any number of
        /// question marks may follow the command.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, out ParameterE parameter, out string value, out ParseResultE result)
        {
            result = ParseResultE.NotDetected;
            parameter = ParameterE.Undefined;
            value = "";
            Regex regex = new Regex("^" + COMMAND + @"[?]*\s*(?<Parameter>\S*)\s*(?<Value>.*)");
            var match = regex.Match(line);
            if (match.Success)
            {
                // The regex has two named groups plus group 0, so the count is always 3; an
                // empty name or a name not in ParameterE reaches the erroneous branch.
                if (match.Groups.Count == 3 && !string.IsNullOrEmpty(match.Groups[1].Value)
                    && Enum.TryParse(match.Groups[1].Value, out parameter))
                {
                    // Enum.TryParse is case-sensitive here and also takes numeric text, so "size"
                    // fails, "1" gives Size and "Undefined" counts as detected. The value keeps
                    // all text after the name, trailing spaces included.
                    value = match.Groups[2].Value;
                    result = ParseResultE.Detected;
                }
                else
                {
                    result = ParseResultE.DetectedButErronous;
                }
                return true;
            }
            return false;
        }

        protected override void ParseLine(IScriptFx fx)
        {
        }


        protected override void ResolveVariables(IScriptFx fx)
        {
        }

        /// <summary>
        /// Joins command, name and value with single spaces, e.g. "!parameter? Size 10". Tab and
        /// ignoreEmpties are not used.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            return ToScriptCommand(COMMANDNEW + " " + Parameter + " " + Value, multiline);
        }

        #endregion public and private methods

        #region properties

        public ParameterE Parameter { get; set; }

        public string Value { get; set; }

        #endregion propeties

        /// <summary>
        /// Returns at most the header; Parameter and Value are not listed.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            return stringList;
        }
    }
}
