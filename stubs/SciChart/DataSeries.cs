// Stand-in for SciChart's data series: XyDataSeries keeps the points appended to it, up to
// FifoCapacity (then the oldest point goes), and tells its data range.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Abt.Controls.SciChart.Model.DataSeries
{
    public interface IDataSeries
    {
        int Count { get; }
        IComparable LatestYValue { get; }
        /// <summary>
        /// Range of the X values; null without points.
        /// </summary>
        IRange XRange { get; }
        /// <summary>
        /// Range of the Y values; null without points.
        /// </summary>
        IRange YRange { get; }
        void Clear();
    }

    public interface IDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        IList<TX> XValues { get; }
        void Append(TX x, TY y);
        void Append(IEnumerable<TX> x, IEnumerable<TY> y);
    }

    public interface IXyDataSeries<TX, TY> : IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        int? FifoCapacity { get; set; }
    }

    public class XyDataSeries<TX, TY> : IXyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();
        private readonly object _lockObj = new object();

        /// <summary>
        /// Most points kept; null keeps all.
        /// </summary>
        public int? FifoCapacity { get; set; }

        public IList<TX> XValues
        {
            get
            {
                lock (_lockObj)
                {
                    return _xValues.ToList();
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_lockObj)
                {
                    return _xValues.Count;
                }
            }
        }

        /// <summary>
        /// Y of the last point appended; null without points.
        /// </summary>
        public IComparable LatestYValue
        {
            get
            {
                lock (_lockObj)
                {
                    return _yValues.Count == 0 ? null : (IComparable)_yValues[_yValues.Count - 1];
                }
            }
        }

        public IRange XRange
        {
            get
            {
                lock (_lockObj)
                {
                    return GetRange(_xValues);
                }
            }
        }

        public IRange YRange
        {
            get
            {
                lock (_lockObj)
                {
                    return GetRange(_yValues);
                }
            }
        }

        public void Append(TX x, TY y)
        {
            lock (_lockObj)
            {
                _xValues.Add(x);
                _yValues.Add(y);
                TrimToCapacity();
            }
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            lock (_lockObj)
            {
                _xValues.AddRange(x);
                _yValues.AddRange(y);
                TrimToCapacity();
            }
        }

        public void Clear()
        {
            lock (_lockObj)
            {
                _xValues.Clear();
                _yValues.Clear();
            }
        }

        private void TrimToCapacity()
        {
            if (FifoCapacity.HasValue && _xValues.Count > FifoCapacity.Value)
            {
                int surplus = _xValues.Count - FifoCapacity.Value;
                _xValues.RemoveRange(0, surplus);
                _yValues.RemoveRange(0, surplus);
            }
        }

        private static IRange GetRange<T>(List<T> values) where T : IComparable
        {
            if (values.Count == 0)
            {
                return null;
            }
            T min = values[0];
            T max = values[0];
            foreach (T value in values)
            {
                if (value.CompareTo(min) < 0)
                {
                    min = value;
                }
                if (value.CompareTo(max) > 0)
                {
                    max = value;
                }
            }
            return new Range(min, max);
        }
    }
}
