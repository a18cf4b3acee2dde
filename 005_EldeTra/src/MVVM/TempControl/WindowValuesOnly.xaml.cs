/*
 * Shows the values of the same temperature-control view model without any handlers, so this window
 * cannot change state. The whole window is bound as DataContext rather than a single panel.
 */
using System.Windows;

namespace EldeTra.MVVM.TempControl
{
    /// <summary>
    /// Interaction logic for WindowValuesOnly.xaml
    /// </summary>
    public partial class  WindowValuesOnly : Window
    {
        VMTempControl vmTempControl;

        public WindowValuesOnly()
        {
            InitializeComponent();
        }

        public WindowValuesOnly(VMTempControl vmTempControl)
        {
            InitializeComponent();
            this.vmTempControl = vmTempControl;
            this.DataContext = vmTempControl;
        }
    }
}
