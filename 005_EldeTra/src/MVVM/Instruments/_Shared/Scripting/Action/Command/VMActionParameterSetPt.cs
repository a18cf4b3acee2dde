/*
 * View model for the set-point step. It adds a text row for the target channel and a numeric row
 * for the value. The channel is copied unchanged. The value is parsed as a double, and if parsing
 * fails the last value is put back without a message, unlike the integer rows of VMActionBase.
 */
using System;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionParameterSetPt : VMActionBase
    {
        private readonly Configuration.Configuration.SetPt _config;

        public VMActionParameterSetPt(Configuration.Configuration.SetPt config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Set point";
            description.Text.Content = _config.Channel.ToString();
            description.Text.PropertyChanged += Channel_PropertyChanged;
            description.ToolTip.Content = "Set point" + Environment.NewLine + "Syntax:" + Environment.NewLine + "[Instrument][Channel]";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Value";
            description.Text.Content = _config.Value.ToString();
            description.Text.PropertyChanged += Value_PropertyChanged;
            description.ToolTip.Content = "Floating point value (unit: TODO)";
            ParameterDescriptions.Add(description);
        }

        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
        }

        private void Value_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // double.Parse uses the current culture and allows group separators. Under an
                // English culture "1,5" therefore parses as 15, not 1.5. Empty or non-numeric text
                // goes to the catch.
                _config.Value = double.Parse((sender as ObservableProperty<object>).Content.ToString());
            }
            catch (Exception)
            {
                (sender as ObservableProperty<object>).Content = _config.Value;
            }
        }
    }
}
