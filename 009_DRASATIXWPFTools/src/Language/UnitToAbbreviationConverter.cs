/*
 * One-way converter that shows any enum value as the abbreviation the language manager holds under
 * that member's name.
 */
using System;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Language
{
    public class UnitToAbbreviationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-enum value throws here.
            return LanguageMan.Instance.GetAbbreviation(((Enum)value).ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
