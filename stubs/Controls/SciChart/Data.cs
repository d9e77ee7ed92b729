// Stand-in for SciChart (SciChart.Data): ranges and the resampling modes.
using System;

namespace SciChart.Data.Model
{
    /// <summary>A range of values on an axis.</summary>
    public interface IRange
    {
        IComparable Min { get; set; }

        IComparable Max { get; set; }

        /// <summary>Max less Min, of the range's own type (double, or TimeSpan for a TimeSpanRange).</summary>
        dynamic Diff { get; }

        IRange SetMinMax(double min, double max);
    }

    /// <summary>A range of doubles.</summary>
    public class DoubleRange : IRange
    {
        public DoubleRange()
        {
        }

        public IComparable Min { get; set; } = 0d;

        public IComparable Max { get; set; } = 0d;

        public dynamic Diff => Convert.ToDouble(Max) - Convert.ToDouble(Min);

        public IRange SetMinMax(double min, double max)
        {
            Min = min;
            Max = max;
            return this;
        }
    }

    /// <summary>A range of times.</summary>
    public class TimeSpanRange : IRange
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public IComparable Min { get; set; }

        public IComparable Max { get; set; }

        public dynamic Diff => (TimeSpan)Max - (TimeSpan)Min;

        /// <summary>Sets the range from ticks.</summary>
        public IRange SetMinMax(double min, double max)
        {
            Min = new TimeSpan((long)min);
            Max = new TimeSpan((long)max);
            return this;
        }
    }
}

namespace SciChart.Data.Numerics
{
    /// <summary>How a series is reduced to the points drawn.</summary>
    public enum ResamplingMode
    {
        None,
        MinMaxWithUnevenSpacing,
    }
}
