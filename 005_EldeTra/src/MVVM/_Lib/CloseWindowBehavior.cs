/*
 * Closes the window it is attached to when the bindable CloseTrigger property becomes true, so a
 * view model can close its window by setting a bound bool.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace EldeTra.MVVM._Lib
{
	public class CloseWindowBehavior : Behavior<Window>
	{
		public static readonly DependencyProperty CloseTriggerProperty =
			DependencyProperty.Register(
				"CloseTrigger",
				typeof(bool),
				typeof(CloseWindowBehavior),
				new PropertyMetadata(false, OnCloseTriggerChanged));

		public bool CloseTrigger
		{
			get
				=> (bool)GetValue(CloseTriggerProperty);
			set 
				=> SetValue(CloseTriggerProperty, value);
		}

		/// <summary>
		/// The static callback the dependency property requires passes each change on to the
		/// behavior instance that owns it.
		/// </summary>
		private static void OnCloseTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is CloseWindowBehavior typedTarget)
			{
				typedTarget.OnCloseTriggerChanged();
			}
		}

		private void OnCloseTriggerChanged()
		{
			// Only a change to true closes the window; setting it back to false does nothing.
			if (CloseTrigger)
			{
				AssociatedObject.Close();
			}
		}
	}
}
