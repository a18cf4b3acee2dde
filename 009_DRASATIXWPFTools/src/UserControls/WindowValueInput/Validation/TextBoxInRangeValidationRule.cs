/*
 * Validation rule that parses the text as a double and accepts it only when it lies within fixed
 * limits, both ends inclusive.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    public class TextBoxInRangeValidationRule : ValidationRule
    {
        public string Message { get; set; }

        /// <summary>
        /// The limits can be set only through the constructor.
        /// </summary>
        public double LimitMin { get; private set; }
        public double LimitMax { get; private set; }
 
        public TextBoxInRangeValidationRule(double limitMin, double limitMax)
        {
            LimitMin = limitMin;
            LimitMax = limitMax;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A value that is not a string becomes null and fails to parse, so it counts as out of
            // range.
            string strValue = value as string;

            double result = 0;
            bool isInRange = false;
            // Parsing uses the supplied cultureInfo; text that does not
            // parse always counts as out of range.
            if(double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, cultureInfo, out result))
            {
                // With limits 0 and 10 under an en-US culture, "10" passes, while "1,000" parses
                // to 1000 and fails.
                isInRange = LimitMin <= result && result <= LimitMax;
            }

            if (isInRange)
            {
                return ValidationResult.ValidResult;
            }
            // The message is null unless Message was set.
            return new ValidationResult(false, Message);
        }
    }
}
