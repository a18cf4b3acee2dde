/*
 * Holds the six text parameters of the "!polynomialfit" script instruction: CSV file path, X and Y
 * column, delimiter, polynomial order and a variable. IsCommand has IsGeneric collect options
 * keyed by PolynomialFitE and builds an instance whose constructor copies them into properties
 * through ParseLine. ResolveVariables replaces variable keys in all six and also adapts
 * CsvFilePath with the script directory. ToScriptLineInternal writes the values back in enum order
 * after "!polynomialfit?". Every value stays a string in this class, so nothing here checks that
 * PolyOrder or the columns hold numbers.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    public class InstructionPolynomialFit : InstructionBase
    {
    	#region enums

		    /// <summary>
		    /// Member names are both the keys of the option map and the parameter keys
		    /// ToScriptLineInternal writes, so renaming one changes the script text.
		    /// </summary>
		    public enum PolynomialFitE
        {
            CsvFilePath, 
            XColumn, 
            YColumn, 
            Delimiter, 
            PolyOrder, 
            Variable
        };

        #endregion enums

        /// <summary>
        /// Set only by the first constructor; a copy keeps it null, so ParseLine must not run on a
        /// copy.
        /// </summary>
        private Dictionary<PolynomialFitE, string> _optionsMap;

        #region construction and destruction

        /// <summary>
        /// The map is stored before ParseLine runs because ParseLine reads all six values from it.
        /// Null is passed because fx is unused there.
        /// </summary>
        public InstructionPolynomialFit(string line, int lineNr, Dictionary<PolynomialFitE, string> optionsMap) :
           base(NAME, line, lineNr)
        {
            _optionsMap = optionsMap;
            ParseLine(null);
        }

        /// <summary>
        /// Copies the six property values as they stand, including any variable replacement already
        /// done; the map is not copied.
        /// </summary>
        public InstructionPolynomialFit(InstructionPolynomialFit origin) :
       base(origin.InstructionName, origin.Line, origin.LineNr)
        {
            CsvFilePath = origin.CsvFilePath;
            XColumn = origin.XColumn;
            YColumn = origin.YColumn;
            Delimiter = origin.Delimiter;
            PolyOrder = origin.PolyOrder;
            Variable = origin.Variable;
        }

        #endregion construction and destruction

        #region public and private methods

        protected override string GetCommand()
        {
            return COMMANDNEW;
        }

        public static string COMMAND => $"!{NAME.ToLower()}";

        public static string COMMANDNEW => $"!{NAME.ToLower()}?";

        public static string NAME { get; } = "PolynomialFit";

        /// <summary>
        /// Returns true only when IsGeneric accepts the line, and the out value then holds a new
        /// instance; otherwise the out value is null.
        /// </summary>
        public static bool IsCommand(IScriptFx fx, string line, int lineNr, out InstructionPolynomialFit instructionPolynomialFit, string optionStartMark = "{",
            string optionSeparator = ":", string optionEndMark = "}")
        {
            instructionPolynomialFit = null;
            if (IsGeneric(fx, line, lineNr, COMMAND, out string remainingLine, out Dictionary<PolynomialFitE, string> optionsMap, optionStartMark, optionSeparator,
                optionEndMark))
            {
                instructionPolynomialFit = new InstructionPolynomialFit(line, lineNr, optionsMap);
            }
            return instructionPolynomialFit != null;
        }

        /// <summary>
        /// Copies each present option to its property. An absent option leaves the property null on
        /// a new instance, since no property here has an initializer.
        /// </summary>
        protected override void ParseLine(IScriptFx fx)
        {
            if (_optionsMap.ContainsKey(PolynomialFitE.CsvFilePath))
            {
                CsvFilePath = _optionsMap[PolynomialFitE.CsvFilePath];
            }

            if (_optionsMap.ContainsKey(PolynomialFitE.XColumn))
            {
                XColumn = _optionsMap[PolynomialFitE.XColumn];
            }

            if (_optionsMap.ContainsKey(PolynomialFitE.YColumn))
            {
                YColumn = _optionsMap[PolynomialFitE.YColumn];
            }

            if (_optionsMap.ContainsKey(PolynomialFitE.Delimiter))
            {
                Delimiter = _optionsMap[PolynomialFitE.Delimiter];
            }

            if (_optionsMap.ContainsKey(PolynomialFitE.PolyOrder))
            {
                PolyOrder = _optionsMap[PolynomialFitE.PolyOrder];
            }

            if (_optionsMap.ContainsKey(PolynomialFitE.Variable))
            {
                Variable = _optionsMap[PolynomialFitE.Variable];
            }
        }

        /// <summary>
        /// CsvFilePath gets variable replacement first and then AdaptFilePath with the script
        /// directory, so a path held in a variable is adapted as well. The other five values only
        /// get replacement.
        /// </summary>
        protected override void ResolveVariables(IScriptFx fx)
        {
            CsvFilePath = fx.AdaptFilePath(fx.ReplaceVariableKeyByVariableValue(CsvFilePath, false), fx.ScriptDirectory);
            XColumn = fx.ReplaceVariableKeyByVariableValue(XColumn, false);
            YColumn = fx.ReplaceVariableKeyByVariableValue(YColumn, false);
            Delimiter = fx.ReplaceVariableKeyByVariableValue(Delimiter, false);
            PolyOrder = fx.ReplaceVariableKeyByVariableValue(PolyOrder, false);
            Variable = fx.ReplaceVariableKeyByVariableValue(Variable, false);
        }

        /// <summary>
        /// With ignoreEmpties true, null or empty values are skipped, so an instance with only
        /// CsvFilePath and PolyOrder set yields the command followed by those two parameters. With
        /// false, all six are written in enum order.
        /// </summary>
        protected override string ToScriptLineInternal(bool multiline = false, bool tab = false, bool ignoreEmpties = false)
        {
            var line = ToScriptCommand(COMMANDNEW, multiline);
            if (!ignoreEmpties || !string.IsNullOrEmpty(CsvFilePath))
            {
                line += ToScriptParameter(PolynomialFitE.CsvFilePath.ToString(), CsvFilePath, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(XColumn))
            {
                line += ToScriptParameter(PolynomialFitE.XColumn.ToString(), XColumn, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(YColumn))
            {
                line += ToScriptParameter(PolynomialFitE.YColumn.ToString(), YColumn, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Delimiter))
            {
                line += ToScriptParameter(PolynomialFitE.Delimiter.ToString(), Delimiter, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(PolyOrder))
            {
                line += ToScriptParameter(PolynomialFitE.PolyOrder.ToString(), PolyOrder, multiline, tab);
            }
            if (!ignoreEmpties || !string.IsNullOrEmpty(Variable))
            {
                line += ToScriptParameter(PolynomialFitE.Variable.ToString(), Variable, multiline, tab);
            }
            return line;
        }

        #endregion public and private methods

        #region properties

        public string CsvFilePath { get; set; }

        public string XColumn { get; set; }

        public string YColumn { get; set; }

        public string Delimiter { get; set; }

        public string PolyOrder { get; set; }

        public string Variable { get; set; }

        #endregion propeties

        /// <summary>
        /// Lists one "Name: value" line per property after an optional header; a null value shows
        /// as nothing after the colon.
        /// </summary>
        public override List<string> ToStringList(bool withHeader = false)
        {
            var stringList = new List<string>();
            if (withHeader)
            {
                stringList.Add(InstructionName + ": parameters");
            }
            stringList.Add("CsvFilePath: " + CsvFilePath);
            stringList.Add("XColumn: " + XColumn);
            stringList.Add("YColumn: " + YColumn);
            stringList.Add("Delimiter: " + Delimiter);
            stringList.Add("PolyOrder: " + PolyOrder);
            stringList.Add("Variable: " + Variable);
            return stringList;
        }
    }
}
