/*
 * Uses the same parameter scheme as the grid row converter but returns plain int heights: 1 when
 * on and 0 when off, unless the parameter overrides them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EldeTra.MVVM._Lib
{
	[ValueConversion(typeof(bool), typeof(GridLength))]
	public class BoolToHeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			int onHeight = 1;
			int offHeight = 0;

			if (parameter != null)
			{
				string s = parameter as string;
				if (s.Contains("_"))
				{
					string[] values = s.Split('_');
					// With a parameter of "0_120", false yields 0 and true yields 120.
					offHeight = int.Parse(values[0]);
					onHeight = int.Parse(values[1]);
				}
				else
				{
					int param = 0;
					int.TryParse(parameter.ToString(), out param);
					onHeight = param;
				}
			}

			if (value is bool)
			{
				return (bool)value ? onHeight : offHeight;
			}
			else
			{
				// A non-bool value is on only when its text parses to a non-zero int, so null, "0"
				// and non-numeric text all give the off height.
				int intVal = 0;
				int.TryParse(value?.ToString(), out intVal);
				return intVal != 0 ? onHeight : offHeight;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
