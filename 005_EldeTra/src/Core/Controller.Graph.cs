using System.Windows.Controls;
using EldeTra.DataView;
using EldeTra.MVVM.Graph;

namespace EldeTra.Core
{
    /// <summary>
    /// The chart of the main window: which channels it shows (GraphChannelConfig, edited through
    /// ChannelConfigViewModel), their series (Sgm), the legend (Ucvm) and the chart control in the
    /// middle panel. The channels and their series exist from the controller's start on, also
    /// without a main window; the legend and the chart control only with it.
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

        /// <summary>
        /// The chart's channels and series; run once the controller is set (Instance), since the
        /// channel view model reads it.
        /// </summary>
        partial void InitializeChartModel()
        {
            GraphChannelConfig = new MGraphChannelConfig();
            ChannelConfigViewModel = new VMGraphChannelConfig();
            Sgm = new MGraphSci(GraphChannelConfig);
        }

        /// <summary>
        /// Builds the chart into the panel.
        /// </summary>
        partial void InitializeChart(DockPanel panel)
        {
            Ucvm = new uc_chartViewModel() { SciGraphModel = Sgm };
            uc_chart chart = new uc_chart(Ucvm);
            _chart = chart;
            panel.Children.Add(chart);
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

        partial void ClearChartHistory()
        {
            if (Sgm != null)
            {
                Sgm.ClearHistory();
            }
        }

        /// <summary>
        /// The series are filled again from the instruments' history (which holds as many
        /// readings as a series), so they show the new reading in the current user unit; then the
        /// axes follow the graph options.
        /// </summary>
        partial void LoadChartHistory(bool reload)
        {
            if (Sgm != null)
            {
                Sgm.LoadHistory(true);
                RescaleChart();
            }
        }

        partial void UpdateChartChannels()
        {
            if (Sgm != null)
            {
                Sgm.UpdateChannels();
                InitializeChartSeries();
            }
        }

        partial void RescaleChart()
        {
            if (_chart != null)
            {
                RescaleChartControl();
            }
        }

        private void RescaleChartControl()
        {
            ((uc_chart)_chart).Rescale(Sgm);
        }

        private void InitializeChartSeries()
        {
            if (_chart != null)
            {
                InitializeChartControl();
            }
        }

        private void InitializeChartControl()
        {
            uc_chart chart = (uc_chart)_chart;
            chart.Dispatcher.Invoke(() => chart.Initialize(Sgm));
        }
    }
}
