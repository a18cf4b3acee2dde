/*
 * Window that hosts the graph options and is owned by the main window. On construction it restores
 * the saved location and size only when the saved rectangle lies inside the working area of some
 * screen; otherwise the default start location applies. Every move and every resize writes the new
 * value to the application settings and saves them, and closing saves both once more.
 */
using EldeTra.Properties;
using System;
using System.Windows;

namespace EldeTra.MVVM.Graph
{
    public partial class OptionsMainView : Window
    {
        public OptionsMainView()
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            if (!(global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location == null))
            {
                if (!(global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size == null))
                {
                    if (global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Width > 0)
                    {
                        if (global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Height > 0)
                        {
                            // check becomes true as soon as one screen contains the whole
                            // rectangle. The left and top edges must lie inside, the right edge
                            // may reach the area's right edge, and the bottom edge must stay
                            // strictly above the area's bottom. With an area of 0,0 1920x1040 and
                            // a saved rectangle of 100,50 800x600, 900 <= 1920 and 650 < 1040, so
                            // the bounds are restored. A saved X of -900 on that single screen is
                            // rejected.
                            bool check = false;
                            foreach (System.Windows.Forms.Screen item in System.Windows.Forms.Screen.AllScreens)
                            {
                                if (item.WorkingArea.Location.X <= global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.X)
                                {
                                    if (item.WorkingArea.Location.X + item.WorkingArea.Width >= global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.X + global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Width)
                                    {
                                        if (item.WorkingArea.Location.Y <= global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.Y)
                                        {
                                            if (item.WorkingArea.Location.Y + item.WorkingArea.Height > global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.Y + global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Height)
                                            {
                                                //  pos is distant enough from all the working area boundaries
                                                check = true;
                                            }
                                        }
                                    }
                                }
                            }
                            if (check)
                            {
                                // A manual start location makes Left and Top take effect.
                                WindowStartupLocation = WindowStartupLocation.Manual;
                                Left = global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.X;
                                Top = global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location.Y;
                                Width = global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Width;
                                Height = global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size.Height;
                            }

                        }
                    }
                }
            }
            this.Title = "Graph options";
        }

        public void Initialize()
        {
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Saved on each move; Left and Top are truncated to integers.
            global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            global::EldeTra.Properties.Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the new size from the event, truncated to integers.
            global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
            global::EldeTra.Properties.Settings.Default.Save();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stores the final bounds from the window's current Left, Top, Width and Height.
            global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
            global::EldeTra.Properties.Settings.Default.Graph_OptionsView_Size = new System.Drawing.Size((int)this.Width, (int)this.Height);
            global::EldeTra.Properties.Settings.Default.Save();
        }
    }
}
