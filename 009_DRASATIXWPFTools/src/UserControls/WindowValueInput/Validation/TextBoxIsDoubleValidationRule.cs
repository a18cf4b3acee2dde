/*
 * Validation rule that accepts any text that parses as a double.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    public class TextBoxIsDoubleValidationRule : ValidationRule
    {
        public string Message { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value as string;

            double result = 0;
            // This TryParse overload uses the current culture and the default float and thousands
            // styles; null or non-string input fails.
            if (double.TryParse(strValue, out result))
            {
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, Message);
        }
    }
}
