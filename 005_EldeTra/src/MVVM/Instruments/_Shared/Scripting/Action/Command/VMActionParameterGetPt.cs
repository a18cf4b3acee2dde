/*
 * View model for the get-set-point step. It adds one row, labelled as a set point but bound to the
 * configuration's Channel, and copies each edit into it as text.
 */
using System;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionParameterGetPt : VMActionBase
    {
        private readonly Configuration.Configuration.GetPt _config;

        public VMActionParameterGetPt(Configuration.Configuration.GetPt config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Set point";
            // Shown through ToString and written back as a string, so the row and the
            // configuration hold the same text.
            description.Text.Content = _config.Channel.ToString();
            description.Text.PropertyChanged += Channel_PropertyChanged;
            description.ToolTip.Content = "Set point" + Environment.NewLine + "Syntax:" + Environment.NewLine + "[Instrument][Channel]" + Environment.NewLine + "Unit: TODO";
            ParameterDescriptions.Add(description);
        }

        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
