/*
 * Closes the Window it is attached to when its bindable CloseTrigger property becomes true, so a
 * data binding can close a window without code-behind on the window.
 */
using System.Windows;
using System.Windows.Interactivity;

namespace DRASATIX.WPF.Tools.UserControls.CloseWindow
{
    public class CloseWindowBehavior : Behavior<Window>
    {
        #region Properties
        public bool CloseTrigger
        {
            get => (bool)GetValue(CloseTriggerProperty);
            set => SetValue(CloseTriggerProperty, value);
        }
        #endregion
        #region Statics
        /// <summary>
        /// The default is false, and the callback runs only when the value actually changes, so
        /// setting true while it is already true does not call Close again.
        /// </summary>
        public static readonly DependencyProperty CloseTriggerProperty = DependencyProperty.Register("CloseTrigger", typeof(bool), typeof(CloseWindowBehavior), new PropertyMetadata(false, OnCloseTriggerChanged));
        #endregion
        #region Callbacks
        private static void OnCloseTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CloseWindowBehavior behavior)
            {
                behavior.OnCloseTriggerChanged();
            }
        }
        private void OnCloseTriggerChanged()
        {
            if (CloseTrigger)
            {
                // Going from true back to false does nothing; only the change to true closes the
                // window.
                base.AssociatedObject.Close();
            }
        }
        #endregion
    }
}
