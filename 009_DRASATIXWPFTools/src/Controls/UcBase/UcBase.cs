using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.Controls.UcBase
{
    /// <summary>
    /// Base for user controls that report actions upward. DoAction raises DoActionEvent with the
    /// chosen ActionE, and CloseWindow closes the owner window set through SetOwner.
    /// </summary>
    public class UcBase : UserControl, IAction
    {
        public Window Owner { get; private set; }

        public delegate void CustomRoutedEventHandler(object sender, CustomRoutedEventArgs e);
        public event CustomRoutedEventHandler DoActionEvent;

        protected void Button_Click(object sender, RoutedEventArgs e)
        {
           // Any button wired to this handler reports Debug.
           DoAction(CustomRoutedEventArgs.ActionE.Debug);
        }

        public void DoAction(CustomRoutedEventArgs.ActionE action)
        {
            // With no subscriber, the action is dropped without effect.
            if (DoActionEvent != null)
            {
                DoActionEvent(this, new CustomRoutedEventArgs() { Action = action });
            }
        }
         
        protected void CloseWindow()
        {
            if (Owner != null)
            {
                Owner.Close();
            }
        }

        public void SetOwner(Window owner)
        {
            Owner = owner;
        }
    }
}
