/*
 * Hosts the pressure sensor's control panel, binds it to the view model it receives, and forwards
 * the button click to that view model's AutoZero.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.CPT6100
{
    /// <summary>
    /// Interaction logic for VCPT6100.xaml
    /// </summary>
    public partial class VCPT6100 : UserControl
    {

        public VCPT6100(VMCPT6100 vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            VMCPT6100 vm = (VMCPT6100)this.DataContext;
            vm.AutoZero();
        }
    }
}
