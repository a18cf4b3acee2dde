/*
 * One editable row of a step's parameter list, with label, value and tooltip as observable
 * properties. The defaults are literal placeholder strings until a view model overwrites them.
 */
using System;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class ParameterDescription
  {
    public ObservableProperty<string> Name { get; set; } = new ObservableProperty<string>() { Content = "Name" };
    /// <summary>
    /// Typed as object, so view models may store a string or a raw number here; the handlers call
    /// ToString before parsing.
    /// </summary>
    public ObservableProperty<Object> Text { get; set; } = new ObservableProperty<Object>() { Content = "Text" };
    public ObservableProperty<string> ToolTip { get; set; } = new ObservableProperty<string>() { Content = "ToolTip"};
  }
}
