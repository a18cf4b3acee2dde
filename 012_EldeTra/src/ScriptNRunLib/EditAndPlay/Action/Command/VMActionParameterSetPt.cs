/*
 * Editor view model for a set-point step. It adds a channel reference row and a floating-point
 * Value row. The channel is stored as text, while the value is parsed before it is stored.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionParameterSetPt : VMActionBase
  {
    Configuration.Configuration.SetPt _config;

    public VMActionParameterSetPt(Configuration.Configuration.SetPt config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Set point";
      temp.Text.Content = _config.Channel.ToString();
      temp.Text.PropertyChanged += Channel_PropertyChanged;
      temp.ToolTip.Content = 
        "Set point" + Environment.NewLine +
        "Syntax:" + Environment.NewLine +
        "[Instrument][Channel]";
      ParameterDescriptions.Add(temp);

      temp = new ParameterDescription();
      temp.Name.Content = "Value";
      // The double is shown through ToString, which uses the current culture for the decimal
      // separator.
      temp.Text.Content = _config.Value.ToString();
      temp.Text.PropertyChanged += Value_PropertyChanged;
      temp.ToolTip.Content =
        "Floating point value (unit: TODO)";
      ParameterDescriptions.Add(temp);
    }

    private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
    }

    private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Double.Parse follows the current culture, so "1.5" and "1,5" can parse differently
        // depending on the machine. On failure the row is reset to the stored value, and unlike
        // the integer fields elsewhere no message box is shown.
        _config.Value = Double.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.Value;
      }
    }
  }
}
