/*
 * Code-behind of the PF20 backup panel. It creates its own VMFileStoragePF20 and hands itself to
 * it. EnableAll and DisableAll switch between editable inputs and a visible cancel button. Closing
 * the host window cancels any running transfer.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EldeTra.MVVM.Instruments._Shared.ParamAccess.FileStorage
{
    public partial class UcFileStoragePF20 : UserControl, IControlEnable
    {
        public UcFileStoragePF20()
        {
            InitializeComponent();
            DataContext = new VMFileStoragePF20(this);
            Loaded += UcFileStoragePF20_Loaded;
        }

        private void UcFileStoragePF20_Loaded(object sender, RoutedEventArgs e)
        {
            // The host window can only be found once the control is loaded, so the Closing hook is
            // attached here and not in the constructor.
            Window.GetWindow(this).Closing += Window_Closing; ;
        }

        private void Window_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            (DataContext as VMFileStoragePF20).CancelTransfer();
        }

        public void EnableAll()
        {
            MainGrid.IsEnabled = true;
            CancelTransferButton.Visibility = Visibility.Hidden;
        }
        public void DisableAll()
        {
            MainGrid.IsEnabled = false;
            CancelTransferButton.Visibility = Visibility.Visible;
        }

        public IVMFileStoragePF20 GetViewModel()
        {
            return DataContext as IVMFileStoragePF20;
        }

        /// <summary>
        /// Clicking the directory box calls the view model's SelectDirectory instead of letting the
        /// user type.
        /// </summary>
        private void TextBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            (DataContext as VMFileStoragePF20).SelectDirectory();
        }
    }
}
