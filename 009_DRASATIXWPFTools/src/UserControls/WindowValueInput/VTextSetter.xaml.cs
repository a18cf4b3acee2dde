/*
 * Dialog window for VMTextSetter. It binds to the given view model, takes over the view model's
 * background only when one is set, and once loaded selects the whole text so that typing replaces
 * it.
 */
using System.Windows;

namespace DRASATIX.WPF.Tools.UserControls.WindowValueInput
{
    /// <summary>
    /// Interaction logic for VTextSetter.xaml
    /// </summary>
    public partial class VTextSetter : Window
    {
        public VTextSetter(VMTextSetter vm)
        {
            InitializeComponent();
            DataContext = vm;
            if (vm.Background != null)
            {
                Background = vm.Background;
            }
            Loaded += (s, e) => TextBoxValue.SelectAll();
            TextBoxValue.Focus();
        }
    }
}
