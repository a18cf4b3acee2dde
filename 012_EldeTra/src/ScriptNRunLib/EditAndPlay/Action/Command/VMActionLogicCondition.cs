/*
 * Editor view model for a condition step; it adds one Logic row whose text is copied into the
 * config unchanged.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionLogicCondition : VMActionBase
  {
    private Configuration.Configuration.Condition _config;

    public VMActionLogicCondition(Configuration.Configuration.Condition config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Logic";
      temp.Text.Content = _config.Logic;
      temp.Text.PropertyChanged += Logic_PropertyChanged;
      // The tooltip shows the bracketed instrument and channel form, with an optional suffix such
      // as Average, compared against a number.
      temp.ToolTip.Content = 
        "Logic" + Environment.NewLine +
        "[Instrument][Channel] < 9999" +Environment.NewLine + 
        "[Instrument][Channel.Average] < 9999";
      ParameterDescriptions.Add(temp);
    }

    private void Logic_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The expression is stored as raw text; nothing here checks its syntax.
      _config.Logic = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
