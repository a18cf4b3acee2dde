/*
 * Binding validation rule that converts the value to a double and accepts it when Min <= value <=
 * Max, both ends inclusive, storing the outcome in IsValid as well as returning it.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using NLog;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput.Validation
{
    //https://docs.microsoft.com/en-us/dotnet/framework/wpf/data/how-to-implement-binding-validation
    public class DoubleValidationRule : ValidationRule
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both limits default to 0, so unless they are set only 0 passes.
        /// </summary>
        public double Max { get; set; }
        public double Min { get; set; }

        public bool IsValid { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                double d = Convert.ToDouble(value);
                // IsValid changes only when the conversion succeeds; after a FormatException it
                // keeps its earlier value.
                IsValid = (d < Min || d > Max) ? false : true;
                return ((d < Min) || (d > Max)) ?
                    new ValidationResult(false, "Value is out of range (" + Min.ToString() + "<=" + d.ToString() + "<=" + Max.ToString()) :
                    new ValidationResult(true, null);
            }
            catch (System.FormatException e)
            {
                return new ValidationResult(false, e.Message);
            }
        }
    }
}
