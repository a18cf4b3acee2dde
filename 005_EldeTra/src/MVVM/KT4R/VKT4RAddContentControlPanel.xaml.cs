/*
 * Holds the controller's control panel and opens a profiler window for its reader on a button
 * click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using EldeTra.MVVM.ProfilerNew;

namespace EldeTra.MVVM.KT4R
{
    /// <summary>
    /// Interaction logic for VKT4RAddContentControlPanel.xaml
    /// </summary>
    public partial class VKT4RAddContentControlPanel : UserControl
    {
        private readonly VMProfiler _vmProfiler;

        public VKT4RAddContentControlPanel(VmKT4RAddContentControlPanel vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
            // A profiler view model is created only when an instrument view model exists.
            if (vm.VmKT4RInstrument != null)
                _vmProfiler = new VMProfiler(vm.VmKT4RInstrument.KT4RReader);

        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            // Without a profiler view model the click does nothing; otherwise each click opens a
            // new window that shares the same profiler view model.
            if (_vmProfiler == null)
                return;
            VProfiler v = new VProfiler(_vmProfiler);
            v.Show();
        }
    }
}
