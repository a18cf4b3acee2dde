/*
 * Code-behind that makes the given view model the data context and opens a new profiler window on
 * each button click; every window shares the one profiler view model built from the reader at
 * construction.
 */
namespace EldeTra.MVVM.CurveGenerator
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class VCurveGeneratorControl : UserControl
    {
        private readonly ProfilerNew.VMProfiler _vmProfiler;

        public VCurveGeneratorControl(VMCurveGeneratorControl vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            _vmProfiler = new ProfilerNew.VMProfiler(vm.CurveGeneratorreader);
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            var view = new ProfilerNew.VProfiler(_vmProfiler);
            view.Show();
        }
    }
}
