/*
 * Holds the single Url parameter of the script instruction recognised by "!openurl". IsGeneric
 * collects the options and the constructor takes Url from them through ParseLine. ResolveVariables
 * replaces variable keys in it, and ToScriptLineInternal and ToStringList render it back, the
 * former after "!openurl?".
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionOpenUrl : InstructionBase
    {
        /// <summary>
        /// Set only by the first constructor; the copy constructor leaves it null.
        /// </summary>
        private Dictionary<OpenUrlE, string> _optionsMap;

        #region construction and destruction

        public InstructionOpenUrl(string line, int lineNr, Dictionary<OpenUrlE, string> optionsMap) :
           base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies Url as it stands, variable replacement included; the map stays null.
        /// </summary>
        public InstructionOpenUrl(InstructionOpenUrl origin) :
       base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            Url = origin.Url;
        }

        #endregion construction and destruction

        #region public and private methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "OpenUrl";

        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionOpenUrl instruction, string optionStartMark = "{",
            string optionSeparator = ":", string optionEndMark = "}")
        {
            instruction = null;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string remainingLine, out Dictionary<OpenUrlE, string> optionsMap, optionStartMark, optionSeparator,
                optionEndMark))
            {
                instruction = new InstructionOpenUrl(line, lineNr, optionsMap);
            }
            return instruction != null;
        }

        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(OpenUrlE.Url))
            {
                Url = _optionsMap[OpenUrlE.Url];
            }
        }


        /// <summary>
        /// Applies variable replacement only: unlike File in InstructionPdfWrite, Url is not passed
        /// through AdaptFilePath.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            Url = fx.ReplaceVariableKeyByVariableValue(Url, false);
        }

        /// <summary>
        /// With ignoreEmpties true and Url null or empty, only the command is returned.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var line =  ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(Url))
            {
                line += ToScriptParameter(OpenUrlE.Url.ToString(), Url, multiline, tab);
            }
            return line;
        }

        #endregion public and private methods

        #region properties

        public string Url { get; set; }

        #endregion propeties

        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            stringList.Add("Url: " + Url);
            return stringList;
        }
    }
}
