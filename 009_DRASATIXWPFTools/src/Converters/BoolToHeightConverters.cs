using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Converters
{
    /// <summary>
    /// Converts a bool, or any value whose text is an integer, into a row height. The default
    /// visible height is one star and the invisible height is 0. A parameter "a_b" sets the
    /// invisible height to a and the visible height to b, both in pixels; a single number sets only
    /// the visible height.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToGridRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            GridLength visibleValue = new GridLength(1, GridUnitType.Star);
            GridLength invisibleValue = new GridLength(0);
            if (parameter != null)
            {
                var sParamter = parameter as string;
                // A parameter such as "0_40" gives 0 pixels when false and 40 pixels when true.
                // Either part that is not an integer makes int.Parse throw.
                if (sParamter.Contains("_"))
                {
                    var paramParts = sParamter.Split('_');
                    var sValueInvisible = paramParts[0];
                    invisibleValue = new GridLength(int.Parse(sValueInvisible));
                    var sValueVisible = paramParts[1];
                    visibleValue = new GridLength(int.Parse(sValueVisible));
                }
                else
                {
                    // A parameter that does not parse leaves iParam at 0, so "abc" makes the
                    // visible height 0 as well.
                    int iParam = 0;
                    int.TryParse(parameter.ToString(), out iParam);
                    visibleValue = new GridLength((double)iParam);
                }
            }
            if (value is bool)
                return (bool)value ? visibleValue : invisibleValue;

            // A non-bool value counts as visible when it parses to a nonzero integer. A null value
            // is invisible.
            int iValue = 0;
            int.TryParse(value?.ToString(), out iValue);
            return (iValue == 0) ? invisibleValue : visibleValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Does the same as BoolToGridRowHeightConverter, but returns a plain int. The defaults are 1
    /// for visible and 0 for invisible.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int iVisibleValue = 1;
            int iInvisibleValue = 0;
            if (parameter != null)
            {
                var sParamter = parameter as string;
                if (sParamter.Contains("_"))
                {
                    var paramParts = sParamter.Split('_');
                    var sValueInvisible = paramParts[0];
                    // "5_30" yields 5 for false and 30 for true.
                    iInvisibleValue = int.Parse(sValueInvisible);
                    var sValueVisible = paramParts[1];
                    iVisibleValue = int.Parse(sValueVisible);
                }
                else
                {
                    int iParam = 0;
                    int.TryParse(parameter.ToString(), out iParam);
                    iVisibleValue = iParam;
                }
            }
            if (value is bool)
                return (bool) value ? iVisibleValue : iInvisibleValue ;

            // The number 3 or the string "3" counts as visible, while 0, null or non-numeric text
            // counts as invisible.
            int iValue = 0;
            int.TryParse(value?.ToString(), out iValue);
            return (iValue == 0) ? iInvisibleValue : iVisibleValue;
        }

        /// <summary>
        /// Both converters are one-way: a two-way binding receives null back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

}
