/*
 * A WPF window that fronts a terminal view model: it binds to a VMMiniTerm, sends typed commands
 * through it on a background task, and offers help, sizing and configuration backup controls. Both
 * constructors funnel into Initialize, which sets the DataContext, picks an icon by standalone
 * mode, sizes the window and registers itself with the view model as MiniTermWindow. A send
 * records the text in history, keeps the view model disabled while the command is written and its
 * response shown and logged, then re-enables it. Closing the window stops the view model.
 */
using System;
using System.Windows;
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using System.Windows.Input;
using System.Windows.Controls;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.IO;

using DRASATIX.WPF.Tools.UserControls;
using System.Collections.Generic;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Logique d'interaction pour VMiniTermToolWindow.xaml
    /// </summary>
    public partial class VMiniTermToolWindow : Window
    {
        #region Members
        VMMiniTerm _vm;
        #endregion Members.

        #region Constructor

        public VMiniTermToolWindow()
        {
            List<MMiniTermCommands.Command> commands = null;
            // The view model gets a null command list, so Initialize will disable the help button.
            Initialize(new VMMiniTerm(commands));
        }

        public VMiniTermToolWindow(VMMiniTerm vm)
        {
            Initialize(vm);
        }

        private void Initialize(VMMiniTerm vm)
        {
            // Must run first, because every later step touches controls such as TBSend, BtnHelp
            // and the checkboxes that it creates.
            InitializeComponent();
            this._vm = vm;

            this.DataContext = _vm;

            if (_vm.IsStandalone)
            {
                Uri iconUri = new Uri("pack://application:,,,/Resources/script.ico", UriKind.RelativeOrAbsolute);
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                Icon = BitmapFrame.Create(iconUri);
            }
            else
            {
                Uri iconUri = new Uri("pack://application:,,,/Images/gecko.ico", UriKind.RelativeOrAbsolute);
                Icon = BitmapFrame.Create(iconUri);
            }
            // Reads the enlarge and script checkboxes, so it only works after InitializeComponent.
            SetWindowSize();
            _vm.ClearResponse();
            TBSend.Focus();

            if ((_vm.Commands == null) || (_vm.Commands.Count == 0))
            {
                this.BtnHelp.IsEnabled = false;
            }

            _vm.MiniTermWindow = this;
        }
        #endregion Constructor

        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsAutoClearEnabled)
            {
                _vm.ClearResponse();
            }
            // The typed text goes into history, and the box is then reset to the first history
            // entry before that text is sent.
            _vm.MiniTermStorage.History.Insert(this.TBSend.Text);
            this.TBSend.Text = _vm.MiniTermStorage.History.HistoryCollection[0];

            // IsEnabled stays false until the awaited write finishes, then returns to true.
            _vm.IsEnabled = false;

            await Do(TBSend.Text, _vm);

            _vm.IsEnabled = true;

            TBSend.Focus();
        }

        /// <summary>
        /// Task.Run moves the write, the response display and the log call off the UI thread, so
        /// the window keeps responding while the device answers.
        /// </summary>
        private async static Task Do(string cmd, VMMiniTerm _vm)
        {
            Action action = () =>
            {
                string response = _vm.WriteToCOM(cmd, true, false, "", 50);
                _vm.WriteResponse(response, null, null, null, null, null, null, null, null, null);
                _vm.ToLogFile(response);
            };

            await Task.Run(action);
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            VMiniTermCommands mtCommands = new VMiniTermCommands(new VMMiniTermCommands(_vm.Commands));

            mtCommands.Show();
        }

        private void TBSend_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBSend.Focus();
        }

        #region Public Members ____________________________________________________________________
        public void SelectRequest()
        {
            this.TBSend.Focus();
        }
        #endregion Public Members ____________________________________________________________________


        private void SetWindowSize(object sender, RoutedEventArgs e)
        {
            SetWindowSize();
        }
        private void SetWindowSize()
        {
            if (_vm.IsMiniTerm)
            {
                // Height is 155 by default or 655 when enlarged, plus 120 with the script panel:
                // enlarged with script gives 775 by 1280, and neither gives 155 by 600.
                this.MiniTerm.Height = 0 + (CBEnlarge.IsChecked == true ? 655 : 155) + (CBScript.IsChecked == true ? 120 : 0);
                this.MiniTerm.Width = 0 + (CBEnlarge.IsChecked == true ? 1280 : 600) + (CBScript.IsChecked == true ? 0 : 0);
                // Auto-clear is switched on for the small layout and off when enlarged.
                CBAutoClear.IsChecked = (CBEnlarge.IsChecked == false ? true : false);
                CenterLocation();
            }
        }
        private void CenterLocation()
        {
            ViewManager.ViewData view = ViewManager.Instance.GetView("MainView");

            if (view != null)
            {
                // Centers on the main view: with a top of 100, a height of 800 and a window height
                // of 155, Top becomes 100 + 322.5 = 422.5.
                this.Top = view.GuiElement.Top + (view.GuiElement.Height - this.Height) / 2;
                this.Left = view.GuiElement.Left + (view.GuiElement.Width - this.Width) / 2;
            }
        }

        private void Button_ClickOpenConfigDirectory(object sender, RoutedEventArgs e)
        {
            _vm.OpenConfigDirectory();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // One button toggles: it stops a running transfer, or else starts the backup dialog.
            if (_vm.IsFileTransferRunning())
            {
                _vm.StopFileTransfer();
            }
            else
            {
                // The prompt repeats after each No, so the changed directory is shown again; Yes
                // starts the transfer and Cancel ends the loop.
                bool _retry = true;
                while (_retry == true)
                {
                    string backupDirectory = "";
                    // The backup directory comes from the script object when there is one,
                    // otherwise from GeckoMT.
                    if (_vm.ScriptObj != null)
                    {
                        backupDirectory = _vm.ScriptObj.GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                    }
                    else
                    {
                        backupDirectory = _vm.GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                    }
                    MessageBoxResult dialogResult = MessageBox.Show("Save files to" + System.Environment.NewLine + backupDirectory + System.Environment.NewLine + "(Select 'No' to Change directory)", "Backup instrument configuration", MessageBoxButton.YesNoCancel);
                    if (dialogResult == MessageBoxResult.No)
                    {
                        _vm.ChangeInstrumentConfigBackupDirectory();
                    }
                    else if (dialogResult == MessageBoxResult.Yes)
                    {
                        _vm.StartFileTransfer();
                        _retry = false;
                    }
                    else
                    {
                        _retry = false;
                    }
                }
            }
        }

        private void MiniTerm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops the view model whenever the window closes.
            _vm.Stop();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Checking the box turns off logging to the response window; unchecking turns it back
            // on.
            _vm.EnableLogToResponseWindow = false;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            _vm.EnableLogToResponseWindow = true;
        }
    }
}
