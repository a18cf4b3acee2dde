/*
 * Editor view model for a send step; it adds one Command row whose edits are copied unchanged into
 * the config.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionCommunicationSend : VMActionBase
  {
    private Configuration.Configuration.Send _config;

    public VMActionCommunicationSend(Configuration.Configuration.Send config)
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
    }

    private void Command_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Stores the text as typed with no parsing, so no edit is ever rejected.
      _config.Command = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
