/*
 * Turns a unit enum value from the second bound value into its localized abbreviation, which the
 * language manager looks up by the enum member's name.
 */
using DRASATIX.WPF.Tools.Physics;
using System;
using System.Windows.Data;

namespace DRASATIX.WPF.Tools.Language
{
    public class MultiUnitToAbbreviationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // The first bound value is ignored. If the second value is missing, null or not a
                // UnitE, this line throws and the converter returns "?".
                Physics.Physics.UnitE unit = (Physics.Physics.UnitE)values[1];
                return LanguageMan.Instance.GetAbbreviation(unit.ToString());
            }
            catch (Exception)
            {
                return "?";
            }

        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
