/*
 * Editor view model for a request step. It adds rows for the command to send and for the regex
 * pattern a response is expected to match. Both handlers copy the edited text straight into the
 * config without validation.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionCommunicationRequest : VMActionBase
  {
    private Configuration.Configuration.Request _config;

    public VMActionCommunicationRequest(Configuration.Configuration.Request config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Command";
      temp.Text.Content = _config.Command;
      temp.Text.PropertyChanged += Command_PropertyChanged;
      temp.ToolTip.Content = "Command to send";
      ParameterDescriptions.Add(temp);

      temp = new ParameterDescription();
      temp.Name.Content = "Response pattern";
      temp.Text.Content = _config.ResponsePattern;
      temp.Text.PropertyChanged += ResponsePattern_PropertyChanged;
      temp.ToolTip.Content = 
        "Expected result (regex pattern)" + Environment.NewLine +
        "https://regex101.com/";
      ParameterDescriptions.Add(temp);
    }

    private void Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Both fields are strings, so no parsing is needed; whatever ToString yields is stored,
      // including an empty string.
      _config.Command = (sender as ObservableProperty<object>).Content.ToString();
    }
    private void ResponsePattern_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The pattern is not checked as a regex here, so an invalid pattern is stored as typed.
      _config.ResponsePattern = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
