/*
 * Validation rule that accepts any string with at least one character.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    public class TextBoxNotEmptyValidationRule : ValidationRule
    {
        public string Message { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string strValue = value as string;
            // Whitespace such as " " counts as non-empty; a non-string value becomes null and
            // fails.
            if (strValue != null && strValue.Length > 0)
            {
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, Message);
        }
    }
}
