/*
 * Editor view model for a log step. It adds a row for the output format and a row for the target
 * file path. Both are copied into the config as typed.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionReportLog : VMActionBase
  {
    private Configuration.Configuration.Log _config;

    public VMActionReportLog(Configuration.Configuration.Log config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Output format";
      temp.Text.Content = _config.Format;
      temp.Text.PropertyChanged += Format_PropertyChanged;
      // The format mixes literal text with bracketed instrument and channel references, as the
      // tooltip example shows.
      temp.ToolTip.Content = 
        "Format" + Environment.NewLine +
        "Value 1: [Instrument1][Channel] / value 2: [Instrument2][Channel.Average]";
      ParameterDescriptions.Add(temp);

      temp = new ParameterDescription();
      temp.Name.Content = "File path";
      temp.Text.Content = _config.FilePath;
      temp.Text.PropertyChanged += FilePath_PropertyChanged;
      temp.ToolTip.Content =
        "File path (absolute or relative path";
      ParameterDescriptions.Add(temp);
    }

    private void Format_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      _config.Format = (sender as ObservableProperty<object>).Content.ToString();
    }

    private void FilePath_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Stored unchecked; the tooltip states that both absolute and relative paths are meant to be
      // accepted.
      _config.FilePath = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
