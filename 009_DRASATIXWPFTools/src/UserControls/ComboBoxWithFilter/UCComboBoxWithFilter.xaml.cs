/*
 * Displays the filtered combo box and binds it to a supplied view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.ComboBoxWithFilter
{
    /// <summary>
    /// Interaction logic for UCComboBoxWithFilter.xaml
    /// </summary>
    public partial class UCComboBoxWithFilter : UserControl
    {
        /// <summary>
        /// Outside code can only build this control with a view model, because the parameterless
        /// constructor is private.
        /// </summary>
        private UCComboBoxWithFilter()
        {
            InitializeComponent();
        }

        public UCComboBoxWithFilter(VMComboBoxWithFilter vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
