using System;
using DRASATIX.WPF.Tools.Controls.UcWrapper;
using EldeTra.DataView;
using EldeTra.MVVM.Graph;

namespace EldeTra.Core
{
    /// <summary>
    /// The chart of the main window: which channels it shows (GraphChannelConfig, edited through
    /// ChannelConfigViewModel), their series (Sgm), the legend (Ucvm) and the chart control in the
    /// middle panel. Without a main window there is no chart, and the Graph* calls of the
    /// instruments do nothing.
    /// </summary>
    internal partial class Controller
    {
        /// <summary>
        /// The uc_chart in the middle panel of the main window; null without a window.
        /// </summary>
        private object _chart;

        public MGraphChannelConfig GraphChannelConfig { get; private set; }
        public VMGraphChannelConfig ChannelConfigViewModel { get; private set; }
        public MGraphSci Sgm { get; private set; }
        public uc_chartViewModel Ucvm { get; private set; }

        private void InitializeChart(MainWindow mainWindow)
        {
            GraphChannelConfig = new MGraphChannelConfig();
            ChannelConfigViewModel = new VMGraphChannelConfig();
            Sgm = new MGraphSci(GraphChannelConfig);
            Ucvm = new uc_chartViewModel() { SciGraphModel = Sgm };
            uc_chart chart = new uc_chart(Ucvm);
            _chart = chart;
            mainWindow.DockPanelMiddle.Children.Add(chart);
            chart.Initialize(Sgm);
        }

        public void GraphRun()
        {
            if (Sgm != null)
            {
                Sgm.IsPaused = false;
            }
        }

        public void GraphPause()
        {
            if (Sgm != null)
            {
                Sgm.IsPaused = true;
            }
        }

        /// <summary>
        /// Clears the chart and the history of the instruments shown in it.
        /// </summary>
        public void GraphClearHistory()
        {
            if (Sgm != null)
            {
                Sgm.ClearHistory();
            }
        }

        /// <summary>
        /// Called by an instrument view with each new reading, and with reload after a unit
        /// change: the series are filled again from the instruments' history (which holds as many
        /// readings as a series), so they show the new reading in the current user unit; then the
        /// axes follow the graph options.
        /// </summary>
        public void GraphLoadHistory(bool reload)
        {
            if (Sgm != null)
            {
                Sgm.LoadHistory(true);
                GraphRescale();
            }
        }

        /// <summary>
        /// Called when the channels of an instrument changed: the chart takes over the configured
        /// channels again.
        /// </summary>
        public void GraphUpdateKeys()
        {
            if (Sgm != null)
            {
                Sgm.UpdateChannels();
                InitializeChartSeries();
            }
        }

        /// <summary>
        /// Applies the graph options to the axes.
        /// </summary>
        public void GraphRescale()
        {
            if (_chart != null)
            {
                RescaleChart();
            }
        }

        /// <summary>
        /// After a change of the user units: the instrument views and the chart show the values in
        /// the new units.
        /// </summary>
        public void UpdateUserUnits()
        {
            foreach (var reader in BasicReaders.Values)
            {
                reader.DV.UpdateUserUnits();
            }
            GraphUpdateKeys();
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

        private void RescaleChart()
        {
            uc_chart chart = (uc_chart)_chart;
            chart.Rescale(Sgm);
        }

        private void InitializeChartSeries()
        {
            if (_chart != null)
            {
                uc_chart chart = (uc_chart)_chart;
                chart.Dispatcher.Invoke(() => chart.Initialize(Sgm));
            }
        }
    }
}
