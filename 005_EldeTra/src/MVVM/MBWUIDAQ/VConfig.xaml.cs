using static DRASATIX.WPF.Tools.Controls.WindowUtil;
using System.Windows;
using System.Windows.Interop;

namespace EldeTra.MVVM.MBWUIDAQ
{
    public partial class VConfig : Window, IClosable
    {
        /// <summary>
        /// Default-Konstruktor ausgeblendet, da nicht erforderlich.
        /// </summary>
        private VConfig()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Konstruktor zum Instanzieren des View-Objektes.
        /// Wird der Konstruktor außerhalb der Klasse aufgerufen wird ein ViewModel erwartet.
        /// </summary>
        /// <param name="viewModel"></param>
        public VConfig(VMConfig viewModel)
        {
            InitializeComponent();
            // The view model supplies the bindings and can close the dialog through IClosable.
            DataContext = viewModel;
        }

        public void SetDialogResult(bool result)
        {
            // Assigning DialogResult closes the window, and WPF throws InvalidOperationException
            // if the window was not opened with ShowDialog.
            DialogResult = result;
        }

        #region Interface IClosable
        /// <summary>
        /// Explicit implementation, so callers reach it only through IClosable.
        /// </summary>
        void IClosable.Close()
        {
            this.Close();
        }
        #endregion
    }
}
