/*
 * Hosts the two buttons that open modal tool windows for the T12 reader held in _owner: probe
 * channel configuration and instrument options. Each window wraps a user control in WndUcWrapper
 * and restores its last location and size from application settings. Its CallbackSave writes the
 * new location and size back and saves the settings at once. After the probe window closes, the
 * controller's channel list is refreshed.
 */
using EldeTra.Core;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Instruments.DRASATIX.PF20.T12mk2;
using DRASATIX.WPF.Tools.Controls.UcWrapper;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Interaction logic for AddContentConfigurationView.xaml
    /// </summary>
    public partial class AddContentConfigurationView : UserControl
    {
        /// <summary>
        /// Reader passed to the constructor; it supplies the DataContext, the channel configuration
        /// model and the options object for both dialogs.
        /// </summary>
        MMBWT12mk2Reader _owner;

        internal AddContentConfigurationView(InstrumentView baseView, MMBWT12mk2Reader t12)
        {
            _owner = t12;
            InitializeComponent();
            // Set after InitializeComponent, so the XAML bindings resolve against the reader's DV.
            DataContext = _owner.DV;
        }

        
        #region Action handlers

        private void ButtonProbes_Click(object sender, RoutedEventArgs e)
        {
            InstrumentChannelConfigurationView ucc = new InstrumentChannelConfigurationView();
            ucc.Initialize(new VMT12ChannelConfiguration(_owner, _owner, null));

            // The object initializer runs after the constructor, so its Manual sizing with fixed
            // 1001 by 574 replaces the WidthAndHeight sizing given to the constructor.
            WndUcWrapper wnd = new WndUcWrapper(
                ucc, "T12 probe configuration", System.Windows.SizeToContent.WidthAndHeight,
                WindowStartupLocation.CenterOwner)
            {
                CallbackSave = SaveConfigWindowPosition,
                Width = 1001,
                ShowInTaskbar = false,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.Manual,
                Height = 574
            };

            // Reads the same two settings that SaveConfigWindowPosition writes.
            wnd.SetWindowPosition(Properties.Settings.Default.T12_ChannelConfigView_Location, Properties.Settings.Default.T12_ChannelConfigView_Size);

            // ShowDialog blocks until the window closes, so the channel update below sees the
            // finished configuration.
            wnd.ShowDialog();

            // update R2 channel configuration
            Controller.Instance.Sgm.UpdateChannels();
        }
        public void HidePopup() { this.myPopup.IsOpen = false; }
        private void ButtonOptions_Click(object sender, RoutedEventArgs e)
        {
            OpenDialog();
        }

        /// <summary>
        /// Public, so callers other than the Options button can open the same dialog.
        /// </summary>
        public void OpenDialog()
        {
            InstrumentOptionsView ucc = new InstrumentOptionsView();
            ucc.Initialize(_owner.DV as VMT12Instrument, _owner);

            WndUcWrapper wnd = new WndUcWrapper(ucc, "Instrument Options", System.Windows.SizeToContent.WidthAndHeight, WindowStartupLocation.CenterOwner)
            {
                CallbackSave = SaveOptionsWindowPosition,
                ShowInTaskbar = false,
                WindowStyle = WindowStyle.ToolWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            wnd.SetWindowPosition(Properties.Settings.Default.T12_OptionsView_Location, Properties.Settings.Default.T12_OptionsView_Size);

            wnd.ShowDialog();
        }

        /// <summary>
        /// Passed as CallbackSave; Save persists the values, so the next dialog opens where this
        /// one was left.
        /// </summary>
        private void SaveConfigWindowPosition(System.Drawing.Point location, System.Drawing.Size size)
        {
            Properties.Settings.Default.T12_ChannelConfigView_Location = location;
            Properties.Settings.Default.T12_ChannelConfigView_Size = size;
            Properties.Settings.Default.Save();
        }

        private void SaveOptionsWindowPosition(System.Drawing.Point location, System.Drawing.Size size)
        {
            Properties.Settings.Default.T12_OptionsView_Location = location;
            Properties.Settings.Default.T12_OptionsView_Size = size;
            Properties.Settings.Default.Save();
        }
        #endregion
    }
}
