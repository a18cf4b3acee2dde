/*
 * View model for the file-delete step. After the three common rows from VMActionBase it adds one
 * row whose text is copied unchanged into the configuration's FilePath on every edit. Nothing
 * checks that the path exists or is well formed.
 */
using System;
using System.Windows;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Instruments._Shared.Scripting.Action.Command
{
    public class VMActionFileDelete : VMActionBase
    {
        private readonly Configuration.Configuration.Delete _config;

        public VMActionFileDelete(Configuration.Configuration.Delete config) : base(config)
        {
            _config = config;

            ParameterDescription description = new ParameterDescription();
            description.Name.Content = "File path";
            description.Text.Content = _config.FilePath;
            description.Text.PropertyChanged += Text_PropertyChanged;
            description.ToolTip.Content = "File to delete";
            ParameterDescriptions.Add(description);
        }

        private void Text_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _config.FilePath = (sender as ObservableProperty<object>).Content.ToString();
        }
    }
}
