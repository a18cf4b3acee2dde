/*
 * Plots instrument channels against time on a SciChart surface and lets the user run or pause live
 * updating. Initialize rebuilds all line series from a graph model's two channel collections. It
 * binds each series to its channel's data and to one of the two Y axes, and fills the legend
 * labels held by the view model. Rescale reads the global graph options and hands each axis setup
 * to the UI thread through the Dispatcher, choosing an automatic, fixed or value-following range.
 * A separate keyed path (AddSeries, AddDataPoint) keeps its own FIFO-limited data series and a
 * label dictionary, which ColorizeSeries matches by position against the surface's series.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NLog;
using Abt.Controls.SciChart;
using Abt.Controls.SciChart.Visuals;
using Abt.Controls.SciChart.Model.DataSeries;
using Abt.Controls.SciChart.Visuals.Axes;
using Abt.Controls.SciChart.Visuals.RenderableSeries;

using EldeTra.Core;
using EldeTra.MVVM.Graph;
using EldeTra.MVVM.Settings;

namespace EldeTra.DataView
{
    public partial class uc_chart : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(); 

        //----- public parameters -----
        public delegate void myDelegate();
        /// <summary>
        /// Assigned only in the public constructor, so it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        public SciChartSurface Surface;
        /// <summary>
        /// Rescale checks the model's IsPaused flag, not this property.
        /// </summary>
        public bool IsPaused { get; set; }

        //----- private parameters -----
        private uc_chartViewModel viewModel;
        /// <summary>
        /// Capacity given to each keyed XyDataSeries; once 5000 points are held, each append drops
        /// the oldest point.
        /// </summary>
        private int FifoSize = 5000;
        /// <summary>
        /// Maps a series key to its display label; AddSeries fills it and ColorizeSeries enumerates
        /// it to pick each series' colour index.
        /// </summary>
        private Dictionary<String, String> labels = new Dictionary<string, string>();
        /// <summary>
        /// One data series per key for the AddSeries path; AddSeries checks ContainsKey here to
        /// reject duplicate keys.
        /// </summary>
        private Dictionary<String, IXyDataSeries<double, double>> xyDataSeries = new Dictionary<string, IXyDataSeries<double, double>>();

        //----- paramter-less constructor -------
        private uc_chart()
        {
            // Builds only the XAML tree and leaves viewModel and Surface null.
            InitializeComponent();
        }


        //----- constructor -------
        public uc_chart(uc_chartViewModel viewModel)
        {
            // InitializeComponent must run first so that the named elements items1 and
            // sciChartSurface exist before they are wired up.
            InitializeComponent();

            this.viewModel = viewModel;
            // The legend list shows the view model's label collection, so when Initialize clears
            // and refills that collection the legend updates with it.
            items1.ItemsSource = viewModel.Legend.Labels;
            Surface = sciChartSurface;
            // Setting DataContext makes the view model the source for any bindings declared on the
            // chart surface.
            sciChartSurface.DataContext = viewModel;
        }

        //-----------------------------
        // button events
        //-----------------------------

        #region --- button events ---

        // "Run" button
        // =============
        private void ButtonRun_Click(object sender, RoutedEventArgs e)
        {
            // ##############################################
            Controller.Instance.GraphRun();
            // ##############################################

            this.sciChartSurface.XAxis.AutoRange = AutoRange.Always;
            // AutoRange.Always lets the X axis and both Y axes follow incoming data again after a
            // pause has frozen them; indexing YAxes[1] needs the surface to define two Y axes.
            this.sciChartSurface.YAxes[0].AutoRange = AutoRange.Always;
            this.sciChartSurface.YAxes[1].AutoRange = AutoRange.Always;

            // Only one of the two buttons is visible at a time, and Hidden keeps its layout slot
            // so the other button does not move.
            ButtonRun.Visibility = Visibility.Hidden;
            ButtonPause.Visibility = Visibility.Visible;
        }

        // "Pause" button
        // ===============
        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
            // ##############################################
            Controller.Instance.GraphPause();
            // ##############################################

            this.sciChartSurface.XAxis.AutoRange = AutoRange.Never;
            // AutoRange.Never freezes the current visible ranges so the user can inspect a still
            // view.
            this.sciChartSurface.YAxes[0].AutoRange = AutoRange.Never;
            this.sciChartSurface.YAxes[1].AutoRange = AutoRange.Never;

            // Swaps the buttons back so the user can resume.
            ButtonRun.Visibility = Visibility.Visible;
            ButtonPause.Visibility = Visibility.Hidden;
        }
        #endregion button events

        //-----------------------------
        // context menu item events
        //-----------------------------

        #region --- context menu item events ---
        private void ButtonClearData_Click(object sender, RoutedEventArgs e)
        {
            // The default result is No, so pressing Enter does not clear anything.
            MessageBoxResult result = MessageBox.Show("Do you really want to clear the graph data?\r\n(Averages will be reset too)",
                "Clear graph data",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            // Only Yes acts; any other result leaves the data untouched.
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // The controller clears the stored history before the surface is touched.
                    Controller.Instance.GraphClearHistory();

                    // Appends another line series bound to the view model's ChartData; the series
                    // already on the surface stay in the collection.
                    FastLineRenderableSeries lineSeries = new FastLineRenderableSeries();
                    lineSeries.DataSeries = viewModel.ChartData;
                    sciChartSurface.RenderableSeries.Add(lineSeries);

                    break;

            }
        }
        #endregion context menu item events

        //----------------
        // get X-Axis range method
        //----------------
        public void GetXRange(out DateTime min, out DateTime max)
        {
            // Casting VisibleRange.Min and Max to DateTime requires a date-time X axis; any other
            // axis type makes the unboxing throw InvalidCastException.
            min = (DateTime)this.sciChartSurface.XAxis.VisibleRange.Min;
            max = (DateTime)this.sciChartSurface.XAxis.VisibleRange.Max;
        }

        #region --- graph rescale methods ---
        //----------------
        // rescale method
        //----------------
        public void Rescale(MGraphSci sciGraphModel)
        {
            // prohibit update in pause mode
            if (sciGraphModel.IsPaused) { return; }

            // Settings are read from the global singleton on every call, so changed options take
            // effect at the next Rescale.
            var graphOptions = MGeckoSettings.Instance.MSettingsData.GraphOptions;

            // x-axis of graph
            switch (graphOptions.XAxis.ScaleMode)
            {
                // Dispatcher.Invoke blocks the caller until the UI thread has run the setup,
                // because WPF chart objects may only be changed on the thread that owns them.
                case MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale:
                    Dispatcher.Invoke(() => {
                        SetupXAxisToFixScale();
                    });
                    break;
                // The X axis has no FixedRange handling, so that mode and any unknown mode fall
                // through to auto scaling.
                case MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale:
                case MSettingsData.GraphOptionsParameters.ScaleModeE.FixedRange:
                default:
                    Dispatcher.Invoke(() => {
                        SetupXAxisToAutoScale();
                    });
                    break;
            }

            // y-axis 1 of graph
            switch (graphOptions.YAxes[MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis].ScaleMode)
            {
                // For Y1 all three modes apply; the enum value picks both the options entry and,
                // cast to int, the axis in YAxes.
                case MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale:
                    Dispatcher.Invoke(() =>
                    {
                        SetupYAxisToFixScale(MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis);
                    });
                    break;
                // FixedRange centres the axis on the latest value of the series bound to this
                // axis.
                case MSettingsData.GraphOptionsParameters.ScaleModeE.FixedRange:
                    Dispatcher.Invoke(() =>
                    {
                        SetupYAxisToFixedRange(MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis);
                    });
                    break;
                case MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale:
                default:
                    Dispatcher.Invoke(() => {
                        SetupYAxisToAutoScale(MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis);
                    });
                    break;
            }

            // y-axis 2 of graph
            try
            {
                // Only the Y2 switch sits in a try block; Dispatcher.Invoke passes on exceptions
                // thrown inside the delegate, so a failure while reading or applying the Y2
                // options ends up in this catch.
                switch (graphOptions.YAxes[MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis].ScaleMode)
                {
                    case MSettingsData.GraphOptionsParameters.ScaleModeE.FixScale:
                        Dispatcher.Invoke(() =>
                        {
                            SetupYAxisToFixScale(MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis);
                        });
                        break;
                    case MSettingsData.GraphOptionsParameters.ScaleModeE.FixedRange:
                        Dispatcher.Invoke(() =>
                        {
                            SetupYAxisToFixedRange(MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis);
                        });
                        break;
                    case MSettingsData.GraphOptionsParameters.ScaleModeE.AutoScale:
                    default:
                        Dispatcher.Invoke(() =>
                        {
                            SetupYAxisToAutoScale(MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis);
                        });
                        break;
                }
            }
            catch(Exception ex)
            {
                // Frame 0 of the exception's trace is where it was thrown; its file name and line
                // come from debug symbols and are null and 0 when none are available.
                StackTrace stackTrace = new StackTrace(ex, true);
                StackFrame frame = stackTrace.GetFrame(0);

                int lineNumber = frame.GetFileLineNumber();
                string fileName = frame.GetFileName();

                // Shows a warning and returns normally, so the caller never sees the exception.
                MessageBox.Show($"Please send the following information to the Gecko developer{Environment.NewLine}" +
                    $"File: {fileName}{Environment.NewLine}" +
                    $"Line: {lineNumber}" +
                    ex.Message,
                    "Exception occurred",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Writes AutoRange only when it differs, so repeated Rescale calls leave an axis that is
        /// already automatic untouched.
        /// </summary>
        private void SetupXAxisToAutoScale()
        {
            if (this.sciChartSurface.XAxis.AutoRange != AutoRange.Always)
            {
                this.sciChartSurface.XAxis.AutoRange = AutoRange.Always;
            }
        }
        /// <summary>
        /// Keeps a fixed time window of TimeWindowInMin minutes plus TimeWindowInSec seconds. Empty
        /// space of GapInPercent of that window is left right of the newest data, and the window
        /// moves only when that space shrinks below the gap minus the hysteresis.
        /// </summary>
        private void SetupXAxisToFixScale()
        {
            // With no series there is no data range to align the window to, so the axis is left as
            // it is.
            if (sciChartSurface.RenderableSeries.Count < 1) { return; }
            // Any exception in this block, such as a non-DateTime range, is caught and ignored,
            // and whatever was already set stays in place.
            try
            {
                //set the the axis to manual
                if (this.sciChartSurface.XAxis.AutoRange != AutoRange.Never)
                {
                    this.sciChartSurface.XAxis.AutoRange = AutoRange.Never;
                }

                //Calculate the range which should be shown in the graph
                DateTime span = new DateTime();
                // new DateTime() is tick 0, so after adding minutes and seconds span.Ticks is the
                // window length; for example 2 min 30 s gives 150 s, which is 1,500,000,000 ticks.
                span = span.AddMinutes(MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInMin);
                span = span.AddSeconds(MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInSec);

                // Gap and hysteresis are percentages of the window: with 150 s, a 10 % gap is 15 s
                // and a 4 % hysteresis is 6 s. Capping the hysteresis at the gap keeps gap minus
                // hysteresis from going negative.
                long gap = span.Ticks * MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.GapInPercent / 100;
                long hysteresis = span.Ticks * MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.Hysteresis / 100;
                if (hysteresis > gap) { hysteresis = gap; }

                //Calculate the current offset to the actual system time
                long difference = ((DateTime)sciChartSurface.XAxis.VisibleRange.Max).Ticks - ((DateTime)sciChartSurface.XAxis.GetMaximumRange().Max).Ticks;

                //check for minimum
                if ((DateTime)sciChartSurface.XAxis.VisibleRange.Min < (DateTime)sciChartSurface.XAxis.GetMaximumRange().Min)
                {
                    //Set the minimum
                    sciChartSurface.XAxis.VisibleRange.Min = (DateTime)sciChartSurface.XAxis.GetMaximumRange().Min; ;

                    //Calculate the new max
                    span = (DateTime)sciChartSurface.XAxis.GetMaximumRange().Min;
                    // When the window would start before the earliest data, it is pinned there:
                    // Min becomes the data minimum and Max becomes that minimum plus the window.
                    span = span.AddMinutes(MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInMin);
                    span = span.AddSeconds(MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInSec);

                    //Set the max
                    sciChartSurface.XAxis.VisibleRange.Max = span;
                }
                else if (
                    (difference < (gap - hysteresis)) ||
                    (difference < 0) ||
                    ((((DateTime)sciChartSurface.XAxis.VisibleRange.Max).Ticks - ((DateTime)sciChartSurface.XAxis.VisibleRange.Min).Ticks) != span.Ticks))
                {
                    // The difference is the visible maximum minus the data maximum, the empty
                    // space right of the newest point. The window is re-anchored when that space
                    // falls below gap minus hysteresis, turns negative, or the visible width no
                    // longer equals span, which still holds the window length in this branch. With
                    // a 15 s gap and 6 s hysteresis, the window moves once less than 9 s remains,
                    // and then Max is placed at now plus 15 s.
                    span = DateTime.Now.AddTicks(gap);
                    sciChartSurface.XAxis.VisibleRange.Max = span;

                    // Min is Max minus the same window, so the visible width equals span again and
                    // the width test passes on the next call.
                    span = span.AddMinutes(-MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInMin);
                    span = span.AddSeconds(-MGeckoSettings.Instance.MSettingsData.GraphOptions.XAxis.TimeWindowInSec);

                    sciChartSurface.XAxis.VisibleRange.Min = span;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The enum value cast to int is used as the position in YAxes, so the enum order must
        /// match the order of the axes on the surface.
        /// </summary>
        private void SetupYAxisToAutoScale(MSettingsData.GraphOptionsParameters.YAxisE axis)
        {
            if (sciChartSurface.YAxes[(int)axis].AutoRange != AutoRange.Always)
            {
                sciChartSurface.YAxes[(int)axis].AutoRange = AutoRange.Always;
            }
        }
        /// <summary>
        /// A fixed Y scale needs a configured Minimum strictly below Maximum.
        /// </summary>
        private void SetupYAxisToFixScale(MSettingsData.GraphOptionsParameters.YAxisE axis)
        {
            // Otherwise nothing changes: for example Minimum 10 and Maximum 10 leave the axis in
            // whatever mode and range it had.
            if (MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Minimum < MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Maximum)
            {
                if (sciChartSurface.YAxes[(int)axis].AutoRange != AutoRange.Never)
                {
                    sciChartSurface.YAxes[(int)axis].AutoRange = AutoRange.Never;
                }
                
                sciChartSurface.YAxes[(int)axis].VisibleRange.SetMinMax(MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Minimum, MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Maximum);
            }
        }
        /// <summary>
        /// Centres the Y axis on the latest value of its series, rounded to a multiple of Range,
        /// and shows Range on either side of it.
        /// </summary>
        private void SetupYAxisToFixedRange(MSettingsData.GraphOptionsParameters.YAxisE axis)
        {
            //find the correct data series
            var series = this.FindDataSeries(axis);
            // No series bound to this axis means nothing to follow, so the axis keeps its current
            // mode.
            if (series == null) { return; }

            //set the the axis to manual
            if (sciChartSurface.YAxes[(int)axis].AutoRange != AutoRange.Never)
            {
                sciChartSurface.YAxes[(int)axis].AutoRange = AutoRange.Never;
            }

            //Convert the value and set the boundries
            double value;
            try
            {
                // Example: a latest value of 37.2 with Range 10 gives Math.Round(3.72) = 4, so
                // value is 40 and the view becomes 30 to 50. Math.Round rounds halves to even, so
                // 25 gives 2.5, then 2, then 20.
                value = Math.Round((double)series.DataSeries.LatestYValue / MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range) * MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range;
            }
            catch (Exception)
            {
                // If reading or casting the latest value throws, the centre falls back to 0.
                value = 0;
            }

            double offset = ((double)this.sciChartSurface.YAxes[(int)axis].GetMaximumRange().Max + (double)this.sciChartSurface.YAxes[(int)axis].GetMaximumRange().Min) / 2;
            double hysteresis = MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Hysteresis;

            double maxBound = offset + MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range;
            double minBound = offset - MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range;

            double maxValue = value + MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range;
            double minValue = value - MGeckoSettings.Instance.MSettingsData.GraphOptions.YAxes[axis].Range;

            double maxScale = (double)this.sciChartSurface.YAxes[(int)axis].GetMaximumRange().Max;
            double minScale = (double)this.sciChartSurface.YAxes[(int)axis].GetMaximumRange().Min;

            sciChartSurface.YAxes[(int)axis].VisibleRange.SetMinMax(minBound, maxBound);
            // The visible range ends up as value minus Range to value plus Range.
            sciChartSurface.YAxes[(int)axis].VisibleRange.SetMinMax(minValue, maxValue);
        }

        /// <summary>
        /// Returns the first series whose YAxisId matches the id Initialize assigns ("YAxis" for
        /// Y1, "Y2Axis" for Y2), or null when no series matches or the surface has none.
        /// </summary>
        private IRenderableSeries FindDataSeries(MSettingsData.GraphOptionsParameters.YAxisE axis)
        {
            //find the correct data series
            IRenderableSeries series = null;
            if (sciChartSurface.RenderableSeries.Count < 1) { return series; }

            // Any other enum value leaves series null.
            switch (axis)
            {
                case MSettingsData.GraphOptionsParameters.YAxisE.Y1Axis:
                    foreach (IRenderableSeries ser in sciChartSurface.RenderableSeries)
                    {
                        if (ser.YAxisId == "YAxis")
                        {
                            series = ser;
                            break;
                        }
                    }
                    break;
                case MSettingsData.GraphOptionsParameters.YAxisE.Y2Axis:
                    foreach (IRenderableSeries ser in sciChartSurface.RenderableSeries)
                    {
                        if (ser.YAxisId == "Y2Axis")
                        {
                            series = ser;
                            break;
                        }
                    }
                    break;
            }
            return series;
        }
        #endregion graph rescale methods

        #region --- graph creation methods ---
        //----------------
        // Create all series method
        //----------------
        public void Initialize(MGraphSci sciGraphModel)
        {
            // Clearing first means repeated calls rebuild the series instead of adding duplicates.
            sciChartSurface.RenderableSeries.Clear();

            // The view model's ChartData series is added first, at index 0, ahead of every channel
            // series.
            FastLineRenderableSeries throttle = new FastLineRenderableSeries();
            throttle.DataSeries = viewModel.ChartData;
            sciChartSurface.RenderableSeries.Add(throttle);

            // The legend is emptied so it holds only the channels added below.
            viewModel.Legend.Labels.Clear();

            // The axis title is reset and then rebuilt from the units of the channels on this
            // axis.
            this.sciChartSurface.YAxes[0].AxisTitle = String.Empty;
            // Channels are ordered by unique name, so the order of series and legend entries does
            // not depend on the order of the model's collection.
            foreach (MGraphSci.SciChannel graphChannel in new System.Collections.ObjectModel.ObservableCollection<MGraphSci.SciChannel>(sciGraphModel.YAxisChannelCollection.OrderBy(a => a.GraphChannel.Unique.Name)))
            {
                // Each channel loads its history before its data series is bound.
                graphChannel.LoadHistory(true);

                FastLineRenderableSeries lineSeries = new FastLineRenderableSeries();
                string lineSeries_name = graphChannel.GraphChannel.BasicInstrumentChannel.Key;
                // The key becomes the series Name, so characters such as @, brackets, space,
                // slash, %, dash, dot and quotes are replaced by underscores, for example "Ch 1/A"
                // becomes "Ch_1_A".
                lineSeries_name = lineSeries_name.Replace("@","_").Replace("[","_").Replace("]","_")
                                                 .Replace(" ", "_").Replace("/", "_").Replace("%", "_").Replace("-", "_").Replace(".", "_").Replace("\"", "_").Replace("'","_");
                // A name that starts with a digit gets "No" in front, so "1_Temp" becomes
                // "No1_Temp"; the length check keeps Substring from failing on an empty key.
                if (lineSeries_name.Length > 0 && Int32.TryParse(lineSeries_name.Substring(0, 1), out int i))
                {                
                    lineSeries_name = "No" + lineSeries_name;
                }
                
                lineSeries.Name = lineSeries_name;
                lineSeries.StrokeThickness = 3;
                lineSeries.DataSeries = graphChannel.Series;
                lineSeries.SeriesColor = graphChannel.ChannelColor;
                // This id ties the series to the first Y axis and is what FindDataSeries matches
                // on.
                lineSeries.YAxisId = "YAxis";
                sciChartSurface.RenderableSeries.Add(lineSeries);

                //Create axis title for unit indication
                if (!this.sciChartSurface.YAxes[0].AxisTitle.Contains("[" + graphChannel.Unit + "]"))
                {
                    // Each distinct unit is added once: the first gives "Y: [V]", and a later "A"
                    // unit makes it "Y: [V] / [A] ". The Contains check stops a second V channel
                    // from repeating it.
                    if (this.sciChartSurface.YAxes[0].AxisTitle.Length == 0)
                    {
                        this.sciChartSurface.YAxes[0].AxisTitle = "Y: [" + graphChannel.Unit + "]";
                    }
                    else
                    {
                        this.sciChartSurface.YAxes[0].AxisTitle += " / [" + graphChannel.Unit + "] ";
                    }
                }

                // The legend entry carries the "Y: " prefix, the channel colour and the channel's
                // unique identity.
                viewModel.Legend.Labels.Add(new uc_chartViewModel.ChannelLabel("Y: " + graphChannel.GraphChannel.BasicInstrumentChannel.FullDescription, graphChannel.ChannelColor, graphChannel.GraphChannel.Unique));
            }

            this.sciChartSurface.YAxes[1].AxisTitle = String.Empty;
            // Same steps as for Y1, but on YAxes[1], with the id "Y2Axis" and "Y2: " prefixes.
            foreach (MGraphSci.SciChannel graphChannel in new System.Collections.ObjectModel.ObservableCollection<MGraphSci.SciChannel>(sciGraphModel.Y2AxisChannelCollection.OrderBy(a => a.GraphChannel.Unique.Name)))
            {
                graphChannel.LoadHistory(true);

                FastLineRenderableSeries lineSeries = new FastLineRenderableSeries();
                string lineSeries_name = graphChannel.GraphChannel.BasicInstrumentChannel.Key;
                lineSeries_name = lineSeries_name.Replace("@", "_").Replace("[", "_").Replace("]", "_")
                                                 .Replace(" ", "_").Replace("/", "_").Replace("%", "_").Replace("-", "_").Replace(".", "_").Replace("\"", "_").Replace("'", "_");
                // Same leading-digit rule as for Y1 channels.
                if (lineSeries_name.Length > 0 && Int32.TryParse(lineSeries_name.Substring(0, 1), out int i))
                {
                    lineSeries_name = "No" + lineSeries_name;
                }

                lineSeries.Name = lineSeries_name;
                lineSeries.StrokeThickness = 3;
                lineSeries.DataSeries = graphChannel.Series;
                lineSeries.SeriesColor = graphChannel.ChannelColor;
                // This id is what FindDataSeries looks for when it scales the second Y axis.
                lineSeries.YAxisId = "Y2Axis";
                sciChartSurface.RenderableSeries.Add(lineSeries);

                //Create axis title for unit indication
                if (!this.sciChartSurface.YAxes[1].AxisTitle.Contains("[" + graphChannel.Unit + "]"))
                {
                    // Unit titles build up as for Y1, starting with "Y2: [unit]".
                    if (this.sciChartSurface.YAxes[1].AxisTitle.Length == 0)
                    {
                        this.sciChartSurface.YAxes[1].AxisTitle = "Y2: [" + graphChannel.Unit + "]";
                    }
                    else
                    {
                        this.sciChartSurface.YAxes[1].AxisTitle += " / [" + graphChannel.Unit + "] ";
                    }
                }

                // Y2 legend entries are added after all Y1 entries.
                viewModel.Legend.Labels.Add(new uc_chartViewModel.ChannelLabel("Y2: " + graphChannel.GraphChannel.BasicInstrumentChannel.FullDescription, graphChannel.ChannelColor, graphChannel.GraphChannel.Unique));
            }

        }
       
        //----------------
        // Add series method
        //----------------
        public void AddSeries(String key, String label)
        {
            // A duplicate key shows a message and returns before anything is added, which keeps
            // labels and xyDataSeries in step.
            if (xyDataSeries.ContainsKey(key))
            {
                MessageBox.Show("Key schon vorhanden");
                return;
            }

            labels.Add(key, label);

            // The data series must exist first, because AddRenderableSeries looks it up by the
            // same key.
            AddXyDataSeries(key);
            AddRenderableSeries(key);

            // Recolouring runs synchronously on the UI thread; the cast to myDelegate gives the
            // lambda a concrete delegate type for Invoke.
            Dispatcher.Invoke((myDelegate)(() => {
            ColorizeSeries();
            }));
        }

        private void AddXyDataSeries(String key)
        {
            // Setting FifoCapacity turns the series into a ring buffer of FifoSize points.
            xyDataSeries.Add(key, new XyDataSeries<double, double>());
            xyDataSeries[key].FifoCapacity = FifoSize;
        }

        private void AddRenderableSeries(String key)
        {
            FastLineRenderableSeries lineSeries = new FastLineRenderableSeries();
            // Unlike in Initialize, the key is used as the Name without replacing any characters.
            lineSeries.Name = key;
            lineSeries.StrokeThickness = 3;
            lineSeries.DataSeries = xyDataSeries[key];

            sciChartSurface.RenderableSeries.Add(lineSeries);
        }
        #endregion graph creation methods

        //----------------
        // Remove series method
        //----------------
        public void RemoveSeries(String key)
        {
        }



        //-----------------------------
        // Files: which series has wich color, order is important//
        //-----------------------------
        private void ColorizeSeries()
        {
            // The i-th label is paired with RenderableSeries[i], so the series order on the
            // surface must match the label order. The palette index wraps with modulo, so with
            // eight colours the ninth series reuses colour 0.
            int i = 0;
            foreach (KeyValuePair<String, String> kvp in labels)
            {
                sciChartSurface.RenderableSeries[i].SeriesColor = uc_chartViewModel._colors[i % uc_chartViewModel._colors.Count];

                System.Windows.Controls.TextBlock tb = new System.Windows.Controls.TextBlock();
                tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tb.FontSize = 13;
                tb.Foreground = new System.Windows.Media.SolidColorBrush(uc_chartViewModel._colors[i % uc_chartViewModel._colors.Count]);
                tb.Width = 150;
                tb.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                tb.Opacity = .9;
                tb.Text = i.ToString() + ":" + kvp.Value;

                i++;
            }

            // Invalidates the surface so the new series colours are drawn.
            sciChartSurface.InvalidateVisual();
        }

        #region --- random generator ---

        //-----------------------------
        // add single datapoint for specific series
        //-----------------------------
        public void AddDataPoint(String key, double x, double y)
        {
            // The key must have been added through AddSeries, otherwise the dictionary lookup
            // throws KeyNotFoundException.
            double range = 0;
            Random _rand = new Random();
                        
            // The stored y value is y scaled by a random factor in [0, 1); for example y = 10 with
            // a factor of 0.25 stores 2.5.
            range = _rand.NextDouble();
            // Once the series holds FifoSize points, this append drops the oldest one.
            xyDataSeries[key].Append(x, range * y);
        }
        #endregion random generator

    }
}
