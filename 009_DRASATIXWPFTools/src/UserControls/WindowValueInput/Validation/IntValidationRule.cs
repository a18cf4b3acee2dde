/*
 * Binding validation rule that converts the value to an int and accepts it when Min <= value <=
 * Max, both ends inclusive. The outcome is returned and also stored in IsValid.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using NLog;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    //https://docs.microsoft.com/en-us/dotnet/framework/wpf/data/how-to-implement-binding-validation
    public class IntValidationRule : ValidationRule
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both limits default to 0, so unless they are set only 0 passes.
        /// </summary>
        public int Max { get; set; }
        public int Min { get; set; }
        public bool IsValid { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                // FormatException and OverflowException are caught and reported as invalid results.
                // A null value converts to 0, which then passes
                // or fails by the limits alone.
                int d = Convert.ToInt32(value);
                // With Min 1 and Max 5, an input of 7 sets IsValid false, and the message lists
                // Min, the value and Max; when an exception is caught, IsValid is not updated.
                IsValid = (d < Min || d > Max) ? false : true;
                // A double argument is rounded to even by Convert.ToInt32, so 3.5 becomes 4 and
                // 2.5 becomes 2 before the range test, whereas the string "3.5" throws
                // FormatException.
                return ((d < Min) || (d > Max)) ?
                    new ValidationResult(false, "Value is out of range (" + Min.ToString() + "<=" + d.ToString() + "<=" + Max.ToString()) :
                    new ValidationResult(true, null);
            }
            catch (System.FormatException e)
            {
                return new ValidationResult(false, e.Message);
            }
            catch (System.OverflowException e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }
}
