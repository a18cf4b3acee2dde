/*
 * Code-behind for the PF20 file-storage view. It creates its own view model as DataContext, and
 * once loaded it hooks the host window's Closing so that closing the window cancels a running
 * transfer. EnableAll and DisableAll switch the main grid and show the cancel button only while
 * input is disabled, and GetData hands the view model to the hosting view.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    /// <summary>
    /// Interaction logic for UcFileStoragePF20.xaml
    /// </summary>
    public partial class UcFileStoragePF20 : UserControl, IControlEnable
    {
        public UcFileStoragePF20()
        {
            InitializeComponent();

            DataContext = new VMFileStoragePF20(this);

            this.Loaded += UcFileStoragePF20_Loaded;
        }

        private void UcFileStoragePF20_Loaded(object sender, RoutedEventArgs e)
        {
            // Done in Loaded because the control has no host window before it is placed in one.
            var w = Window.GetWindow(this);            
	        w.Closing += Window_Closing;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            (this.DataContext as VMFileStoragePF20).CancelTransfer();
        }

        public void EnableAll()
        {
            MainGrid.IsEnabled = true;
            CancelTransferButton.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// While the grid is disabled during a transfer, the cancel button is made visible;
        /// EnableAll hides it again.
        /// </summary>
        public void DisableAll()
        {
            MainGrid.IsEnabled = false;
            CancelTransferButton.Visibility = Visibility.Visible;
        }

        public IVMFileStoragePF20 GetData()
        {
            return this.DataContext as IVMFileStoragePF20;
        }

        /// <summary>
        /// Clicking the directory box opens the directory selection through the view model.
        /// </summary>
        private void TextBox_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (this.DataContext as VMFileStoragePF20).SelectDirectory();
        }

    }
}
