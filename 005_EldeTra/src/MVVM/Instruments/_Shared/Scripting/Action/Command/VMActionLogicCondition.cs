/*
 * View model for the condition step. It adds one row for the logic expression and copies it into
 * the configuration unchanged on each edit. The tooltip shows the expected form: an instrument and
 * channel reference in brackets compared with a number, optionally using the channel's average.
 */
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionLogicCondition : VMActionBase
    {
        private readonly Configuration.Configuration.Condition _config;

        public VMActionLogicCondition(Configuration.Configuration.Condition config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Logic";
            description.Text.Content = _config.Logic;
            description.Text.PropertyChanged += Logic_PropertyChanged;
            description.ToolTip.Content = "Logic" + System.Environment.NewLine + "[Instrument][Channel] < 9999" + System.Environment.NewLine + "[Instrument][Channel.Average] < 9999";
            ParameterDescriptions.Add(description);
        }

        private void Logic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Logic = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
