// Stand-in for Steema TeeChart for WPF (Steema.TeeChart.WPF.TChart): the chart control, a plain
// control that draws nothing; it moves the nearest-point tools with the mouse.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Steema.TeeChart.WPF.Drawing;
using Steema.TeeChart.WPF.Styles;
using Steema.TeeChart.WPF.Tools;

namespace Steema.TeeChart.WPF
{
    /// <summary>Whether the chart is drawn in 3D.</summary>
    public class Aspect
    {
        public bool View3D { get; set; }
    }

    /// <summary>The legend of the series.</summary>
    public class Legend
    {
        public bool Visible { get; set; }
    }

    /// <summary>A title above (header) or below (footer) the chart.</summary>
    public class Title
    {
        public bool Visible { get; set; }

        public string[] Lines { get; set; }
    }

    /// <summary>The panel behind the chart.</summary>
    public class ChartPanel
    {
        private readonly ChartBrush brush = new ChartBrush();

        public ChartBrush Brush
        {
            get { return this.brush; }
        }
    }

    /// <summary>One wall of the chart's frame.</summary>
    public class Wall
    {
        private readonly ChartBrush brush = new ChartBrush();
        private readonly Gradient gradient = new Gradient();

        public ChartBrush Brush
        {
            get { return this.brush; }
        }

        public Gradient Gradient
        {
            get { return this.gradient; }
        }
    }

    /// <summary>The walls of the chart's frame.</summary>
    public class Walls
    {
        private readonly Wall back = new Wall();
        private readonly Wall bottom = new Wall();
        private readonly Wall left = new Wall();

        public Wall Back
        {
            get { return this.back; }
        }

        public Wall Bottom
        {
            get { return this.bottom; }
        }

        public Wall Left
        {
            get { return this.left; }
        }
    }

    /// <summary>The chart control over its Chart's series; it draws nothing.</summary>
    public class TChart : Control
    {
        private readonly Chart chart = new Chart();
        private readonly Aspect aspect = new Aspect { View3D = true };
        private readonly Legend legend = new Legend { Visible = true };
        private readonly Title header = new Title { Visible = true, Lines = new string[0] };
        private readonly Title footer = new Title { Lines = new string[0] };
        private readonly ChartPanel panel = new ChartPanel();
        private readonly Walls walls = new Walls();
        private readonly Graphics3D graphics3D = new Graphics3D();

        public Chart Chart
        {
            get { return this.chart; }
        }

        public Axes Axes
        {
            get { return this.chart.Axes; }
        }

        public SeriesCollection Series
        {
            get { return this.chart.Series; }
        }

        public Aspect Aspect
        {
            get { return this.aspect; }
        }

        public Legend Legend
        {
            get { return this.legend; }
        }

        public Title Header
        {
            get { return this.header; }
        }

        public Title Footer
        {
            get { return this.footer; }
        }

        public ChartPanel Panel
        {
            get { return this.panel; }
        }

        public Walls Walls
        {
            get { return this.walls; }
        }

        public Graphics3D Graphics3D
        {
            get { return this.graphics3D; }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            double xMin, xMax;
            if (this.ActualWidth <= 0 || !this.XRange(out xMin, out xMax))
                return;
            // Maps the mouse linearly across the whole control width onto the series' X range. For
            // example, width 200, X from 0 to 10 and the mouse at 50 give x = 2.5. TeeChart
            // instead finds the nearest point through the axes' pixel positions, so margins and
            // axis scaling play no part in this stub.
            double x = xMin + (xMax - xMin) * e.GetPosition(this).X / this.ActualWidth;
            foreach (NearestPoint tool in this.chart.Tools.OfType<NearestPoint>())
                tool.MoveTo(x);
        }

        private bool XRange(out double min, out double max)
        {
            var xs = this.chart.Series.SelectMany(s => Enumerable.Range(0, s.Count).Select(i => s.XValues[i])).ToList();
            min = xs.Count > 0 ? xs.Min() : 0;
            max = xs.Count > 0 ? xs.Max() : 0;
            return max > min;
        }
    }
}
