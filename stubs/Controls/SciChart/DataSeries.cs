// Stand-in for SciChart (SciChart.Charting.Model.DataSeries): data series that keep their points.
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>The points of a series.</summary>
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        /// <summary>When set, the series keeps at most this many points and drops the oldest.</summary>
        int? FifoCapacity { get; set; }

        IList XValues { get; }

        IList YValues { get; }

        void Clear();

        void Clear(bool invalidateParentSurface);
    }

    public interface IDataSeries<TX, TY> : IDataSeries
    {
    }

    /// <summary>A series of X and Y values, in the order they were appended.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries<TX, TY>
    {
        private readonly List<TX> xValues;
        private readonly List<TY> yValues;

        public XyDataSeries(int seriesCapacity)
        {
            xValues = new List<TX>(seriesCapacity);
            yValues = new List<TY>(seriesCapacity);
        }

        public string SeriesName { get; set; }

        public int? FifoCapacity { get; set; }

        public bool HasValues => xValues.Count > 0;

        public IList<TX> XValues => xValues;

        IList IDataSeries.XValues => xValues;

        IList IDataSeries.YValues => yValues;

        public void Append(TX x, TY y)
        {
            xValues.Add(x);
            yValues.Add(y);
            if (FifoCapacity.HasValue && xValues.Count > FifoCapacity.Value)
            {
                int dropped = xValues.Count - FifoCapacity.Value;
                xValues.RemoveRange(0, dropped);
                yValues.RemoveRange(0, dropped);
            }
        }

        public void Clear()
        {
            xValues.Clear();
            yValues.Clear();
        }

        /// <summary>Clears the points; the stand-in has no surface to redraw.</summary>
        public void Clear(bool invalidateParentSurface)
        {
            Clear();
        }
    }
}
