/*
 * Window for the channel configuration. It takes its view model as DataContext and lets the view
 * model set the dialog result and close it through IClosable.
 */
using System.Windows;
using static DRASATIX.WPF.Tools.Controls.WindowUtil;

namespace EldeTra.MVVM.DRASATIX.UIDAQ
{
    public partial class VConfig : Window, IClosable
    {
        private VConfig()
        {
            InitializeComponent();
        }

        public VConfig(VMConfig viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public void SetDialogResult(bool result)
        {
            DialogResult = result;
        }

        void IClosable.Close()
        {
            Close();
        }
    }
}
