/*
 * A WPF binding converter that maps an action's state to a brush: each of the six listed states
 * gets its own colour, and any other value falls back to the Initialized colour. It only works one
 * way, from state to colour.
 */
using System;
using ScriptNRunLib.EditAndPlay.Action;
using System.Windows.Data;
using System.Windows.Media;

namespace ScriptNRunLib.EditAndPlay
{
	public class StateToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The value must be a boxed ActionBase.StateE. A value of another type throws
			// InvalidCastException when unboxed, and null throws NullReferenceException.
			if ((ActionBase.StateE)value == ActionBase.StateE.Initialized)
			{
				return new SolidColorBrush(Colors.LightSkyBlue);
			}
			if ((ActionBase.StateE)value == ActionBase.StateE.Running)
			{
				return new SolidColorBrush(Colors.Yellow);
			}
			if ((ActionBase.StateE)value == ActionBase.StateE.Paused)
			{
				return new SolidColorBrush(Colors.LightYellow);
			}
			if ((ActionBase.StateE)value == ActionBase.StateE.Cancelled)
			{
				return new SolidColorBrush(Colors.Orange);
			}
			if ((ActionBase.StateE)value == ActionBase.StateE.Completed)
			{
				return new SolidColorBrush(Colors.Green);
			}
			if ((ActionBase.StateE)value == ActionBase.StateE.Erroneous)
			{
				return new SolidColorBrush(Colors.Red);
			}
			// Any enum value outside the six checked above gets the same light blue as
			// Initialized.
			return new SolidColorBrush(Colors.LightSkyBlue);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A binding that tries to write a brush back to the state gets NotSupportedException.
			throw new NotSupportedException();
		}
	}
}
