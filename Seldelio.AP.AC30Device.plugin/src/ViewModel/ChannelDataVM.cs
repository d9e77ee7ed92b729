using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Seldelio.Common.Command;
using Seldelio.AP.Common.Scope;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Data.Model;
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Visuals.Events;
using System.Xml.Serialization;
using SciChart.Charting.Visuals.PointMarkers;
using System.Windows.Controls;


namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    public class ChannelDataVM : LineRenderableSeriesViewModel, INotifyPropertyChanged, IDisposable
    {
        RelayCommand increaseLineWidthCommand;
        RelayCommand decreaseLineWidthCommand;
        RelayCommand showChannelLineWidthAdornerCommand;
        RelayCommand showChannelMinMaxAdornerCommand;
        RelayCommand<string> quickSetMinMaxCommand;


        IScopeChannel2 channel;
        string driveName;


        public bool AutoZoom
        {
            get
            {
                return channel.AutoScale;
            }
            set
            {
                channel.AutoScale = value;
                OnPropertyChanged(nameof(this.AutoZoom));
            }
        }

        public string ChannelNo
        {
            get
            {
                return channel.ChannelNo.ToString();
            }
        }

        bool channelMinMaxAdornerIsVisible;

        public bool ChannelMinMaxAdornerIsVisible
        {
            get
            {
                return channelMinMaxAdornerIsVisible;
            }
            set
            {
                channelMinMaxAdornerIsVisible = value;
                OnPropertyChanged(nameof(ChannelMinMaxAdornerIsVisible));
            }
        }

        public Color Color
        {
            get
            { return channel.Color; }
            set
            {
                channel.Color = value;
                OnPropertyChanged(nameof(this.Color));
            }
        }

        /// <summary>
        /// A new brush is created on each read from the current channel colour.
        /// </summary>
        public Brush ColorBrush
        {
            get
            {
                return new SolidColorBrush(Color);
            }

        }

        int decimalPlaces = 4;
        public int DecimalPlaces
        {
            get { return decimalPlaces; }
            set
            {
                decimalPlaces = value;
                OnPropertyChanged(nameof(this.DecimalPlaces));
            }
        }

        public string DriveName
        {
            get
            {
                return ((IScopeChannel3)channel).ParentDriveName;
            }
        }

        int bufferCounter = 1;
        public TimeSpan LastTimeStampChart { get; set; }
        public TimeSpan LastTimeStampDrive { get; set; }
        TimeSpan bufferTimeBaseAdder = new TimeSpan();

        public uint LineWidth
        {
            get { return channel.LineWidth; }
            set
            {
                channel.LineWidth = value;
                OnPropertyChanged(nameof(LineWidth));
            }
        }

        bool lineWidthAdornerIsVisible;

        public bool LineWidthAdornerIsVisible
        {
            get { return lineWidthAdornerIsVisible; }
            set
            {
                lineWidthAdornerIsVisible = value;
                OnPropertyChanged(nameof(LineWidthAdornerIsVisible));
            }
        }

        public double Min
        {
            get
            {
                return channel.Min;
            }
            set
            {
                channel.Min = value;

                OnPropertyChanged(nameof(Min));
            }
        }
        public double Max
        {
            get
            {
                return channel.Max;
            }
            set
            {
                channel.Max = value;
                OnPropertyChanged(nameof(Max));
            }
        }
        public string Name
        {
            get
            {
                return channel.Name;
            }
            set
            {
                channel.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public uint ParameterTag
        {
            get
            {
                return channel.ParameterTag;
            }
            set
            {
                channel.ParameterTag = value;
                OnPropertyChanged(nameof(ParameterTag));
            }
        }

        public uint ScopeId { get; set; }

        bool scopeCapturing;
        public bool ScopeCapturing
        {
            get { return scopeCapturing; }
            set
            {

                scopeCapturing = value;
            }
        }

        /// <summary>
        /// Setting null keeps the current channel colour, so this property can never clear it.
        /// </summary>
        public Color? Stroke
        {
            get
            {
                return channel.Color;
            }
            set
            {
                channel.Color = value == null ? channel.Color : value.Value;
                OnPropertyChanged(nameof(this.Stroke));
            }
        }

        public string ToolTip
        {
            get
            {
                return "Line Width " + LineWidth.ToString() + ". Click to change channel color and line width";
            }

        }

        public string Units
        {
            get
            {
                return channel.Units;
            }
        }
        public NumericAxis YAxis { get; set; }

        public ChannelDataVM(uint scopeId, IScopeChannel3 channel)
        {

            this.ScopeId = scopeId;
            this.channel = channel;
            driveName = channel.ParentDriveName;
            this.channel.ChannelChanged += Channel_ChannelChanged;
            this.LastTimeStampDrive = TimeSpan.Zero;
            this.LastTimeStampChart = TimeSpan.Zero;
            this.YAxis = new NumericAxis();


            SetAxis();
            this.PropertyChanged += ChannelDataVM_PropertyChanged;
            // NaN points are drawn as breaks in the line, which is how AddNullData separates
            // captures.
            this.DrawNaNAs = LineDrawMode.Gaps;

        }

        #region Command Processing

        bool firstValue = false;
        public ICommand DecreaseLineWidthCommand
        {
            get
            {
                if (decreaseLineWidthCommand == null)
                {
                    decreaseLineWidthCommand = new RelayCommand(
                        () => DecreaseLineWidth(), () => CanDecreaseLineWidth);
                }
                return decreaseLineWidthCommand;
            }
        }

        public void DecreaseLineWidth()
        {
            LineWidth--;
            OnPropertyChanged(nameof(this.ToolTip));
        }

        /// <summary>
        /// LineWidth is unsigned, so it must not be decremented below zero.
        /// </summary>
        public bool CanDecreaseLineWidth
        {
            get
            {
                return (LineWidth != 0);

            }
        }
        public ICommand IncreaseLineWidthCommand
        {
            get
            {
                if (increaseLineWidthCommand == null)
                {
                    increaseLineWidthCommand = new RelayCommand(
                        () => IncreaseLineWidth(), () => CanIncreaseLineWidth);
                }
                return increaseLineWidthCommand;
            }
        }

        public void IncreaseLineWidth()
        {
            LineWidth++;
            OnPropertyChanged(nameof(this.ToolTip));
        }

        /// <summary>
        /// Caps the line width at 10.
        /// </summary>
        public bool CanIncreaseLineWidth
        {
            get
            {
                return (LineWidth < 10);

            }
        }

        public ICommand QuickSetMinMaxCommand
        {
            get
            {
                if (quickSetMinMaxCommand == null)
                {
                    quickSetMinMaxCommand = new RelayCommand<string>(
                        (minMaxString) => QuickSetMinMax(minMaxString));
                }
                return quickSetMinMaxCommand;
            }
        }

        /// <summary>
        /// Expects text in the form "min:max". Malformed text, a missing part or an unparsable
        /// number is silently ignored by the empty catch.
        /// </summary>
        public void QuickSetMinMax(string minMaxString)
        {
            string[] minMaxParts = minMaxString.Split(':');
            try
            {
                double min = double.Parse(minMaxParts[0]);
                double max = double.Parse(minMaxParts[1]);

                // The order of the two assignments depends on how the new min compares with the
                // current max, so that Min and Max are never left crossed in between. For example,
                // moving from 0..10 to 20..30 sets Max to 30 before Min becomes 20.
                if (min > Max)
                {
                    Max = max;
                    Min = min;
                }
                else
                {
                    Min = min;
                    Max = max;
                }
            }
            catch { };
        }

        public bool CanQuickSetMinMax
        {
            get
            {
                return true;
            }
        }

        public ICommand ShowChannelLineWidthAdornerCommand
        {
            get
            {
                if (showChannelLineWidthAdornerCommand == null)
                {
                    showChannelLineWidthAdornerCommand = new RelayCommand(
                        () => ShowChannelLineWidthAdorner(), () => CanShowChannelLineWidthAdorner);
                }
                return showChannelLineWidthAdornerCommand;
            }
        }

        public void ShowChannelLineWidthAdorner()
        {
            LineWidthAdornerIsVisible = !LineWidthAdornerIsVisible;

        }

        public bool CanShowChannelLineWidthAdorner
        {
            get
            {
                return true;
            }
        }

        public ICommand ShowChannelMinMaxAdornerCommand
        {
            get
            {
                if (showChannelMinMaxAdornerCommand == null)
                {
                    showChannelMinMaxAdornerCommand = new RelayCommand(
                        () => ShowChannelMinMaxAdorner(), () => CanShowChannelMinMaxAdorner);
                }
                return showChannelMinMaxAdornerCommand;
            }
        }

        public void ShowChannelMinMaxAdorner()
        {
            ChannelMinMaxAdornerIsVisible = !ChannelMinMaxAdornerIsVisible;

        }

        public bool CanShowChannelMinMaxAdorner
        {
            get
            {
                return true;
            }
        }

        #endregion Command Processing



        /// <summary>
        /// Unsubscribes while the axis is rebuilt because SetAxis writes channel properties such as
        /// Color through Stroke, which could raise ChannelChanged again and recurse.
        /// </summary>
        private void Channel_ChannelChanged(object sender, EventArgs e)
        {
            this.channel.ChannelChanged -= Channel_ChannelChanged;

            SetAxis();

            this.channel.ChannelChanged += Channel_ChannelChanged;
        }

        /// <summary>
        /// Hides the value axis together with the series so the chart shows no axis for an
        /// invisible trace.
        /// </summary>
        private void ChannelDataVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
                YAxis.Visibility = IsVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        bool suppressUpdates = false;
        private void YAxis_VisibleRangeChanged(object sender, VisibleRangeChangedEventArgs e)
        {
            if (suppressUpdates == true)
                return;

            suppressUpdates = true;

            suppressUpdates = false;
        }

        private void SetMinMax(IRange visibleRange)
        {
            if (visibleRange != null)
            {
                Min = (double)visibleRange.Min;
                Max = (double)visibleRange.Max;
            }
        }

        /// <summary>
        /// Copies every channel setting onto the series and its value axis, then raises change
        /// notifications for all bound properties. It is called from the constructor and whenever
        /// the channel changes.
        /// </summary>
        private void SetAxis()
        {
            this.PointMarker = new CrossPointMarker
            {
                Width = 1,
                Height = 1,
                Stroke = this.channel.Color,
                StrokeThickness = 1
            };
            // The range handler is detached while the range is set here and reattached at the end,
            // so the programmatic change is not treated as a user zoom.
            this.YAxis.VisibleRangeChanged -= YAxis_VisibleRangeChanged;

            this.Stroke = this.channel.Color;
            this.StrokeThickness = (int)channel.LineWidth;

            // The axis id combines scope id and channel index so each channel binds to its own
            // axis. The series is tied to it through YAxisId.
            this.YAxis.Id = this.ScopeId.ToString() + "." + this.channel.Index.ToString();
            this.YAxisId = this.YAxis.Id;

            this.YAxis.AxisTitle = driveName + " : " + this.channel.ParameterTag.ToString("0000") + " " + this.channel.Name;
            this.YAxis.BorderBrush = this.ColorBrush;

            // With auto-scale on, the axis follows the data and the stored Min and Max are left
            // untouched. Otherwise the stored limits fix the visible range.
            if (this.channel.AutoScale)
            {
                this.YAxis.AutoRange = AutoRange.Always;
            }
            else
            {
                this.YAxis.AutoRange = AutoRange.Never;
                // A range must exist before SetMinMax can be called on it.
                if (this.YAxis.VisibleRange == null)
                {
                    this.YAxis.VisibleRange = new DoubleRange();
                }
                this.YAxis.VisibleRange.SetMinMax(this.Min, this.Max);
            }
            if (!string.IsNullOrEmpty(this.channel.Units))
                this.YAxis.AxisTitle += " (" + this.channel.Units + ")";

            this.YAxis.StrokeThickness = 1;
            this.YAxis.BorderBrush = new SolidColorBrush(channel.Color);
            this.YAxis.BorderThickness = new Thickness(4, 3, 2, 3);
            this.YAxis.AxisAlignment = AxisAlignment.Left;
            this.YAxis.Margin = new Thickness(0, 0, 1, 0);
            this.YAxis.CursorTextFormatting = "0.#######" + " '" + Units + "'";
            this.YAxis.TextFormatting = "0.#######";

            OnPropertyChanged(nameof(this.AutoZoom));
            OnPropertyChanged(nameof(this.ChannelNo));
            OnPropertyChanged(nameof(this.Max));
            OnPropertyChanged(nameof(this.Min));
            OnPropertyChanged(nameof(this.ParameterTag));
            OnPropertyChanged(nameof(this.Name));
            OnPropertyChanged(nameof(this.Units));
            OnPropertyChanged(nameof(this.YAxis));
            OnPropertyChanged(nameof(this.Color));
            OnPropertyChanged(nameof(this.ColorBrush));
            OnPropertyChanged(nameof(this.LineWidth));

            this.YAxis.VisibleRangeChanged += YAxis_VisibleRangeChanged;

        }

        /// <summary>
        /// Clears the restart bookkeeping so the next capture starts with no time offset.
        /// </summary>
        internal void Reset()
        {
            bufferCounter = 1;
            bufferTimeBaseAdder = new TimeSpan(0);
            LastTimeStampDrive = new TimeSpan(0);
            LastTimeStampChart = new TimeSpan(0);
        }

        /// <summary>
        /// Appends one sample to the series, which must be an XyDataSeries of TimeSpan and double,
        /// or the cast throws. prefixWithNull inserts a NaN point first so the previous capture and
        /// this one are drawn as separate segments.
        /// </summary>
        public void AddSeriesData(IChartDataObject chartData, bool prefixWithNull, bool firstValue)
        {
            if (firstValue == true)
                this.firstValue = true;
            // A restart is detected only after a caller flags a first value and the drive
            // timestamp then runs backwards. The last plotted chart time becomes the new base
            // offset. For example, if the chart reached 5 s and the drive restarts at 0.2 s, the
            // sample is plotted at 5.2 s. The flag stays set until such a backward step is seen.
            if ((this.firstValue == true) && (LastTimeStampDrive > chartData.TimeStamp))
            {
                bufferTimeBaseAdder = LastTimeStampChart;
                bufferCounter++;
                this.firstValue = false;
            }

            if (prefixWithNull)
                AddNullData();

            // Samples are shifted by the accumulated offset so a restarted capture continues after
            // the last plotted point instead of overlapping earlier data on the time axis.
            TimeSpan xTimeStamp = chartData.TimeStamp.Add(bufferTimeBaseAdder);

            ((XyDataSeries<TimeSpan, double>)DataSeries).Append(xTimeStamp, (double)chartData.Value);


            // Both timestamps are kept: the chart value for the next offset base, and the raw
            // drive value for detecting the next backward jump.
            LastTimeStampChart = xTimeStamp;
            LastTimeStampDrive = chartData.TimeStamp;
        }

        /// <summary>
        /// Inserts a NaN one tick after the last X value so the gap sorts after existing data. With
        /// an empty series nothing is added, since there is no previous point to break from.
        /// </summary>
        internal void AddNullData()
        {
            int count = this.DataSeries.XValues.Count;
            if (count > 0)
            {
                TimeSpan xTimeStamp = (TimeSpan)this.DataSeries.XValues[count - 1];
                xTimeStamp = xTimeStamp.Add(new TimeSpan(1));
                ((XyDataSeries<TimeSpan, double>)this.DataSeries).Append(xTimeStamp, double.NaN);
            }
        }

        /// <summary>
        /// Setting FifoCapacity to 0 before clearing the series frees its buffer. Every event
        /// subscription made in the constructor and in SetAxis is then removed, so the channel no
        /// longer holds a reference to this object.
        /// </summary>
        public void Dispose()
        {
            if (this.DataSeries != null)
            {
                this.DataSeries.FifoCapacity = 0;
                this.DataSeries.Clear();
            }

            this.channel.ChannelChanged -= Channel_ChannelChanged;
            this.YAxis.VisibleRangeChanged -= YAxis_VisibleRangeChanged;

            this.PropertyChanged -= ChannelDataVM_PropertyChanged;
        }
    }
}
