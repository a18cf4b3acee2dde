/*
 * Maps a boolean statistic state to a WPF brush: true gives black when the parameter parses to 0
 * and white otherwise, false gives red; conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace EldeTra.MVVM.Basic
{
    public class  StatisticStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if((bool)value)
            {
                // The parameter must be a string holding an integer, otherwise the cast or parse
                // throws.
                if(int.Parse((string)parameter) == 0)
                    return  new SolidColorBrush(Colors.Black);
                else
                    return  new SolidColorBrush(Colors.White);
            }
            else
            {
                return  new SolidColorBrush(Colors.Red);
            }
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
   }
}
