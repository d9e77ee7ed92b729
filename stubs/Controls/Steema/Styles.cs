// Stand-in for Steema TeeChart for WPF (Steema.TeeChart.WPF.Styles): series that keep their
// points. WPF-typed values (colour, cursor) are kept as object, so that a series and its points
// load where PresentationCore is absent.
using System;
using System.Collections.Generic;
using Steema.TeeChart.WPF.Drawing;

namespace Steema.TeeChart.WPF.Styles
{
    /// <summary>The order kept by a value list.</summary>
    public enum ValueListOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>The vertical axis a series is drawn against.</summary>
    public enum VerticalAxis
    {
        Left,
        Right,
        Both,
        Custom
    }

    /// <summary>The X or Y values of a series, by point index.</summary>
    public class ValueList
    {
        private readonly List<double> values = new List<double>();

        public string DataMember { get; set; }

        public ValueListOrder Order { get; set; }

        public int Count
        {
            get { return this.values.Count; }
        }

        public double this[int index]
        {
            get { return this.values[index]; }
        }

        internal void Insert(int index, double value)
        {
            this.values.Insert(index, value);
        }

        internal void RemoveAt(int index)
        {
            this.values.RemoveAt(index);
        }

        internal void Clear()
        {
            this.values.Clear();
        }

        internal int InsertIndex(double value)
        {
            if (this.Order == ValueListOrder.Ascending)
            {
                int i = this.values.Count;
                while (i > 0 && this.values[i - 1] > value)
                    i--;
                return i;
            }
            if (this.Order == ValueListOrder.Descending)
            {
                int i = this.values.Count;
                while (i > 0 && this.values[i - 1] < value)
                    i--;
                return i;
            }
            return this.values.Count;
        }
    }

    /// <summary>One point of a series.</summary>
    public class SeriesXYPoint
    {
        public SeriesXYPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }

    /// <summary>The shadow of a mark's symbol.</summary>
    public class Shadow
    {
        public bool Visible { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    /// <summary>The symbol drawn beside a mark.</summary>
    public class MarksSymbol
    {
        private readonly Shadow shadow = new Shadow();

        public Shadow Shadow
        {
            get { return this.shadow; }
        }
    }

    /// <summary>The value marks of a series.</summary>
    public class SeriesMarks
    {
        private readonly MarksSymbol symbol = new MarksSymbol();

        public bool Visible { get; set; }

        public MarksSymbol Symbol
        {
            get { return this.symbol; }
        }
    }

    /// <summary>
    /// A series of X/Y points. A value added without X gets the point's index as X. X values
    /// are kept in the order the XValues list asks for, ascending unless set otherwise.
    /// </summary>
    public class Series
    {
        private readonly ValueList xValues = new ValueList();
        private readonly ValueList yValues = new ValueList();
        private readonly SeriesMarks marks = new SeriesMarks();
        private object color;
        private object cursor;

        public Series()
        {
            this.xValues.Order = ValueListOrder.Ascending;
        }

        public Chart Chart { get; internal set; }

        public string Title { get; set; }

        public VerticalAxis VertAxis { get; set; }

        /// <summary>The axis this series is drawn against, when not the one VertAxis names.</summary>
        public Axis CustomVertAxis { get; set; }

        public ValueList XValues
        {
            get { return this.xValues; }
        }

        public ValueList YValues
        {
            get { return this.yValues; }
        }

        public SeriesMarks Marks
        {
            get { return this.marks; }
        }

        public int Count
        {
            get { return this.xValues.Count; }
        }

        public SeriesXYPoint this[int index]
        {
            get { return new SeriesXYPoint(this.xValues[index], this.yValues[index]); }
        }

        public System.Windows.Media.Color Color
        {
            get { return this.color == null ? default(System.Windows.Media.Color) : (System.Windows.Media.Color)this.color; }
            set { this.color = value; }
        }

        /// <summary>Gives the series the chart palette's colour for its index, unless it has one.</summary>
        internal void SetDefaultColor(int index)
        {
            System.Windows.Media.Color[] palette =
            {
                System.Windows.Media.Colors.Red, System.Windows.Media.Colors.Green, System.Windows.Media.Colors.Blue, System.Windows.Media.Colors.Orange,
                System.Windows.Media.Colors.Purple, System.Windows.Media.Colors.Teal, System.Windows.Media.Colors.Brown, System.Windows.Media.Colors.Magenta
            };
            if (this.color == null)
                this.color = palette[index % palette.Length];
        }

        /// <summary>Sets the colour from a pen of the series.</summary>
        internal void SetColor(object value)
        {
            this.color = value;
        }

        public System.Windows.Input.Cursor Cursor
        {
            get { return (System.Windows.Input.Cursor)this.cursor; }
            set { this.cursor = value; }
        }

        public int Add(double y)
        {
            return this.Add((double)this.Count, y);
        }

        public int Add(double x, double y)
        {
            int index = this.xValues.InsertIndex(x);
            this.xValues.Insert(index, x);
            this.yValues.Insert(index, y);
            return index;
        }

        /// <summary>Adds a point whose X is the time as an OLE automation date.</summary>
        public int Add(DateTime x, double y)
        {
            return this.Add(x.ToOADate(), y);
        }

        public void Delete(int index)
        {
            this.xValues.RemoveAt(index);
            this.yValues.RemoveAt(index);
        }

        public void Clear()
        {
            this.xValues.Clear();
            this.yValues.Clear();
        }
    }

    /// <summary>A series drawn as a line through its points; its pen's colour is the series' colour.</summary>
    public class Line : Series
    {
        private ChartPen linePen;

        public ChartPen LinePen
        {
            get
            {
                if (this.linePen == null)
                {
                    this.linePen = new ChartPen();
                    this.linePen.ColorSet += this.SetColor;
                }
                return this.linePen;
            }
        }
    }
}
