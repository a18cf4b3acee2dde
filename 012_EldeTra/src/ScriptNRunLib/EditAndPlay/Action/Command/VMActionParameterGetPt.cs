/*
 * Editor view model for a get-set-point step; it adds one Set point row bound to the config's
 * Channel.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionParameterGetPt : VMActionBase
  {
    Configuration.Configuration.GetPt _config;

    public VMActionParameterGetPt(Configuration.Configuration.GetPt config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Set point";
      // ToString is called on the stored Channel, so a null Channel would throw here during
      // construction.
      temp.Text.Content = _config.Channel.ToString();
      temp.Text.PropertyChanged += Channel_PropertyChanged;
      temp.ToolTip.Content = 
        "Set point" + Environment.NewLine +
        "Syntax:" + Environment.NewLine +
        "[Instrument][Channel]" + Environment.NewLine +
        "Unit: TODO";
      ParameterDescriptions.Add(temp);
    }

    private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Edits are stored as raw text with no syntax check.
      _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
