/*
 * Config window whose DataContext is either a new VmX73Config or one passed in. Its two buttons
 * select or unselect every checkbox in the view model's Model.Checkboxes through static
 * MX73Config.Channel helpers.
 */
using EldeTra.MVVM.Instruments.DRASATIX.x73;
using System.Windows;

namespace EldeTra.MVVM.Instruments.DRASATIX.x73
{
	public partial class VX73Config : Window
	{
		private VmX73Config _vm;

		public VX73Config()
		{
			InitializeComponent();
			_vm = new VmX73Config();
			this.DataContext = _vm;
		}

		public VX73Config(VmX73Config vm)
		{
			InitializeComponent();
			_vm = vm;
			this.DataContext = _vm;
		}

		private void Button_ClickSelectAll(object sender, RoutedEventArgs e)
		{
			MX73Config.Channel.SelectAll(_vm.Model.Checkboxes);
		}

		private void Button_ClickUnselectAll(object sender, RoutedEventArgs e)
		{
			MX73Config.Channel.UnselectAll(_vm.Model.Checkboxes);
		}
	}


}
