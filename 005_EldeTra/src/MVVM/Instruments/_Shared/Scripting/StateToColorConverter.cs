/*
 * Maps an action's run state to a brush for WPF binding, with one colour per state. The conversion
 * is one-way: converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace EldeTra.MVVM.Instruments._Shared.Scripting
{
    public class StateToColorConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Every comparison unboxes value as StateE, so the bound value must be a boxed StateE.
            // Each call returns a new brush.
            if((Action.ActionBase.StateE)value== Action.ActionBase.StateE.Initialized)
            {
                return new SolidColorBrush(Colors.LightSkyBlue);
            } else if((Action.ActionBase.StateE)value == Action.ActionBase.StateE.Running)
            {
                return new SolidColorBrush(Colors.Yellow);
            }else if((Action.ActionBase.StateE)value == Action.ActionBase.StateE.Paused)
            {
                return new SolidColorBrush(Colors.LightYellow);
            }
            else if ((Action.ActionBase.StateE)value == Action.ActionBase.StateE.Cancelled)
            {
                return new SolidColorBrush(Colors.Orange);
            }
            else if ((Action.ActionBase.StateE)value == Action.ActionBase.StateE.Completed)
            {
                return new SolidColorBrush(Colors.Green);
            }
            else if ((Action.ActionBase.StateE)value == Action.ActionBase.StateE.Erroneous)
            {
                return new SolidColorBrush(Colors.Red);
            }

            // Any state not matched above falls back to the same light sky blue used for
            // Initialized.
            return new SolidColorBrush(Colors.LightSkyBlue);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
