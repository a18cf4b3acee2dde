/*
 * View model for the get-channel step. It adds one row for the channel reference and copies each
 * edit into the configuration unchanged.
 */
using System;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionParameterGetChannel : VMActionBase
    {
        private readonly Configuration.Configuration.GetChannel _config;

        public VMActionParameterGetChannel(Configuration.Configuration.GetChannel config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Channel";
            description.Text.Content = _config.Channel;
            description.Text.PropertyChanged += Channel_PropertyChanged;
            // The tooltip lists the accepted forms: an instrument and channel in brackets,
            // optionally with an Actual, Average or StdDeviation suffix. Nothing here enforces
            // these forms.
            description.ToolTip.Content = "Channel" + Environment.NewLine + "Syntax:" + Environment.NewLine + "[Instrument][Channel]"
                + Environment.NewLine + "[Instrument][Channel.Actual]" + Environment.NewLine + "[Instrument][Channel.Average]" + Environment.NewLine + "[Instrument][Channel.StdDeviation]"
                + Environment.NewLine + "Unit: TODO";
            ParameterDescriptions.Add(description);
        }

        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Channel = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
