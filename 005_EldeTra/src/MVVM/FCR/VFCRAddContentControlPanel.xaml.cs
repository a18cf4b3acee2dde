using EldeTra.instruments;
using EldeTra.MVVM.ProfilerNew;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.FCR
{
    /// <summary>
    /// Interaction logic for VFCRAddContentControlPanel.xaml
    /// </summary>
    public partial class VFCRAddContentControlPanel : UserControl
    {
        private readonly VMProfiler _vmProfiler;

        public VFCRAddContentControlPanel( VmFCRAddContentControlPanel vm )
        {
            InitializeComponent();

            DataContext = vm;
            // When an instrument is present, one profiler view model is created per panel and reused,
            // so every profiler window opened from this panel shares the same state for this reader.
            if ( vm.VmFCRInstrument != null )
                _vmProfiler = new VMProfiler( vm.VmFCRInstrument.FCRReader );
        }

        private void ButtonProfiler_Click( object sender, RoutedEventArgs e )
        {
            // Each click opens a new, non-modal window; repeated clicks give several windows.
            if ( _vmProfiler == null )
                return;
            VProfiler vpro = new VProfiler( _vmProfiler );
            vpro.Show();
        }

    }
}
