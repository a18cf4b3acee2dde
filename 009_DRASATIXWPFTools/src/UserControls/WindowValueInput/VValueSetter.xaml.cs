/*
 * Dialog window for VMValueSetter. It binds to the given view model and, once loaded, selects the
 * whole value text so that typing replaces it.
 */
using System.Windows;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput
{
    /// <summary>
    /// Interaction logic for VValueSetter.xaml
    /// </summary>
    public partial class VValueSetter : Window
    {
        public VValueSetter(VMValueSetter vm)
        {
            InitializeComponent();
            DataContext = vm;
            Loaded += (s, e) => TextBoxValue.SelectAll();
            TextBoxValue.Focus();
        }
    }
}
