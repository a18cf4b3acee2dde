/*
 * Code-behind for a tool window driven by a VMMiniTerm view model. Both constructors go through
 * Initialize, which loads the XAML, binds the model, picks the icon and size, and registers the
 * window with the model as MiniTermWindow. Button handlers pass their work to the model. The
 * request box TBSend is refocused with its text selected after loading and after each send.
 * Closing the window calls the model's Stop.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using FlowDocumentConverter;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Interaction logic for VMiniTermToolWindow.xaml
    /// </summary>
    public partial class VMiniTermToolWindow : Window
    {
		VMMiniTerm _vm;

		public VMiniTermToolWindow()
		{
			Initialize(new VMMiniTerm(null));
		}

		public VMiniTermToolWindow(VMMiniTerm vm)
		{
			Initialize(vm);
		}

		private void Initialize(VMMiniTerm vm)
		{
			// Must come first, since every later step reads controls that it creates, such as
			// TBSend, BtnHelp and the check boxes.
			this.InitializeComponent();
			this._vm = vm;
			this.DataContext = _vm;

			Uri res = null;
			if (_vm.IsStandalone)
			{
				res = new Uri("pack://application:,,,/Resources/script.ico", UriKind.RelativeOrAbsolute);
				this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			}
			else
			{
				res = new Uri("pack://application:,,,/Images/gecko.ico", UriKind.RelativeOrAbsolute);
			}
			this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(res);

			this.SetWindowSize();

			_vm.ClearResponse();

			TBSend.Focus();
			TBSend.SelectAll();

			// Help lists the model's commands, so the button is disabled when that list is null or
			// empty.
			if (_vm.Commands == null || _vm.Commands.Count == 0)
			{
				this.BtnHelp.IsEnabled = false;
			}
			_vm.MiniTermWindow = this;
		}

		private void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsAutoClearEnabled) _vm.ClearResponse();
			_vm.WriteResponse(_vm.WriteToCOM(TBSend.Text, true, false, "", 50), null, null, null, null, null, null, null, null);

			TBSend.Focus();
			TBSend.SelectAll();
		}

		private void BtnHelp_Click(object sender, RoutedEventArgs e)
		{
			VMiniTermCommands commands = new VMiniTermCommands(new VMMiniTermCommands(_vm.Commands));
			commands.Show();
		}

		private void TBSend_KeyDown(object sender, KeyEventArgs e)
        {
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			TBSend.Focus();
			TBSend.SelectAll();
		}

		public void SelectRequest()
		{
			TBSend.Focus();
			TBSend.SelectAll();
		}

		private void SetWindowSize(object sender, RoutedEventArgs e)
		{
			SetWindowSize();
		}

		private void SetWindowSize()
		{
			if (_vm.IsMiniTerm)
			{
				// For example, Enlarge off and Script on gives 155 + 95 = 250 high by 600 wide,
				// and Enlarge on with Script off gives 640 by 1280; the script panel adds no
				// width.
				MiniTerm.Height = (0
									+ (CBEnlarge.IsChecked == true ? 640 : 155)
									+ (CBScript.IsChecked == true ? 95 : 0)
									);
				MiniTerm.Width = (0
									+ (CBEnlarge.IsChecked == true ? 1280 : 600)
									+ (CBScript.IsChecked == true ? 0 : 0)
									);

				// Auto-clear is switched on for the small size and off when the window is enlarged
				// or the box is indeterminate.
				this.CBAutoClear.IsChecked = (CBEnlarge.IsChecked == false) ? true : false;
				CenterLocation();
			}
		}

		private void CenterLocation()
		{
			// Centres the window over the "MainView" element: a view at Top 100 with Height 800
			// and a 250-high window give Top 375. If no such view exists, the position stays as it
			// is.
			DRASATIX.WPF.Tools.UserControls.ViewManager.ViewData vd = DRASATIX.WPF.Tools.UserControls.ViewManager.Instance.GetView("MainView");
			if (vd != null)
			{
				this.Top = vd.GuiElement.Top + (vd.GuiElement.Height - this.Height) / 2;
				this.Left = vd.GuiElement.Left + (vd.GuiElement.Width - this.Width) / 2;
			}
		}

		private void Button_ClickOpenX73ConfigDirectory(object sender, RoutedEventArgs e)
		{
			_vm.OpenX73ConfigDirectory();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			string path = Settings.MGeckoSettings.Instance.MSettingsData.Common.InstrumentConfigBackupDirectory;
			// Yes saves to the configured backup directory, No lets the user pick another
			// directory before saving, and Cancel does nothing.
			MessageBoxResult res = MessageBox.Show("Save files to" + Environment.NewLine + path + Environment.NewLine + "(Select 'No' to Change directory)", "Backup instrument configuration", MessageBoxButton.YesNoCancel, MessageBoxImage.Information);
			if (res == MessageBoxResult.No)
			{
				_vm.ChangeInstrumentConfigBackupDirectory();
				_vm.HandleSaveCancellX73Config();
			}
			else if (res == MessageBoxResult.Yes)
			{
				_vm.HandleSaveCancellX73Config();
			}
		}

        private void MiniTerm_Closing(object sender, CancelEventArgs e)
        {
			_vm.Stop();
        }
    }
}
