/*
 * Editor view model for a wait step. It adds four integer rows for hours, minutes, seconds and
 * milliseconds, which ActionWait adds together into a single TimeSpan. Values above a unit's usual
 * range therefore carry over: 90 minutes with 0 hours waits 1 h 30 min. Each row parses its edit
 * as an integer, and on failure restores the stored value and shows a message box.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionWorkflowWait : VMActionBase
  {
    private Configuration.Configuration.Wait _config;

    public VMActionWorkflowWait(Configuration.Configuration.Wait config)
      : base(config)
    {
      // Keeps the same Wait object that ActionWait executes, so an edit changes the running step's
      // duration source directly.
      _config = config;



      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "Wait [h]";
      // Each wait field goes into the row as a raw integer; the handlers stringify it again before
      // parsing.
      temp.Text.Content = _config.WaitInHour;
      temp.Text.PropertyChanged += WaitInHour_PropertyChanged;
      temp.ToolTip.Content = "Wait in hours (sum is built)";
      ParameterDescriptions.Add(temp);


      temp = new ParameterDescription();
      temp.Name.Content = "Wait [m]";
      temp.Text.Content = _config.WaitInMin;
      temp.Text.PropertyChanged += WaitInMin_PropertyChanged;
      temp.ToolTip.Content = "Wait in minutes (sum is built)";
      ParameterDescriptions.Add(temp);


      temp = new ParameterDescription();
      temp.Name.Content = "Wait [s]";
      temp.Text.Content = _config.WaitInSec;
      temp.Text.PropertyChanged += WaitInSec_PropertyChanged;
      temp.ToolTip.Content = "Wait in seconds (sum is built)";
      ParameterDescriptions.Add(temp);


      temp = new ParameterDescription();
      temp.Name.Content = "Wait [ms]";
      temp.Text.Content = _config.WaitInMSec;
      temp.Text.PropertyChanged += WaitInMSec_PropertyChanged;
      temp.ToolTip.Content = "Wait in milliseconds (sum is built)";
      ParameterDescriptions.Add(temp);
    }

    private void WaitInHour_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // int.Parse accepts a sign, so "-1" is stored and reduces the summed wait. Text such as
        // "1.5" fails, and the old hour count returns to the row.
        _config.WaitInHour = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.WaitInHour;
        System.Windows.MessageBox.Show("WaitInHour must be an integer");
      }
    }

    private void WaitInMin_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Minutes are not capped at 59; for example, 120 is kept and adds two hours to the wait.
        _config.WaitInMin = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.WaitInMin;
        System.Windows.MessageBox.Show("WaitInMin must be an integer");
      }
    }

    private void WaitInSec_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Seconds are not capped either, and ActionWait sleeps them off one second at a time.
        _config.WaitInSec = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.WaitInSec;
        System.Windows.MessageBox.Show("WaitInSec must be an integer");
      }
    }

    private void WaitInMSec_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Milliseconds are not capped; 1500 adds 1.5 s, of which the whole second is counted down
        // in ActionWait's loop.
        _config.WaitInMSec = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.WaitInMSec;
        System.Windows.MessageBox.Show("WaitInMSec must be an integer");
      }
    }
  }
}
