// Stand-in for SciChart's ranges: AutoRange and IRange, a range of any comparable values.
using System;

namespace Abt.Controls.SciChart
{
    /// <summary>
    /// Always: the axis shows the whole data range; Never: it keeps the range it is given.
    /// </summary>
    public enum AutoRange
    {
        Never,
        Always
    }

    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        IRange SetMinMax(double min, double max);
    }

    /// <summary>
    /// A range from Min to Max; values of a DateTime axis are DateTime, of a numeric axis double.
    /// </summary>
    public class Range : IRange
    {
        public IComparable Min { get; set; }
        public IComparable Max { get; set; }

        public Range(IComparable min, IComparable max)
        {
            Min = min;
            Max = max;
        }

        public IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }

        /// <summary>
        /// The smallest range holding both; null counts as empty.
        /// </summary>
        public static IRange Union(IRange a, IRange b)
        {
            if (a == null)
            {
                return b;
            }
            if (b == null)
            {
                return a;
            }
            return new Range(a.Min.CompareTo(b.Min) <= 0 ? a.Min : b.Min, a.Max.CompareTo(b.Max) >= 0 ? a.Max : b.Max);
        }
    }
}
