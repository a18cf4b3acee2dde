/*
 * Wraps a settings model for the settings dialog; when built from an existing model, it first
 * refreshes every channel slot's choices so the dialog shows the channels present now. The
 * parameterless constructor creates an empty model without that refresh.
 */
using DRASATIX.WPF.Tools.Command;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    public class VMVirtualBaseSettings : ObservableClass
    {
        public VMVirtualBaseSettings()
        {
            _model = new MVirtualBaseSettings();
        }

        public VMVirtualBaseSettings(MVirtualBaseSettings model)
        {
            _model = model;
            UpdateAvailableChannels();
        }

        private MVirtualBaseSettings _model;
        public MVirtualBaseSettings Model
        {
            get { return _model; }
            set
            {
                _model = value;
                RaisePropertyChanged("Model");
            }

        }

        private void UpdateAvailableChannels()
        {
            foreach(var item in _model.SelectedChannels)
            {
                // Each slot's current channel is passed along, so a choice survives only if it is
                // still offered.
                _model.UpdateAvailableChannels(item.AvailableChannels, item.Title, item.Channel);    
            }
        }
    }
}
