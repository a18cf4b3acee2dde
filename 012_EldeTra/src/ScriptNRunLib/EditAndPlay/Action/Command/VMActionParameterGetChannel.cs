/*
 * Editor view model for a get-channel step; it adds one Channel row bound to the config's Channel
 * string.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionParameterGetChannel : VMActionBase
  {
    private Configuration.Configuration.GetChannel _config;

    public VMActionParameterGetChannel(Configuration.Configuration.GetChannel config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Channel";
      temp.Text.Content = _config.Channel;
      temp.Text.PropertyChanged += Channel_PropertyChanged;
      // Lists the accepted forms: a bare channel, or a channel with an Actual, Average or
      // StdDeviation suffix, each inside an instrument bracket pair.
      temp.ToolTip.Content = 
        "Channel" + Environment.NewLine +
        "Syntax:" + Environment.NewLine +
        "[Instrument][Channel]"+Environment.NewLine + 
        "[Instrument][Channel.Actual]"+ Environment.NewLine + 
        "[Instrument][Channel.Average]"+ Environment.NewLine + 
        "[Instrument][Channel.StdDeviation]"+ Environment.NewLine + 
        "Unit: TODO";
      ParameterDescriptions.Add(temp);
    }

    private void Channel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Stored unchecked, so a malformed reference is kept as typed.
      _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
