/*
 * Window for the selection dialog: it loads its XAML and binds it to the given view model.
 */
using System.Windows;

namespace DRASATIX.WPF.Tools.UserControls.WindowComboboxInput
{
    /// <summary>
    /// Interaction logic for VSelectionSetter.xaml
    /// </summary>
    public partial class VSelectionSetter : Window
    {
        public VSelectionSetter(VMSelectionSetter vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
