/*
 * Code-behind for a WPF window that builds its XAML layout and, when given a VMScripting instance,
 * binds to it as the DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace ScriptNRunLib.EditAndPlay
{
    /// <summary>
    /// Логика взаимодействия для VScripting.xaml
    /// </summary>
    public partial class VScripting : Window
    {
        /// <summary>
        /// This constructor leaves DataContext unset, so XAML bindings have no source until one is
        /// assigned.
        /// </summary>
        public VScripting()
        {
            InitializeComponent();
        }

        public VScripting(VMScripting viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
