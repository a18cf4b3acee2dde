/*
 * View models for the loop and wait steps, both adding integer rows after the three common rows of
 * VMActionBase. Each handler parses the row text with int.Parse and writes the result into the
 * configuration shared with the running action. On failure it restores the last valid value and
 * shows a message box. VMActionWorkflowLoop edits the exit target and the repeat count;
 * VMActionWorkflowWait edits the four parts of the wait, which ActionWait adds together.
 */
using System;
using System.Windows;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionWorkflowLoop : VMActionBase
    {
        private readonly Configuration.Configuration.Loop _config;

        public VMActionWorkflowLoop(Configuration.Configuration.Loop config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "NextStepIdIfEndOfLoops";
            // Set to the boxed int rather than a string; the handlers' ToString call still reads
            // it correctly.
            description.Text.Content = _config.NextStepIdIfEndOfLoops;
            description.Text.PropertyChanged += NextStepIdIfEndOfLoops_PropertyChanged;
            description.ToolTip.Content = "Next step id if end of loop reached";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Number of loops";
            // An edited count reaches ActionLoop's countdown only when the action's State next
            // becomes Initialized or a loop round ends, not in the middle of a round.
            description.Text.Content = _config.NumOfLoops;
            description.Text.PropertyChanged += NumOfLoops_PropertyChanged;
            description.ToolTip.Content = "Number of loops";
            ParameterDescriptions.Add(description);
        }

        private void NextStepIdIfEndOfLoops_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                _config.NextStepIdIfEndOfLoops = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.NextStepIdIfEndOfLoops;
                MessageBox.Show("NextStepIdIfEndOfLoops must be an integer");
            }
        }

        private void NumOfLoops_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Any integer is accepted, including 0 and negative values. In ActionLoop either
                // one makes the first run exit to NextStepIdIfEndOfLoops, because the countdown is
                // below zero after its first decrement.
                _config.NumOfLoops = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.NumOfLoops;
                MessageBox.Show("NumOfLoops must be an integer");
            }
        }
    }

    public class VMActionWorkflowWait : VMActionBase
    {
        private readonly Configuration.Configuration.Wait _config;

        public VMActionWorkflowWait(Configuration.Configuration.Wait config) : base(config)
        {
            _config = config;

            // The four rows are separate amounts that are added together, so 0 h, 90 min, 0 s, 0
            // ms is the same wait as 1 h 30 min; no part is normalised or limited.
            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Wait [h]";
            description.Text.Content = _config.WaitInHour;
            description.Text.PropertyChanged += WaitInHour_PropertyChanged;
            description.ToolTip.Content = "Wait in hours (sum is built)";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Wait [m]";
            description.Text.Content = _config.WaitInMin;
            description.Text.PropertyChanged += WaitInMin_PropertyChanged;
            description.ToolTip.Content = "Wait in minutes (sum is built)";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Wait [s]";
            description.Text.Content = _config.WaitInSec;
            description.Text.PropertyChanged += WaitInSec_PropertyChanged;
            description.ToolTip.Content = "Wait in seconds (sum is built)";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Wait [ms]";
            description.Text.Content = _config.WaitInMSec;
            description.Text.PropertyChanged += WaitInMSec_PropertyChanged;
            description.ToolTip.Content = "Wait in milliseconds (sum is built)";
            ParameterDescriptions.Add(description);
        }

        private void WaitInHour_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Hours are not limited here. ActionWait builds a TimeSpan from them, and a value
                // past TimeSpan's range makes that step fail over to NextStepIdIfFailed.
                _config.WaitInHour = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.WaitInHour;
                MessageBox.Show("WaitInHour must be an integer");
            }
        }

        private void WaitInMin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                _config.WaitInMin = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.WaitInMin;
                MessageBox.Show("WaitInMin must be an integer");
            }
        }

        private void WaitInSec_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                _config.WaitInSec = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.WaitInSec;
                MessageBox.Show("WaitInSec must be an integer");
            }
        }

        private void WaitInMSec_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // Negative entries are accepted and reduce the total: 1 s with -500 ms waits 0.5
                // s. A negative total makes ActionWait's sleep throw, so the step takes the
                // failure path.
                _config.WaitInMSec = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.WaitInMSec;
                MessageBox.Show("WaitInMSec must be an integer");
            }
        }
    }
}
