/*
 * Test window hosting a UcSetPoint, whose view model is either newly created or supplied by the
 * caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.SetPoint
{
    /// <summary>
    /// Lógica de interacción para vSetPointTest.xaml
    /// </summary>
    public partial class VSetPointTest : Window
    {
        public VSetPointTest()
        {

            InitializeComponent();

            // This replaces the DataContext that the hosted control's parameterless constructor
            // already assigned when the XAML created it.
            UcSetPoint.DataContext = new VmSetPoint();
        }

        public VSetPointTest(VmSetPoint vm)
        {

            InitializeComponent();

            UcSetPoint.DataContext = vm;
        }

    }
}
