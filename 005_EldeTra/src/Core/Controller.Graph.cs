using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DRASATIX.WPF.Tools.Physics;
using EldeTra.Data;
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
        /// With reload (a unit change) the series are filled again from the instruments' history,
        /// in the current user unit; otherwise a series not loaded yet takes the history and a
        /// loaded one the data sets stored after its last point. Then the axes follow the graph
        /// options.
        /// </summary>
        partial void LoadChartHistory(bool reload)
        {
            if (Sgm != null)
            {
                // Readers' threads come here with each data set.
                lock (Sgm)
                {
                    Sgm.LoadHistory(reload);
                    if (!reload)
                    {
                        foreach (MGraphSci.SciChannel channel in Sgm.YAxisChannelCollection.Concat(Sgm.Y2AxisChannelCollection))
                        {
                            AppendNewDataSets(channel);
                        }
                    }
                }
                RescaleChart();
            }
        }

        /// <summary>
        /// Appends the data sets of the channel's instrument that are newer than the series' last
        /// point, converted as SciChannel.LoadHistory does.
        /// </summary>
        private static void AppendNewDataSets(MGraphSci.SciChannel channel)
        {
            RingBufferValueDictionary history = channel.GraphChannel.BasicInstrumentData.History;
            string key = channel.GraphChannel.BasicInstrumentChannel.Key;
            IList<DateTime> times = channel.Series.XValues;
            DateTime last = times.Count > 0 ? times[times.Count - 1] : DateTime.MinValue;
            int first = history.Count;
            while (first > 0 && history[first - 1].TimeStamp > last)
            {
                first--;
            }

            Physics.UnitE from = channel.GraphChannel.BasicInstrumentChannel.UnitMachine;
            Physics.UnitE to = Physics.UnitMan.Instance.GetAssignedUserUnit(Physics.UnitMan.Instance.GetCategory(from), from);
            for (int i = first; i < history.Count; i++)
            {
                ValueDictionary item = history[i];
                if (item.ContainsKey(key))
                {
                    channel.Series.Append(item.TimeStamp, to != Physics.UnitE.DimensionlessWithNoFactor ? Physics.UnitMan.Instance.FromSI(item[key], to) : -991);
                }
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
