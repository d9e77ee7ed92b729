// Stand-in for SciChart (SciChart.Charting): the chart surface, axes, point markers, the series
// view model and its binding, the viewport manager and the axes' range event, as plain WPF
// classes.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Events;
using SciChart.Charting.Visuals.PointMarkers;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Model.ChartSeries")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.PointMarkers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ViewportManagers")]
[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]

namespace SciChart.Charting.Visuals.Events
{
    /// <summary>The ranges of an axis before and after a change.</summary>
    public class VisibleRangeChangedEventArgs : EventArgs
    {
        public VisibleRangeChangedEventArgs(IRange oldVisibleRange, IRange newVisibleRange)
        {
            OldVisibleRange = oldVisibleRange;
            NewVisibleRange = newVisibleRange;
        }

        public IRange OldVisibleRange { get; }

        public IRange NewVisibleRange { get; }
    }
}

namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Always,
        Never,
    }

    public enum AxisAlignment
    {
        Default,
        Left,
    }

    /// <summary>An axis of a chart: its range, title, alignment and label formats.</summary>
    public abstract class AxisBase : Control
    {
        private IRange visibleRange;

        /// <summary>Raised when the visible range changes: a range of the same bounds is no change.</summary>
        public event EventHandler<VisibleRangeChangedEventArgs> VisibleRangeChanged;

        public string Id { get; set; }

        public object AxisTitle { get; set; }

        public AxisAlignment AxisAlignment { get; set; }

        public AutoRange AutoRange { get; set; }

        public string TextFormatting { get; set; }

        public string CursorTextFormatting { get; set; }

        public double StrokeThickness { get; set; }

        /// <summary>The range of the data of the series on this axis, as the chart surface sets it.</summary>
        public IRange DataRange { get; set; }

        public IRange VisibleRange
        {
            get { return visibleRange; }
            set
            {
                var oldRange = visibleRange;
                visibleRange = value;
                if (oldRange == null || value == null || !Equals(oldRange.Min, value.Min) || !Equals(oldRange.Max, value.Max))
                {
                    VisibleRangeChanged?.Invoke(this, new VisibleRangeChangedEventArgs(oldRange, value));
                }
            }
        }
    }

    public class NumericAxis : AxisBase
    {
    }

    public class TimeSpanAxis : AxisBase
    {
    }

    /// <summary>The axes of a chart surface.</summary>
    public class AxisCollection : ObservableCollection<AxisBase>
    {
    }
}

namespace SciChart.Charting.Visuals.PointMarkers
{
    /// <summary>A marker drawn at each point of a series.</summary>
    public abstract class BasePointMarker : ContentControl
    {
        public Color Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    public class CrossPointMarker : BasePointMarker
    {
    }
}

namespace SciChart.Charting.Visuals.RenderableSeries
{
    /// <summary>How a line is drawn across NaN points.</summary>
    public enum LineDrawMode
    {
        Gaps,
        ClosedLines,
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    /// <summary>The view model of a series drawn on a chart; every property set raises PropertyChanged.</summary>
    public abstract class BaseRenderableSeriesViewModel : INotifyPropertyChanged
    {
        private IDataSeries dataSeries;
        private bool isVisible = true;
        private BasePointMarker pointMarker;
        private ResamplingMode resamplingMode;
        private int strokeThickness = 1;
        private string yAxisId;

        public event PropertyChangedEventHandler PropertyChanged;

        public IDataSeries DataSeries
        {
            get { return dataSeries; }
            set { dataSeries = value; OnPropertyChanged(nameof(DataSeries)); }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set { isVisible = value; OnPropertyChanged(nameof(IsVisible)); }
        }

        public BasePointMarker PointMarker
        {
            get { return pointMarker; }
            set { pointMarker = value; OnPropertyChanged(nameof(PointMarker)); }
        }

        public ResamplingMode ResamplingMode
        {
            get { return resamplingMode; }
            set { resamplingMode = value; OnPropertyChanged(nameof(ResamplingMode)); }
        }

        public int StrokeThickness
        {
            get { return strokeThickness; }
            set { strokeThickness = value; OnPropertyChanged(nameof(StrokeThickness)); }
        }

        public string YAxisId
        {
            get { return yAxisId; }
            set { yAxisId = value; OnPropertyChanged(nameof(YAxisId)); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class LineRenderableSeriesViewModel : BaseRenderableSeriesViewModel
    {
        private LineDrawMode drawNaNAs;

        public LineDrawMode DrawNaNAs
        {
            get { return drawNaNAs; }
            set { drawNaNAs = value; OnPropertyChanged(nameof(DrawNaNAs)); }
        }
    }

    /// <summary>Binds a chart surface's series to a collection of series view models.</summary>
    public class SeriesBinding : MarkupExtension
    {
        private readonly string path;

        public SeriesBinding(string path)
        {
            this.path = path;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(path).ProvideValue(serviceProvider);
        }
    }
}

namespace SciChart.Charting.ViewportManagers
{
    /// <summary>Zooms and scrolls the axes of the chart surface it is attached to.</summary>
    public interface IViewportManager
    {
        void AnimateZoomExtentsX(TimeSpan duration);
    }

    public class DefaultViewportManager : IViewportManager
    {
        /// <summary>
        /// Zooms the X axis of the attached surface to its data over the given time; the stand-in
        /// has no surface, so nothing moves.
        /// </summary>
        public virtual void AnimateZoomExtentsX(TimeSpan duration)
        {
        }
    }
}

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// The chart surface: its X axis, Y axes, series and viewport manager, as bindable properties.
    /// The stand-in draws nothing.
    /// </summary>
    public class SciChartSurface : Control
    {
        public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(nameof(XAxis), typeof(AxisBase), typeof(SciChartSurface));

        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(nameof(YAxes), typeof(AxisCollection), typeof(SciChartSurface));

        public static readonly DependencyProperty RenderableSeriesProperty = DependencyProperty.Register(nameof(RenderableSeries), typeof(IEnumerable), typeof(SciChartSurface));

        public static readonly DependencyProperty ViewportManagerProperty = DependencyProperty.Register(nameof(ViewportManager), typeof(IViewportManager), typeof(SciChartSurface));

        public AxisBase XAxis
        {
            get { return (AxisBase)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public AxisCollection YAxes
        {
            get { return (AxisCollection)GetValue(YAxesProperty); }
            set { SetValue(YAxesProperty, value); }
        }

        /// <summary>The series view models drawn on the surface.</summary>
        public IEnumerable RenderableSeries
        {
            get { return (IEnumerable)GetValue(RenderableSeriesProperty); }
            set { SetValue(RenderableSeriesProperty, value); }
        }

        public IViewportManager ViewportManager
        {
            get { return (IViewportManager)GetValue(ViewportManagerProperty); }
            set { SetValue(ViewportManagerProperty, value); }
        }
    }
}
