/*
 * A user control whose button opens a control window and a values-only window, both given the same
 * view model this control binds to.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.TempControl
{
    /// <summary>
    /// Interaction logic for VTempControl.xaml
    /// </summary>
    public partial class VTempControl : UserControl
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        VMTempControl vmTempControl;

        public VTempControl()
        {
            InitializeComponent();
        }
        public VTempControl(VMTempControl vMTempControl)
        {
            InitializeComponent();
            vmTempControl = vMTempControl;
            this.DataContext = vMTempControl;
        }

        private void BtnTempControl_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a fresh pair of windows without closing earlier ones.
            WindowControl windowControl = new WindowControl(vmTempControl);
            windowControl.Show();
            WindowValuesOnly windowValuesOnly = new WindowValuesOnly(vmTempControl);
            windowValuesOnly.Show();
        }
    }
}
