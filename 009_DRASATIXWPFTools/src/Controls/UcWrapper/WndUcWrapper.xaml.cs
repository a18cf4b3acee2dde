/*
 * Hosts one user control in a window owned by the application's main window and remembers where
 * the window was placed. For a UcBase control, it subscribes to DoActionEvent and sets itself as
 * the owner, so Okay, Cancel and Close requests end the dialog. A saved location and size are
 * applied only when they fit inside one screen's working area; otherwise the window centers on its
 * owner. Every move, resize and close reports the current placement through CallbackSave.
 */
using DRASATIX.WPF.Tools.Controls.UcBase;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace DRASATIX.WPF.Tools.Controls.UcWrapper
{
    public partial class WndUcWrapper : Window
    {
        /// <summary>
        /// Receives the latest location and size in whole screen pixels, for the caller to store.
        /// </summary>
        public Action<System.Drawing.Point, Size> CallbackSave { get; set; }
        private ObservableCollection<FrameworkElement> _views = new ObservableCollection<FrameworkElement>();
        public ObservableCollection<FrameworkElement> Views
        {
            get
            {
                return _views;
            }
            set
            {
                _views = value;       
            }
        }

        private System.Drawing.Point _windowLocation;
        private Size _windowSize;

        public void SetWindowPosition(System.Drawing.Point location, Size size)
        {
            // All four values equal to -1 mean there is no stored placement, so the window centers
            // on its owner instead.
            if (location.X == -1 && location.Y == -1 && size.Height == -1 && size.Width == -1)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                _windowLocation = location;
                _windowSize = size;
                DoPositioning();
            }
        }

        public WndUcWrapper()
        {
           // Owner is set before InitializeComponent, and the CenterOwner startup placement
           // depends on it.
           Owner = Application.Current.MainWindow;
           InitializeComponent();
           // DataContext points at the window itself, so bindings resolve against its own
           // properties such as Views.
           DataContext = this;
        }

        public WndUcWrapper(FrameworkElement userControl, string title, SizeToContent sizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            Views.Add(userControl);
            this.Title = title;
            DataContext = this;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = windowStartupLocation;
        }

        public WndUcWrapper(UcBase.UcBase userControl, string title, SizeToContent sizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner)
        {
            Owner = Application.Current.MainWindow;
            InitializeComponent();

            // Subscribing here lets the control's DoAction calls close this window with a dialog
            // result.
            userControl.DoActionEvent += new UcBase.UcBase.CustomRoutedEventHandler(UserControlDoActionEvent);
            userControl.SetOwner(this);
            Views.Add(userControl);
            this.Title = title;
            DataContext = this;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = windowStartupLocation;
        }

        private void DoPositioning()
        {
            // A zero or negative stored size skips positioning altogether and leaves the startup
            // location as it was.
            if (_windowSize.Width > 0 && _windowSize.Height > 0)
            {
                bool doManual = false;

                // The window rectangle must lie fully inside one screen's working area. For a
                // working area at 0,0 of 1920 by 1040, location 100,100 with size 800 by 600
                // passes, since 900 ≤ 1920 and 700 < 1040.
                foreach (Screen screen in Screen.AllScreens)
                {
                    if (screen.WorkingArea.Location.X <= _windowLocation.X)
                    {
                        if (screen.WorkingArea.Location.X + screen.WorkingArea.Width >= _windowLocation.X + _windowSize.Width)
                        {
                            if (screen.WorkingArea.Location.Y <= _windowLocation.Y)
                            {
                                if (screen.WorkingArea.Location.Y + screen.WorkingArea.Height > _windowLocation.Y + _windowSize.Height)
                                {
                                    doManual = true;
                                }
                            }
                        }
                    }
                }

                if (doManual)
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = _windowLocation.X;
                    Top = _windowLocation.Y;
                    Width = _windowSize.Width;
                    Height = _windowSize.Height;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // The size passed along is the last one recorded by SizeChanged or by
            // SetWindowPosition.
            _windowLocation = new Point((int)Left, (int)Top);
            if (CallbackSave != null)
            {
                CallbackSave(_windowLocation, _windowSize);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _windowSize = new Size((int)e.NewSize.Width, (int)e.NewSize.Height);

            if (CallbackSave != null)
            {
                CallbackSave(_windowLocation, _windowSize);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _windowLocation = new Point((int)Left, (int)Top);
            // Actual sizes are read at closing, so the final callback reflects the window as
            // rendered.
            _windowSize = new Size((int)ActualWidth, (int)ActualHeight);
            if (CallbackSave != null)
            {
                CallbackSave(_windowLocation, _windowSize);
            }
        }

        private void UserControlDoActionEvent(object sender, CustomRoutedEventArgs e)
        {
            switch (e.Action)
            {
                case CustomRoutedEventArgs.ActionE.Cancel:
                case CustomRoutedEventArgs.ActionE.Close:
                    // Setting DialogResult requires the window to have been opened with
                    // ShowDialog. Cancel and Close give false and Okay gives true, while Save,
                    // Delete and Debug are ignored here.
                    this.DialogResult = false;
                    this.Close();
                    break;

                case CustomRoutedEventArgs.ActionE.Okay:
                    this.DialogResult = true;
                    this.Close();
                    break;
            }
        }
    }
}
