/*
 * A WPF user-control base that reports actions to its host through DoActionEvent. Derived controls
 * call DoAction with one of the ActionE values, and Button_Click always raises Debug.
 */
using System;
using System.Windows;
using Control = System.Windows.Controls.UserControl;

namespace UserControls.UcBase
{
    public class UcBase : Control
    {
        public class CustomRoutedEventArgs : RoutedEventArgs
        {

            public enum ActionE
            {
                Close = 0,
                Cancel = 1,
                Okay = 2,
                Save = 3,
                Delete = 4,
                Debug = 5,
            }
            public ActionE Action { get; set; }
        }

        public delegate void CustomRoutedEventHandler(object sender, CustomRoutedEventArgs e);
        public event CustomRoutedEventHandler DoActionEvent;

        protected void Button_Click(object sender, RoutedEventArgs e)
        {
            DoAction(CustomRoutedEventArgs.ActionE.Debug);
        }

        protected void DoAction(CustomRoutedEventArgs.ActionE action)
        {
            // With no handler attached the action is simply dropped, so a control works on its own
            // without a host.
            if (DoActionEvent != null)
                DoActionEvent(this, new CustomRoutedEventArgs { Action = action });
        }
    }
}
