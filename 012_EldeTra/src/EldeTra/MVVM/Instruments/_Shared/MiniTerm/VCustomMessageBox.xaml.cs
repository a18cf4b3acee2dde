/*
 * Code-behind for a three-button message window. Initialize wires the view model as DataContext,
 * sets the owner and icon, and hooks Loaded and Closed so that State tracks the window's lifetime.
 * Each button click stores that button's Value in the view model's Result before closing.
 */
using EldeTra;
using System.Windows;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.WindowExt;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using System;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
	/// <summary>
	/// Interaction logic for VCustomMessageBox.xaml
	/// </summary>
	public partial class VCustomMessageBox : Window, IWaitableModelessWindow
	{
		private VMCustomMessageBox _vm;

		public WaitableModelessWindowStateE State { get; set; }

		public void WaitableModelessWindowLoaded(object sender, RoutedEventArgs e)
		{
			this.State = WaitableModelessWindowStateE.Open;
		}

		public void WaitableModelessWindowClosed(object sender, EventArgs e)
		{
			this.State = WaitableModelessWindowStateE.Closed;
		}

		#region Constructor(s)
		public VCustomMessageBox()
		{
			Initialize(new VMCustomMessageBox(null));
		}
		public VCustomMessageBox(VMCustomMessageBox vm)
		{
			Initialize(vm);
		}
		/// <summary>
		/// The view model must be non-null. When a MiniTerm view model is given, its window becomes
		/// the owner, and the icon depends on whether that MiniTerm runs standalone.
		/// </summary>
		private void Initialize(VMCustomMessageBox vm)
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(this.WaitableModelessWindowLoaded);
			Closed += new EventHandler(WaitableModelessWindowClosed);
			this._vm = vm;
			if (this._vm.ViewModelMiniTerm != null)
				this.Owner = this._vm.ViewModelMiniTerm.MiniTermWindow;
			DataContext = this._vm;
			Uri resourceUri = null;
			if (_vm.ViewModelMiniTerm != null &&
				_vm.ViewModelMiniTerm.IsStandalone)
			{
				resourceUri = new Uri("pack://application:,,,/Resources/script.ico", UriKind.RelativeOrAbsolute);
			}
			else
			{
				resourceUri = new Uri("pack://application:,,,/Images/gecko.ico", UriKind.RelativeOrAbsolute);
			}
			this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(resourceUri);
		}
		#endregion

		/// <summary>
		/// Result is set before Close, so it is already in place when the Closed handler switches
		/// State to Closed.
		/// </summary>
		private void Button_ClickLeft(object sender, RoutedEventArgs e)
		{
			this._vm.Result = this._vm.Model.LeftButton.Value;
			Close();
		}

		private void Button_ClickMiddle(object sender, RoutedEventArgs e)
		{
			this._vm.Result = this._vm.Model.MiddleButton.Value;
			Close();
		}
		private void Button_ClickRight(object sender, RoutedEventArgs e)
		{
			this._vm.Result = this._vm.Model.RightButton.Value;
			Close();
		}

		/// <summary>
		/// Marks Checked events from any checkbox other than chkHeader as handled, so they stop
		/// routing further up the tree.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			if ((e.OriginalSource as CheckBox).Name != "chkHeader")
				e.Handled = true;
		}

		private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			if ((e.OriginalSource as CheckBox).Name != "chkHeader")
				e.Handled = true;
		}
	}
}
