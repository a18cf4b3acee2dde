/*
 * One-way converter that shows an element only for a set-up choice. It returns Visible when the
 * value is a SetupE other than default(SetupE). Null, other types and the default value give
 * Collapsed. ConvertBack throws, so bindings must not write back.
 */
using System;
using System.Windows;
using System.Windows.Data;
using EldeTra.Configuration;
using static EldeTra.Configuration.PresetInstrumentT12x;

namespace EldeTra.MVVM.T12
{
    public class SetupToVisibilityConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                if (value is PresetInstrumentT12x.SetupE)
                {
                    var setup = (SetupE) value;

                    return setup != default(SetupE)
                        ? Visibility.Visible 
                        : Visibility.Collapsed;
                }
            }

            return Visibility.Collapsed;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
