/*
 * Hosts the profiler view model in a window owned by the main window. It restores the last saved
 * position and size only when they are valid. The window's location and size go into the
 * application settings on every move, every resize and on closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EldeTra.MVVM.ProfilerNew
{
    /// <summary>
    /// Interaction logic for VProfilerNew.xaml
    /// </summary>
    public partial class VProfiler : Window
    {
        /// <summary>
        /// The saved bounds are used only if both dimensions are positive and the whole rectangle
        /// lies within one screen's working area. Otherwise the window keeps its default startup
        /// placement.
        /// </summary>
        public VProfiler(VMProfiler vmProfiler)
        {
            InitializeComponent();
            Owner = App.Current.MainWindow;
            ucProfiler.Init(vmProfiler);
           

            if(Properties.Settings.Default.Profiler_Location != null && Properties.Settings.Default.Profiler_Size != null) 
            {
                 
                    if (Properties.Settings.Default.Profiler_Size.Width > 0)
                        if (Properties.Settings.Default.Profiler_Size.Height > 0)
                        {
                            bool bOk = false;

                            System.Windows.Forms.Screen[] allscreens = System.Windows.Forms.Screen.AllScreens;
                            foreach (System.Windows.Forms.Screen screen in allscreens)
                            {
                                // The right edge may touch the working area's edge, but the bottom
                                // edge must be strictly inside it. For example, a 0,0 area of
                                // 1920x1040 accepts location 100,100 with size 800x600, since 900
                                // <= 1920 and 700 < 1040.
                                if (screen.WorkingArea.Location.X <= Properties.Settings.Default.Profiler_Location.X)
                                    if (screen.WorkingArea.Location.X + screen.WorkingArea.Width >= Properties.Settings.Default.Profiler_Location.X + Properties.Settings.Default.Profiler_Size.Width)
                                        if (screen.WorkingArea.Location.Y <= Properties.Settings.Default.Profiler_Location.Y)
                                            if (screen.WorkingArea.Location.Y + screen.WorkingArea.Height > Properties.Settings.Default.Profiler_Location.Y + Properties.Settings.Default.Profiler_Size.Height)
                                                bOk = true;


                                
                            }




                            if (bOk)
                            {
                                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                                this.Left = Properties.Settings.Default.Profiler_Location.X;
                                this.Top = Properties.Settings.Default.Profiler_Location.Y;
                                this.Width = Properties.Settings.Default.Profiler_Size.Width;
                                this.Height = Properties.Settings.Default.Profiler_Size.Height;

                            }
                        }

            }



        }
        /// <summary>
        /// Settings store whole pixels, so fractional Left and Top values are truncated.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.Profiler_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            Properties.Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Properties.Settings.Default.Profiler_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saves both location and size, so the settings match the window's final bounds.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Properties.Settings.Default.Profiler_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            Properties.Settings.Default.Profiler_Size = new System.Drawing.Size((int)this.Width, (int)this.Height);
            Properties.Settings.Default.Save();

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
