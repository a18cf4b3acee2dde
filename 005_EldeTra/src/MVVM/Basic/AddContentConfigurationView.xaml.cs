/*
 * Hosts the instrument's add-content controls, bound to the device's DV object, and opens the
 * instrument settings dialog. When that dialog is accepted it refreshes DV's key list and then
 * writes the settings to file.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Basic
{
    /// <summary>
    /// Interaction logic for VBasicInstrumentAddContentConfiguration.xaml
    /// </summary>
    public partial class AddContentConfigurationView : UserControl
    {
        private readonly MBasicInstrumentReader _owner;

        public AddContentConfigurationView(InstrumentView baseView, MBasicInstrumentReader device)
        {
            InitializeComponent();

            _owner = device;
            DataContext = _owner.DV;

        }

        public void HidePopup()
        {
            myPopup.IsOpen = false;
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            var vm = new VMBasicInstrumentSettings(_owner.Settings);
            var v = new VBasicInstrumentSettings(vm);
            v.ShowDialog();
            // ShowDialog blocks until the dialog closes, so DialogResult is final here; Cancel or
            // closing the window leaves the settings unsaved.
            if (v.DialogResult == true)
            {
                _owner.DV.UpdateKeyList();
                _owner.Settings.Save();
            }
        }
    }
}
