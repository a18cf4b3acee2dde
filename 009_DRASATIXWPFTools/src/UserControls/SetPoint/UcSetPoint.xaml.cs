/*
 * Code-behind that builds the view and binds it either to a new default VmSetPoint or to one the
 * caller supplies.
 */
using System.Windows;
using System.Windows.Controls;


namespace DRASATIX.WPF.Tools.UserControls.SetPoint
{
    /// <summary>
    /// Lógica de interacción para ucSetPoint.xaml
    /// </summary>
    public partial class UcSetPoint : UserControl
    {
        public UcSetPoint()
        {
            InitializeComponent();
            // Assigned after InitializeComponent so the bindings built from the XAML resolve
            // against this view model.
            DataContext = new VmSetPoint();
        }

        public UcSetPoint(VmSetPoint viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
