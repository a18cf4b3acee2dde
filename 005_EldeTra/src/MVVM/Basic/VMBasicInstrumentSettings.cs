/*
 * View model for an instrument settings window: it wraps an MBasicInstrumentSettings model and
 * adds window layout values and visibility flags for the channel, set-point and constant sections
 * and their titles, with every flag starting true and the window at 500 by 500 pixels.
 * Constructing it with a model fills the available-channel list of each selected channel and
 * set-point entry, then calls the model's Load. The parameterless constructor creates a model from
 * null and skips that step. HandleUnselected later clears selections whose channel has an empty
 * key.
 */
using System;
using DRASATIX.WPF.Tools.Command;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.instruments;
using EldeTra.MVVM.Settings;
using EldeTra.Core;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Instrument Settings ViewModel
    /// </summary>
    public class VMBasicInstrumentSettings : ObservableClass
    {
        /// <summary>
        /// Must be non-null when the model-taking constructor or HandleUnselected runs, since both
        /// read its collections directly.
        /// </summary>
        private MBasicInstrumentSettings _model;

        private bool _sizeToVerticalContent = true;
        /// <summary>
        /// Window size starts at 500 by 500 pixels.
        /// </summary>
        private double _windowHeight = 500;
        private double _windowWidth = 500;

        private bool _showChannelsTitle = true;
        private bool _showSetPtChannelsTitle = true;
        private bool _showConstantsTitle = true;

        private bool _showChannels = true;
        private bool _showSetPtChannels = true;
        private bool _showConstants = true;

        public VMBasicInstrumentSettings()
        {
            // Builds a model from null and, unlike the other constructor, neither fills the
            // available-channel lists nor calls Load.
            _model = new MBasicInstrumentSettings(null);
        }

        public VMBasicInstrumentSettings(MBasicInstrumentSettings model)
        {
            _model = model;

            // sync
            UpdateAvailableChannels();
        }

        public MBasicInstrumentSettings Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Assigning a new model does not rerun UpdateAvailableChannels, so its dropdown
                // lists stay as the new model provides them.
                _model = value;
                RaisePropertyChanged("Model");
            }
        }

        /// <summary>
        /// Get or set if the window should adjust its height to the content when loading
        /// </summary>
        public bool SizeToVerticalContent
        {
            get
            {
                return _sizeToVerticalContent;
            }

            set
            {
                _sizeToVerticalContent = value;
                RaisePropertyChanged("SizeToVerticalContent");
            }
        }

        /// <summary>
        /// Get or set the window height in pixel
        /// </summary>
        public double WindowHeight
        {
            get
            {
                return _windowHeight;
            }

            set
            {
                _windowHeight = value;
                RaisePropertyChanged("WindowHeight");
            }
        }

        /// <summary>
        /// Get or set the window width in pixel
        /// </summary>
        public double WindowWidth
        {
            get
            {
                return _windowWidth;
            }

            set
            {
                _windowWidth = value;
                RaisePropertyChanged("WindowWidth");
            }
        }

        /// <summary>
        /// Show the channel title
        /// </summary>
        public bool ShowChannelsTitle
        {
            get
            {
                return _showChannelsTitle;
            }

            set
            {
                _showChannelsTitle = value;
                RaisePropertyChanged("ShowChannelsTitle");
            }
        }

        /// <summary>
        /// Show the setpoint title
        /// </summary>
        public bool ShowSetPtChannelsTitle
        {
            get
            {
                return _showSetPtChannelsTitle;
            }

            set
            {
                _showSetPtChannelsTitle = value;
                RaisePropertyChanged("ShowSetPtChannelsTitle");
            }
        }

        /// <summary>
        /// Show the constants title
        /// </summary>
        public bool ShowConstantsTitle
        {
            get
            {
                return _showConstantsTitle;
            }

            set
            {
                _showConstantsTitle = value;
                RaisePropertyChanged("ShowConstantsTitle");
            }
        }

        /// <summary>
        /// Show channels
        /// </summary>
        public bool ShowChannels
        {
            get
            {
                return _showChannels;
            }

            set
            {
                _showChannels = value;
                RaisePropertyChanged("ShowChannels");
            }
        }

        /// <summary>
        /// Show setpoint channels
        /// </summary>
        public bool ShowSetPtChannels
        {
            get
            {
                return _showSetPtChannels;
            }

            set
            {
                _showSetPtChannels = value;
                RaisePropertyChanged("ShowSetPtChannels");
            }
        }

        /// <summary>
        /// Show constants
        /// </summary>
        public bool ShowConstants
        {
            get
            {
                return _showConstants;
            }

            set
            {
                _showConstants = value;
                RaisePropertyChanged("ShowConstants");
            }
        }

        /// <summary>
        /// Load the selected channels to available channels to fill the dropdown list
        /// </summary>
        private void UpdateAvailableChannels()
        {
            // Each selected channel entry gets its own AvailableChannels list updated from its
            // title and current channel, set-point entries likewise, and Load runs only after all
            // of them.
            foreach (MBasicInstrumentSettings.Selected tmpCh in _model.SelectedChannels)
            {
                _model.UpdateAvailableChannels(tmpCh.AvailableChannels, tmpCh.Title, tmpCh.Channel);
            }

            foreach (MBasicInstrumentSettings.SelectedSetPt tmpCh in _model.SelectedSetPtChannels)
            {
                _model.UpdateAvailableSetPtChannels(tmpCh.AvailableSetPtChannels, tmpCh.Title, tmpCh.Channel);
            }

            _model.Load();
        }

        /// <summary>
        /// Only the Channel of each selection changes; available lists are not updated and Load is
        /// not called.
        /// </summary>
        public void HandleUnselected()
        {
            foreach (MBasicInstrumentSettings.Selected tmpCh in _model.SelectedChannels)
            {
                // An entry whose channel has a null or empty Key is treated as unselected and
                // reset to null; entries already null or with a real key are left alone.
                if (null != tmpCh.Channel && String.IsNullOrEmpty(tmpCh.Channel.Key))
                {
                    tmpCh.Channel = null;
                }
            }

            // Set-point selections follow the same rule.
            foreach (MBasicInstrumentSettings.SelectedSetPt tmpCh in _model.SelectedSetPtChannels)
            {
                if (null != tmpCh.Channel && String.IsNullOrEmpty(tmpCh.Channel.Key))
                {
                    tmpCh.Channel = null;
                }
            }
        }


    }
}
