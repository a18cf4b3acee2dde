/*
 * Configuration window whose select-all and unselect-all buttons pass the view model's checkbox
 * collection to static helpers on MHytConfig.Channel.
 */
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Instruments.IST.HYT
{
    /// <summary>
    /// Interaktionslogik für VHytConfig.xaml
    /// </summary>
    public partial class VHytConfig : Window
    {
        private VmHytConfig _vm;

        /// <summary>
        /// Without an argument the window creates its own view model, while the other constructor
        /// shares one from the caller.
        /// </summary>
        public VHytConfig()
        {
            InitializeComponent();
            _vm = new VmHytConfig();
            this.DataContext = _vm;
        }

        public VHytConfig(VmHytConfig vm)
        {
            InitializeComponent();
            _vm = vm;
            this.DataContext = this._vm;
        }
        private void Button_ClickSelectAll(object sender, RoutedEventArgs e)
        {
            MHytConfig.Channel.SelectAll(_vm.Model.Checkboxes);
        }

        private void Button_ClickUnselectAll(object sender, RoutedEventArgs e)
        {
            MHytConfig.Channel.UnselectAll(_vm.Model.Checkboxes);
        }
    }
}
