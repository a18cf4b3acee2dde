/*
 * Editor view model for a file-delete step; it adds one File path row bound to the config's
 * FilePath.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionFileDelete : VMActionBase
  {
    private Configuration.Configuration.Delete _config;

    public VMActionFileDelete(Configuration.Configuration.Delete config)
      : base(config)
    {
      _config = config;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "File path";
      temp.Text.Content = _config.FilePath;
      temp.Text.PropertyChanged += Text_PropertyChanged;
      temp.ToolTip.Content = "File to delete";
      ParameterDescriptions.Add(temp);
    }

    private void Text_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The path is stored as typed; it is not checked for existence or format here.
      _config.FilePath = (sender as ObservableProperty<object>).Content.ToString();
    }
  }
}
