// Stand-in for Steema TeeChart for WPF (Steema.TeeChart.WPF): the chart model behind a TChart,
// its axes, series collection and tools. These classes hold no WPF-typed fields.
using System;
using System.Collections.Generic;
using Steema.TeeChart.WPF.Styles;
using Steema.TeeChart.WPF.Tools;

namespace Steema.TeeChart.WPF
{
    /// <summary>
    /// The chart model: axes, series and tools. A TChart shows one.
    /// </summary>
    public class Chart
    {
        private readonly Axes axes = new Axes();
        private readonly SeriesCollection series;
        private readonly List<Tool> tools = new List<Tool>();

        public Chart()
        {
            this.series = new SeriesCollection(this);
        }

        public Axes Axes
        {
            get { return this.axes; }
        }

        public SeriesCollection Series
        {
            get { return this.series; }
        }

        /// <summary>The tools created on this chart, in creation order.</summary>
        public IList<Tool> Tools
        {
            get { return this.tools; }
        }
    }

    /// <summary>The chart's axes.</summary>
    public class Axes
    {
        private readonly Axis left = new Axis();
        private readonly Axis right = new Axis { Visible = false };

        public Axis Left
        {
            get { return this.left; }
        }

        public Axis Right
        {
            get { return this.right; }
        }
    }

    /// <summary>
    /// One axis. While Automatic, its range follows the series on it; otherwise it keeps Minimum
    /// and Maximum as set.
    /// </summary>
    public class Axis
    {
        private readonly AxisGrid grid = new AxisGrid();

        public Axis()
        {
            this.Visible = true;
            this.Automatic = true;
        }

        public bool Visible { get; set; }

        public bool Automatic { get; set; }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public AxisGrid Grid
        {
            get { return this.grid; }
        }
    }

    /// <summary>The grid lines drawn from an axis.</summary>
    public class AxisGrid
    {
        public AxisGrid()
        {
            this.Visible = true;
        }

        public bool Visible { get; set; }
    }

    /// <summary>The series of a chart. Adding a series attaches it to the chart.</summary>
    public class SeriesCollection : System.Collections.ObjectModel.Collection<Series>
    {
        private readonly Chart chart;

        internal SeriesCollection(Chart chart)
        {
            this.chart = chart;
        }

        protected override void InsertItem(int index, Series item)
        {
            item.Chart = this.chart;
            item.SetDefaultColor(index);
            base.InsertItem(index, item);
        }
    }
}
