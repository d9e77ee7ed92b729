// Stand-in for Steema TeeChart for WPF (Steema.TeeChart.WPF.Tools): the nearest-point and
// annotation tools.
using System;
using Steema.TeeChart.WPF.Drawing;
using Steema.TeeChart.WPF.Styles;

namespace Steema.TeeChart.WPF.Tools
{
    /// <summary>Where an annotation stands in the chart.</summary>
    public enum AnnotationPositions
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }

    /// <summary>A tool of a chart. Creating one adds it to the chart's tools.</summary>
    public abstract class Tool
    {
        protected Tool(Chart chart)
        {
            this.Chart = chart;
            this.Active = true;
            if (chart != null)
                chart.Tools.Add(this);
        }

        public Chart Chart { get; private set; }

        public bool Active { get; set; }
    }

    /// <summary>
    /// Marks the point of its series nearest to the mouse. Point is that point's index, -1 when
    /// none; Change is raised when it moves.
    /// </summary>
    public class NearestPoint : Tool
    {
        private readonly ChartBrush brush = new ChartBrush();
        private readonly ChartPen pen = new ChartPen();

        public NearestPoint(Chart chart)
            : base(chart)
        {
            this.Point = -1;
        }

        public Series Series { get; set; }

        public int Size { get; set; }

        public ChartBrush Brush
        {
            get { return this.brush; }
        }

        public ChartPen Pen
        {
            get { return this.pen; }
        }

        public int Point { get; private set; }

        public event EventHandler Change;

        /// <summary>Moves to the point of the series whose X is nearest to x.</summary>
        internal void MoveTo(double x)
        {
            if (!this.Active || this.Series == null)
                return;
            int nearest = -1;
            for (int i = 0; i < this.Series.Count; i++)
            {
                if (nearest < 0 || Math.Abs(this.Series.XValues[i] - x) < Math.Abs(this.Series.XValues[nearest] - x))
                    nearest = i;
            }
            if (nearest != this.Point)
            {
                this.Point = nearest;
                if (this.Change != null)
                    this.Change(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A text shown in a corner of the chart.</summary>
    public class Annotation : Tool
    {
        public Annotation(Chart chart)
            : base(chart)
        {
        }

        public AnnotationPositions Position { get; set; }

        public string Text { get; set; }
    }
}
