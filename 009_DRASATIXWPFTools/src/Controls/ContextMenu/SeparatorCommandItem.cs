/*
 * Has an empty key, so it never gets localized text and keeps the "-" placeholders.
 */
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.Controls.ContextMenu
{
    public class SeparatorCommandItem: SimpleCommandItem
    {
        public SeparatorCommandItem():base("")
        {
        }
    }
}
