/*
 * Markup extension converter that ProvideValue returns as itself, so XAML can create it inline.
 * Convert is true only when the parameter equals the bound value. That needs an enum-typed
 * parameter: a string parameter never equals an enum value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace EldeTra.MVVM.T12
{
    [ValueConversion(typeof(bool), typeof(Enum))]
    public class EnumToBoolExtension : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // For false, the first element of GetEnumValues is returned; this throws if targetType
            // is not an enum.
            var defaultValue = targetType.GetEnumValues().GetValue(0);

            return (bool)value == false ? System.Convert.ChangeType(defaultValue, targetType) : parameter;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
