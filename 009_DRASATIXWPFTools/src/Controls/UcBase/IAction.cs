/*
 * Lets an implementer carry out an action chosen from CustomRoutedEventArgs.ActionE.
 */
namespace DRASATIX.WPF.Tools.Controls.UcBase
{
    public interface IAction
    {
        void DoAction(CustomRoutedEventArgs.ActionE action);
    }
}
