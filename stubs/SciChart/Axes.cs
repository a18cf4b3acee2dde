// Stand-in for SciChart's axes: an axis knows the surface it belongs to, and its range is the
// data range of the surface's series on it (AutoRange.Always) or the range it is given.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Abt.Controls.SciChart.Visuals;

namespace Abt.Controls.SciChart.Visuals.Axes
{
    public interface IAxis
    {
        string Id { get; set; }
        string AxisTitle { get; set; }
        AutoRange AutoRange { get; set; }
        IRange VisibleRange { get; set; }
        IRange GetMaximumRange();
    }

    public abstract class AxisBase : IAxis
    {
        private IRange _visibleRange;

        public string Id { get; set; }
        public string AxisTitle { get; set; } = string.Empty;
        public AutoRange AutoRange { get; set; } = AutoRange.Always;

        /// <summary>
        /// The surface that holds the axis; set when the axis is added to it.
        /// </summary>
        public SciChartSurface ParentSurface { get; internal set; }

        /// <summary>
        /// With AutoRange.Always the whole data range; otherwise the range last given (at first
        /// the data range of that moment).
        /// </summary>
        public IRange VisibleRange
        {
            get
            {
                if (AutoRange == AutoRange.Always || _visibleRange == null)
                {
                    _visibleRange = GetMaximumRange();
                }
                return _visibleRange;
            }
            set
            {
                _visibleRange = value;
            }
        }

        /// <summary>
        /// Range of the data of the series on this axis; the default range when there is none.
        /// </summary>
        public IRange GetMaximumRange()
        {
            IRange range = null;
            if (ParentSurface != null)
            {
                foreach (var series in ParentSurface.RenderableSeries.Where(s => s.DataSeries != null && IsAxisOf(s)))
                {
                    range = Range.Union(range, GetDataRange(series.DataSeries));
                }
            }
            return range == null ? GetDefaultRange() : new Range(range.Min, range.Max);
        }

        protected abstract bool IsAxisOf(RenderableSeries.IRenderableSeries series);
        protected abstract IRange GetDataRange(Model.DataSeries.IDataSeries dataSeries);
        protected abstract IRange GetDefaultRange();
    }

    /// <summary>
    /// X axis of time: all series of the surface are on it.
    /// </summary>
    public class DateTimeAxis : AxisBase
    {
        protected override bool IsAxisOf(RenderableSeries.IRenderableSeries series)
        {
            return true;
        }

        protected override IRange GetDataRange(Model.DataSeries.IDataSeries dataSeries)
        {
            return dataSeries.XRange;
        }

        protected override IRange GetDefaultRange()
        {
            DateTime now = DateTime.Now;
            return new Range(now, now);
        }
    }

    /// <summary>
    /// Y axis of values: the series with its Id as YAxisId are on it.
    /// </summary>
    public class NumericAxis : AxisBase
    {
        protected override bool IsAxisOf(RenderableSeries.IRenderableSeries series)
        {
            return series.YAxisId == Id;
        }

        protected override IRange GetDataRange(Model.DataSeries.IDataSeries dataSeries)
        {
            IRange range = dataSeries.YRange;
            return range == null ? null : new Range(Convert.ToDouble(range.Min), Convert.ToDouble(range.Max));
        }

        protected override IRange GetDefaultRange()
        {
            return new Range(0.0, 0.0);
        }
    }

    /// <summary>
    /// The Y axes of a surface.
    /// </summary>
    public class AxisCollection : ObservableCollection<IAxis>
    {
    }
}
