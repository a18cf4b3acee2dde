/*
 * Hosts the G2 control view, bound to the given view model. One VMProfiler is built from that view
 * model's reader at construction, and every window the profiler button opens shares it.
 */
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.ProfilerNew;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.G2
{
    /// <summary>
    /// Interaction logic for VG2Control.xaml
    /// </summary>
    public partial class VG2Control : UserControl
    {
        private readonly VMProfiler _vmProfiler;

        public VG2Control(VMG2Control vm)
        {
            InitializeComponent();
            DataContext = vm;

            _vmProfiler = new VMProfiler(vm.g2reader);
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new non-modal profiler window on the same shared profiler view
            // model.
            VProfiler d = new VProfiler(_vmProfiler);
            d.Show();
        }
    }
}
