/*
 * View model for the log-report step. It adds rows for the output format and the target file path
 * and copies each edit into the configuration unchanged. The format tooltip shows instrument and
 * channel references in brackets inside free text, and the path may be absolute or relative.
 */
using System;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionReportLog : VMActionBase
    {
        private readonly Configuration.Configuration.Log _config;

        public VMActionReportLog(Configuration.Configuration.Log config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "Output format";
            description.Text.Content = _config.Format;
            description.Text.PropertyChanged += Format_PropertyChanged;
            description.ToolTip.Content = "Format" + Environment.NewLine + "Value 1: [Instrument1][Channel] / value 2: [Instrument2][Channel.Average]";
            ParameterDescriptions.Add(description);

            description = new ParameterDescription();
            description.Name.Content = "File path";
            description.Text.Content = _config.FilePath;
            description.Text.PropertyChanged += FilePath_PropertyChanged;
            description.ToolTip.Content = "File path (absolute or relative path";
            ParameterDescriptions.Add(description);
        }

        /// <summary>
        /// No check is made on the references: a format with no bracketed reference at all is
        /// stored just as it is.
        /// </summary>
        private void Format_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.Format = (sender as ObservableProperty<object>).Content.ToString();
        }

        private void FilePath_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.FilePath = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
