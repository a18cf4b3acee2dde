/*
 * One-way WPF converter that shows a bound value as the text LanguageMan returns for its string
 * form.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DRASATIX.WPF.Tools.Language;

namespace EldeTra.MVVM.Profiler
{
    public class ReadOnlyTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws here because ToString is called on it.
            return LanguageMan.Instance.GetText(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
