/*
 * Code-behind for the application's main window: it starts the program, restores and saves the
 * window's bounds, and forwards toolbar and mouse events to the shared Controller singleton. The
 * constructor runs in a fixed order: permission check, settings deserialization, language loading,
 * InitializeComponent, command-line flags, Controller initialization, bounds restore, view
 * registration and optional API activation. Window position and size are saved to
 * Properties.Settings on every move, every resize and again when closing is confirmed. Most
 * handlers pass straight to Controller.Instance or its Dataview; report handlers catch exceptions
 * and show them in a message box.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using DRASATIX.PCL.Tools.StringManipulation;
using static DRASATIX.WPF.Tools.File.FileHandling;
using DRASATIX.WPF.Tools.Language;
using DRASATIX.WPF.Tools.UserControls;
using DRASATIX.WPF.Tools.UserControls.WindowValueInput;
using static DRASATIX.WPF.Tools.UserControls.ViewManager;
using NLog;
using EldeTra.API;
using EldeTra.Core;
using EldeTra.DataView;
using EldeTra.instruments;
using EldeTra.MVVM;
using EldeTra.MVVM._Lib;
using EldeTra.MVVM.Connections;
using EldeTra.MVVM.Instruments._Shared;
using EldeTra.MVVM.Instruments._Shared.Scripting;
using EldeTra.MVVM.Instruments._Shared.Scripting.Configuration;
using EldeTra.MVVM.Settings;
using EldeTra.settings;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace EldeTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read-only wrapper that exposes the XAML-named panel DockpanelMiddle; the property
        /// differs from that field only in the capitalization of "Panel".
        /// </summary>
        public DockPanel DockPanelMiddle { get
            {
                return DockpanelMiddle;
            }
        }
        /// <summary>
        /// Read-only wrapper exposing the XAML-named panel DockpanelRight, in the same way as
        /// DockPanelMiddle.
        /// </summary>
        public DockPanel DockPanelRight {
            get
            {
                return DockpanelRight;
            }
        }







        /// <summary>
        /// Match evaluator in the shape Regex.Replace accepts: it returns the matched text with a
        /// semicolon appended, so a match "abc" yields "abc;".
        /// </summary>
        static string AddSeparator(Match m)
        {
            return m.ToString() + ";";
        }

        public MainWindow()
        {
            // The permission check runs before anything else. On Denied the process ends through
            // Environment.Exit(-1), so settings, language and UI are never loaded.
            if ( MGeckoSettings.Instance.CheckPermission() == StaticHelper.PermissionE.Denied )
            {
                MessageBox.Show("You have not the permission to start EldeTra. Please log in as a user with administrator privileges and start EldeTra again or copy the whole EldeTra application folder into a folder without permission limitations (for example c:\\users\\<your-user-name>\\desktop\\EldeTra)", "Application access error", MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                Environment.Exit(-1);
            }

            // Settings must be deserialized first, because the language path here and later values
            // such as OpenInFullSizeMode and LogPath are read from MSettingsData.
            MGeckoSettings.Instance.Deserialize();

            var languageFilePath = MGeckoSettings.Instance.MSettingsData.Common.LanguagePath;
            // The language is loaded before InitializeComponent runs.
            SetLanguage(languageFilePath);

            InitializeComponent();

            // DebugLanguage is reset to false and only set again by the loop below. IsDebugMode is
            // only ever set to true here, never reset.
            Controller.Instance.DebugLanguage = false;

            // Each argument is compared exactly and case-sensitively, so "-Debug" is ignored. Both
            // flags may appear, in any order and any number of times.
            for (int i = 0; i != Environment.GetCommandLineArgs().Length; i++)
            {
                if ( Environment.GetCommandLineArgs()[i] == "-debug" )
                {
                    Controller.Instance.IsDebugMode = true;
                }
                if ( Environment.GetCommandLineArgs()[i] == "-language" )
                {
                    Controller.Instance.DebugLanguage = true;
                }
            }

            // Controller receives this window before DataContext is taken from
            // Controller.Instance.Dataview, so Dataview is read only after Initialize has run.
            Controller.Instance.Initialize( this );
            this.DataContext = Controller.Instance.Dataview;

            // Saved bounds are applied only when width and height are positive and the whole
            // rectangle fits inside one screen's working area. Example: with a working area at X
            // 0, width 1920, a saved X of 100 and width of 1800 passes, because 1900 <= 1920. The
            // bottom edge uses a strict ">", so a window 1040 high at Y 0 on a 1040-high area is
            // rejected.
            if (Properties.Settings.Default.MainView_Size.Width > 0)
            {
                if (Properties.Settings.Default.MainView_Size.Height > 0)
                {
                    bool valid = false;
                    foreach ( var screenTest in System.Windows.Forms.Screen.AllScreens )
                    {
                        if ( screenTest.WorkingArea.Location.X <= Properties.Settings.Default.MainView_Location.X )
                        {
                            if ( screenTest.WorkingArea.X + screenTest.WorkingArea.Width >= Properties.Settings.Default.MainView_Location.X + Properties.Settings.Default.MainView_Size.Width )
                            {
                                if ( screenTest.WorkingArea.Location.Y <= Properties.Settings.Default.MainView_Location.Y )
                                {
                                    if ( screenTest.WorkingArea.Location.Y + screenTest.WorkingArea.Height > Properties.Settings.Default.MainView_Location.Y + Properties.Settings.Default.MainView_Size.Height )
                                    {
                                        valid = true;
                                    }
                                }
                            }
                        }
                    }
                    // If no screen contains the saved rectangle, the startup location and size
                    // defined by the window itself are kept.
                    if (valid)
                    {
                        this.WindowStartupLocation = WindowStartupLocation.Manual;
                        this.Left = Properties.Settings.Default.MainView_Location.X;
                        this.Top = Properties.Settings.Default.MainView_Location.Y;
                        this.Width = Properties.Settings.Default.MainView_Size.Width;
                        this.Height = Properties.Settings.Default.MainView_Size.Height;
                    }
                }
            }

            // -------------------------------------------------
            // Final view instantiation and management
            // -------------------------------------------------
            var vMain = new ViewManager.ViewData() {Name = "MainView", Description = "This is the main view of EldeTra. Only one instance existent", GuiElement = this};
            // The window is registered with ViewManager under the name "MainView".
            ViewManager.Instance.AddView( vMain );

            // The window state is set after the bounds, so Maximized takes effect on top of any
            // restored size.
            this.WindowState = MGeckoSettings.Instance.MSettingsData.Common.OpenInFullSizeMode ? WindowState.Maximized : WindowState.Normal;

            // The API is started only when the feature set enables it, using the URL from the same
            // feature settings.
            if ( Controller.Instance.FeatureSet.CommonSettings.Feature.API.EnableAPI )
            {
                EldeTra.API.API.Activate( Controller.Instance.FeatureSet.CommonSettings.Feature.API.URL );
            }

        }

        /// <summary>
        /// If the file exists, it is loaded, and the language configuration is saved only when that
        /// load returns true. A failed load from an existing file does nothing further. A missing
        /// file falls back to the parameterless Load.
        /// </summary>
        private void SetLanguage(string languageFilePath)
        {
            if ( File.Exists( languageFilePath ) )
            {
                if ( ConfigLanguage.Load( languageFilePath ) )
                {
                    ConfigLanguage.SaveConfig();
                }
            }
            else
            {
                ConfigLanguage.Load();
            }

        }

        /// <summary>
        /// Asks for confirmation; "No" cancels the close. On "Yes" the controller shuts the app
        /// down first, and then the current bounds are truncated to int and saved.
        /// </summary>
        private void Window_Closing_1( object sender, System.ComponentModel.CancelEventArgs e )
        {
            var caption = LanguageMan.Instance.GetText( "Warning" );
            var result = MessageBox.Show(
                LanguageMan.Instance.GetText( "Do you really want to close Gecko?" ),
                caption,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question );

            if ( result == MessageBoxResult.No )
            {
                // cancel closing
                e.Cancel = true;
            }
            else
            {
                Controller.Instance.CloseApp();

            // Settings backup
                Properties.Settings.Default.MainView_Location = new Point( ( int )this.Left, ( int )this.Top );
                Properties.Settings.Default.MainView_Size = new Size( ( int )this.Width, ( int )this.Height );
                Properties.Settings.Default.Save();
            }
        }



        /// <summary>
        /// The clicked element's DataContext must be a ConcreteCommunication; its Serial is written
        /// to the console before the controller connects it. OriginalSource is cast to Button only
        /// for the console message.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Connecting " + ((Button)e.OriginalSource).Name);
            var concreteCommunication = (sender as FrameworkElement).DataContext as ConcreteCommunication;
            Console.WriteLine("Connecting " + concreteCommunication.Serial);
            Controller.Instance.ConnectNewInstrument(concreteCommunication);
        }





        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ShowConnectInstrumentsPanel();
        }

        private void ShowConnectInstrumentsPanel()
        {
        }

        private void MouseUpGraphChannelConfig(object sender, MouseButtonEventArgs e)
        {
            Controller.Instance.ShowGraphChannelConfig();
        }
        private void MouseUpAddToReport(object sender, MouseButtonEventArgs e)
        {
            AddToReport();
        }
        /// <summary>
        /// Null comment and null range bounds are forwarded unchanged to DataLogger.AddToReport.
        /// Any exception is shown via LocationAndDetails instead of reaching the calling event
        /// handler.
        /// </summary>
        private void AddToReport( string comment = null, DateTime? min = null, DateTime? max = null )
        {
            try
            {
                Controller.Instance.DataLogger.AddToReport(comment, min, max);
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.LocationAndDetails(), "Exception", MessageBoxButton.OK, MessageBoxImage.Hand );
            }
        }

        /// <summary>
        /// Comments are cleared only after AddToReport returns. If it throws, the clear is skipped
        /// and the comments stay in the report.
        /// </summary>
        private void CommitReport( UserControls.Report.MReport report )
        {
            try
            {
                Controller.Instance.DataLogger.AddToReport();
                Controller.Instance.DataLogger.Report.Comments.Clear();
            }
            catch ( Exception ex )
            {
                MessageBox.Show( ex.LocationAndDetails(), "Exception", MessageBoxButton.OK, MessageBoxImage.Hand );
            }
        }

        private void MouseUpAddToReportComment(object sender, MouseButtonEventArgs e)
        {
            // The dialog opens with a placeholder text; only a confirmed dialog leads to a report
            // entry, using the entered text as the comment.
            var dialog = new VMTextSetter("Add to report with comment", "[Please enter a comment]", true);

            if ( VMTextSetter.ExecuteTextSetter( dialog ) )
            {
                AddToReport( dialog.Value.Content );
            }
        }

        private void MouseUpAddToReportCurrentXRangeComment(object sender, MouseButtonEventArgs e)
        {
            var dialog = new VMTextSetter("Add current x range to report with comment", "[Please enter a comment]", true, new SolidColorBrush(Colors.LightSalmon));
            if ( VMTextSetter.ExecuteTextSetter( dialog ) )
            {
                // The x range is read after the dialog closes, so the entry covers the range shown
                // at the moment of confirmation.
                Controller.Instance.GetXRange( out var from, out var to );
                AddToReport( dialog.Value.Content, from, to );
            }
        }

        /// <summary>
        /// Event handlers must return void, hence async void. Awaiting keeps the UI thread free
        /// while the Pelnedex connection is toggled.
        /// </summary>
        private async void MouseUpPelnedexAccess(object sender, MouseButtonEventArgs e)
        {
           await Controller.Instance.ConnectDisconnectToPelnedex();
        }

        private void MouseUpScript(object sender, MouseButtonEventArgs e)
        {

            // Relative path built with the platform separator, e.g.
            // ".\Settings\Script\script_help.xml" on Windows. It resolves against the process's
            // current working directory.
            var filename = $".{Path.DirectorySeparatorChar}Settings{Path.DirectorySeparatorChar}Script{Path.DirectorySeparatorChar}script_help.xml";
            // Both configuration files are written each time the scripting window is opened: the
            // help file with (true, true) and the development file with (true, false).
            DRASATIX.WPF.Tools.File.FileSerializerBase.Serialize<global::EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration>( new global::EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration(true, true), filename );
            string filename2 = $".{Path.DirectorySeparatorChar}Settings{Path.DirectorySeparatorChar}Script{Path.DirectorySeparatorChar}script_development.xml";
            DRASATIX.WPF.Tools.File.FileSerializerBase.Serialize<global::EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration>( new global::EldeTra.MVVM.Instruments._Shared.Scripting.Configuration.Configuration( true, false ), filename2 );


            // Show is non-modal, so several scripting windows can be open at once.
            var scripting = new VScripting(new VMScripting() );
            scripting.Show();
        }

        private void MouseRunAPITester(object sender, MouseButtonEventArgs e)
        {
            APITester.DoTest();
        }

        private void MouseUpShowConnections(object sender, MouseButtonEventArgs e)
        {
            VConnections vConnections = new VConnections();
            // Places the modal connections window with its top-left corner at the screen position
            // of the clicked image's top-left corner. The sender must be an Image.
            var p = (sender as Image).PointToScreen(new System.Windows.Point(0, 0 ));
            vConnections.Left = p.X;
            vConnections.Top = p.Y;
            vConnections.ShowDialog();
        }

        private void ButtonClickShowConnections(object sender, RoutedEventArgs e)
        {
            // Unlike MouseUpShowConnections, this uses the shared connections view model from
            // Dataview instead of creating a new VConnections window.
            Controller.Instance.Dataview.VmConnectionsObj.ShowDialog();
        }
        private void ButtonClickSaveConnections(object sender, RoutedEventArgs e)
        {
            Controller.Instance.SaveConnections();
        }

        private void ButtonClickLoadConnections(object sender, RoutedEventArgs e)
        {
            Controller.Instance.LoadConnections();
        }

        private void MouseUpGraphOptions(object sender, MouseButtonEventArgs e)
        {
            Controller.Instance.ShowGraphOptions();
        }

        private void Image_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            Controller.Instance.OpenExplorerLogfile();
        }

        private void Image_MouseUp_NewLogFolder(object sender, MouseButtonEventArgs e)
        {
            Controller.Instance.CreateNewLogFolder();
        }

        private void Image_MouseUp_Info(object sender, MouseButtonEventArgs e)
        {
            EldeTra.MVVM.About.VAbout view = new EldeTra.MVVM.About.VAbout(this);
            view.Show();
        }




        /// <summary>
        /// Saved on every LocationChanged event, so dragging the window writes the settings
        /// repeatedly. Coordinates are truncated to int.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            Properties.Settings.Default.MainView_Location = new Point( ( int )Left, ( int )Top );
            Properties.Settings.Default.Save();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the event's NewSize rather than Width and Height, truncated to int, and saves
            // on every resize.
            Properties.Settings.Default.MainView_Size = new Size(( int ) e.NewSize.Width, ( int )e.NewSize.Height );
            Properties.Settings.Default.Save();
        }

        private void MouseUpSettings(object sender, MouseButtonEventArgs e)
        {
            Controller.Instance.ShowSettings();
        }

        private void ButtonActivateVirtual_Click(object sender, RoutedEventArgs e)
        {
            Controller.Instance.ActivateVirtualInstrument();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Builds a ConcreteCommunication for the MBWG2 serial key on port "com3" and connects
            // it directly. This bypasses the DataContext lookup used by Button_Click_1.
            var ic = instruments.InstrumentCommunications.GetSerialIC(instruments.InstrumentCommunications.KeyE.MBWG2, true);
            var d = new ConcreteCommunication(ic, "com3", ic.IdnConfirm, "xx-xxxx", "");
            Console.WriteLine("Connecting " + d.Serial);
            Controller.Instance.ConnectNewInstrument(d);
        }

        /// <summary>
        /// Runs when the content is first rendered, after the constructor has finished. Unless it
        /// is suppressed in settings, a folder dialog asks for the log base path.
        /// </summary>
        private void re_ContentRendered( object sender, EventArgs e )
        {
            if ( !EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.SuppressLogPathDialogAtStartup )
            {
                var dialog = new System.Windows.Forms.FolderBrowserDialog();
                dialog.Description = "Please select a base path for the log data. The log data is stored into a subfolder with the format 'EldeTra_yyyymmdd-hhmmss'" + System.Environment.NewLine + "(To suppress this message change the property \"Suppress log path dialog at startup\" in the gecko properties)";
                dialog.SelectedPath = EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.LogPath;
                // Only on OK is the path stored, the settings serialized, and the data logger and
                // report intervals set up again. Cancel leaves the previous path and the logger's
                // setup unchanged.
                if ( dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.LogPath = dialog.SelectedPath;
                    EldeTra.MVVM.Settings.MGeckoSettings.Instance.Serialize();
                    EldeTra.Core.Controller.Instance.DataLogger.Setup(EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.WriteToLogInS, EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.LogPathExtended );
                    EldeTra.Core.Controller.Instance.DataLogger.SetupReport(EldeTra.MVVM.Settings.MGeckoSettings.Instance.MSettingsData.Common.WriteToReportInS );
                }
            }
        }

        private void UIElement_OnMouseLeave( object sender, MouseEventArgs e )
        {
            // Leaving the element hides the shared connections dialog after the configured delay
            // in milliseconds; entering it shows the dialog again.
            Controller.Instance.Dataview.VmConnectionsObj.HideDialog( Controller.Instance.FeatureSet.CommonSettings.Feature.CloseDelayOfConnectionsDialogInMs );
        }

        private void UIElement_OnMouseEnter( object sender, MouseEventArgs e )
        {
            Controller.Instance.Dataview.VmConnectionsObj.ShowDialog();
        }

        private void button_Click_2( object sender, RoutedEventArgs e )
        {
            // The returned task is not awaited, so the handler returns at once while the probe
            // test runs.
            EldeTra.MVVM.MainWindow.FileHandlingT12Probe.DoTestAsync( "", "" );
        }
    }
}
