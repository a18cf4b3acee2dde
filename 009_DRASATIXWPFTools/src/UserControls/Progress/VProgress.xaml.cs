using static DRASATIX.WPF.Tools.Controls.WindowUtil;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DRASATIX.WPF.Tools.UserControls.Progress
{
    /// <summary>
    /// Interaction logic for VProgress.xaml
    /// </summary>
    public partial class VProgress : Window, IClosable
    {
        public VMProgress ViewModelProgress { get; set; }

        private Action _onClose;

        //disable default window constructor
        private VProgress()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is the window itself, so bindings go through ViewModelProgress. onClose must
        /// be non-null, because it is invoked unchecked after the window closes.
        /// </summary>
        public VProgress(VMProgress viewModelProgress, Action onClose)
        {
            InitializeComponent();
            this.ViewModelProgress = viewModelProgress;
            this._onClose = onClose;
            this.DataContext = this;
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            _onClose.Invoke();
        }

        public void SetDialogResult(bool result)
        {
            //we don't have any result to set, so just empty method here...
            //If we would need any result (e.g. Yes, No, Cancel etc.), 
            //then we could specify for isntance SetDialogResult(int result)
            //and use mapping int -> MessageBoxResult
        }

        /// <summary>
        /// Window.Close raises Closed, which then runs onClose.
        /// </summary>
        void IClosable.Close() => Close();
    }
}
