// Stand-in for the ExpressionEvaluator library's CompiledExpression, which no package serves. The
// scripting Condition action hands it a C#-style expression whose aliases are already replaced by
// values, e.g. "23.5 < 9999 && 1.2 >= 0". The stand-in rewrites the C# operators to the syntax of
// System.Data.DataTable.Compute (&& AND, || OR, ! NOT, == =, != <>, "text" 'text') and lets
// DataTable.Compute evaluate it: numbers, arithmetic (+ - * / %), comparisons, booleans, strings
// and parentheses. It knows no variables, member access, method calls or the conditional operator;
// a word that is not true/false (e.g. an alias left unreplaced) makes Eval throw.
using System.Data;
using System.Text;

namespace ExpressionEvaluator
{
    /// <summary>
    /// An expression given as text, evaluated by Eval.
    /// </summary>
    public class CompiledExpression
    {
        private readonly string _expression;

        /// <summary>
        /// The expression to evaluate.
        /// </summary>
        public CompiledExpression(string expression)
        {
            _expression = expression;
        }

        /// <summary>
        /// Evaluates the expression: a bool for a comparison or logic, a number for arithmetic.
        /// Throws when the text is no valid expression.
        /// </summary>
        public object Eval()
        {
            return new DataTable().Compute(ToDataTableSyntax(_expression), string.Empty);
        }

        private static string ToDataTableSyntax(string expression)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                char next = i + 1 < expression.Length ? expression[i + 1] : '\0';
                if (c == '"')
                {
                    // C# string literal: DataTable quotes with ' and doubles an embedded '.
                    result.Append('\'');
                    i++;
                    while (i < expression.Length && expression[i] != '"')
                    {
                        if (expression[i] == '\\' && i + 1 < expression.Length)
                        {
                            i++;
                        }
                        result.Append(expression[i] == '\'' ? "''" : expression[i].ToString());
                        i++;
                    }
                    result.Append('\'');
                    i++;
                }
                else if (c == '\'')
                {
                    // Already in DataTable quoting: copy up to the closing quote.
                    int end = expression.IndexOf('\'', i + 1);
                    end = end < 0 ? expression.Length - 1 : end;
                    result.Append(expression, i, end - i + 1);
                    i = end + 1;
                }
                else if (c == '&' && next == '&')
                {
                    result.Append(" AND ");
                    i += 2;
                }
                else if (c == '|' && next == '|')
                {
                    result.Append(" OR ");
                    i += 2;
                }
                else if (c == '=' && next == '=')
                {
                    result.Append(" = ");
                    i += 2;
                }
                else if (c == '!' && next == '=')
                {
                    result.Append(" <> ");
                    i += 2;
                }
                else if (c == '!')
                {
                    result.Append(" NOT ");
                    i++;
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            return result.ToString();
        }
    }
}
