/*
 * Options dialog body: Initialize builds a VMT12Options from the instrument model and options,
 * then makes it the DataContext. It fills two channel combo boxes, one for evaluation and one for
 * chamber pressure. Each combo's SelectionChanged handler copies the selected ChannelX into the
 * matching property of CRUDObj.
 */
using System.Windows.Controls;
using System.Windows;
using DRASATIX.WPF.Tools.Controls.UcBase;
using EldeTra.Configuration;

namespace EldeTra.MVVM.T12
{
    /// <summary>
    /// Interaction logic for InstrumentOptionsView.xaml
    /// </summary>
    public partial class InstrumentOptionsView : UcBase
    {
        private VMT12Instrument vmT12;
        private EldeTra.MVVM.Instruments.DRASATIX.T12.VMT12Options _vm;

        public InstrumentOptionsView()
        {
            InitializeComponent();

            // The temperature radio button starts checked whenever the view is created.
            RadioButtonTemperature.IsChecked = true;
        }

        /// <summary>
        /// Must run before either combo box raises SelectionChanged, because both handlers
        /// dereference _vm.
        /// </summary>
        public void Initialize(VMT12Instrument vmT12, IT12Options options)
        {
            this.vmT12 = vmT12;
            _vm = new EldeTra.MVVM.Instruments.DRASATIX.T12.VMT12Options(vmT12, vmT12.T12reader, options, this);
            DataContext = _vm;

            // Normal/Chamber evaluation
            ComboBoxChannel.ItemsSource = _vm.Channels;
            // Stores what FindChannel returns for the stored selection and the item list just
            // assigned.
            _vm.CRUDObj.SelectedChannel = _vm.FindChannel(_vm.Channels, _vm.CRUDObj.SelectedChannel);

            // Chamber pressure
            ComboBoxChannelChamberPressure.ItemsSource = _vm.ChannelsChamberPressure;
            _vm.CRUDObj.SelectedChannelChamberPressure = _vm.FindChannel(_vm.ChannelsChamberPressure, _vm.CRUDObj.SelectedChannelChamberPressure);
        }

        #region Handlers

        private void ComboBoxChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            if (cb == null)
            {
                return;
            }

            // The as cast yields null when nothing is selected, so the stored channel is cleared.
            _vm.CRUDObj.SelectedChannel = cb.SelectedItem as ChannelX;
        }

        private void ComboBoxChannelsChamberPressure_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            var cb = sender as ComboBox;
            if (cb == null)
            {
                return;
            }

            _vm.CRUDObj.SelectedChannelChamberPressure = cb.SelectedItem as ChannelX;
        }

        #endregion
    }
}
