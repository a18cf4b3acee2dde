/*
 * Hosts the channel correction editor, whose markup bindings all read from the view model the
 * caller passes in.
 */
using System.Windows.Controls;

namespace EldeTra.MVVM.Settings
{
    /// <summary>
    /// Interaction logic for SettingsInstrumentCorrectionView.xaml
    /// </summary>
    public partial class SettingsInstrumentCorrectionView : UserControl
    {
        public SettingsInstrumentCorrectionView(VMSettingsInstrumentCorrection viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent, so the elements it builds bind to this view model.
            DataContext = viewModel;
        }
    }
}
