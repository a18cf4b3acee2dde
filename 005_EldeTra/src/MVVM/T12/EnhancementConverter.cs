/*
 * Two-way converter between a T12EnhancementMode value and a bool, where the string
 * ConverterParameter names the mode one control stands for. Convert gives true when the bound mode
 * equals that parsed mode. ConvertBack gives the parsed mode for true, and
 * default(T12EnhancementMode) for false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Convertissor qui convertit true/false en selectedIndex valeur T12EnhancementMode
    /// </summary>
    public class EnhancementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Enum.Parse throws if the parameter is null or names no member.
            T12EnhancementMode parValue =
                (T12EnhancementMode)Enum.Parse(typeof(T12EnhancementMode), (string)parameter);

            return parValue == (T12EnhancementMode)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value
                ? (T12EnhancementMode)Enum.Parse(typeof(T12EnhancementMode), (string)parameter)
                : default(T12EnhancementMode);
        }
    }
}
