/*
 * Code-behind of the step-motor panel: it binds the given view model as DataContext and opens
 * profiler windows for that model's reader.
 */
using EldeTra.MVVM.ProfilerNew;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.StepMotor
{
    /// <summary>
    /// Interaktionslogik für VStepMotorControl.xaml
    /// </summary>
    public partial class VStepMotorControl : System.Windows.Controls.UserControl
    {
        readonly VMProfiler _vmProfiler;

        public VStepMotorControl(VMStepMotorControl vm)
        {
            InitializeComponent();

            DataContext = vm;

            // One profiler view model per control, shared by every window the button opens; each
            // click opens another non-modal window.
            _vmProfiler = new VMProfiler(vm.StepMotorreader);
        }

        private void ButtonProfiler_Click(object sender, RoutedEventArgs e)
        {
            VProfiler v = new VProfiler(_vmProfiler);
            v.Show();
        }

    }
}
