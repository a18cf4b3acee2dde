/*
 * Validation rule that accepts numeric text and, when IsInteger is set, only whole numbers.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    public class TextBoxIsIntegerValidationRule : ValidationRule
    {
        public string Message { get; set; }
        public bool IsInteger { get; private set; }

        public TextBoxIsIntegerValidationRule(bool isInteger)
        {
            IsInteger = isInteger;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value as string;

            double result = 0;
            if (double.TryParse(strValue, out result))
            {
                // When IsInteger is false, any number passes; otherwise the value must equal its
                // int cast, so "4.0" passes and "4.5" fails.
                if (!IsInteger || result == (int)result)
                {
                    return ValidationResult.ValidResult;
                }
            }
            return new ValidationResult(false, Message);
        }

    }
}
