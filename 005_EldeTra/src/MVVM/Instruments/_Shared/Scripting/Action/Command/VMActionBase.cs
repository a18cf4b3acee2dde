/*
 * Base view model that shows a step configuration as editable rows. Title shows config.Action, and
 * three rows edit StepId, NextStepId and NextStepIdIfFailed. A change to a row's Text raises
 * PropertyChanged into a handler that parses the new text as an integer and writes it straight
 * into the configuration object. Subclasses call this constructor first and then append their own
 * rows, so these three rows always come first.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionBase
    {
        public ObservableProperty<string> Title { get; set; } = new ObservableProperty<string>();
        public ObservableCollection<ParameterDescription> ParameterDescriptions { get; set; } = new ObservableCollection<ParameterDescription>();

        /// <summary>
        /// This is the same object the action runs with, so an accepted edit takes effect without a
        /// separate save.
        /// </summary>
        private readonly Configuration.Configuration.ConfigBase _config;

        public VMActionBase(Configuration.Configuration.ConfigBase config)
        {
            _config = config;

            Title.Content = config.Action;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "StepId";
            // Text is typed as object, so the handlers call ToString on it; that works for this
            // string and for the boxed int put back after a failed parse.
            description.Text.Content = _config.StepId.ToString();
            description.Text.PropertyChanged += StepId_PropertyChanged;
            description.ToolTip.Content = "Step id";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "NextStepId";
            description.Text.Content = _config.NextStepId.ToString();
            description.Text.PropertyChanged += NextStepId_PropertyChanged;
            description.ToolTip.Content = "Next step id";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "NextStepIdIfFailed";
            description.Text.Content = _config.NextStepIdIfFailed.ToString();
            description.Text.PropertyChanged += NextStepIdIfFailed_PropertyChanged;
            description.ToolTip.Content = "Next step id if failed";
            ParameterDescriptions.Add(description);
        }

        private void StepId_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // int.Parse rejects empty text, decimals such as 1.5 and values beyond Int32, and
                // a null Content fails on ToString; all of these land in the catch.
                _config.StepId = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.StepId;
                // By this point the last valid value has been written back into the row, so the
                // view shows it again before the message appears.
                MessageBox.Show("StepId must be an integer");
            }
        }

        private void NextStepId_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                _config.NextStepId = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.NextStepId;
                MessageBox.Show("NextStepId must be an integer");
            }
        }

        private void NextStepIdIfFailed_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                _config.NextStepIdIfFailed = int.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.NextStepIdIfFailed;
                MessageBox.Show("StepIdIfFailed must be an integer");
            }
        }
    }
}
