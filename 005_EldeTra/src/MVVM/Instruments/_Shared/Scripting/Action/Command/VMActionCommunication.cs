/*
 * View models for the send and request steps, each adding rows after the three common ones from
 * VMActionBase. VMActionCommunicationSend edits the command text; VMActionCommunicationRequest
 * edits the command and the response pattern. Both copy the row text into the configuration on
 * every change without checking it, so any string is accepted, including an empty one.
 */
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionCommunicationSend : VMActionBase
    {
        /// <summary>
        /// The same object is passed to the base constructor; it is held here with its concrete
        /// type so the handler can set Command.
        /// </summary>
        private readonly Configuration.Configuration.Send _config;

        public VMActionCommunicationSend(Configuration.Configuration.Send config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Command";
            description.Text.Content = _config.Command;
            description.Text.PropertyChanged += Command_PropertyChanged;
            description.ToolTip.Content = "Command to send";
            ParameterDescriptions.Add(description);
        }

        private void Command_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Stored as typed; ActionSend adds the send terminator itself when it writes to the
            // port.
            _config.Command = (sender as ObservableProperty<object>).Content.ToString();
        }
    }

    public class VMActionCommunicationRequest : VMActionBase
    {
        private readonly Configuration.Configuration.Request _config;

        public VMActionCommunicationRequest(Configuration.Configuration.Request config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Command";
            description.Text.Content = _config.Command;
            description.Text.PropertyChanged += Command_PropertyChanged;
            description.ToolTip.Content = "Command to send";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "Response pattern";
            description.Text.Content = _config.ResponsePattern;
            description.Text.PropertyChanged += ResponsePattern_PropertyChanged;
            // The tooltip tells the user the pattern is a regular expression; it is stored as
            // typed and is not compiled or checked here.
            description.ToolTip.Content = "Expected result (regex pattern)" + System.Environment.NewLine + "https://regex101.com/";
            ParameterDescriptions.Add(description);
        }

        private void Command_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Command = (sender as ObservableProperty<object>).Content.ToString();
        }

        private void ResponsePattern_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.ResponsePattern = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
