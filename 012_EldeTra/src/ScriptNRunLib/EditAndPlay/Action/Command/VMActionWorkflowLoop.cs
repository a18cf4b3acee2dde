/*
 * Editor view model for a loop step. It adds rows for the step to jump to once the loops are used
 * up and for the number of loops. Both rows use the same parse-or-restore handling as the base
 * ids, with a message box on invalid input.
 */
using System;
using System.ComponentModel;
using DRASATIX.WPF.Tools.Command;

namespace ScriptNRunLib.EditAndPlay.Action.Command
{
  public class VMActionWorkflowLoop : VMActionBase
  {
    Configuration.Configuration.Loop _config;

    public VMActionWorkflowLoop(Configuration.Configuration.Loop config)
      : base(config)
    {
      _config = config;
      ParameterDescription temp;
      temp = new ParameterDescription();
      temp.Name.Content = "NextStepIdIfEndOfLoops";
      // The integer is placed in the row as is rather than as a string; the handler calls ToString
      // before parsing, so both forms work.
      temp.Text.Content = _config.NextStepIdIfEndOfLoops;
      temp.Text.PropertyChanged += NextStepIdIfEndOfLoops_PropertyChanged;
      temp.ToolTip.Content = "Next step id if end of loop reached";
      ParameterDescriptions.Add(temp);


      temp = new ParameterDescription();
      temp.Name.Content = "Number of loops";
      temp.Text.Content = _config.NumOfLoops;
      temp.Text.PropertyChanged += NumOfLoops_PropertyChanged;
      temp.ToolTip.Content = "Number of loops";
      ParameterDescriptions.Add(temp);
    }

    private void NextStepIdIfEndOfLoops_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // On a parse failure the previous target is restored and the user is told it must be an
        // integer.
        _config.NextStepIdIfEndOfLoops = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.NextStepIdIfEndOfLoops;
        System.Windows.MessageBox.Show("NextStepIdIfEndOfLoops must be an integer");
      }
    }

    private void NumOfLoops_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // int.Parse accepts a sign, so zero and negative counts are stored; nothing here limits
        // the range.
        _config.NumOfLoops = int.Parse((sender as ObservableProperty<object>).Content.ToString());
      }
      catch (Exception ex)
      {
        (sender as ObservableProperty<object>).Content = _config.NumOfLoops;
        System.Windows.MessageBox.Show("NumOfLoops must be an integer");
      }
    }


  }
}
