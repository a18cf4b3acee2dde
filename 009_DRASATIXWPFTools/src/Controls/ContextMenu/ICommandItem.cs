/*
 * Describes a command entry by its key, display text, tooltip and the RelayCommand it runs.
 */
using DRASATIX.WPF.Tools.Command;

namespace DRASATIX.WPF.Tools.Controls.ContextMenu
{
    public interface ICommandItem 
    {
        string Key { get; set; }
        string Text { get; set; }
        string ToolTip { get; set; }
        RelayCommand<object> Command { get; set; }
    }
}
