using System;
using System.Globalization;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{

    public class TextBoxValidation
    {
        /// <summary>
        /// check if the value is valid double value, conforms to the value limits, and no additional (error) checking may be done (e.g. agianst wrong physics values)
        /// </summary>
        /// <param name="value">value to be checked</param>
        /// <param name="error">error messages</param>
        /// <param name="cultureInfo">culture to use</param>
        /// <param name="limitMin">lower limit, default -infinite</param>
        /// <param name="limitMax">upper limit, default +infinite</param>
        /// <param name="isInteger">value has to be integer</param>
        /// <returns>true when value is valid</returns>
        public static bool IsValid(string value, ref string error, CultureInfo cultureInfo = null, double limitMin = double.MinValue, double limitMax = double.MaxValue, bool isInteger = false)
        {
            // All four rules run even after one fails, so a single input can collect several
            // messages. For example, an empty string yields the empty, not-a-number and
            // not-in-range messages together, with isInteger false.
            if (cultureInfo == null) cultureInfo = CultureInfo.DefaultThreadCurrentCulture;

            var textBoxNotEmptyValidationRule = new TextBoxNotEmptyValidationRule();
            ValidationResult notEmptyResult = textBoxNotEmptyValidationRule.Validate(value, cultureInfo);
            if(!notEmptyResult.IsValid)
            {
                ErrorAppend(ref error, "Textbox empty: Please enter a value");
            }

            var textBoxIsDoubleValidationRule = new TextBoxIsDoubleValidationRule();
            ValidationResult isDoubleResult = textBoxIsDoubleValidationRule.Validate(value, cultureInfo);
            if (!isDoubleResult.IsValid)
            {
                ErrorAppend(ref error, "Value is not a number: Please enter a number");
            }

            // Both limits default to the full double range, so with no limits given any parseable
            // number passes.
            var textBoxInRangeValidationRule = new TextBoxInRangeValidationRule(limitMin, limitMax);
            ValidationResult inRangeResult = textBoxInRangeValidationRule.Validate(value, cultureInfo);
            if (!inRangeResult.IsValid)
            {
                ErrorAppend(ref error, string.Format("Value is not in range: Please enter a value within {0} and {1}", limitMin, limitMax));
            }

            // With isInteger false, this rule passes for every parseable number and fails only for
            // text that does not parse, which repeats the not-a-number case.
            var textBoxIsIntegerValdationRule = new TextBoxIsIntegerValidationRule(isInteger);
            ValidationResult isIntegerResult = textBoxIsIntegerValdationRule.Validate(value, cultureInfo);
            if (!isIntegerResult.IsValid)
            {
                ErrorAppend(ref error, "Value is not an integer: Please enter a value without decimals");
            }

            // The result needs all four rules to pass; error is only ever appended to, never
            // cleared, so a caller reusing it sees older messages too.
            return notEmptyResult.IsValid && isDoubleResult.IsValid && inRangeResult.IsValid && isIntegerResult.IsValid;
        }

        private static void ErrorAppend(ref string error, string message)
        {
            // A line break goes in only when error already has text, so the first message has no
            // leading newline.
            if (!string.IsNullOrEmpty(error)) error += System.Environment.NewLine;
            error += message; ;

        }
    }

}
