/*
 * Base editor view model for a script step. It sets the title from the config's Action and adds
 * three rows for StepId, NextStepId and NextStepIdIfFailed. Each row carries a handler that writes
 * the edited text back into the config object passed in. Derived view models add their rows after
 * these three, so the common ids always come first in ParameterDescriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionBase
  {
    public ObservableProperty<string> Title { get; set; } = new ObservableProperty<string>();
    public ObservableCollection<ParameterDescription> ParameterDescriptions { get; set; } = new ObservableCollection<ParameterDescription>();

    /// <summary>
    /// Holds the same config instance the caller passes in, as ActionWait does with its own Config,
    /// so edits change that object directly.
    /// </summary>
    private Configuration.Configuration.ConfigBase _config;

    public VMActionBase(Configuration.Configuration.ConfigBase config)
    {
      _config = config;

      Title.Content = config.Action;

      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "StepId";
      // Ids go in as strings; the handlers below parse them back into integers.
      temp.Text.Content = _config.StepId.ToString();
      temp.Text.PropertyChanged += StepId_PropertyChanged;
      temp.ToolTip.Content = "Step id";
      ParameterDescriptions.Add(temp);

      temp = new ParameterDescription();
      temp.Name.Content = "NextStepId";
      temp.Text.Content = _config.NextStepId.ToString();
      temp.Text.PropertyChanged += NextStepId_PropertyChanged;
      temp.ToolTip.Content = "Next step id";
      ParameterDescriptions.Add(temp);

      temp = new ParameterDescription();
      temp.Name.Content = "NextStepIdIfFailed";
      temp.Text.Content = _config.NextStepIdIfFailed.ToString();
      temp.Text.PropertyChanged += NextStepIdIfFailed_PropertyChanged;
      temp.ToolTip.Content = "Next step id if failed";
      ParameterDescriptions.Add(temp);
    }

    private void StepId_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Parses the edited text as an integer. On failure the row is reset to the stored value
        // and a message box is shown, so the config never receives an invalid id. Example: typing
        // "12a" leaves StepId unchanged and puts the old number back into the row.
        _config.StepId = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.StepId;
        System.Windows.MessageBox.Show("StepId must be an integer");
      }
    }

    private void NextStepId_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Same parse-or-restore pattern as StepId, applied to the success branch target.
        _config.NextStepId = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.NextStepId;
        System.Windows.MessageBox.Show("NextStepId must be an integer");
      }
    }

    private void NextStepIdIfFailed_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Same parse-or-restore pattern for the failure branch target; its message uses the
        // shorter name StepIdIfFailed.
        _config.NextStepIdIfFailed = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.NextStepIdIfFailed;
        System.Windows.MessageBox.Show("StepIdIfFailed must be an integer");
      }
    }
  }
}
