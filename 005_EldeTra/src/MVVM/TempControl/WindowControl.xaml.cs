/*
 * Shows a window that turns button clicks and a text click into calls on a temperature-control
 * view model, which holds all the state. Each handler only passes a fixed setpoint step or asks
 * the view model to switch a mode or the gas type. The handlers rely on the view model that the
 * second constructor stores.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EldeTra.MVVM.TempControl
{
    /// <summary>
    /// Interaction logic for WindowControl.xaml
    /// </summary>
    public partial class WindowControl : Window
    {
        /// <summary>
        /// Only the second constructor sets this, and every handler below calls through it.
        /// </summary>
        VMTempControl vmTempControl;

        public WindowControl()
        {
            InitializeComponent();
        }

        public WindowControl(VMTempControl vmTempControl)
        {
            InitializeComponent();
            this.vmTempControl = vmTempControl;
            // The binding is scoped to mainPanel, so only elements inside that panel bind to the
            // view model, not the whole window.
            mainPanel.DataContext = vmTempControl;
        }

        private void tenp_Click(object sender, RoutedEventArgs e)
        {
            // Steps come in plus and minus pairs of 10, 1, 0.1 and 0.01; for example, +10 then -1
            // moves the setpoint by a net 9.
            vmTempControl.AddToSetpoint(10);
        }


        private void tenm_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(-10);

        }

        private void onep_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(1);

        }

        private void onem_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(-1);

        }

        private void d1_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(0.1);

        }

        private void d1m_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(-0.1);

        }

        private void d2_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(0.01);

        }

        private void d2m_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.AddToSetpoint(-0.01);

        }

        private void MirrorTempControl_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.SwitchMirrorTempControlMode();
        }

        private void DewFrostControl_Click(object sender, RoutedEventArgs e)
        {
            vmTempControl.SwitchDewFrostControlMode();
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            vmTempControl.SwitchGasType();
            // Marking the event handled stops it from bubbling up to parent elements, so their
            // MouseUp handlers do not also run for this click.
            e.Handled = true;
        }
    }
}
