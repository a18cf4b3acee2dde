/*
 * WPF window code-behind that loads its XAML layout and, when given a VMStepMotorSettings, binds
 * the window to it.
 */
using System.Windows;

namespace EldeTra.MVVM.Instruments.DRASATIX.StepMotor
{
    /// <summary>
    /// Interaction logic for VStepMotorSettings.xaml
    /// </summary>
    public partial class VStepMotorSettings : Window
    {


        public VStepMotorSettings()
        {
            InitializeComponent();
        }


        public VStepMotorSettings(VMStepMotorSettings viewModel)
        {
            InitializeComponent();
            // XAML bindings resolve against this view model; the parameterless constructor leaves
            // DataContext unset.
            this.DataContext = viewModel;
        }
    }
}
