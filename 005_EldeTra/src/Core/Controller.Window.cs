using System;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Controls.UcWrapper;
using EldeTra.DataView;
using EldeTra.MVVM.Basic;
using EldeTra.MVVM.Graph;
using EldeTra.MVVM.Settings;

namespace EldeTra.Core
{
    /// <summary>
    /// The controller's window side: the MainWindow it is initialized with, the main view model
    /// (Dataview), the instrument views in the right panel and the windows it opens.
    /// </summary>
    internal partial class Controller
    {
        /// <summary>
        /// The MainWindow given to Initialize; null without a window.
        /// </summary>
        private object _mainWindow;

        /// <summary>
        /// View model of the main window; null until Initialize.
        /// </summary>
        public View Dataview { get; private set; }

        /// <summary>
        /// Called by the MainWindow after InitializeComponent: builds the main view model and the
        /// chart, starts data logging into the log folder of this start and lets the connections
        /// start (known communications, scan).
        /// </summary>
        public void Initialize(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            Dataview = new View(Scanner);
            InitializeChart(mainWindow.DockPanelMiddle);
            DataLoggerSetup();
            InitializeConnections();
        }

        partial void AddToDockPanelRight(MBasicInstrumentReader reader)
        {
            if (_mainWindow != null)
            {
                MainWindow mainWindow = (MainWindow)_mainWindow;
                mainWindow.Dispatcher.Invoke(() =>
                {
                    DockPanel.SetDock(reader.UC, Dock.Top);
                    mainWindow.DockPanelRight.Children.Add(reader.UC);
                });
            }
        }

        partial void RemoveFromDockPanelRight(MBasicInstrumentReader reader)
        {
            if (_mainWindow != null)
            {
                MainWindow mainWindow = (MainWindow)_mainWindow;
                mainWindow.Dispatcher.Invoke(() => mainWindow.DockPanelRight.Children.Remove(reader.UC));
            }
        }

        /// <summary>
        /// Opens the settings of the program; the view reports its buttons to SettingsChanged.
        /// </summary>
        public void ShowSettings()
        {
            VMSettings viewModel = new VMSettings(Host);
            SettingsMainView view = new SettingsMainView();
            view.Initialize(viewModel, Host);
            view.ShowDialog();
        }

        /// <summary>
        /// The time range the chart shows now.
        /// </summary>
        public void GetXRange(out DateTime from, out DateTime to)
        {
            ((uc_chart)_chart).GetXRange(out from, out to);
        }

        /// <summary>
        /// Lets the user choose the channels of the chart; the chart shows them when the window
        /// closes.
        /// </summary>
        public void ShowGraphChannelConfig()
        {
            WndUcWrapper window = new WndUcWrapper(new ChannelConfigView(), "Graph channels");
            window.ShowDialog();
            GraphUpdateKeys();
        }

        public void ShowGraphOptions()
        {
            OptionsMainView view = new OptionsMainView();
            view.Initialize();
            view.Show();
        }
    }
}
