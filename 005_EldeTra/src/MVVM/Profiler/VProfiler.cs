/*
 * Window that hosts the profiler control for a given VMProfiler and is owned by the main window.
 * Saved location and size are restored only when the saved rectangle fits inside the working area
 * of one screen. Location and size are written to user settings on every move or resize and again
 * on closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldeTra.lib;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.ComponentModel;
using EldeTra.Properties;
using EldeTra.MVVM.Basic;

namespace EldeTra.MVVM.Profiler
{
    /// <summary>
    /// Interaktionslogik für VProfilerMain.xaml
    /// </summary>
    public partial class VProfiler : Window
    {
        public VProfiler(VMProfiler vmProfiler)
        {
            InitializeComponent();

            this.Owner = Application.Current.MainWindow;

            // The view model goes to the embedded control rather than to this window's
            // DataContext.
            this.ucProfiler.Init(vmProfiler);

            // Both settings must hold a Point and a Size, and the size must be positive; otherwise
            // the window keeps its default placement.
            if ((Settings.Default.Profiler_Location is System.Drawing.Point _pointSettings) && (Settings.Default.Profiler_Size is System.Drawing.Size _sizeSettings) && (_sizeSettings.Width > 0) && (_sizeSettings.Height > 0))
            {
                bool check_topleft_ok = false;

                foreach (System.Windows.Forms.Screen s in System.Windows.Forms.Screen.AllScreens)
                {
                    // Horizontal fit, e.g. an area at X 0 with width 1920 and a saved X of 100
                    // with width 800 passes, since 0 <= 100 and 1920 >= 900. The vertical test
                    // uses a strict > on the bottom edge, so a window ending exactly at the area's
                    // bottom fails.
                    if (s.WorkingArea.Location.X <= _pointSettings.X && s.WorkingArea.Location.X + s.WorkingArea.Width >= _pointSettings.X + _sizeSettings.Width)
                    {
                        if (s.WorkingArea.Location.Y <= _pointSettings.Y && s.WorkingArea.Location.Y + s.WorkingArea.Height > _pointSettings.Y + _sizeSettings.Height)
                        {
                            check_topleft_ok = true;
                        }
                    }
                }

                if (check_topleft_ok)
                {
                    // Manual startup location is needed for Left and Top to take effect.
                    this.WindowStartupLocation = WindowStartupLocation.Manual;
                    this.Left = (double)_pointSettings.X;
                    this.Top = (double)_pointSettings.Y;
                    this.Width = (double)_sizeSettings.Width;
                    this.Height = (double)_sizeSettings.Height;
                }
            }
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Doubles are truncated to int, and settings are saved on every move event.
            Settings.Default.Profiler_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Settings.Default.Profiler_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
            Settings.Default.Save();
        }

        /// <summary>
        /// Stores the final Width and Height, rather than the event size used in
        /// Window_SizeChanged.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Settings.Default.Profiler_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            Settings.Default.Profiler_Size = new System.Drawing.Size((int)this.Width, (int)this.Height);
            Settings.Default.Save();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
