/*
 * A settings window that remembers its on-screen position and size in the application's user
 * settings. It restores them only if the saved rectangle fits on a current screen. Button clicks
 * inside its dock panel are turned into a Reason by the button caption and reported to the caller
 * passed in at initialization.
 */
using NLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace EldeTra.MVVM.Settings
{
  public partial class SettingsMainView : Window
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    VMSettings viewModel = null;
    ISettingsNotification caller;

    public SettingsMainView()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Must run before any button is clicked, because the click handler reports to the caller
    /// stored here.
    /// </summary>
    public void Initialize(VMSettings viewModel, ISettingsNotification caller)
    {
      ucSettingsView.Initialize(viewModel);
      Owner = Application.Current.MainWindow;
      this.viewModel = viewModel;
      this.caller = caller;

      if (EldeTra.Properties.Settings.Default.SettingsView_Size.Width > 0)
      {
        if (EldeTra.Properties.Settings.Default.SettingsView_Size.Height > 0)
        {
          // The saved rectangle counts as valid if it lies within the working area of at least one
          // screen. For example, on a working area at 0,0 measuring 1920x1040, a window at 100,100
          // with size 800x600 passes, because 900 ≤ 1920 and 700 < 1040. Otherwise the window
          // keeps its default startup placement.
          bool validSize = false;
          foreach (System.Windows.Forms.Screen screen in System.Windows.Forms.Screen.AllScreens)
          {
            if (screen.WorkingArea.Location.X <= EldeTra.Properties.Settings.Default.SettingsView_Location.X)
            {
              if (screen.WorkingArea.Location.X + screen.WorkingArea.Width >= EldeTra.Properties.Settings.Default.SettingsView_Location.X + EldeTra.Properties.Settings.Default.SettingsView_Size.Width)
              {
                if (screen.WorkingArea.Location.Y <= EldeTra.Properties.Settings.Default.SettingsView_Location.Y)
                {
                  if (screen.WorkingArea.Location.Y + screen.WorkingArea.Height > EldeTra.Properties.Settings.Default.SettingsView_Location.Y + EldeTra.Properties.Settings.Default.SettingsView_Size.Height)
                  {
                    validSize = true;
                  }
                }
              }
            }
          }
          if (validSize)
          {
            this.WindowStartupLocation = WindowStartupLocation.Manual;
            this.Left = EldeTra.Properties.Settings.Default.SettingsView_Location.X;
            this.Top = EldeTra.Properties.Settings.Default.SettingsView_Location.Y;
            this.Width = EldeTra.Properties.Settings.Default.SettingsView_Size.Width;
            this.Height = EldeTra.Properties.Settings.Default.SettingsView_Size.Height;
          }
        }
      }
    }

    /// <summary>
    /// Every move and resize saves the settings at once, so the last geometry survives even if the
    /// closing handler does not run.
    /// </summary>
    private void Window_LocationChanged(object sender, EventArgs e)
    {
      EldeTra.Properties.Settings.Default.SettingsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
      EldeTra.Properties.Settings.Default.Save();
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      EldeTra.Properties.Settings.Default.SettingsView_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
      EldeTra.Properties.Settings.Default.Save();
    }

    private void Window_Closing(object sender, CancelEventArgs e)
    {
      EldeTra.Properties.Settings.Default.SettingsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
      EldeTra.Properties.Settings.Default.SettingsView_Size = new System.Drawing.Size((int)this.Width, (int)this.Height);
      EldeTra.Properties.Settings.Default.Save();
    }

    private void DockPanel_Click(object sender, RoutedEventArgs e)
    {
      Reason reason = Reason.Unknown;
      try
      {
        // Only clicks that come from a Button are reported. A caption other than the four listed
        // is still reported, with Reason.Unknown, and any exception thrown by the caller is caught
        // and discarded.
        if (e.OriginalSource is Button)
        {
          switch ((e.OriginalSource as Button).Content.ToString())
          {
            case "Cancel": reason = Reason.Cancel; break;
            case "Discard": reason = Reason.Discard; break;
            case "Apply": reason = Reason.Apply; break;
            case "OK": reason = Reason.Okay; break;
          }
          this.caller.SettingsChanged(this, reason);
        }
      }
      catch (Exception)
      {
      }
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }
  }
}
