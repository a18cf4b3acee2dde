/*
 * A window that hosts one user control in its Views collection, is owned by the application's main
 * window, and remembers its own position and size. A caller can restore saved geometry through
 * SetWindowPosition, which applies it only if the window fits inside some screen's working area
 * and otherwise centres the window on its owner. Location, size and closing events update the
 * stored geometry and pass it to CallbackSave when that is set. If the hosted control derives from
 * UcBase, its Cancel, Close and Okay actions close the window.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.ComponentModel;
using System.Windows.Markup;
using System.Windows.Forms;
using UserControls.Report;


namespace UserControls.UcWrapper
{
    /// <summary>
    /// Interaktionslogik für WndUcWrapper.xaml
    /// </summary>
    public partial class WndUcWrapper
    {
        /// <summary>
        /// Einstellungen für Fenstergröße u. Position sichern wenn dann dieser genutzt wird
        /// </summary>
        public Action<System.Drawing.Point, System.Drawing.Size> CallbackSave { get; set; }
        private ObservableCollection<FrameworkElement> _views = new ObservableCollection<FrameworkElement>();

        public ObservableCollection<FrameworkElement> Views
        {
            get { return _views; }
            set { _views = value; }
        }

        public void SetWindowPosition(System.Drawing.Point location, System.Drawing.Size size)
        {
            // All four values at -1 mean there is no saved geometry, so the window centres on its
            // owner and the stored fields stay untouched.
            if (location.X == -1 && location.Y == -1 && size.Height == -1 && size.Width == -1)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                return;
            }

            _windowLocation = location;
            _windowSize = size;
            // WindowStartupLocation only takes effect when the window is first shown, so the
            // centring fallback needs this call before Show.
            DoPositioning();
        }

        public WndUcWrapper()
        {
            Owner = System.Windows.Application.Current.MainWindow;
            DataContext = new UcReport();
            InitializeComponent();
            Views.Add(new UcReport());
            DataContext = this;
        }

        /// <summary>
        /// WrapperWindow for WPF/.NET4-Usercontrols
        /// </summary>
        /// <param name="userControl">User Control to wrap</param>
        /// <param name="title">Title for Window</param>
        public WndUcWrapper(FrameworkElement userControl, string title)
        {
            Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            Views.Add(userControl);
            Title = title;
            DataContext = this;
        }

        /// <summary>
        /// WrapperWindow for WPF/.NET4-Usercontrols
        /// </summary>
        /// <param name="userControl">User Control to wrap</param>
        /// <param name="title">Title for Window</param>
        public WndUcWrapper(UserControls.UcBase.UcBase userControl, string title, SizeToContent sizeToContent = SizeToContent.WidthAndHeight)
        {
            Owner = System.Windows.Application.Current.MainWindow;
            InitializeComponent();
            // This subscription lets the hosted control close the window through DoAction. The
            // FrameworkElement constructor does not subscribe.
            userControl.DoActionEvent += UserControlDoActionEvent;
            Views.Add(userControl);
            Title = title;
            DataContext = this;
            SizeToContent = sizeToContent;
        }

        /// <summary>
        /// A width or height of zero or less counts as no valid saved size, so nothing changes and
        /// the window keeps its default startup placement.
        /// </summary>
        private void DoPositioning()
        {
            //prüfen ob gültige daten geladen wurden 
            if (_windowSize.Width > 0 && _windowSize.Height > 0)
            {
                //testen ob fenster auf irgend einem screen stimmig wäre
                var flagFitScreen = false;
                // The window must lie wholly inside a single working area. For example, an area at
                // (0,0) sized 1920x1040 accepts a location of (100,50) with size 800x600, because
                // 900 <= 1920 and 650 < 1040. The bottom edge needs strict less-than.
                foreach (var screen in Screen.AllScreens)
                {
                    //prüfen ob Fenster innerhalb eines der vorhandenen Monitore passt
                    if (screen.WorkingArea.Location.X <= _windowLocation.X)
                        if (screen.WorkingArea.Location.X + screen.WorkingArea.Width >= _windowLocation.X + _windowSize.Width)
                            if (screen.WorkingArea.Location.Y <= _windowLocation.Y)
                                if (screen.WorkingArea.Location.Y + screen.WorkingArea.Height > _windowLocation.Y + _windowSize.Height)
                                    flagFitScreen = true;
                }
                if (flagFitScreen)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = _windowLocation.X;
                    Top = _windowLocation.Y;
                    Width = _windowSize.Width;
                    Height = _windowSize.Height;
                }
                else
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        private System.Drawing.Point _windowLocation;
        private System.Drawing.Size _windowSize;

        private void Window_LocationChanged(object sender, System.EventArgs e)
        {
            // Left and Top are doubles and are truncated to whole numbers. The size passed along
            // is whichever size was last recorded.
            _windowLocation = new System.Drawing.Point((int)Left, (int)Top);
            if (CallbackSave != null)
                CallbackSave(_windowLocation, _windowSize);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _windowSize = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
            if (CallbackSave != null)
                CallbackSave(_windowLocation, _windowSize);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _windowLocation = new System.Drawing.Point((int)Left, (int)Top);
            // On closing, the actual rendered size is used instead of the last SizeChanged value,
            // so the final callback matches the window as it is.
            _windowSize = new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);
            if (CallbackSave != null)
                CallbackSave(_windowLocation, _windowSize);
        }

        private void UserControlDoActionEvent(object sender, UcBase.UcBase.CustomRoutedEventArgs e)
        {
            // Save, Delete and Debug match no case and leave the window open.
            switch (e.Action)
            {
                case UcBase.UcBase.CustomRoutedEventArgs.ActionE.Cancel:
                case UcBase.UcBase.CustomRoutedEventArgs.ActionE.Close:
                case UcBase.UcBase.CustomRoutedEventArgs.ActionE.Okay:
                    Close();
                    break;
            }
        }
    }
}
