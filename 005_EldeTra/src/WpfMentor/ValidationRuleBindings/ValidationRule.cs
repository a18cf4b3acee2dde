/*
 * Two WPF validation rules accept a bound value only when it converts to a number within Min to
 * Max inclusive. Each stores the outcome in IsValid for other code to read.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace WpfMentor.ValidationRuleBindings
{
    public class IntValidationRule : ValidationRule
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public int Max { get; set; }
        public int Min { get; set; }

        public bool IsValid { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            try
            {
                // Convert.ToInt32 turns a null value into 0, and an empty or non-numeric string
                // into a FormatException. When an exception is thrown, IsValid keeps its previous
                // value.
                int enteredValue = Convert.ToInt32(value);

                IsValid = enteredValue >= Min && enteredValue <= Max ? true : false;

                // Example with Min 1, Max 10 and input "12": the result is invalid, with a message
                // built from 1, 12 and 10.
                return (enteredValue < Min || enteredValue > Max)
                    ? new ValidationResult(false, "Value is out of range (" + Min + "<=" + enteredValue + "<=" + Max)
                    : new ValidationResult(true, null);
            }
            catch (FormatException fEx)
            {
                return new ValidationResult(false, fEx.Message);
            }
            catch (OverflowException oEx)
            {
                return new ValidationResult(false, oEx.Message);
            }
        }
    }

    public class DoubleValidationRule : ValidationRule
    {
        static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public double Max { get; set; }
        public double Min { get; set; }

        public bool IsValid { get; set; }

        public override ValidationResult Validate(Object value, CultureInfo cultureInfo)
        {
            try
            {
                // Only FormatException is caught here, so other conversion exceptions propagate to
                // the caller, and IsValid keeps its previous value.
                double enteredValue = Convert.ToDouble(value);

                IsValid = enteredValue >= Min && enteredValue <= Max ? true : false;

                return (enteredValue < Min || enteredValue > Max)
                    ? new ValidationResult(false, "Value is out of range (" + Min + "<=" + enteredValue + "<=" + Max)
                    : new ValidationResult(true, null);
            }
            catch (FormatException fEx)
            {
                return new ValidationResult(false, fEx.Message);
            }
        }
    }
}
