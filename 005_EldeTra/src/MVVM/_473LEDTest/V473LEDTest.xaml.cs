/*
 * Hosts the instrument controls bound to a VM473LEDTest and opens profiler windows for that
 * model's reader.
 */
using System.Windows;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Communication;
using EldeTra.lib;

namespace EldeTra.MVVM._473LEDTest
{
    /// <summary>
    /// Interaktionslogik für V473LEDTest.xaml
    /// </summary>
    public partial class V473LEDTest : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Created once per control, so every profiler window opened from it shares one profiler
        /// view model.
        /// </summary>
        private EldeTra.MVVM.ProfilerNew.VMProfiler _vmProfiler;

        public V473LEDTest(VM473LEDTest vm)
        {
            InitializeComponent();
            this.DataContext = vm;
            _vmProfiler = new ProfilerNew.VMProfiler(vm.reader);
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            ProfilerNew.VProfiler wp = new ProfilerNew.VProfiler(_vmProfiler);
            wp.Show();
        }

        /// <summary>
        /// Casts the DataContext set in the constructor; any other DataContext type makes this
        /// throw InvalidCastException.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((VM473LEDTest)this.DataContext).AdjustLight();
        }
    }
}
