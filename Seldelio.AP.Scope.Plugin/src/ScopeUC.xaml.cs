/*
 * A WPF user control that hosts two TeeChart charts. The scope chart is filled from a drive's
 * high-speed capture or from a CSV file. The rolling chart is sampled from up to eight
 * configurable traces on every DispatcherTimer tick. The constructor fetches the common services
 * and scope parameters, then builds the scope chart, then the rolling chart, and starts the timer
 * last, so the first tick already finds chartLines and chartData filled. Each tick is a small
 * state machine over chartRunning, primed, triggered and repeat, which only the Trigger setter
 * resets. Parameter writes go through a lazily created upload/download manager, and the input
 * assistant binds a chart line to a drive parameter or a variable watch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;
using Seldelio.AP.Common;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.InputAssistant;
using Seldelio.Common;
using Seldelio.Common.Command;
using _3S;
using _3S.CoDeSys;
using System.Collections.ObjectModel;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Online;
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows.Threading;
using Steema.TeeChart.WPF.Styles;
using Steema.TeeChart.WPF;
using System.Text;
using IToken = _3S.CoDeSys.Core.LanguageModel.IToken;

namespace Seldelio.AP.Scope.Plugin
{
    /// <summary>
    /// Interaction logic for ScopeUC.xaml
    /// </summary>
    public partial class ScopeUC : UserControl, INotifyPropertyChanged
    {
        // Chart
        private Steema.TeeChart.WPF.Tools.NearestPoint nearestScopePoint;
        /// <summary>
        /// Shows the X/Y readout of the scope point nearest the mouse; its text is set in
        /// nearestScopePoint_Change.
        /// </summary>
        private Steema.TeeChart.WPF.Tools.Annotation scopeAnnotation;

        /// <summary>
        /// Readout tool for the rolling chart; the Trigger setter enables it only in HOLD, so
        /// values can be read off a frozen chart.
        /// </summary>
        private Steema.TeeChart.WPF.Tools.NearestPoint nearestChartPoint;
        /// <summary>
        /// Annotation that shows the time and value of the point nearestChartPoint finds.
        /// </summary>
        private Steema.TeeChart.WPF.Tools.Annotation chartAnnotation;

        /// <summary>
        /// The eight scope series in series order, so index i is tScopeChart.Series[i]; this list
        /// is what the drive capture and the CSV read and write fill or save.
        /// </summary>
        private List<Line> scopeLines = new List<Line>();
        /// <summary>
        /// The eight rolling-chart series in series order; chartData is built from this list in the
        /// same order with IDs from 1, so a trace ID n is drawn on chartLines[n - 1].
        /// </summary>
        private List<Line> chartLines = new List<Line>();

        /// <summary>
        /// A DispatcherTimer raises Tick on the UI thread, which lets the tick handler add points
        /// to the chart directly.
        /// </summary>
        private DispatcherTimer timer;
        // 0 - 9 . . ms
        private List<int> times = new List<int>() { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };
        /// <summary>
        /// Tick period in milliseconds; the default 100 is one of the times entries, and the Time
        /// setter copies any new value into timer.Interval.
        /// </summary>
        private int time = 100;

        // 0 - 8 . . samples
        private List<int> samples = new List<int>() { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000 };
        /// <summary>
        /// Used twice: as the most points a rolling-chart line keeps, and in triggered mode as the
        /// tick count after which a capture ends.
        /// </summary>
        private int sample = 10;

        /// <summary>
        /// Ticks sampled since the trigger fired; set back to 0 when a trigger mode is armed and
        /// when a capture ends.
        /// </summary>
        private int triggeredSampleCount;

        // HOLD
        // AUTO - Sample continuously in auto
        // SINGLE - trigger single sample set
        // CONTINUOUS - trigger continuous sample
        private List<string> triggers = new List<string>() { "HOLD", "AUTO", "SINGLE", "CONTINUOUS" };
        /// <summary>
        /// The default AUTO matches the initial flags below: chartRunning true and primed, repeat
        /// and triggered false.
        /// </summary>
        private string trigger = "AUTO";

        /// <summary>
        /// Armed state: while true, each tick watches the trigger channel for a level crossing. The
        /// tick tests chartRunning, then primed, then triggered, and only the first true flag acts.
        /// </summary>
        private bool primed;
        /// <summary>
        /// When true, a finished capture re-arms instead of stopping.
        /// </summary>
        private bool repeat;
        /// <summary>
        /// Set by a detected crossing; while true, each tick samples all channels and counts toward
        /// sample.
        /// </summary>
        private bool triggered;

        /// <summary>
        /// Trigger threshold, compared with the trigger channel's value; set from text through
        /// Level.
        /// </summary>
        private float level;
        
        /// <summary>
        /// Last trigger-channel value seen on the approach side of level. NaN means none yet, and
        /// because every comparison with NaN is false, no crossing can be found until a real value
        /// is stored.
        /// </summary>
        private float lastTriggerValue = float.NaN;

        private List<string> slopes = new List<string>() { "+ve", "-ve" };
        /// <summary>
        /// Trigger channel choices; a channel number n selects chartData[n - 1] in
        /// SampleTriggerChannel.
        /// </summary>
        private ObservableCollection<int> channels = new ObservableCollection<int> { 1, 2, 3, 4, 5, 6, 7, 8 };
        private int channel = 1;
        /// <summary>
        /// "+ve" looks for a rising crossing; any other value takes the falling branch of the
        /// crossing test.
        /// </summary>
        private string slope = "+ve";

        /// <summary>
        /// True only in AUTO: every tick samples all channels without waiting for a trigger.
        /// </summary>
        private bool chartRunning = true;

        /// <summary>
        /// Toggled by the show/hide buttons to collapse or expand the side panels.
        /// </summary>
        private bool showScopeControls = true;
        private bool showChartControls = true;

        /// <summary>
        /// Mirrored into tChartChart's axes by the AutoEnable setters; while false, the Min/Max
        /// properties set the axis range.
        /// </summary>
        private bool rightAxisAuto = true;
        private bool leftAxisAuto = true;

        // Class to handle high speed data collection
        private HighSpeedDriveData highSpeedDriveData = new HighSpeedDriveData();

        // Collection of Data Elements that define the Scope Setup
        private ObservableCollection<IDataElementNode> scopeSetupParameters = new ObservableCollection<IDataElementNode>();

        // Collection of Data Elements that define the Scope Status
        private ObservableCollection<IDataElementNode> scopeStatusParameters = new ObservableCollection<IDataElementNode>();

        // Collection of Data Elements that define the Chart
        private ObservableCollection<ChartLineConfigurationData> chartData = new ObservableCollection<ChartLineConfigurationData>();

        /// <summary>
        /// Created on the first parameter write in WriteParameterValue and reused after that.
        /// </summary>
        private IUploadDownloadManager uploadDownloadManager;

        /// <summary>
        /// Built on first access of WriteOneParameterCommand.
        /// </summary>
        private RelayCommand<IDataElementNode> writeOneParameterCommand;

        private ISeldelioSystemInstance seldelioSystemInstance;
        private IAC30Common5 common;
        private IDeviceObject deviceObject;
        /// <summary>
        /// Scope setup element whose value btnReadFromDrive_Click parses as the number of channels
        /// to fetch; it is also one of the bound setup parameters.
        /// </summary>
        private IDataElementNode channelNode;

        /// <summary>
        /// The order matters: SetupAC30Common must fill common before DriveNetwork or Common are
        /// used, and CreateUpdateTimer runs last so that ticks find both charts ready.
        /// </summary>
        public ScopeUC(IDeviceObject deviceObject)
        {
            this.deviceObject = deviceObject;
            InitializeComponent();
            // Gives the context help system a keyword for this control.
            HelpProvider.SetHelpKeyWord(this, "Chart");
            SetupAC30Common();
            
            // Bindings inside ScopeChartUC resolve against this control's public properties.
            this.ScopeChartUC.DataContext = this;
            SetupScope();
            SetupChart();
            CreateUpdateTimer();
        }

        /// <summary>
        /// Replaces the default Language of every FrameworkElement with the given culture, which
        /// WPF bindings use to format numbers and dates. OverrideMetadata throws if the type's
        /// metadata was already overridden, so a second call is caught and only traced.
        /// </summary>
        private static void SetFrameworkCulture(System.Globalization.CultureInfo culture)
        {
            try
            {
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(culture.Name)));
            }
            catch
            {
                System.Diagnostics.Trace.TraceError("PDQ:SetFrameworkCulture");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// One ChartLineConfigurationData per rolling-chart line, in line order, with IDs 1 to 8.
        /// </summary>
        public ObservableCollection<ChartLineConfigurationData> ChartData
        {
            get { return chartData; }
        }

        public ObservableCollection<IDataElementNode> ScopeSetupParameters
        {
            get { return scopeSetupParameters; }
        }
        public ObservableCollection<IDataElementNode> ScopeStatusParameters
        {
            get { return scopeStatusParameters; }
        }


        /// <summary>
        /// Not cached: every access asks common again for the drive network of deviceObject, so
        /// callers that read it several times make several calls.
        /// </summary>
        public IDriveNetwork DriveNetwork
        {
            get
            {
                return common.GetDriveNetwork(deviceObject);
            }
        }

        public List<int> Times
        {
            get { return times; }
        }

        /// <summary>
        /// Tick period; setting it also updates the timer, so a new rate applies without
        /// restarting.
        /// </summary>
        public int Time
        {
            get { return time; }
            set { time = value; timer.Interval = TimeSpan.FromMilliseconds(time); }
        }

        public List<int> Samples
        {
            get { return samples; }
        }

        /// <summary>
        /// Chart history length and post-trigger capture length in one value.
        /// </summary>
        public int Sample
        {
            get { return sample; }
            set { sample = value; }
        }

        public List<string> Slopes
        {
            get { return slopes; }
        }

        /// <summary>
        /// Compared as a string in the tick handler; the approach-side update only happens for
        /// exactly "+ve" or "-ve".
        /// </summary>
        public string Slope
        {
            get { return slope; }
            set { slope = value; }
        }

        public ObservableCollection<int> Channels
        {
            get { return channels; }
        }

        /// <summary>
        /// 1-based trigger channel; values outside 1 to chartData.Count make SampleTriggerChannel
        /// return NaN, so a crossing is never found.
        /// </summary>
        public int Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        /// <summary>
        /// Selecting a mode resets all four state flags together so the tick handler sees exactly
        /// one state. A string outside the four cases only updates trigger and raises the change,
        /// leaving the flags as they were.
        /// </summary>
        public string Trigger
        {
            get { return trigger; }
            set
            {
                trigger = value;
                switch (value)
                {
                    case "HOLD":
                        // HOLD stops all sampling and keeps the current chart for reading with the
                        // nearest-point tool.
                        chartRunning = false;
                        primed = false;
                        repeat = false;
                        triggered = false;

                        nearestChartPoint.Active = true;
                        chartAnnotation.Active = true;
                        break;

                    case "AUTO":
                        // AUTO samples on every tick.
                        chartRunning = true;
                        primed = false;
                        repeat = false;
                        triggered = false;

                        nearestChartPoint.Active = false;
                        chartAnnotation.Active = false;
                        break;

                    case "SINGLE":
                        chartRunning = false;
                        // SINGLE arms once: after one capture all flags end false and ticks stop
                        // sampling, while Trigger still reads SINGLE.
                        primed = true;
                        repeat = false;
                        triggered = false;
                        // Restarts the capture count and forgets the previous level so the first
                        // tick after arming cannot fire a trigger.
                        triggeredSampleCount = 0;
                        lastTriggerValue = float.NaN;

                        nearestChartPoint.Active = false;
                        chartAnnotation.Active = false;
                        break;

                    case "CONTINUOUS":
                        chartRunning = false;
                        primed = true;
                        // CONTINUOUS arms like SINGLE but sets repeat, so each finished capture
                        // arms again.
                        repeat = true;
                        triggered = false;
                        triggeredSampleCount = 0;
                        lastTriggerValue = float.NaN;

                        nearestChartPoint.Active = false;
                        chartAnnotation.Active = false;
                        break;
                }
                // Raised even when the value is unchanged so bound selectors stay in step.
                OnPropertyChanged("Trigger");
            }
        }

        public List<string> Triggers
        {
            get { return triggers; }
        }

        /// <summary>
        /// float.Parse uses the current culture and throws on text that is not a number there, in
        /// which case level keeps its old value.
        /// </summary>
        public string Level
        {
            get { return level.ToString(); }
            set { level = float.Parse(value); }
        }


        /// <summary>
        /// Switching auto off freezes the right axis at whatever RightMin and RightMax hold, and
        /// they can then be edited.
        /// </summary>
        public bool RightAxisAutoEnable
        {
            get { return rightAxisAuto; }
            set
            {
                rightAxisAuto = value;
                tChartChart.Axes.Right.Automatic = value;
                OnPropertyChanged("RightAxisAutoEnable");
            }
        }
        /// <summary>
        /// Switching auto off freezes the left axis at whatever LeftMin and LeftMax hold, and they
        /// can then be edited.
        /// </summary>
        public bool LeftAxisAutoEnable
        {
            get { return leftAxisAuto; }
            set
            {
                leftAxisAuto = value;
                tChartChart.Axes.Left.Automatic = value;
                OnPropertyChanged("LeftAxisAutoEnable");
            }
        }
      
        /// <summary>
        /// Reads the live axis bound, which auto scaling changes; the tick handler raises change
        /// for all four bounds on every tick so bound fields follow the chart.
        /// </summary>
        public double LeftMin
        {
            get { return tChartChart.Axes.Left.Minimum; }
            set { tChartChart.Axes.Left.Minimum = value; }
        }
        public double LeftMax
        {
            get { return tChartChart.Axes.Left.Maximum; }
            set { tChartChart.Axes.Left.Maximum = value; }
        }
        public double RightMin
        {
            get { return tChartChart.Axes.Right.Minimum; }
            set { tChartChart.Axes.Right.Minimum = value; }
        }
        public double RightMax
        {
            get { return tChartChart.Axes.Right.Maximum; }
            set { tChartChart.Axes.Right.Maximum = value; }
        }

        /// <summary>
        /// Creates a new provider on each access; SetupAC30Common goes through this once per data
        /// element it adds.
        /// </summary>
        public IParameterSetProvider ParameterSetProvider
        {
            get { return Common.CreateParameterSetProvider(null, deviceObject); }
        }

        /// <summary>
        /// Casts the system instance's common object to IAC30Common3 on each access, separately
        /// from the IAC30Common5 held in the common field.
        /// </summary>
        public IAC30Common3 Common
        {
            get { return (IAC30Common3)seldelioSystemInstance.GetAC30Common(); }
        }

        ///<summary>
        /// Fetches common and the scope setup parameters.
        /// </summary>
        private void SetupAC30Common()
        {
            // Any failure ends the method silently, which can leave common and channelNode unset
            // and scopeSetupParameters only partly filled; the members that use them rely on this
            // succeeding.
            try
            {
                seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
                common = (IAC30Common5)seldelioSystemInstance.GetAC30Common();

                // Cleared first so a repeated call does not duplicate entries; the add order is
                // the order the setup list is shown in.
                scopeSetupParameters.Clear();
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1144));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1145));
                // Kept in a field as well as added to the list, because the drive read needs this
                // particular element's value.
                channelNode = ParameterSetProvider.GetDataElement(1146);
                scopeSetupParameters.Add(channelNode);
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1147));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1156));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1165));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1166));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1167));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1168));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1169));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1170));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1171));
                scopeSetupParameters.Add(ParameterSetProvider.GetDataElement(1172));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the rolling chart: eight time-based series, a nearest-point tool that stays off
        /// until HOLD, a readout annotation, chartLines, and one default configuration per line.
        /// Any exception is traced and leaves whatever was set up so far.
        /// </summary>
        private void SetupChart()
        {
            try
            {
                // Setup chart
                tChartChart.Aspect.View3D = false;
                tChartChart.Legend.Visible = false;
                tChartChart.Header.Visible = false;
                tChartChart.Footer.Visible = false;
                tChartChart.Axes.Right.Visible = true;
                tChartChart.Axes.Left.Grid.Visible = true;
                tChartChart.Axes.Right.Grid.Visible = false;

                tChartChart.Header.Lines = new string[] { "Chart" };
                tChartChart.Name = "Chart";
                tChartChart.Panel.Brush.Color = Colors.White;

                Line line1 = new Line();
                Line line2 = new Line();

                Line line3 = new Line();
                Line line4 = new Line();

                Line line5 = new Line();
                Line line6 = new Line();

                Line line7 = new Line();
                Line line8 = new Line();

                nearestChartPoint = new Steema.TeeChart.WPF.Tools.NearestPoint(tChartChart.Chart);
                nearestChartPoint.Series = line1;
                nearestChartPoint.Size = 5;
                nearestChartPoint.Brush.Color = Colors.Black;
                nearestChartPoint.Pen.Color = Colors.Black;
                nearestChartPoint.Change += nearestChartPoint_Change;
                // Off to match the initial AUTO mode; the Trigger setter switches it on for HOLD.
                nearestChartPoint.Active = false;
                chartAnnotation = new Steema.TeeChart.WPF.Tools.Annotation(tChartChart.Chart);
                chartAnnotation.Position = Steema.TeeChart.WPF.Tools.AnnotationPositions.LeftTop;
                chartAnnotation.Active = true;

                tChartChart.Series.Add(line1);
                tChartChart.Series.Add(line2);
                tChartChart.Series.Add(line3);
                tChartChart.Series.Add(line4);
                tChartChart.Series.Add(line5);
                tChartChart.Series.Add(line6);
                tChartChart.Series.Add(line7);
                tChartChart.Series.Add(line8);

                // Read back from Series in the order added, so chartLines[i] is the i-th line
                // created above.
                chartLines.Add((Line)tChartChart.Series[0]);
                chartLines.Add((Line)tChartChart.Series[1]);
                chartLines.Add((Line)tChartChart.Series[2]);
                chartLines.Add((Line)tChartChart.Series[3]);
                chartLines.Add((Line)tChartChart.Series[4]);
                chartLines.Add((Line)tChartChart.Series[5]);
                chartLines.Add((Line)tChartChart.Series[6]);
                chartLines.Add((Line)tChartChart.Series[7]);

                // IDs start at 1, which ChartTraceSample relies on when it indexes
                // chartLines[traceNumber - 1].
                int id = 1;
                foreach (Line line in chartLines)
                {
                    // Add a default line config data
                    chartData.Add(new ChartLineConfigurationData(line, id++, line.Color));
                }

                // Plain white walls with partial gradient transparency for the 2D view.
                tChartChart.Walls.Back.Brush.Color = Colors.White;
                tChartChart.Walls.Bottom.Brush.Color = Colors.White;
                tChartChart.Walls.Bottom.Brush.Gradient.Transparency = 30d;
                tChartChart.Walls.Bottom.Gradient.Transparency = 30d;
                tChartChart.Walls.Left.Brush.Color = Colors.White;
                tChartChart.Walls.Left.Brush.Gradient.Transparency = 30d;
                tChartChart.Walls.Left.Gradient.Transparency = 30d;


                //// Setup data series
                ((Line)tChartChart.Series[0]).Cursor = Cursors.Cross;
                ((Line)tChartChart.Series[0]).LinePen.Color = Colors.Red;
                ((Line)tChartChart.Series[0]).Marks.Symbol.Shadow.Height = 1d;
                ((Line)tChartChart.Series[0]).Marks.Symbol.Shadow.Visible = true;
                ((Line)tChartChart.Series[0]).Marks.Symbol.Shadow.Width = 1d;
                ((Line)tChartChart.Series[0]).Title = "Line1";
                ((Line)tChartChart.Series[0]).XValues.DataMember = "X";
                ((Line)tChartChart.Series[0]).XValues.Order = Steema.TeeChart.WPF.Styles.ValueListOrder.Ascending;
                ((Line)tChartChart.Series[0]).YValues.DataMember = "Y";
                ((Line)tChartChart.Series[0]).VertAxis = Steema.TeeChart.WPF.Styles.VerticalAxis.Left;
                ((Line)tChartChart.Series[1]).Cursor = Cursors.Cross;
                ((Line)tChartChart.Series[1]).LinePen.Color = Colors.Green;
                ((Line)tChartChart.Series[1]).Marks.Symbol.Shadow.Height = 1d;
                ((Line)tChartChart.Series[1]).Marks.Symbol.Shadow.Visible = true;
                ((Line)tChartChart.Series[1]).Marks.Symbol.Shadow.Width = 1d;
                ((Line)tChartChart.Series[1]).Title = "Line2";
                ((Line)tChartChart.Series[1]).XValues.DataMember = "X";
                ((Line)tChartChart.Series[1]).XValues.Order = Steema.TeeChart.WPF.Styles.ValueListOrder.Ascending;
                ((Line)tChartChart.Series[1]).YValues.DataMember = "Y";
                ((Line)tChartChart.Series[1]).VertAxis = Steema.TeeChart.WPF.Styles.VerticalAxis.Left;
            }
            catch (Exception ex)
            {
                // Setup failures are only traced; the control stays up with a partly configured
                // chart.
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        /// <summary>
        /// Builds the scope chart the same way as the rolling chart, except that its nearest-point
        /// tool is never switched off here, the second series is drawn on the right axis, and both
        /// series are filled with preview data.
        /// </summary>
        private void SetupScope()
        {
            try
            {
                // Setup chart
                tScopeChart.Graphics3D.BufferStyle = Steema.TeeChart.WPF.Drawing.BufferStyle.Wide;
                // Flat 2D view with no legend, header or footer, and a visible right axis for the
                // second series.
                tScopeChart.Aspect.View3D = false;
                tScopeChart.Legend.Visible = false;
                tScopeChart.Header.Visible = false;
                tScopeChart.Footer.Visible = false;

                tScopeChart.Axes.Right.Visible = true;

                tScopeChart.Header.Lines = new string[] { "Scope" };
                tScopeChart.Name = "Scope";
                tScopeChart.Panel.Brush.Color = Colors.White;

                Line line1 = new Line();
                Line line2 = new Line();

                Line line3 = new Line();
                Line line4 = new Line();

                Line line5 = new Line();
                Line line6 = new Line();

                Line line7 = new Line();
                Line line8 = new Line();

                // Readout tool bound to the first scope series; its Change event updates
                // scopeAnnotation.
                nearestScopePoint = new Steema.TeeChart.WPF.Tools.NearestPoint(tScopeChart.Chart);
                nearestScopePoint.Series = line1;
                nearestScopePoint.Size = 5;
                nearestScopePoint.Brush.Color = Colors.Black;
                nearestScopePoint.Pen.Color = Colors.Black;
                nearestScopePoint.Change += nearestScopePoint_Change;
                scopeAnnotation = new Steema.TeeChart.WPF.Tools.Annotation(tScopeChart.Chart);
                scopeAnnotation.Position = Steema.TeeChart.WPF.Tools.AnnotationPositions.LeftTop;
                scopeAnnotation.Active = true;

                // All eight series are added before scopeLines is filled, because the list is read
                // back from Series by index.
                tScopeChart.Series.Add(line1);
                tScopeChart.Series.Add(line2);
                tScopeChart.Series.Add(line3);
                tScopeChart.Series.Add(line4);
                tScopeChart.Series.Add(line5);
                tScopeChart.Series.Add(line6);
                tScopeChart.Series.Add(line7);
                tScopeChart.Series.Add(line8);

                scopeLines.Add((Line)tScopeChart.Series[0]);
                scopeLines.Add((Line)tScopeChart.Series[1]);
                scopeLines.Add((Line)tScopeChart.Series[2]);
                scopeLines.Add((Line)tScopeChart.Series[3]);
                scopeLines.Add((Line)tScopeChart.Series[4]);
                scopeLines.Add((Line)tScopeChart.Series[5]);
                scopeLines.Add((Line)tScopeChart.Series[6]);
                scopeLines.Add((Line)tScopeChart.Series[7]);

                tScopeChart.Walls.Back.Brush.Color = Colors.White;
                tScopeChart.Walls.Bottom.Brush.Color = Colors.White;
                tScopeChart.Walls.Bottom.Brush.Gradient.Transparency = 30d;
                tScopeChart.Walls.Bottom.Gradient.Transparency = 30d;
                tScopeChart.Walls.Left.Brush.Color = Colors.White;
                tScopeChart.Walls.Left.Brush.Gradient.Transparency = 30d;
                tScopeChart.Walls.Left.Gradient.Transparency = 30d;


                //// Setup data series
                ((Line)tScopeChart.Series[0]).Cursor = Cursors.Cross;
                ((Line)tScopeChart.Series[0]).LinePen.Color = Colors.Red;
                ((Line)tScopeChart.Series[0]).Marks.Symbol.Shadow.Height = 1d;
                ((Line)tScopeChart.Series[0]).Marks.Symbol.Shadow.Visible = true;
                ((Line)tScopeChart.Series[0]).Marks.Symbol.Shadow.Width = 1d;
                ((Line)tScopeChart.Series[0]).Title = "Line1";
                ((Line)tScopeChart.Series[0]).XValues.DataMember = "X";
                ((Line)tScopeChart.Series[0]).XValues.Order = Steema.TeeChart.WPF.Styles.ValueListOrder.Ascending;
                ((Line)tScopeChart.Series[0]).YValues.DataMember = "Y";
                ((Line)tScopeChart.Series[0]).VertAxis = Steema.TeeChart.WPF.Styles.VerticalAxis.Left;
                ((Line)tScopeChart.Series[1]).Cursor = Cursors.Cross;
                ((Line)tScopeChart.Series[1]).LinePen.Color = Colors.Green;
                ((Line)tScopeChart.Series[1]).Marks.Symbol.Shadow.Height = 1d;
                ((Line)tScopeChart.Series[1]).Marks.Symbol.Shadow.Visible = true;
                ((Line)tScopeChart.Series[1]).Marks.Symbol.Shadow.Width = 1d;
                ((Line)tScopeChart.Series[1]).Title = "Line2";
                ((Line)tScopeChart.Series[1]).XValues.DataMember = "X";
                ((Line)tScopeChart.Series[1]).XValues.Order = Steema.TeeChart.WPF.Styles.ValueListOrder.Ascending;
                ((Line)tScopeChart.Series[1]).YValues.DataMember = "Y";
                ((Line)tScopeChart.Series[1]).VertAxis = Steema.TeeChart.WPF.Styles.VerticalAxis.Right;

                // Preview data: 999 points per series with noise that shrinks toward the middle.
                // For j = 1 the spread is 499, so add falls in -249 to 249, series 0 is near 999
                // and series 1 near 0. At j = 500 the spread is 0, r.Next(0) returns 0, and the
                // series sit at exactly 500 and 250.
                Random r = new Random();
                for (int j = 1; j < 1000; j++)
                {
                    int add = (r.Next(System.Math.Abs(500 - j))) - System.Math.Abs(500 - j) / 2;
                    ((Line)tScopeChart.Series[0]).Add(1000 - j + add);
                    ((Line)tScopeChart.Series[1]).Add(j / 2 + add);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex);
            }
        }

        private void CreateUpdateTimer()
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(time);
            // Runs every Time milliseconds and acts according to whichever of chartRunning, primed
            // or triggered is true first. The four axis properties are raised on every tick,
            // whatever the mode.
            timer.Tick += new EventHandler((s, a) =>
                {
                    // HOLD / AUTO / SINGLE / CONTINUOUS
                    if (chartRunning)
                    {
                        // AUTO: one point per enabled, configured trace on each tick.
                        SampleAllChannels();
                    }
                    else if (primed)
                    {
                        // If single or repeat sample trigger channel and look for threshold and slope
                        float val = SampleTriggerChannel();
                        if (lastTriggerValue != double.NaN)
                        {
                            if (slope == "+ve")
                            {
                                // Rising crossing: the previous stored value was at or below level
                                // and the new one is above it. With level 5, a stored 4 followed
                                // by 6 fires; a NaN sample never fires because both comparisons
                                // are false.
                                if (lastTriggerValue <= level && val > level)
                                {
                                    primed = false;
                                    triggered = true;
                                }
                            }
                            else
                            {
                                // Falling crossing: the previous stored value was at or above
                                // level and the new one is below it. With level 5, a stored 6
                                // followed by 4 fires.
                                if (lastTriggerValue >= level && val < level)
                                {
                                    primed = false;
                                    triggered = true;
                                }
                            }
                        }
                        // Only values on the approach side are stored. With "+ve" and level 5, a
                        // signal armed at 7 stores nothing until it drops below 5, so it must fall
                        // under the level before a rise can fire.
                        if (slope == "+ve" && val < level)
                        {
                            lastTriggerValue = val;
                        }
                        else if (slope == "-ve" && val > level)
                        {
                            lastTriggerValue = val;
                        }

                    }
                    else if (triggered)
                    {
                        // Sample these parameters for number of samples
                        SampleAllChannels();
                        // The tick that fires the trigger does not sample; capture starts on the
                        // next tick.
                        triggeredSampleCount++;
                        // The count is checked after incrementing with >, so sample + 1 ticks are
                        // charted; with sample 10 that is 11 points per trace.
                        if (triggeredSampleCount > sample)
                        {
                            triggeredSampleCount = 0;
                            if (repeat)
                            {
                                // lastTriggerValue still holds the pre-trigger value below level,
                                // so after re-arming the first sample above level fires again at
                                // once.
                                primed = true;
                                triggered = false;
                            }
                            else
                            {
                                // SINGLE ends here with every flag false, so later ticks only
                                // raise the axis properties until another mode is chosen.
                                primed = false;
                                triggered = false;
                            }
                        }
                    }

                    // Keeps bound axis-range fields in step with auto scaling.
                    OnPropertyChanged("RightMin");
                    OnPropertyChanged("RightMax");
                    OnPropertyChanged("LeftMin");
                    OnPropertyChanged("LeftMax");
                }
                );

            // Started from the constructor; the timer runs for as long as the control exists.
            timer.Start();
        }

        /// <summary>
        /// Returns the selected channel's current value only when the channel number is in range
        /// and its line is enabled, otherwise NaN, which the crossing test treats as no crossing.
        /// </summary>
        private float SampleTriggerChannel()
        {
            if (channel > 0 && channel <= chartData.Count)
            {
                if ((bool)chartData[channel - 1].Enabled)
                {
                    return chartData[channel - 1].Value;
                }
            }
            return float.NaN;
        }

        /// <summary>
        /// Adds one point to the chart line of each trace that is both enabled and configured;
        /// other traces are skipped without a point.
        /// </summary>
        private void SampleAllChannels()
        {
            // Sample all enabled and configured trace channels (up to 8)
           
            foreach (ChartLineConfigurationData config in chartData)
            {
                if ((bool)config.Enabled && config.Configured)
                {
                    // Each configuration's ID picks its chart line, as set up in SetupChart.
                    ChartTraceSample(config.ID, config.Value);
                }
            }
        }


        ///<summary>
        /// Called to update the chart with the most recent sample value of the given trace.
        /// Ensures that the chart history doesn't exceed the specified sample count.
        ///</summary>
        private void ChartTraceSample(int traceNumber, float val)
        {
            // An out-of-range trace number, such as 0 giving index -1, throws inside the try and
            // is ignored, so no point is added.
            try
            {
                if (traceNumber <= chartLines.Count)
                {
                    // X is the wall-clock time of the tick, which nearestChartPoint_Change turns
                    // back into a time with DateTime.FromOADate.
                    chartLines[traceNumber -1].Add(DateTime.Now, val);
                    // At most one oldest point is removed per add, so a line holds sample points
                    // once full; a line that is already longer than a reduced Sample keeps its
                    // length.
                    if (chartLines[traceNumber - 1].Count > sample)
                    {
                        chartLines[traceNumber - 1].Delete(0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Walks every sub-object below each given root through the object manager's meta-object
        /// stubs, recursing depth-first.
        /// </summary>
        private static void GetObjects(int nProjectHandle, Guid[] guids)
        {
            foreach (Guid guid in guids)
            {
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, guid);
                GetSubObjects(nProjectHandle, metaObjectStub.SubObjectGuids, 1);
            }
        }

        /// <summary>
        /// Recurses into each sub-object's children; indent grows by one per level and is only
        /// passed down.
        /// </summary>
        private static void GetSubObjects(int nProjectHandle, Guid[] subObjectGuids, int indent)
        {
            foreach (Guid subObjectGuid in subObjectGuids)
            {
                IMetaObjectStub metaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, subObjectGuid);
                GetSubObjects(nProjectHandle, metaObjectStub.SubObjectGuids, indent + 1);
            }
        }

        #region AssistingFunctions

        /// <summary>
        /// Accepts only non-null variables of a basic or string type, such as numbers and booleans;
        /// structured types are rejected.
        /// </summary>
        internal bool _FilterConditionVariables(IPreCompileContext pcc, ISignature signature, IVariable variable, ISignature signTopLevel, ISignature signCurrent)
        {
            if (variable == null)
                return false;
            if (variable.Type.Class != TypeClass.TypeBasic && variable.Type.Class != TypeClass.TypeString)
                return false;
            return true;
        }

        /// <summary>
        /// Point is -1 when no point is near the mouse; any indexing failure while the series
        /// changes is ignored and the old text stays.
        /// </summary>
        void nearestScopePoint_Change(object sender, EventArgs e)
        {
            if (nearestScopePoint.Point > -1)
            {
                try
                {
                    scopeAnnotation.Text = "X: " + nearestScopePoint.Series.XValues[nearestScopePoint.Point] + " Y: " + nearestScopePoint.Series.YValues[nearestScopePoint.Point];
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Chart X values are stored as OLE automation dates, so they are converted back to a time
        /// and shown to tenths of a second.
        /// </summary>
        void nearestChartPoint_Change(object sender, EventArgs e)
        {
            if (nearestChartPoint.Point > -1)
            {
                try
                {
                    DateTime t = DateTime.FromOADate(nearestChartPoint.Series.XValues[nearestChartPoint.Point]);
                    chartAnnotation.Text = "X: " + t.ToString("HH:mm:ss.f") + "  Y: " + nearestChartPoint.Series.YValues[nearestChartPoint.Point];
                }
                catch
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Collapses the scope control panel to a 30-pixel column with only the toggle button, or
        /// expands it to 480; the button arrow shows which way it will move.
        /// </summary>
        private void btnShowHide_Click(object sender, RoutedEventArgs e)
        {
            showScopeControls = !showScopeControls;

            if (showScopeControls)
            {
                btnShowHide.Content = "<";
                scopeControlGrid.ColumnDefinitions[0].Width = new GridLength(480);
                ScopeControls.Visibility = Visibility.Visible;
            }
            else
            {
                btnShowHide.Content = ">";
                scopeControlGrid.ColumnDefinitions[0].Width = new GridLength(30);
                ScopeControls.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Read from drive.
        /// </summary>
        private void btnReadFromDrive_Click(object sender, RoutedEventArgs e)
        {
            // The scope series are cleared before the read, so a channel count that fails to parse
            // leaves an empty scope.
            if (DriveNetwork != null && DriveNetwork.SelectedDrive != null)
            {
                // Clear display
                foreach (Line line in scopeLines)
                {
                    line.Clear();
                }

                int numberOfChannels = 0;
                // The channel count comes from channelNode's current value; the capture is then
                // read from the selected drive's IP address straight into scopeLines.
                if (int.TryParse(channelNode.Value.ToString(), out numberOfChannels))
                {
                    // Get data from drive
                    highSpeedDriveData.GetDataFromDrive(numberOfChannels, DriveNetwork.SelectedDrive.IPAddress.ToString(), scopeLines);
                }
            }
        }

        ///<summary>
        /// Write a parameter value to drive.
        ///</summary>
        private void WriteParameterValue(IDataElementNode dataElementNode)
        {
            // The manager is created once with the drive network cast to IDriveNetwork4 and reused
            // for all later writes.
            if (uploadDownloadManager == null)
            {
                uploadDownloadManager = common.CreateUploadDownloadManager(DriveNetwork as IDriveNetwork4, SystemInstances.Engine.MessageService, SystemInstances.Engine, null, null);
            }
            // Forces the element's current value to the drive.
            uploadDownloadManager.ForceWriteParameterValue(dataElementNode);
        }

        /// <summary>
        /// Read oscilloscope data from file.
        /// </summary>
        private void btnReadFromFile_Click_1(object sender, RoutedEventArgs e)
        {
            // A Windows Forms dialog is used from WPF; only CSV files are offered.
            System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();

            fd.Title = "Open oscilloscope data";
            fd.DefaultExt = ".csv";
            fd.Filter = "Oscilloscope data Files (.csv)|*.csv";
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Replaces the scope series' contents with the file's pairs.
                ReadFromCsvFile(fd.FileName, scopeLines);
            }
        }

        /// <summary>
        /// Write oscilloscope data to file.
        /// </summary>
        private void btnWriteToFile_Click_1(object sender, RoutedEventArgs e)
        {
            // Same CSV filter as the read dialog, so a saved file can be read back.
            System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog();

            fd.Title = "Save oscilloscope data";
            fd.DefaultExt = ".csv";
            fd.Filter = "Oscilloscope data Files (.csv)|*.csv";
            if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Saves all eight scope series, in the column layout that ReadFromCsvFile expects.
                WriteToCsvFile(fd.FileName, scopeLines);
            }
        }

        private void ReadFromCsvFile(string filename, List<Line> lines)
        {
            // Existing points are removed first so the file replaces, not appends to, the display.
            foreach (Line line in lines)
            {
                line.Clear();
            }

            StreamReader sr = new StreamReader(filename);
            string currentLine = string.Empty;
            // Reads until ReadLine returns null at end of file; a blank line splits into one empty
            // field and adds nothing.
            while (currentLine != null)
            {
                currentLine = sr.ReadLine();
                if (currentLine != null)
                {
                    string[] values = currentLine.Split(',');
                    for (int i = 0; i < lines.Count; i++)
                    {
                        float val1, val2;
                        if (values.Length >= ((i * 2) + 2))
                        {
                            // Invariant culture matches the writer, so files move between locales;
                            // both values of a pair must parse.
                            if (float.TryParse(values[i * 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val1) && float.TryParse(values[(i * 2) + 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val2))
                            {
                                lines[i].Add(val1, val2);
                            }
                        }
                    }
                }                
            }
            sr.Close();
        }

        private void WriteToCsvFile(string filename, List<Line> lines)
        {
            // Creates or overwrites the file.
            StreamWriter sw = new StreamWriter(filename);
            StringBuilder sb = new StringBuilder();

            // The row count is the longest line's point count. Shorter lines contribute an empty
            // pair to the later rows so that every line keeps its own columns.
            int maxCount = 0;
            foreach (Line line in lines)
            {
                if (line.Count > maxCount)
                {
                    maxCount = line.Count;
                }
            }

            for (int i = 0; i < maxCount; i++)
            {
                // One row per point index, built in the StringBuilder.
                sb.Clear();
                foreach (Line line in lines)
                {
                    if (i < line.Count)
                    {
                        // Invariant culture keeps the decimal point as '.', so the comma stays a
                        // field separator only.
                        sb.Append(line[i].X.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sb.Append(",");
                        sb.Append(line[i].Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        sb.Append(",");
                    }
                    else
                    {
                        // An empty pair keeps later lines in their own columns.
                        sb.Append(",,");
                    }
                }
                sb.Remove(sb.Length - 1, 1);
                sw.WriteLine(sb.ToString());
            }
            sw.Close();
        }

        /// <summary>
        /// Parses the hex text as the 32-bit pattern of a float and reinterprets it; BitConverter
        /// uses the machine byte order both ways, so "3F800000" yields 1.0 and "BF800000" yields
        /// -1.0.
        /// </summary>
        private float HexToFloat(string hexString)
        {
            Int32 intValue = Int32.Parse(hexString, System.Globalization.NumberStyles.AllowHexSpecifier);
            byte[] floatBytes = BitConverter.GetBytes(intValue);
            return BitConverter.ToSingle(floatBytes, 0);
        }


        public ICommand WriteOneParameterCommand
        {
            get
            {
                if (this.writeOneParameterCommand == null)
                {
                    // Created on first access and reused, so bindings always get the same command
                    // instance.
                    writeOneParameterCommand = new RelayCommand<IDataElementNode>(parameter => this.WriteOneParameter(parameter));
                }
                return this.writeOneParameterCommand;
            }
        }

        /// <summary>
        /// Connects to the online device first if it is not connected, then writes the element; any
        /// failure shows an error message and traces it instead of throwing.
        /// </summary>
        public void WriteOneParameter(IDataElementNode dataElementNode)
        {
            try
            {
                if (DriveNetwork != null && DriveNetwork.OnlineDevice != null && !DriveNetwork.OnlineDevice.IsConnected)
                {
                    DriveNetwork.OnlineDevice.Connect();
                }
                WriteParameterValue(dataElementNode);
            }
            catch (Exception)
            {
                SystemInstances.Engine.MessageService.Error(" Error writing parameter");
                System.Diagnostics.Trace.TraceError("PDQ:WriteOneParameter");
            }
        }

        private RelayCommand<object> inputAssistantCommand;
        public ICommand InputAssistantCommand
        {
            get
            {
                if (this.inputAssistantCommand == null)
                {
                    // Created on first access; the command argument is the chart line's
                    // configuration object.
                    inputAssistantCommand = new RelayCommand<object>(lineData => this.ShowAssistant(lineData));
                }
                return this.inputAssistantCommand;
            }
        }

        /// <summary>
        /// Lets the user pick a drive parameter or a PLC variable for one chart line. A pick
        /// starting with PARAM is matched to a parameter by visible name; anything else is scanned
        /// as a POU name followed by a member path and becomes an online watch. Any failure is
        /// ignored and the line stays as it was.
        /// </summary>
        public void ShowAssistant(object lineData)
        {
            try
            {
                ChartLineConfigurationData data = lineData as ChartLineConfigurationData;

                if (data != null)
                {
                    // Three categories are created, but only the parameter category is offered to
                    // the assistant below.
                    IInputAssistantCategory2 traceVariablesCategory = ComponentManager.Singleton.CreateInstance<IInputAssistantCategory2>(Seldelio.Common.CoDeSysGuids.GUID_CATEGORY_TRACE_VARIABLES);
                    IInputAssistantCategory2 parameterCategory = ComponentManager.Singleton.CreateInstance<IInputAssistantCategory2>(Seldelio.Common.CoDeSysGuids.GUID_CATEGORY_PARAMETER);
                    IInputAssistantCategory2 globalVariablesCategory = ComponentManager.Singleton.CreateInstance<IInputAssistantCategory2>(Seldelio.Common.CoDeSysGuids.GUID_CATEGORY_GLOBAL_VARIABLES);

                    // Restricts the parameter category to variables.
                    parameterCategory.SetFlag(CategoryFlags.OnlyVariables, true);

                    IInputAssistantCategory[] categories = new IInputAssistantCategory[1];
                    categories[0] = parameterCategory;


                    // The primary project's handle and active application give the assistant its
                    // browsing context.
                    int nProjectHandle = -1;
                    nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    Guid guid = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication).ObjectGuid;

                    IInputAssistantService inputAssistantService = ComponentManager.Singleton.CreateInstance<IInputAssistantService>(Seldelio.Common.CoDeSysGuids.GUID_INPUTASSISTANTSERVICE);

                    if (inputAssistantService != null)
                    {
                        string variable = inputAssistantService.Invoke(categories, null, null, null, null, null, nProjectHandle, guid, SystemInstances.FrameForm);

                        // If parameter:1147:Name
                        if (variable.ToUpperInvariant().StartsWith("PARAM"))
                        {
                            // Takes the text after the last colon as the visible name, in upper
                            // case, for a case-insensitive match.
                            string visibleName = variable.Substring(variable.LastIndexOf(':') + 1).ToUpperInvariant();

                            // The first parameter whose visible name matches is bound; with no
                            // match the line is left unchanged.
                            foreach (IDataElementNode paramDefinition in ParameterSetProvider.GetDataElements())
                            {
                                if (paramDefinition.VisibleName.ToUpperInvariant() == visibleName)
                                {
                                    data.SetParameter((IDataElementNode2)paramDefinition);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // Scans the picked text into tokens for the POU-and-member test below.
                            IScanner scanner = SystemInstances.LanguageModelMgr.CreateScanner(variable, false, false, false, false);
                            IToken token1, token2;
                            // Normalerweise bekommt man bei GetNext als erstes immer TokenType.TtIdentifier für eine POU.
                            // Wenn dem so ist, dann ist das aber nur ein halbfertiger Variablenname (also eine POU), folglich darf auf keinen Fall der Member-Operator
                            // folgen. Wenn dieser dennoch folgt, dann ist das kein gültiger Variablenname oder die Assistentenauswertung stimmt nicht und der Member-Operator
                            // wurde nicht mit in den Variablennamen kodiert.
                            // In allen anderen Fällen sollte der erste Wert gleich TtIdentifierMember sein, da dann eine Variable vorliegt und keine POU.

                            // then TtIdentifierMember eg. inst.pou1
                            // eg. if variable == inst.pou1 scanner.GetNext then gives (omitting tokens) TtIdentifierMember with text inst.

                            ICompileContext compileContext = SystemInstances.LanguageModelMgr.GetCompileContext(SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);

                            // Without a compile context no signature can be looked up, so nothing
                            // is bound.
                            if (compileContext == null)
                                return;

                            Guid guidPou = Guid.Empty;

                            // Requires an identifier followed by one specific operator token; the
                            // second token is read only when the first one is an identifier.
                            if (scanner.GetNext(out token1) == TokenType.TtIdentifier &&
                                scanner.GetNext(out token2) == TokenType.TtOperator &&
                                (int)scanner.GetOperator(token2) == 162)
                            {
                                // assume identifier is top level pou and try and get signature
                                string name = scanner.GetIdentifier(token1);
                                // If no signature has this name, guidPou stays Guid.Empty.
                                ISignature top = compileContext.GetSignature(name);
                                if (top != null)
                                    guidPou = top.ObjectGuid;

                                // The remaining token texts are joined without separators into the
                                // member path; for "Main.speed", name is "Main" and remain is
                                // "speed".
                                StringBuilder sb = new StringBuilder();
                                while (scanner.GetNext(out token2) != TokenType.TtNull)
                                {
                                    sb.Append(scanner.GetTokenText(token2));
                                }

                                string remain = sb.ToString();

                                // No signature for the POU means no binding is made.
                                ISignature pouSignature = compileContext.GetSignature(guidPou);
                                if (pouSignature == null)
                                    return;

                                // A watch is created only when the member path exists in the POU's
                                // scope.
                                if (pouSignature[remain] != null // check if variable exists in this scope
                                    )
                                {
                                    // Builds a variable reference in the active application and an
                                    // online watch on it, which the line then takes as its source.
                                    IVarRef varRef = SystemInstances.LanguageModelMgr.GetVarReference(SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication, name, remain);
                                    IOnlineVarRef onlineVarRef = SystemInstances.OnlineMgr.CreateWatch(varRef);
                                    data.SetVariable(onlineVarRef);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private bool CanShowAssistant
        {
            get
            {
                // The assistant is always allowed.
                return true;
            }
        }

        /// <summary>
        /// Collapses the chart control panel to 30 pixels or expands it to 200, the same way the
        /// scope panel toggle does.
        /// </summary>
        private void btnShowHideChart_Click_1(object sender, RoutedEventArgs e)
        {
            showChartControls = !showChartControls;

            if (showChartControls)
            {
                btnShowHideChart.Content = "<";
                ChartControlGrid.ColumnDefinitions[0].Width = new GridLength(200);
                ChartControls.Visibility = Visibility.Visible;
            }
            else
            {
                btnShowHideChart.Content = ">";
                ChartControlGrid.ColumnDefinitions[0].Width = new GridLength(30);
                ChartControls.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Raises PropertyChanged for the given name if anyone has subscribed; bindings use it to
        /// refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
