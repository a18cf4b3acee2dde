/*
 * Shows the common parameters of a newly created VMSettingsCommon in a property grid and lets the
 * user apply or discard edits. Both constructors bind the grid the same way. Apply calls Save on
 * the parameters and then serializes the MGeckoSettings singleton. Discard calls Load and rebinds
 * the grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// Interaction logic for VSettingsCommon.xaml
    /// </summary>
    public partial class SettingsCommonView : UserControl
    {
        private readonly VMSettingsCommon _vmSettingsCommon;

        public SettingsCommonView()
        {
            InitializeComponent();
            _vmSettingsCommon = new VMSettingsCommon();
            wpfPropertyGrid.SelectedObject = _vmSettingsCommon.PropertyCtrlData.CommonParametes;
        }
        public SettingsCommonView(VMSettings viewModel)
        {
            InitializeComponent();
            _vmSettingsCommon = new VMSettingsCommon();

            wpfPropertyGrid.SelectedObject = _vmSettingsCommon.PropertyCtrlData.CommonParametes;
        }
        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            _vmSettingsCommon.PropertyCtrlData.CommonParametes.Save();
            MGeckoSettings.Instance.Serialize();
        }

        private void buttonDiscard_Click(object sender, RoutedEventArgs e)
        {
            _vmSettingsCommon.PropertyCtrlData.CommonParametes.Load();

            // Clearing SelectedObject before assigning the same object again makes the grid
            // rebuild its rows, so the reloaded values are shown rather than the discarded edits.
            wpfPropertyGrid.SelectedObject = null;
            wpfPropertyGrid.SelectedObject = _vmSettingsCommon.PropertyCtrlData.CommonParametes;
        }
    }
}
