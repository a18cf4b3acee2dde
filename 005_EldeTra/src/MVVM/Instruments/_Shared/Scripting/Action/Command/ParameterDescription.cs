/*
 * Holds one editable row for a step view model: a label, a value and a tooltip, each observable.
 * Their placeholder contents are overwritten by the view models.
 */
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class ParameterDescription
    {
        public ObservableProperty<string> Name { get; set; } = new ObservableProperty<string>() { Content = "Name" };
        public ObservableProperty<object> Text { get; set; } = new ObservableProperty<object>() { Content = "Text" };
        public ObservableProperty<string> ToolTip { get; set; } = new ObservableProperty<string>() { Content = "ToolTip" };
    }
}
