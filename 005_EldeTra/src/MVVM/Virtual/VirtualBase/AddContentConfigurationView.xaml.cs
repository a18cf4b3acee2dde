/*
 * Hosts a reader's configuration panel: the control binds to the reader's DV, and its settings
 * button opens a modal dialog on the reader's settings model, refreshing DV's key list only when
 * the dialog closes with OK.
 */
using EldeTra.MVVM.Basic;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Virtual.VirtualBase
{
    /// <summary>
    /// Interaction logic for AddContentConfigurationView.xaml
    /// </summary>
    public partial class AddContentConfigurationView : UserControl
    {
        private readonly IVirtualReader _owner;

        public AddContentConfigurationView(InstrumentView baseView, IVirtualReader virtualDevice)
        {
            InitializeComponent();
            _owner = virtualDevice;
            DataContext = _owner.DV;
        }

        public void HidePopup()
        {
            myPopup.IsOpen = false;
        }

        private void ButtonSettings_Click(object sender, RoutedEventArgs e)
        {
            var settings = new VMVirtualBaseSettings(_owner.Model);
            var dialog = new VVirtualBaseSettings(settings);
            dialog.ShowDialog();

            // DialogResult is a nullable bool; Cancel sets it to false, so only the Okay button
            // reaches the refresh.
            if (dialog.DialogResult == true)
            {
                _owner.DV.UpdateKeyList();
            }
 
        }


    }
}
