/*
 * Dialog window for a custom message box. It binds to a VMCustomMessageBox, and each of its three
 * buttons stores that button's value in the view model's Result and closes the window, so the
 * caller reads Result after the window is gone.
 */
using EldeTra.MVVM.MiniTerm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    /// <summary>
    /// Interaction logic for VCustomMessageBox.xaml
    /// </summary>
    public partial class VCustomMessageBox : Window
    {
        private VMCustomMessageBox _vm;

        /// <summary>
        /// Without a view model the dialog gets one with no mini-term, so it has no owner window
        /// and shows the gecko icon.
        /// </summary>
        public VCustomMessageBox()
        {
            InitializeComponent();
            Initialize(new VMCustomMessageBox(null));
        }

        public VCustomMessageBox(VMCustomMessageBox vm)
        {
            InitializeComponent();
            Initialize(vm);
        }

        private void Initialize(VMCustomMessageBox vm)
        {
            InitializeComponent();
            _vm = vm;
            if (_vm.ViewModelMiniTerm != null)
                Owner = _vm.ViewModelMiniTerm.MiniTermWindow;
            this.DataContext = _vm;
            Uri iconUri = null;
            // The script icon is used only when a mini-term is present and runs standalone; every
            // other case, including a null mini-term, gets the gecko icon.
            if ((_vm.ViewModelMiniTerm != null) && _vm.ViewModelMiniTerm.IsStandalone)
            {
                iconUri = new Uri("pack://application:,,,/Resources/script.ico", UriKind.RelativeOrAbsolute);
            }
            else
            {
                iconUri = new Uri("pack://application:,,,/Images/gecko.ico", UriKind.RelativeOrAbsolute);
            }
            this.Icon = BitmapFrame.Create(iconUri);
        }

        #region Event handlers

        private void Button_ClickLeft(object sender, RoutedEventArgs e)
        {
            _vm.Result = _vm.Model.LeftButton.Value;
            this.Close();
        }

        private void Button_ClickMiddle(object sender, RoutedEventArgs e)
        {
            _vm.Result = _vm.Model.MiddleButton.Value;
            this.Close();
        }

        private void Button_ClickRight(object sender, RoutedEventArgs e)
        {
            _vm.Result = _vm.Model.RightButton.Value;
            this.Close();
        }

        /// <summary>
        /// Checked and Unchecked events bubbling up from any checkbox except the header one are
        /// marked handled here, so they stop travelling further up the tree.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as CheckBox).Name != "chkHeader")
            {
                e.Handled = true;
            }
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource as CheckBox).Name != "chkHeader")
            {
                e.Handled = true;
            }
        }

        #endregion Event handlers

    }
}
