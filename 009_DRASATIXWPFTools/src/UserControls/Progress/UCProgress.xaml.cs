/*
 * Holds the state behind a progress display: a user control that binds to a VMProgress, which
 * carries a title, an integer range and current value, switches for showing the title, bar, log
 * list and its result column, a last-detail text, a finished flag and an observable list of log
 * entries. Each property setter returns early when the new value equals the stored one, so
 * PropertyChanged fires only on a real change. Closing goes through CloseCommand, which is allowed
 * only once Finished is true and then asks the IClosable parameter to close itself.
 */
using DRASATIX.WPF.Tools.Command;
using static DRASATIX.WPF.Tools.Controls.WindowUtil;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRASATIX.WPF.Tools.UserControls.Progress
{
    /// <summary>
    /// Interaction logic for UCProgress.xaml
    /// </summary>
    public partial class UCProgress : UserControl
    {
        /// <summary>
        /// The public constructor does not set this, so it stays null unless a caller assigns it,
        /// and assigning it later does not change DataContext.
        /// </summary>
        public VMProgress ViewModel { get; set; }

        /// <summary>
        /// Leaves both ViewModel and DataContext unset, so bindings resolve against whatever
        /// DataContext is inherited or set afterward.
        /// </summary>
        public UCProgress()
        {
            InitializeComponent();

        }
        /// <summary>
        /// Being private, only code inside this class can call it; it stores the view model before
        /// making it the DataContext, so bindings see the same instance the property exposes.
        /// </summary>
        private UCProgress(VMProgress viewModel)
        {
            InitializeComponent();
            this.ViewModel = viewModel;
            this.DataContext = ViewModel;
        }

    }
    /// <summary>
    /// Callers update these properties, and bound views follow them through the change
    /// notifications.
    /// </summary>
    public class VMProgress : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The setters pass the property name explicitly, so they do not rely on the
        /// CallerMemberName default; a call with no argument from inside a property would supply
        /// that property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public RelayCommand<IClosable> CloseCommand { get; private set; }
        private string _title = "Progress";
        public string Title
        {
            get => _title;
            set
            {
                // Strings compare by value here, so setting the same text again raises no event;
                // the same guard repeats in every setter below.
                if (value == _title) return;
                _title = value;
                OnPropertyChanged("Title");
            }
        }
        private int _progressMin = 0;
        public int ProgressMin
        {
            get => _progressMin;
            set
            {
                if (value == _progressMin) return;
                _progressMin = value;
                OnPropertyChanged("ProgressMin");
            }
        }
        private int _progressMax = 100;
        public int ProgressMax
        {
            get => _progressMax;
            set
            {
                if (value == _progressMax) return;
                _progressMax = value;
                OnPropertyChanged("ProgressMax");
            }
        }
        /// <summary>
        /// Nothing ties this to ProgressMin or ProgressMax: with the defaults 0 and 100, setting
        /// 150 is stored and reported as is, and any limiting is left to the bound control.
        /// </summary>
        private int _progressValue = 0;
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                if (value == _progressValue) return;
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        private string _windowTitle = "Progress";
        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                if (value == _windowTitle) return;
                _windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }
        private bool _showTitle = true;
        public bool ShowTitle
        {
            get => _showTitle;
            set
            {
                if (value == _showTitle) return;
                _showTitle = value;
                OnPropertyChanged("ShowTitle");
            }
        }
        private bool _showProgressBar = true;
        public bool ShowProgressBar
        {
            get => _showProgressBar;
            set
            {
                if (value == _showProgressBar) return;
                _showProgressBar = value;
                OnPropertyChanged("ShowProgressBar");
            }
        }
        private bool _showLogList = true;
        public bool ShowLogList
        {
            get => _showLogList;
            set
            {
                if (value == _showLogList) return;
                _showLogList = value;
                OnPropertyChanged("ShowLogList");
            }
        }
        private bool _showLogListResultColumn = true;
        public bool ShowLogListResultColumn
        {
            get => _showLogListResultColumn;
            set
            {
                if (value == _showLogListResultColumn) return;
                _showLogListResultColumn = value;
                OnPropertyChanged("ShowLogListResultColumn");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so a binding shows nothing until a detail is
        /// set.
        /// </summary>
        private string _lastDetail = "";
        public string LastDetail
        {
            get => _lastDetail;
            set
            {
                if (value == _lastDetail) return;
                _lastDetail = value;
                OnPropertyChanged("LastDetail");
            }
        }
        /// <summary>
        /// Gates CloseCommand: while this is false, CanExecuteCloseCommand returns false for any
        /// parameter.
        /// </summary>
        private bool _finished = false;
        public bool Finished
        {
            get => _finished;
            set
            {
                if (value == _finished) return;
                _finished = value;
                OnPropertyChanged("Finished");
            }
        }

        /// <summary>
        /// One entry in Messages; IsTitle, IsError and Result are plain data that the view can use
        /// to style the line.
        /// </summary>
        public class ProgressData : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            private string _message = "Message";
            public string Message
            {
                get => _message;
                set
                {
                    if (value == _message) return;
                    _message = value;
                    OnPropertyChanged("Message");
                }
            }
            private bool _isTitle;
            public bool IsTitle
            {
                get => _isTitle;
                set
                {
                    if (value == _isTitle) return;
                    _isTitle = value;
                    OnPropertyChanged("IsTitle");
                }
            }
            private bool _isError;
            public bool IsError
            {
                get => _isError;
                set
                {
                    if (value == _isError) return;
                    _isError = value;
                    OnPropertyChanged("IsError");
                }
            }
            private string _result = "";
            public string Result
            {
                get => _result;
                set
                {
                    if (value == _result) return;
                    _result = value;
                    OnPropertyChanged("Result");
                }
            }
            /// <summary>
            /// Color is a struct compared by value, so assigning LightGreen again does not raise
            /// ResultColor.
            /// </summary>
            private System.Windows.Media.Color _resultColor = Colors.LightGreen;
            public System.Windows.Media.Color ResultColor
            {
                get => _resultColor;
                set
                {
                    if (value == _resultColor) return;
                    _resultColor = value;
                    OnPropertyChanged("ResultColor");
                }
            }

            public ProgressData() { }
        }





        /// <summary>
        /// Starts as an empty collection, so Messages is non-null unless a caller assigns null.
        /// Adding or removing items raises the collection's own events, not a Messages change; only
        /// replacing the instance does.
        /// </summary>
        private ObservableCollection<ProgressData> _messages = new ObservableCollection<ProgressData>();
        public ObservableCollection<ProgressData> Messages
        {
            get => _messages;
            set
            {
                if (value == _messages) return;
                _messages = value;
                OnPropertyChanged("Messages");
            }
        }

        /// <summary>
        /// Wires the command to the two private methods below, so the command holds delegates bound
        /// to this instance.
        /// </summary>
        public VMProgress()
        {
            this.CloseCommand = new RelayCommand<IClosable>(ExecuteCloseCommand, CanExecuteCloseCommand);
        }

        private bool CanExecuteCloseCommand(IClosable window) => Finished;
        /// <summary>
        /// Expects the command parameter to be the window implementing IClosable and calls its
        /// Close directly, with no null check on the parameter.
        /// </summary>
        private void ExecuteCloseCommand(IClosable window) => window.Close();
    }
}
