/*
 * Hosts the T12 control panel in a window owned by the application's main window. It restores the
 * last saved bounds from application settings when they fit on a screen. It saves position and
 * size again on every move or resize and on close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EldeTra.MVVM.Instruments.DRASATIX.T12Common;
using EldeTra.MVVM.T12;
using EldeTra.Properties;
using Ivi.Visa;

namespace EldeTra.MVVM.Generator
{
	// EldeTra.MVVM.Settings (a namespace) would hide EldeTra.Properties.Settings here.
	using Settings = EldeTra.Properties.Settings;

	/// <summary>
	/// Interaktionslogik für VControlPanelMain.xaml
	/// </summary>
	public partial class VControlPanelMain : Window
	{
		public VControlPanelMain()
		{
			InitializeComponent();

			this.Owner = Application.Current.MainWindow;
			System.Drawing.Point location = Settings.Default.T12_OptionsView_Location;
			System.Drawing.Size size = Settings.Default.T12_OptionsView_Size;
			// A zero or negative saved size leaves the default startup placement.
			if (Settings.Default.T12_OptionsView_Size.Width > 0)
			{
				if (Settings.Default.T12_OptionsView_Size.Height > 0)
				{
					bool restoreSizeAndLocation = false;
					// Restores only if the whole saved rectangle lies inside one screen's working
					// area. Example: an area of 0,0 1920×1040 and a window at 100,100 of size
					// 800×600 give a right edge of 900 ≤ 1920 and a bottom edge of 700 < 1040, so
					// the bounds are restored. The bottom check is strict, so a window ending
					// exactly on the bottom edge is not restored.
					foreach (var screen in System.Windows.Forms.Screen.AllScreens)
					{
						if (screen.WorkingArea.Location.X <= Settings.Default.T12_OptionsView_Location.X)
						{
							if (screen.WorkingArea.Location.X + screen.WorkingArea.Width >= Settings.Default.T12_OptionsView_Location.X + Settings.Default.T12_OptionsView_Size.Width)
							{
								if (screen.WorkingArea.Location.Y <= Settings.Default.T12_OptionsView_Location.Y)
								{
									if (screen.WorkingArea.Location.Y + screen.WorkingArea.Height > Settings.Default.T12_OptionsView_Location.Y + Settings.Default.T12_OptionsView_Size.Height)
									{
										restoreSizeAndLocation = true;
									}
								}
							}
						}
					}
					if (restoreSizeAndLocation)
					{
						// Manual placement is needed for Left and Top to take effect.
						WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
						this.Left = Settings.Default.T12_OptionsView_Location.X;
						this.Top = Settings.Default.T12_OptionsView_Location.Y;
						this.Width = Settings.Default.T12_OptionsView_Size.Width;
						this.Height = Settings.Default.T12_OptionsView_Size.Height;
					}
				}
			}
			Title = "T12 mode";
		}

		public void Initialize(VMT12Instrument vmT12, IT12Options options)
		{
			UcControlPanel.Initialize(vmT12, options);
		}

		private void Window_LocationChanged(object sender, EventArgs e)
		{
			// The casts drop fractional pixels, and each move event writes the settings file.
			Settings.Default.T12_OptionsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
			Settings.Default.Save();
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			Settings.Default.T12_OptionsView_Size = new System.Drawing.Size((int)e.NewSize.Width, (int)e.NewSize.Height);
			Settings.Default.Save();
		}

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Settings.Default.T12_OptionsView_Location = new System.Drawing.Point((int)this.Left, (int)this.Top);
			// On close, Width and Height are saved rather than the last SizeChanged values.
			Settings.Default.T12_OptionsView_Size = new System.Drawing.Size((int)(this.Width), (int)(this.Height));
			Settings.Default.Save();
		}
	}
}
