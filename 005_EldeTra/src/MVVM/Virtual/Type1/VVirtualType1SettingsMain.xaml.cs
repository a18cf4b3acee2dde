/*
 * The settings dialog window, owned by the main window, with the settings control bound to the
 * given view model. At construction it restores the last saved position and size, but only when
 * the saved size is non-zero and the whole window fits inside the working area of some screen.
 * Otherwise the default placement stays. Moving, resizing and closing each write the current
 * bounds back to the application settings and save them at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EldeTra.MVVM.Virtual.Type1
{
    public partial class VVirtualType1SettingsMain : Window
    {
        public VVirtualType1SettingsMain(VMVirtualType1Settings vm)
        {
            InitializeComponent();

            UcInstrumentSettingsView.Vm = vm;
            Owner = System.Windows.Application.Current.MainWindow;

            // A zero width or height, as when nothing has been saved yet, skips the restore
            // entirely.
            var location = Properties.Settings.Default.VirtualDevice_SettingsView_Location;
            var size = Properties.Settings.Default.VirtualDevice_SettingsView_Size;
            if (size.Width > 0 && size.Height > 0)
            {
                bool wasFound = false;
                foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
                {
                    // The horizontal check allows the right edge to touch the working area edge,
                    // but the vertical check is strict. With a working area at Y 0, height 1040,
                    // location Y 40 and height 1000, 1040 > 1040 fails, so that placement is
                    // rejected.
                    if (screen.WorkingArea.Location.X <= location.X &&
                        ((screen.WorkingArea.Location.X + screen.WorkingArea.Width) >= (location.X + size.Width)))
                    {
                        if (
                            screen.WorkingArea.Location.Y <= location.Y &&
                            ((screen.WorkingArea.Location.Y + screen.WorkingArea.Height) > (location.Y + size.Height))
                           )
                        {
                            wasFound = true;
                        }
                    }
                }

                if (wasFound)
                {
                    // Manual placement is required for WPF to honour the Left and Top set below
                    // instead of the startup location from the markup.
                    WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;

                    Left = Properties.Settings.Default.VirtualDevice_SettingsView_Location.X;
                    Top = Properties.Settings.Default.VirtualDevice_SettingsView_Location.Y;

                    Width = Properties.Settings.Default.VirtualDevice_SettingsView_Size.Width;
                    Height = Properties.Settings.Default.VirtualDevice_SettingsView_Size.Height;
                }
            }


            Title = "Virtual instrument - Settings";
        }


        private void Window_LocationChanged(object sender, EventArgs e)
        {
            // Position is truncated to whole pixels and saved on every location change, not only
            // when the window closes.
            Properties.Settings.Default.VirtualDevice_SettingsView_Location = new System.Drawing.Point((int)Left, (int)Top);
            Properties.Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The new size comes from the event arguments, since this handler is the one reporting
            // the change.
            Properties.Settings.Default.VirtualDevice_SettingsView_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
            Properties.Settings.Default.Save();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing stores both position and size together, so the final bounds are saved.
            Properties.Settings.Default.VirtualDevice_SettingsView_Location = new System.Drawing.Point((int)Left, (int)Top);
            Properties.Settings.Default.VirtualDevice_SettingsView_Size = new System.Drawing.Size((int)Width, (int)Height);
            Properties.Settings.Default.Save();
        }
    }
}
