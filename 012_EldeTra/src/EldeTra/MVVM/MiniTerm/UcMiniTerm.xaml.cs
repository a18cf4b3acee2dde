/*
 * Code-behind for three WPF user controls that drive a VMMiniTerm view model, which each reads
 * back from DataContext through a _vm property. On construction each control clears the response
 * area and disables the help button when the model has no commands. UcMiniTerm and UcScriptNRun
 * record the typed command in the model's history, clear the model's IsEnabled flag, run the
 * write-and-read on a worker thread and set the flag again. All three share a backup prompt that
 * either stops a running file transfer or asks for a directory until the user confirms or cancels.
 * Closing and checkbox handlers forward to Stop and to the response-window logging flag.
 */
using EldeTra.MVVM.Instruments._Shared.MiniTerm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace EldeTra.MVVM.MiniTerm
{
    /// <summary>
    /// Interaction logic for UcMiniTerm.xaml
    /// </summary>
    public partial class UcMiniTerm : UserControl
    {

        /// <summary>
        /// Typed view of DataContext that yields null when the DataContext is anything other than a
        /// VMMiniTerm, so every handler below that dereferences it then throws a
        /// NullReferenceException.
        /// </summary>
        private VMMiniTerm _vm
        {
            get
            {
                if (this.DataContext is VMMiniTerm vm)
                {
                    return vm;
                }

                return null;
            }
        }

        #region CTors
        /// <summary>
        /// Builds a fresh VMMiniTerm so the control has a model even when created without one.
        /// </summary>
        public UcMiniTerm()
        {
            Initialize(new VMMiniTerm());
        }

        public UcMiniTerm(VMMiniTerm vm)
        {
            Initialize(vm);
        }
        #endregion

        private void Initialize(VMMiniTerm vm)
        {
            InitializeComponent();
            // The DataContext must be assigned before any _vm access, because _vm reads it back;
            // calling ClearResponse first would dereference null.
            this.DataContext = vm;            

            SetWindowSize();
            _vm.ClearResponse();

            TBSend.Focus();

            // Covers both a null and an empty list, so BtnHelp_Click can hand Commands on without
            // checking it again.
            if (_vm.Commands == null || _vm.Commands.Count == 0)
            {
                BtnHelp.IsEnabled = false;
            }
        }

        /// <summary>
        /// As an async void handler, an exception from Do resurfaces on the UI thread after the
        /// await, and the line that sets IsEnabled again is then skipped.
        /// </summary>
        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsAutoClearEnabled == true)
            {
                _vm.ClearResponse();
            }

            //insert to History:
            _vm.MiniTermStorage.History.Insert(TBSend.Text);
            // The box is overwritten with history entry 0, whatever Insert placed at the head, so
            // the command actually sent is that entry rather than the raw typed text.
            TBSend.Text = _vm.MiniTermStorage.History.HistoryCollection[0];

            _vm.IsEnabled = false;
            // Do receives TBSend.Text here on the UI thread because the worker thread may not read
            // the control itself.
            await Do(TBSend.Text, _vm);
            _vm.IsEnabled = true;

            TBSend.Focus();
        }
        /// <summary>
        /// Static helper that runs the blocking WriteToCOM on a thread-pool thread so the UI stays
        /// responsive; WriteResponse and ToLogFile therefore also run off the UI thread, in that
        /// order, with the received text.
        /// </summary>
        private static async Task Do(string cmd, VMMiniTerm _vm)
        {

            await Task.Run(() =>
            {

                string lastReceived = _vm.WriteToCOM(cmd, true, false, "", 50);
                _vm.WriteResponse(lastReceived);
                _vm.ToLogFile(lastReceived);
            });
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            // Opens a non-modal window over a new VMMiniTermCommands built from the same Commands
            // list; Show returns immediately, so repeated clicks open several windows.
            var vm = new VMMiniTermCommands(_vm.Commands);
            var win = new VMiniTermCommands(vm);
            win.Show();
        }

        private void TBSend_KeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Repeats the constructor's focus request once the control has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBSend.Focus();
        }

        /// <summary>
        /// Public entry point for a host to move keyboard focus into the send box.
        /// </summary>
        public void SelectRequest()
        {
            TBSend.Focus();
        }

        /// <summary>
        /// Event-handler overload that forwards to the parameterless SetWindowSize.
        /// </summary>
        private void SetWindowSize(object sender, RoutedEventArgs e)
        {
            SetWindowSize();
        }
        private void SetWindowSize()
        {
        }

        private void CenterLocation()
        {
            DRASATIX.WPF.Tools.UserControls.ViewManager.Instance.GetView("MainView");
        }

        private void Button_ClickOpenConfigDirectory(object sender, RoutedEventArgs e)
        {
            _vm.OpenConfigDirectory();
            return;
        }

        /// <summary>
        /// Backup button acts as a toggle: a running transfer is stopped and the handler returns
        /// without prompting; otherwise the directory prompt loop runs.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsFileTransferRunning() == true)
            {
                //Form abbrechen, und weitermachen wie bisher:
                _vm.StopFileTransfer();
                return;
            }

            var ok = true;

            // The directory is re-read on each pass, so after
            // ChangeInstrumentConfigBackupDirectory the next prompt shows the new path; No loops
            // again, Yes starts the transfer and exits, Cancel or closing the box exits without
            // starting.
            while (ok == true)
            {
                //Config Dir wählen:
                var directory = "";
                // The directory comes from the script object's settings when ScriptObj is set,
                // otherwise from the settings reached through GeckoMT.
                if (_vm.ScriptObj != null)
                {
                    directory = _vm.ScriptObj.GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                else
                {
                    directory = _vm.GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                var result = System.Windows.MessageBox.Show("Save files to" + Environment.NewLine + directory + Environment.NewLine + "(Select 'No' to Change directory)", "Backup instrument configuration", MessageBoxButton.YesNoCancel, MessageBoxImage.None);

                if (result == MessageBoxResult.No)
                {
                    _vm.ChangeInstrumentConfigBackupDirectory();

                    //gehe in die While, wo das Confirm-Fenster gezeigt wird, mit neuem Dir;


                }
                else if (result == MessageBoxResult.Yes)
                {
                    _vm.StartFileTransfer();
                    //Continue als False
                    ok = false;
                }
                else
                {
                    //Continue as false
                    ok = false;
                }
            }
        }

        /// <summary>
        /// Stops the model on close; when the model was passed into the constructor, any other view
        /// holding the same instance sees it stopped too.
        /// </summary>
        private void MiniTerm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _vm.Stop();

        }

        /// <summary>
        /// The mapping is inverted: checking the box turns logging into the response window off,
        /// and unchecking turns it back on.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = false;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = true;
        }
    }



    /// <summary>
    /// Interaction logic for UcScriptNRunLog.xaml
    /// </summary>
    public partial class UcScriptNRunLog : UserControl
    {

        /// <summary>
        /// Same DataContext lookup as in UcMiniTerm, returning null for a DataContext of any other
        /// type.
        /// </summary>
        private VMMiniTerm _vm
        {
            get
            {
                if (this.DataContext is VMMiniTerm vm)
                {
                    return vm;
                }

                return null;
            }
        }

        #region CTors
        public UcScriptNRunLog()
        {
            Initialize(new VMMiniTerm());
        }

        public UcScriptNRunLog(VMMiniTerm vm)
        {
            Initialize(vm);
        }
        #endregion

        /// <summary>
        /// Same setup sequence as UcMiniTerm, but without focusing a send box; the DataContext must
        /// again be assigned before _vm is used.
        /// </summary>
        private void Initialize(VMMiniTerm vm)
        {
            InitializeComponent();
            this.DataContext = vm;

            SetWindowSize();
            _vm.ClearResponse();

            if (_vm.Commands == null || _vm.Commands.Count == 0)
            {
                BtnHelp.IsEnabled = false;
            }
        }

        private static async Task Do(string cmd, VMMiniTerm _vm)
        {

            await Task.Run(() =>
            {
                
                string lastReceived = _vm.WriteToCOM(cmd, true, false, "", 50);
                _vm.WriteResponse(lastReceived);
                _vm.ToLogFile(lastReceived);
            });
        }

        /// <summary>
        /// Opens a separate, non-modal commands window over the model's command list.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var vm = new VMMiniTermCommands(_vm.Commands);
            var win = new VMiniTermCommands(vm);
            win.Show();
        }

        private void TBSend_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void SelectRequest()
        {
        }

        private void SetWindowSize(object sender, RoutedEventArgs e)
        {
            SetWindowSize();
        }
        private void SetWindowSize()
        {
        }

        private void CenterLocation()
        {
            DRASATIX.WPF.Tools.UserControls.ViewManager.Instance.GetView("MainView");
        }

        private void Button_ClickOpenConfigDirectory(object sender, RoutedEventArgs e)
        {
            _vm.OpenConfigDirectory();
            return;
        }

        /// <summary>
        /// Same toggle as UcMiniTerm: stops a running transfer, otherwise loops on the directory
        /// prompt until Yes starts the transfer or Cancel ends it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsFileTransferRunning() == true)
            {
                //Form abbrechen, und weitermachen wie bisher:
                _vm.StopFileTransfer();
                return;
            }

            var ok = true;

            while (ok == true)
            {
                //Config Dir wählen:
                var directory = "";
                if (_vm.ScriptObj != null)
                {
                    directory = _vm.ScriptObj.GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                else
                {
                    directory = _vm.GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                var result = System.Windows.MessageBox.Show("Save files to" + Environment.NewLine + directory + Environment.NewLine + "(Select 'No' to Change directory)", "Backup instrument configuration", MessageBoxButton.YesNoCancel, MessageBoxImage.None);

                if (result == MessageBoxResult.No)
                {
                    _vm.ChangeInstrumentConfigBackupDirectory();

                    //gehe in die While, wo das Confirm-Fenster gezeigt wird, mit neuem Dir;


                }
                else if (result == MessageBoxResult.Yes)
                {
                    _vm.StartFileTransfer();
                    //Continue als False
                    ok = false;
                }
                else
                {
                    //Continue as false
                    ok = false;
                }
            }
        }

        /// <summary>
        /// Stopping the model on close also affects any other view that shares this instance.
        /// </summary>
        private void MiniTerm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _vm.Stop();

        }

        /// <summary>
        /// Inverted mapping: checked disables response-window logging, unchecked enables it.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = false;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = true;
        }
    }




    /// <summary>
    /// Interaction logic for UcScriptNRun.xaml
    /// </summary>
    public partial class UcScriptNRun : UserControl
    {

        /// <summary>
        /// Same DataContext lookup, returning null for a DataContext of any other type.
        /// </summary>
        private VMMiniTerm _vm
        {
            get
            {
                if (this.DataContext is VMMiniTerm vm)
                {
                    return vm;
                }

                return null;
            }
        }

        #region CTors
        public UcScriptNRun()
        {
            Initialize(new VMMiniTerm());
        }

        public UcScriptNRun(VMMiniTerm vm)
        {
            Initialize(vm);
        }
        #endregion

        private void Initialize(VMMiniTerm vm)
        {
            InitializeComponent();
            this.DataContext = vm;

            // Must follow the DataContext assignment, because SetWindowSize reads _vm.IsMiniTerm.
            SetWindowSize();
            _vm.ClearResponse();

            TBSend.Focus();

            if (_vm.Commands == null || _vm.Commands.Count == 0)
            {
                BtnHelp.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same send flow as UcMiniTerm: optional auto-clear, history insert, then the
        /// worker-thread send with IsEnabled cleared while it runs.
        /// </summary>
        private async void BtnSend_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsAutoClearEnabled == true)
            {
                _vm.ClearResponse();
            }

            //insert to History:
            _vm.MiniTermStorage.History.Insert(TBSend.Text);
            // The command sent is history entry 0, not necessarily the text as typed.
            TBSend.Text = _vm.MiniTermStorage.History.HistoryCollection[0];

            _vm.IsEnabled = false;
            await Do(TBSend.Text, _vm);
            _vm.IsEnabled = true;

            TBSend.Focus();
        }
        /// <summary>
        /// Runs WriteToCOM, WriteResponse and ToLogFile on a thread-pool thread so the UI is not
        /// blocked.
        /// </summary>
        private static async Task Do(string cmd, VMMiniTerm _vm)
        {

            await Task.Run(() =>
            {

                string lastReceived = _vm.WriteToCOM(cmd, true, false, "", 50);
                _vm.WriteResponse(lastReceived);
                _vm.ToLogFile(lastReceived);
            });
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var vm = new VMMiniTermCommands(_vm.Commands);
            var win = new VMiniTermCommands(vm);
            win.Show();
        }

        private void TBSend_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TBSend.Focus();
        }

        public void SelectRequest()
        {
            TBSend.Focus();
        }

        private void SetWindowSize(object sender, RoutedEventArgs e)
        {
            SetWindowSize();
        }
        /// <summary>
        /// In mini-term mode auto-clear is set to the inverse of the enlarge box: enlarge unchecked
        /// gives auto-clear checked, enlarge checked gives unchecked, and a null (indeterminate)
        /// enlarge state compares unequal to false, so auto-clear ends up unchecked.
        /// </summary>
        private void SetWindowSize()
        {
            if (_vm.IsMiniTerm == true)
            {
                CBAutoClear.IsChecked = CBEnlarge.IsChecked == false;
                CenterLocation();

            }
        }

        private void CenterLocation()
        {
            DRASATIX.WPF.Tools.UserControls.ViewManager.Instance.GetView("MainView");
        }

        private void Button_ClickOpenConfigDirectory(object sender, RoutedEventArgs e)
        {
            _vm.OpenConfigDirectory();
            return;
        }

        /// <summary>
        /// Same backup toggle and directory prompt loop as in the other two controls.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_vm.IsFileTransferRunning() == true)
            {
                //Form abbrechen, und weitermachen wie bisher:
                _vm.StopFileTransfer();
                return;
            }

            var ok = true;

            while (ok == true)
            {
                //Config Dir wählen:
                var directory = "";
                if (_vm.ScriptObj != null)
                {
                    directory = _vm.ScriptObj.GeckoMiniTerm.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                else
                {
                    directory = _vm.GeckoMT.GeckoSettings.CommonInstrumentConfigBackupDirectory;
                }
                var result = System.Windows.MessageBox.Show("Save files to" + Environment.NewLine + directory + Environment.NewLine + "(Select 'No' to Change directory)", "Backup instrument configuration", MessageBoxButton.YesNoCancel, MessageBoxImage.None);

                if (result == MessageBoxResult.No)
                {
                    _vm.ChangeInstrumentConfigBackupDirectory();

                    //gehe in die While, wo das Confirm-Fenster gezeigt wird, mit neuem Dir;


                }
                else if (result == MessageBoxResult.Yes)
                {
                    _vm.StartFileTransfer();
                    //Continue als False
                    ok = false;
                }
                else
                {
                    //Continue as false
                    ok = false;
                }
            }
        }

        /// <summary>
        /// Stops the model when the hosting window closes.
        /// </summary>
        private void MiniTerm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _vm.Stop();

        }

        /// <summary>
        /// Inverted mapping: checked turns response-window logging off, unchecked turns it on.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = false;
        }
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this._vm.EnableLogToResponseWindow = true;
        }
    }
}
