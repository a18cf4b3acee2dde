using System.Windows;

namespace DRASATIX.WPF.Tools.Controls.UcBase
{
    /// <summary>
    /// Routed event arguments that carry the action, such as Okay or Cancel, that a user control
    /// requests.
    /// </summary>
    public class CustomRoutedEventArgs : RoutedEventArgs
    {
        public enum ActionE
        {
            Close,
            Cancel,
            Okay,
            Save,
            Delete,
            Debug
        };

        public ActionE Action { get; set; }
    }
}
