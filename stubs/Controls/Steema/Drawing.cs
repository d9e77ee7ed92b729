// Stand-in for Steema TeeChart for WPF (Steema.TeeChart.WPF.Drawing): pens, brushes and
// gradients of the chart's parts. Colours are kept as object, as in the series.
namespace Steema.TeeChart.WPF.Drawing
{
    /// <summary>How the chart buffers its drawing.</summary>
    public enum BufferStyle
    {
        None,
        DoubleBuffer,
        Wide
    }

    /// <summary>A colour gradient over a filled part.</summary>
    public class Gradient
    {
        public bool Visible { get; set; }

        /// <summary>Transparency in percent, 0 to 100.</summary>
        public double Transparency { get; set; }
    }

    /// <summary>The pen a line or border is drawn with.</summary>
    public class ChartPen
    {
        private object color;

        public ChartPen()
        {
            this.Visible = true;
            this.Width = 1d;
        }

        public bool Visible { get; set; }

        public double Width { get; set; }

        /// <summary>Raised with the new colour when one is set.</summary>
        internal event System.Action<object> ColorSet;

        public System.Windows.Media.Color Color
        {
            get { return this.color == null ? System.Windows.Media.Colors.Black : (System.Windows.Media.Color)this.color; }
            set
            {
                this.color = value;
                if (this.ColorSet != null)
                    this.ColorSet(this.color);
            }
        }
    }

    /// <summary>The brush a part is filled with.</summary>
    public class ChartBrush
    {
        private readonly Gradient gradient = new Gradient();
        private object color;

        public Gradient Gradient
        {
            get { return this.gradient; }
        }

        public System.Windows.Media.Color Color
        {
            get { return this.color == null ? System.Windows.Media.Colors.White : (System.Windows.Media.Color)this.color; }
            set { this.color = value; }
        }
    }

    /// <summary>The drawing surface settings of a chart.</summary>
    public class Graphics3D
    {
        public BufferStyle BufferStyle { get; set; }
    }
}
