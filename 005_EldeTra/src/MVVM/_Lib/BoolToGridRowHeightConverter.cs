/*
 * Maps a bool, or any value whose text parses to a non-zero int, to a grid row height: a star row
 * when on and a zero-pixel row when off, unless the converter parameter supplies pixel sizes.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EldeTra.MVVM._Lib
{
	[ValueConversion(typeof(bool), typeof(GridLength))]
	public class BoolToGridRowHeightConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			GridLength onGL = new GridLength(1.0, GridUnitType.Star);
			GridLength offGL = new GridLength(0.0);

			if (parameter != null)
			{
				string s = parameter as string;
				// A parameter such as "20_50" sets off to 20 pixels and on to 50; only the first
				// two parts are read, and int.Parse throws if either is not an integer.
				if (s.Contains("_"))
				{
					string[] values = s.Split('_');
					string offValue = values[0];
					offGL = new GridLength(int.Parse(offValue));
					string onValue = values[1];
					onGL = new GridLength(int.Parse(onValue));
				}
				else
				{
					// A single number replaces only the on height, in pixels; text that fails to
					// parse leaves 0, so both states collapse the row.
					int param = 0;
					int.TryParse(parameter.ToString(), out param);
					onGL = new GridLength(param);
				}
			}

			if (value is bool)
			{
				return (bool)value ? onGL : offGL;
			}
			else
			{
				int intVal = 0;
				// A non-bool value counts as on only when it parses to a non-zero int; null is off.
				int.TryParse(value?.ToString(), out intVal);
				return intVal != 0 ? onGL : offGL;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
