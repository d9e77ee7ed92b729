using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using _3S.CoDeSys.Core.Online;

using Seldelio.AP.AC30Device.plugin.Model.Scope;
using Seldelio.AP.AC30Device.plugin.View;
using Seldelio.AP.Common.Scope;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.Common.Command;
using Seldelio.Common.Localisation;

using SciChart.Charting;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using SciChart.Data.Numerics;

using System.Xml;
using System.Windows.Threading;

namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    /// <summary>
    /// View model behind the drive scope chart. It owns one ChannelDataVM and one Y axis per scope
    /// channel, shares a single time-based X axis, and keeps the capture state (start, pause, stop)
    /// in step with the drive scope and the controller's login state.
    /// </summary>
    class DriveScopeVM : ViewModelBase
    {
        #region Command Fields

        RelayCommand startCaptureCommand;
        RelayCommand stopCaptureCommand;
        RelayCommand pauseCaptureCommand;

        RelayCommand editScopeTriggerCommand;

        RelayCommand readScopeDataCommand;
        RelayCommand saveScopeDataCommand;

        RelayCommand readChannelSetupCommand;
        RelayCommand saveChannelSetupCommand;

        RelayCommand editScopeChannelsCommand;

        RelayCommand setScopeChannelParameterTagCommand;

        RelayCommand<string> zoomExtendsCommand;

        RelayCommand<object> printChartCommand;

        RelayCommand<object> exportChartToBitmapCommand;

        RelayCommand exportChartToExcelCommand;

        RelayCommand createSpecialScopeVariablesFileCommand;
        #endregion

        #region Other Fields
        List<uint> samplingNumberList;
        ChannelDataVM selectedChannel;
        IWpfPrintAndExportService printService;

        bool isPaused;
        bool isRubberBandZoom;
        bool isOnline;
        readonly ObservableCollection<ChannelDataVM> channelDataVMCollection = new ObservableCollection<ChannelDataVM>();
        ThreadSafeAxisCollection yAxes = new ThreadSafeAxisCollection();
        TimeSpanAxis xAxis = new TimeSpanAxis();
        private readonly IViewportManager _viewportManager = new CustomViewPortManager();

        private bool showCrossHairs = false;
        private bool showTimeWindow = true;
        private double timeWindowSecs = 30;
        private string chartTitle = "AC30 Scope";
        private string newParameterTag;

        private Guid appGuid;

        bool startOfCapture = true;
        private readonly double gapToleranceForAddingNull = 50.0d;  // this is to add a NaN value to chart when disconnected to avoid interpolations for missing data
        #endregion

        #region Command Property Getters

        public ICommand EditScopeTriggerCommand
        {
            get
            {
                if (editScopeTriggerCommand == null)
                {
                    editScopeTriggerCommand = new RelayCommand(() => EditScopeTrigger(), () => CanEditScopeTrigger);
                }
                return editScopeTriggerCommand;
            }
        }

        public ICommand EditScopeChannelsCommand
        {
            get
            {
                if (editScopeChannelsCommand == null)
                {
                    editScopeChannelsCommand = new RelayCommand(() => EditScopeChannels(), () => CanEditScopeChannels);
                }
                return editScopeChannelsCommand;
            }
        }

        public ICommand ReadScopeDataCommand
        {
            get
            {
                if (readScopeDataCommand == null)
                {
                    readScopeDataCommand = new RelayCommand(() => ReadScopeData(), () => CanReadScopeData);
                }
                return readScopeDataCommand;
            }
        }

        public ICommand SaveScopeDataCommand
        {
            get
            {
                if (saveScopeDataCommand == null)
                {
                    saveScopeDataCommand = new RelayCommand(() => SaveScopeData(), () => CanSaveScopeData);
                }
                return saveScopeDataCommand;
            }
        }

        public ICommand CreateSpecialScopeVariablesFileCommand
        {
            get
            {
                if (createSpecialScopeVariablesFileCommand == null)
                {
                    createSpecialScopeVariablesFileCommand = new RelayCommand(() => CreateSpecialScopeVariablesFile(), () => CanCreateSpecialScopeVariablesFile);
                }
                return createSpecialScopeVariablesFileCommand;
            }
        }

        public ICommand ReadChannelSetupCommand
        {
            get
            {
                if (readChannelSetupCommand == null)
                {
                    readChannelSetupCommand = new RelayCommand(() => ReadChannelSetup(), () => CanReadChannelSetup);
                }
                return readChannelSetupCommand;
            }
        }

        public ICommand SaveChannelSetupCommand
        {
            get
            {
                if (saveChannelSetupCommand == null)
                {
                    saveChannelSetupCommand = new RelayCommand(() => SaveChannelSetup(), () => CanSaveChannelSetup);
                }
                return saveChannelSetupCommand;
            }
        }

        public ICommand SetScopeChannelParameterTagCommand
        {
            get
            {
                if (setScopeChannelParameterTagCommand == null)
                {
                    setScopeChannelParameterTagCommand = new RelayCommand(() => SetParameterTag(), () => CanSetParameterTag);
                }
                return setScopeChannelParameterTagCommand;
            }
        }

        public ICommand StartCaptureCommand
        {
            get
            {
                if (startCaptureCommand == null)
                {
                    startCaptureCommand = new RelayCommand(() => StartScope(), () => CanStartScope);
                }
                return startCaptureCommand;
            }
        }

        public ICommand PauseCaptureCommand
        {
            get
            {
                if (pauseCaptureCommand == null)
                {
                    pauseCaptureCommand = new RelayCommand(() => PauseCapture(), () => CanPauseCapture);
                }
                return pauseCaptureCommand;
            }
        }

        public ICommand StopCaptureCommand
        {
            get
            {
                if (stopCaptureCommand == null)
                {
                    stopCaptureCommand = new RelayCommand(() => StopCapture(), () => CanStopCapture);
                }
                return stopCaptureCommand;
            }
        }

        public ICommand ZoomExtentsCommand
        {
            get
            {
                if (zoomExtendsCommand == null)
                {
                    zoomExtendsCommand = new RelayCommand<string>((direction) => ZoomExtents(direction));
                }
                return zoomExtendsCommand;
            }
        }

        public ICommand PrintChartCommand
        {
            get
            {
                if (printChartCommand == null)
                {
                    printChartCommand = new RelayCommand<object>((chart) => PrintChart(chart));
                }
                return printChartCommand;
            }
        }

        public ICommand ExportChartToBitmapCommand
        {
            get
            {
                if (exportChartToBitmapCommand == null)
                {
                    exportChartToBitmapCommand = new RelayCommand<object>((chart) => ExportChartToBitmap(chart));
                }
                return exportChartToBitmapCommand;
            }
        }

        public ICommand ExportChartToExcelCommand
        {
            get
            {
                if (exportChartToExcelCommand == null)
                {
                    exportChartToExcelCommand = new RelayCommand(() => ExportChartToExcel(), () => CanExportChartToExcel);
                }
                return exportChartToExcelCommand;
            }
        }
        #endregion

        public event EventHandler OnDisposed;

        #region Constructors/Destructors

        public DriveScopeVM(IDriveScope4 driveScope, IOnlineManager onlineManager, IWpfPrintAndExportService printService, Guid appGuid, bool isOnline)
        {
            Name = Strings.Scope;
            this.printService = printService;
            this.onlineManager = onlineManager;
            DriveScope = driveScope;
            this.appGuid = appGuid;
            this.isOnline = isOnline;
            SetupOnlineDeviceEventHandlers();
            DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
            DriveScope.ScopeCaptureStarted += DriveScope_ScopeCaptureStarted;
            DriveScope.DataCaptured += DriveScope_DataCaptured;
            InitializeChannels();
            // Axis labels look like 00h:01m:05s.250ms.
            XAxis.TextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            XAxis.CursorTextFormatting = "hh'h:'mm'm:'ss's.'fff'ms'";
            XAxis.VisibleRangeChanged += XAxis_VisibleRangeChanged;
            parameterSearchDelay = new DispatcherTimer();
            parameterSearchDelay.Interval = new TimeSpan(0, 0, 1);
            parameterSearchDelay.Tick += ParameterSearchDelay_Tick;
        }
        #endregion

        #region SetupOnlineDeviceEventHandlers,XAxis_VisibleRangeChanged,Channel Handling methods
        private void SetupOnlineDeviceEventHandlers()
        {
            onlineManager.AfterApplicationLogin += onlineManager_AfterApplicationLogin;
            onlineManager.BeforeApplicationLogout += OnlineManager_BeforeApplicationLogout;
        }

        /// <summary>
        /// Only the logout of this view model's application is handled.
        /// </summary>
        private void OnlineManager_BeforeApplicationLogout(object sender, OnlineCancelEventArgs e)
        {
            if (this.appGuid == e.ObjectGuid)
            {
                this.isOnline = false;
                // Stopping here also refreshes the capture bindings before the Start command is
                // disabled for being offline.
                StopCapture();   // needed as scope will stop even when offline and NO useful data will be received
                CommandManager.InvalidateRequerySuggested();
            }
        }

        void onlineManager_AfterApplicationLogin(object sender, OnlineEventArgs e)
        {
            if (this.appGuid == e.GuidObject)
            {
                // The drive menu may differ after a new login, so the cached document is dropped
                // and reloaded on next use.
                driveMenuXmlDocument = null;  // null - to have it refreshed
                this.isOnline = true;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        void XAxis_VisibleRangeChanged(object sender, SciChart.Charting.Visuals.Events.VisibleRangeChangedEventArgs e)
        {
            if (ShowTimeWindow)
            {
                TimeWindowSecs = e.NewVisibleRange.Diff.TotalSeconds;
            }
        }

        /// <summary>
        /// Called for each batch of captured data. Each list in ChartDataCollection is matched by
        /// position to ChannelDataVMCollection, so both must hold the channels in the same order.
        /// </summary>
        void DriveScope_DataCaptured(object sender, EventArgs e)
        {
            if (DriveScope != null)
            {
                try
                {
                    int i = 0;


                    foreach (var channelDataObjectList in DriveScope.ChartDataCollection)
                    {
                        bool firstSample = true;
                        bool addNull = false;
                        foreach (IChartDataObject chartData in channelDataObjectList)
                        {
                            // Only the first sample of each channel's batch is checked, and only
                            // after the first batch of a capture. If it starts more than
                            // gapToleranceForAddingNull ms after the channel's last plotted time,
                            // a break is added before it. For example, a last time of 10.000 s and
                            // a new first sample at 10.080 s gives an 80 ms gap, so a break is
                            // added; a 10.030 s sample (30 ms) is joined to the line.
                            if (firstSample && !startOfCapture)
                            {
                                var previousCaptureEnd = ChannelDataVMCollection[i].LastTimeStampChart;
                                // TimeSpan.MinValue means the channel has no previous sample, so
                                // no gap can be measured.
                                if (previousCaptureEnd != TimeSpan.MinValue && (chartData.TimeStamp.TotalMilliseconds > previousCaptureEnd.TotalMilliseconds))
                                {
                                    var diff = chartData.TimeStamp.TotalMilliseconds - previousCaptureEnd.TotalMilliseconds;
                                    if (diff > gapToleranceForAddingNull)
                                    {
                                        addNull = true;
                                    }
                                }
                            }
                            ChannelDataVMCollection[i].AddSeriesData(chartData, addNull, firstSample);
                            // The break flag applies to a single sample only. The remaining
                            // samples in the batch are appended without a break.
                            addNull = false;
                            firstSample = false;
                        }
                        i++;
                    }

                    // Moves the view after every batch so a scrolling time window follows the
                    // newest sample.
                    SetTimeBaseExtent(ShowTimeWindow);
                    // From here on, later batches are checked for gaps against the previous batch.
                    startOfCapture = false;
                }
                catch
                {
                    // This exception is misterious, it may be related to a non thread safe access to the Add method of the DataSeries object
                    // If we do not catch the exception the application will crash and so we consider the impact more relevant than the bug itself
                }
            }
        }

        void DriveScope_ScopeCaptureStarted(object sender, EventArgs e)
        {
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            // Capture state and PTP lock can change when a capture starts, so the bindings that
            // depend on them are refreshed.
            OnPropertyChanged("PTPEnabled");
            // Triggered and single captures arrive as a finished block, so the view is zoomed to
            // fit the whole block. Continuous capture keeps its scrolling window.
            if (DriveScope.TriggerMode != TriggerModeEnum.ContinuousCapture)
            {
                ZoomExtents(false);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        void DriveScope_ScopeChannelsChanged(object sender, EventArgs e)
        {
            UpdateChannels();
        }

        /// <summary>
        /// Brings the channel view models in line with DriveScope.CurrentScopeChannels. Channels
        /// are matched by the text of ChannelNo. Channels that are gone are removed, new ones are
        /// added, and existing ones only get their series name refreshed.
        /// </summary>
        private void UpdateChannels()
        {
            // called when channels are changed to make sure scope indizes are kept in sync with drive indizes
            DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
            int count = ChannelDataVMCollection.Count;
            // Goes backwards so that removing an entry does not shift the indices still to be
            // visited.
            for (int i = count - 1; i >= 0; i--)
            {
                ChannelDataVM channelDataVM = ChannelDataVMCollection[i];
                if (channelDataVM != null)
                {
                    IScopeChannel scopeChannel = DriveScope.CurrentScopeChannels.Where(ch => ch.ChannelNo.ToString() == channelDataVM.ChannelNo).FirstOrDefault();
                    if (scopeChannel == null)
                    {
                        // The Y axis is removed together with its channel so that YAxes holds
                        // exactly one axis per channel.
                        YAxes.Remove(channelDataVM.YAxis);
                        channelDataVM.Dispose();
                        ChannelDataVMCollection.Remove(channelDataVM);
                    }
                }
            }
            foreach (IScopeChannel3 scopeChannel in DriveScope.CurrentScopeChannels)
            {
                ChannelDataVM channelDataVM = ChannelDataVMCollection.Where(ch => ch.ChannelNo == scopeChannel.ChannelNo.ToString()).FirstOrDefault();
                if (channelDataVM == null)
                {
                    channelDataVM = new ChannelDataVM(DriveScope.ScopeId, scopeChannel);
                    InstantiateChannelDataSeries(scopeChannel, channelDataVM);
                }
                else
                {
                    // Uses the same name format as InstantiateChannelDataSeries, for example
                    // "Drive1:Speed (rpm)", or "Drive1:Speed" when there are no units.
                    channelDataVM.DataSeries.SeriesName = scopeChannel.ParentDriveName + ":" + scopeChannel.Name + (string.IsNullOrEmpty(scopeChannel.Units) ? string.Empty : " (" + scopeChannel.Units + ")");
                }
            }

            DriveScope.ScopeChannelsChanged += DriveScope_ScopeChannelsChanged;
        }

        /// <summary>
        /// Runs once from the constructor. It numbers the channels 0, 1, 2 and so on in the order
        /// they are listed. That order is also the position used by DriveScope_DataCaptured.
        /// </summary>
        internal void InitializeChannels()
        {
            uint index = 0x00;
            foreach (IScopeChannel3 scopeChannel in DriveScope.CurrentScopeChannels)
            {
                scopeChannel.Index = index;
                ChannelDataVM channelDataVM = new ChannelDataVM(DriveScope.ScopeId, scopeChannel);
                InstantiateChannelDataSeries(scopeChannel, channelDataVM);
                index++;
            }
        }

        /// <summary>
        /// Creates the FIFO series for one channel and registers the channel and its Y axis. A
        /// caller must not add the channel to the collection a second time.
        /// </summary>
        internal void InstantiateChannelDataSeries(IScopeChannel3 scopeChannel, ChannelDataVM channelDataVM)
        {
            channelDataVM.DataSeries = new XyDataSeries<TimeSpan, double>(100);
            channelDataVM.DataSeries.SeriesName = scopeChannel.ParentDriveName + ":" + scopeChannel.Name + (string.IsNullOrEmpty(scopeChannel.Units) ? string.Empty : " (" + scopeChannel.Units + ")");
            // 30 minutes at 2 ms per sample is 1800 s / 0.002 = 900000 points. The 64-bit limit
            // doubles this for double quick capture. When the FIFO is full, the oldest points are
            // dropped.
            if (Environment.Is64BitOperatingSystem)
            {
                channelDataVM.DataSeries.FifoCapacity = 1800000;  // enough capacity for 30 mins of capture in input voltage using double quick capture i.e. 2ms per sample           
            }
            else
            {
                channelDataVM.DataSeries.FifoCapacity = 900000;  // enough capacity for 30 mins of capture in input voltage using quick capture i.e. 2ms per sample
            }

            channelDataVM.ResamplingMode = ResamplingMode.MinMaxWithUnevenSpacing;

            this.ChannelDataVMCollection.Add(channelDataVM);
            this.YAxes.Add(channelDataVM.YAxis);
        }

        /// <summary>
        /// Sets the X range from the first channel's series only, because all channels share one
        /// time base. With a time window, the view shows the last TimeWindowSecs ending at the
        /// newest sample. Without one, it shows the whole series.
        /// </summary>
        private void SetTimeBaseExtent(bool useTimeWindows)
        {
            if (ChannelDataVMCollection.Count > 0)
            {
                XyDataSeries<TimeSpan, double> ds = ChannelDataVMCollection[0].DataSeries as XyDataSeries<TimeSpan, double>;
                if (useTimeWindows)
                {
                    if (ds.HasValues)
                    {
                        TimeSpan last = ds.XValues.Last();
                        TimeSpan first = new TimeSpan(last.Ticks - TimeSpan.FromSeconds(TimeWindowSecs).Ticks);
                        XAxis.VisibleRange = new TimeSpanRange(first, last);
                    }
                }
                else
                {
                    if (ds.HasValues)
                    {
                        TimeSpan last = ds.XValues.Last();
                        TimeSpan first = ds.XValues.First();
                        // Integer division drops the fractional part, so a 12.7 s span gives a
                        // window of 12 s.
                        TimeWindowSecs = (uint)((last.Ticks - first.Ticks) / 10000000); // 10000000 = TimeSpan.FromSeconds(1)
                        XAxis.VisibleRange = new TimeSpanRange(first, last);
                    }
                }
            }
        }

        /// <summary>
        /// Zooms to fit after a capture or a file read. Setting ShowTimeWindow to false also runs
        /// ZoomExtents("All") through its setter.
        /// </summary>
        private void ZoomExtents(bool toggleChannelAutoZoom = true)
        {
            ShowTimeWindow = false;
            SetTimeBaseExtent(false);
            ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
            foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
            {
                IRange range = channelDataVM.YAxis.DataRange;
                // Auto-zoomed channels fit their data. Other channels keep their own fixed Min and
                // Max.
                if (channelDataVM.AutoZoom)
                {
                    channelDataVM.YAxis.VisibleRange = range;
                }
                else
                {
                    channelDataVM.YAxis.VisibleRange.Max = channelDataVM.Max;
                    channelDataVM.YAxis.VisibleRange.Min = channelDataVM.Min;
                }
            }
        }
        #endregion

        #region Tring ParameterSearchDelay
        /// <summary>
        /// Fires once, 1 s after the last change to the search text, so the menu XPath query is not
        /// rerun on every keystroke.
        /// </summary>
        private void ParameterSearchDelay_Tick(object sender, EventArgs e)
        {
            parameterSearchDelay.Stop();
            OnPropertyChanged("DriveMenus");
        }
        #endregion

        #region Triggering methods
        public bool AutoModeNotSupportedMessage
        {
            get { return this.TriggerMode == TriggerModeEnum.Auto; }
        }

        public void EditScopeTrigger()
        {
            var editScopeTriggerDialogWnd = new EditTriggerCW();
            editScopeTriggerDialogWnd.DataContext = this;
            editScopeTriggerDialogWnd.ShowDialog();
            OnPropertyChanged("TriggerMode");
            OnPropertyChanged("ShowTriggerSettings");
            OnPropertyChanged("ShowOffset");
            OnPropertyChanged("AutoModeNotSupportedMessage");
        }

        public bool CanEditScopeTrigger { get { return !DriveScope.ScopeCapturing; } }
        #endregion

        #region Scope Channels Methods
        public void EditScopeChannels()
        {
            if (!ScopeCapturing)
            {
                var editScopeChannelsDialogWnd = new EditChannelsCW();
                // The dialog opens with the first channel selected, which also sets
                // NewParameterTag and shows the parameter search.
                SelectedChannel = ChannelDataVMCollection[0];
                editScopeChannelsDialogWnd.DataContext = this;
                editScopeChannelsDialogWnd.ShowDialog();
            }
        }

        /// <summary>
        /// There is no capturing guard on the command itself. EditScopeChannels checks
        /// ScopeCapturing when it runs.
        /// </summary>
        public bool CanEditScopeChannels { get { return true; } }
        #endregion

        #region Property 

        public uint ChannelCount
        {
            get
            {
                return ((IDriveScope1)DriveScope).ChannelCount;
            }
            set
            {
                ((IDriveScope1)DriveScope).ChannelCount = value;
                OnPropertyChanged("SampleRateInMilliSeconds");
                OnPropertyChanged("ChannelDataVMCollection");
                OnPropertyChanged("ChannelCount");
            }
        }

        public ObservableCollection<ChannelDataVM> ChannelDataVMCollection
        {
            get { return this.channelDataVMCollection; }
        }

        private string parameterSearchString = "";

        public List<uint> ChannelNumbers
        {
            get { return new List<uint>() { 1, 2, 3, 4, 5, 6, 7 }; }
        }
        public string ChartTitle
        {
            get { return this.chartTitle; }
            set
            {
                this.chartTitle = value;
                OnPropertyChanged("ChartTitle");
            }
        }

        public string DriveName
        {
            get
            {
                return ((IDriveScope1)DriveScope).ParentDriveName;
            }
        }

        public IDriveScope4 DriveScope { get; set; }

        private XmlDocument driveMenuXmlDocument = null;
        private readonly IOnlineManager onlineManager;
        private DispatcherTimer parameterSearchDelay;

        /// <summary>
        /// The menu document is loaded once and kept. It is reloaded only after a login clears it.
        /// When search text is given, parameters are matched by a case-insensitive substring of the
        /// name or a substring of pno. With no search text, the children of the document's second
        /// child node are returned.
        /// </summary>
        public XmlNodeList DriveMenus
        {
            get
            {
                if (driveMenuXmlDocument == null)
                {
                    driveMenuXmlDocument = ((IDriveScope1)DriveScope).DriveMenus;
                }

                if (!String.IsNullOrEmpty(ParameterSearchString))
                {
                    // XPath 1.0 has no lower-case function. translate maps A–Z and Æ, Ø and Å to
                    // lower case, so that the name matches the search text, which is lowercased
                    // with ToLowerInvariant.
                    return driveMenuXmlDocument.SelectNodes("//parameter[contains(translate(@name,'ABCDEFGHIJKLMNOPQRSTUVWXYZÆØÅ','abcdefghijklmnopqrstuvwxyzæøå')," + ToXPathLiteral(ParameterSearchString.ToLowerInvariant()) + ") or contains(@pno," + ToXPathLiteral(ParameterSearchString.ToLowerInvariant()) + ")]");
                }
                else return driveMenuXmlDocument.ChildNodes[1].ChildNodes;
            }
        }

        /// <summary>
        /// Quotes a string as an XPath literal. XPath has no escape character, so a value is
        /// wrapped in whichever quote it does not contain. If it contains both, the value is split
        /// at each ' and joined with concat. For example, a'b"c becomes concat('a',"'",'b"c').
        /// </summary>
        private static string ToXPathLiteral(string value)
        {
            if (!value.Contains("'"))
            {
                return "'" + value + "'";
            }
            if (!value.Contains("\""))
            {
                return "\"" + value + "\"";
            }
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        public bool IsRubberBandZoom
        {
            get { return this.isRubberBandZoom; }
            set
            {
                this.isRubberBandZoom = value;
                OnPropertyChanged("IsRubberBandZoom");
                OnPropertyChanged("IsMouseWheelZoom");
            }
        }

        public string NewParameterTag
        {
            get { return this.newParameterTag; }
            set
            {
                this.newParameterTag = value;
                OnPropertyChanged("NewParameterTag");
            }
        }

        public string ParameterSearchString
        {
            get
            {
                return parameterSearchString;
            }
            set
            {
                parameterSearchString = value;
                // Restarting the timer on each change delays the refresh until typing has stopped
                // for 1 s.
                parameterSearchDelay.Stop();
                parameterSearchDelay.Start();
                OnPropertyChanged("ParameterSearchString");
            }
        }

        public bool PTPEnabled
        {
            get
            {
                return ((IDriveScope1)DriveScope).IsPTPLocked;
            }
        }

        public List<uint> SamplingNumberList
        {
            get
            {
                if (samplingNumberList == null)
                {
                    samplingNumberList = new List<uint>();
                    // Gives the choices 1 to 30.
                    for (uint i = 1; i < 31; i++)
                    {
                        samplingNumberList.Add(i);
                    }
                }
                return samplingNumberList;
            }
        }

        public uint SampleNumber
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).SampleNumber : 1;
            }
            set
            {
                ((IDriveScope1)DriveScope).SampleNumber = value;
                OnPropertyChanged("SampleNumber");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public uint SamplingNumber
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).SamplingNumber : 1;
            }
            set
            {
                ((IDriveScope1)DriveScope).SamplingNumber = value;
                OnPropertyChanged("SamplingNumber");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public string SampleRateInMilliSeconds
        {
            get
            {
                return DriveScope == null ? "?" : ((IDriveScope1)DriveScope).SampleRateInMilliSeconds;
            }
        }

        public bool ScopeCapturing
        {
            get
            {
                return DriveScope == null ? false : ((IDriveScope1)DriveScope).ScopeCapturing;
            }
        }

        public bool ScopeNotCapturing
        {
            get
            {
                return !ScopeCapturing;
            }
        }

        public ChannelDataVM SelectedChannel
        {
            get
            {
                return this.selectedChannel;
            }
            set
            {
                this.selectedChannel = value;
                // Shows the channel's current parameter tag as the starting value of the edit box,
                // or "0" when no channel is selected.
                NewParameterTag = SelectedChannel != null ? SelectedChannel.ParameterTag.ToString() : "0";
                OnPropertyChanged("SelectedChannel");
                OnPropertyChanged("ShowDriveParameterSearch");
            }
        }

        private string selectedParameterTag;
        public string SelectedParameterTag
        {
            get
            {
                return selectedParameterTag;
            }
            set
            {
                selectedParameterTag = value;
                NewParameterTag = value;
                OnPropertyChanged("SelectedParameterTag");
            }
        }

        public bool ShowDriveParameterSearch
        {
            get
            {
                return SelectedChannel != null;
            }
        }

        public bool ShowTriggerSettings
        {
            get { return this.TriggerMode == TriggerModeEnum.DelayedTrigger; }
        }

        public bool ShowTimeTickSettings
        {
            get
            {
                return TriggerMode == TriggerModeEnum.DelayedTrigger || TriggerMode == TriggerModeEnum.Trigger || TriggerMode == TriggerModeEnum.SingleCapture || TriggerMode == TriggerModeEnum.Auto;
            }
        }

        public bool ShowCrossHairs
        {
            get { return this.showCrossHairs; }
            set
            {
                this.showCrossHairs = value;
                OnPropertyChanged("ShowCrossHairs");
            }
        }

        public bool ShowOffset
        {
            get
            {
                return TriggerMode == TriggerModeEnum.DelayedTrigger || TriggerMode == TriggerModeEnum.Trigger || TriggerMode == TriggerModeEnum.SingleCapture;
            }
        }

        public bool ShowScrollingMode
        {
            get { return ((IDriveScope1)DriveScope).ShowScrollingMode; }
        }


        public bool ShowTimeWindow
        {
            get
            {
                return this.showTimeWindow;
            }
            // Turning the window off zooms to the full data. Turning it on moves the view back to
            // the newest TimeWindowSecs.
            set
            {
                this.showTimeWindow = value;
                if (!showTimeWindow)
                {
                    ZoomExtents("All");

                }
                else
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("ShowTimeWindow");
            }
        }

        public bool ShowStartStopButtons
        {
            get
            {
                return true;
            }
        }

        public double TimeWindowSecs
        {
            get
            {
                return this.timeWindowSecs;
            }
            // Also set from XAxis_VisibleRangeChanged, so zooming or panning with the mouse in
            // window mode becomes the new window length.
            set
            {
                this.timeWindowSecs = value;
                if (ShowTimeWindow)
                {
                    SetTimeBaseExtent(ShowTimeWindow);
                }
                OnPropertyChanged("TimeWindowSecs");
            }
        }

        public TimeTickEnum TimeTick
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TimeTick : TimeTickEnum.TenthSecond;
            }
            set
            {
                ((IDriveScope1)DriveScope).TimeTick = value;
                OnPropertyChanged("TimeTick");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerDirection : TriggerDirectionEnum.Positive;
            }
            set
            {
                ((IDriveScope1)DriveScope).TriggerDirection = value;
                OnPropertyChanged("TriggerDirection");
            }
        }

        public float TriggerLevel
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerLevel : 0.0f;
            }
            set
            {
                ((IDriveScope1)DriveScope).TriggerLevel = value;
                OnPropertyChanged("TriggerLevel");
            }
        }

        public uint TriggerOffset
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerOffset : (uint)0;
            }
            set
            {
                ((IDriveScope1)DriveScope).TriggerOffset = value;
                OnPropertyChanged("TriggerOffset");
            }
        }

        public TriggerModeEnum TriggerMode
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerMode : TriggerModeEnum.ContinuousCapture;
            }
            set
            {
                ((IDriveScope1)DriveScope).TriggerMode = value;
                OnPropertyChanged("SampleRateInMilliSeconds");
                OnPropertyChanged("ShowTriggerSettings");
                OnPropertyChanged("ShowOffset");
                OnPropertyChanged("ShowTimeTickSettings");
                OnPropertyChanged("TimeTick");
                OnPropertyChanged("TriggerMode");
            }
        }

        public uint TriggerSource
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerSource : (uint)1;
            }
            set
            {
                ((IDriveScope1)DriveScope).TriggerSource = value;
                OnPropertyChanged("TriggerSource");
            }
        }

        public List<uint> TriggerSourceNumbers
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).TriggerSourceNumbers : null;
            }
        }

        public bool UseFastSampleRate
        {
            get { return ((IDriveScope1)DriveScope).UseFastSampleRate; }
            set
            {
                ((IDriveScope1)DriveScope).UseFastSampleRate = value;
                OnPropertyChanged("UseFastSampleRate");
                OnPropertyChanged("SampleRateInMilliSeconds");
            }
        }

        public IViewportManager ViewportManager
        {
            get
            {
                return this._viewportManager;
            }
        }

        public bool WebServerEnabled
        {
            get
            {
                return DriveScope != null ? ((IDriveScope1)DriveScope).WebServerEnabled : false;
            }
        }

        public TimeSpanAxis XAxis
        {
            get
            {
                return this.xAxis;
            }
        }

        public ThreadSafeAxisCollection YAxes
        {
            get
            {
                return yAxes;
            }
            set
            {
                yAxes = value;
                OnPropertyChanged("YAxes");
            }
        }
        #endregion

        #region Read Scope Data and Save Scope Data
        /// <summary>
        /// An empty file name means no file was read, and the plotted data is left as it was.
        /// Otherwise all series are cleared and the file's channels are loaded by position. Any
        /// file channels beyond the current channel count are ignored.
        /// </summary>
        public void ReadScopeData()
        {
            string fileName;
            var scopeChannelsData = ((IDriveScope2)DriveScope).ReadScopeDataFromFile(out fileName);
            if (!string.IsNullOrEmpty(fileName))
            {
                // Clear the existing data
                foreach (ChannelDataVM channelVmData in channelDataVMCollection)
                {
                    channelVmData.DataSeries.Clear(false);
                    channelVmData.Reset();
                }

                int i = 0;
                foreach (var channelDataObjects in scopeChannelsData)      // looping through each channel
                {
                    if (ChannelDataVMCollection.Count > i)
                    {
                        foreach (var channelData in channelDataObjects)    // looping through each channel data
                        {
                            ((XyDataSeries<TimeSpan, double>)ChannelDataVMCollection[i].DataSeries).Append(channelData.TimeStamp, channelData.Value.Value);
                        }
                    }
                    i++;
                }
                OnPropertyChanged("ChannelDataVMCollection");
                ZoomExtents(true);
            }
        }

        bool CanReadScopeData { get { return !ScopeCapturing; } }

        public void SaveScopeData()
        {
            // One X list and one Y list per channel, in channel order, taken straight from the
            // data series.
            List<System.Collections.IList> xCoordinates = new List<System.Collections.IList>();
            List<System.Collections.IList> yCoordinates = new List<System.Collections.IList>();

            foreach (ChannelDataVM channelVmData in channelDataVMCollection)
            {
                xCoordinates.Add(channelVmData.DataSeries.XValues);
                yCoordinates.Add(channelVmData.DataSeries.YValues);
            }
            ((IDriveScope3)DriveScope).SaveScopeDataToFile(xCoordinates, yCoordinates);
        }

        bool CanSaveScopeData { get { return true; } }

        public void CreateSpecialScopeVariablesFile()
        {
            if (DriveScope is ISpecialScopeVariables)
            {
                ((ISpecialScopeVariables)DriveScope).CreateSpecialScopeVariablesFile();
            }
        }

        bool CanCreateSpecialScopeVariablesFile { get { return true; } }


        #endregion

        #region Read and Save Channel Setup

        public void ReadChannelSetup()
        {
            var savedSetupVm = new SavedChannelSetupVM(((IDriveScope2)DriveScope).SaveScopeDataManager);
            var savedSetupDialog = new SavedChannelSetupCW();
            savedSetupDialog.DataContext = savedSetupVm;
            bool? saved = savedSetupDialog.ShowDialog();
            if (saved.HasValue && saved.Value)
            {
                ((IDriveScope2)DriveScope).ReadChannelSetupFromFile();
            }
            OnPropertyChanged("ChannelDataVMCollection");
        }

        bool CanReadChannelSetup { get { return !ScopeCapturing; } }

        public void SaveChannelSetup()
        {
            var saveChannelSetupWnd = new SavedChannelSetupNameCW(ChannelCount + " Ch. " + DriveName);
            bool? saved = saveChannelSetupWnd.ShowDialog();
            if (saved.HasValue && saved.Value)
            {
                string savedScopeSetupName = saveChannelSetupWnd.ChannelSetupName;
                ((IDriveScope2)DriveScope).SaveChannelSetupToFile(savedScopeSetupName);
            }
        }

        bool CanSaveChannelSetup { get { return !ScopeCapturing; } }

        #endregion

        #region SetParameterTag, Capture handling, Zoom and Print

        public void SetParameterTag()
        {
            // Nothing is sent unless both the channel number and the new tag parse as numbers.
            if (uint.TryParse(SelectedChannel.ChannelNo, out uint channelNo))
            {
                if (long.TryParse(NewParameterTag, out long newTag))
                {
                    ((IDriveScope1)DriveScope).SetChannel(channelNo, newTag, null);
                }
            }
        }

        public bool CanSetParameterTag { get { return SelectedChannel != null; } }

        /// <summary>
        /// Resuming after a pause keeps the plotted data and adds a break so that the line is not
        /// drawn across the pause. A fresh start clears all data and restarts the gap check in
        /// DriveScope_DataCaptured.
        /// </summary>
        public void StartScope()
        {
            if (isPaused)
            {
                InsertNullAfterPause();
            }
            else
            {
                startOfCapture = true;
                ClearChannelData();
            }

            ((IDriveScope1)DriveScope).StartCapture();
            isPaused = false;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
            OnPropertyChanged("PTPEnabled");

            CommandManager.InvalidateRequerySuggested();
        }

        void ClearChannelData()
        {
            foreach (ChannelDataVM channelDataVM in channelDataVMCollection)
            {
                channelDataVM.DataSeries.Clear(false);
                channelDataVM.Reset();
            }
            OnPropertyChanged("ChannelDataVMCollection");
        }

        /// <summary>
        /// Start needs a login, and it is not offered in Auto trigger mode, for which
        /// AutoModeNotSupportedMessage is shown.
        /// </summary>
        bool CanStartScope { get { return !ScopeCapturing && isOnline && TriggerMode != TriggerModeEnum.Auto; } }

        /// <summary>
        /// Stops the drive capture but sets isPaused, so that the next start continues the existing
        /// traces instead of clearing them.
        /// </summary>
        public void PauseCapture()
        {
            ((IDriveScope1)DriveScope).StopCapture();
            isPaused = true;
            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }

        /// <summary>
        /// Adds one break per pending chart data object in each channel, matched by position to
        /// ChannelDataVMCollection.
        /// </summary>
        private void InsertNullAfterPause()
        {
            int i = 0;
            foreach (var channelDataObjectList in DriveScope.ChartDataCollection)
            {
                foreach (var chartData in channelDataObjectList)
                {
                    ChannelDataVMCollection[i].AddNullData();
                }
                i++;
            }
        }

        bool CanPauseCapture { get { return ScopeCapturing; } }

        /// <summary>
        /// Can be called when the scope is not capturing, for example on logout. isPaused is reset
        /// only when a capture was actually stopped, and the bindings are refreshed either way.
        /// </summary>
        public void StopCapture()
        {
            if (ScopeCapturing)
            {
                ((IDriveScope1)DriveScope).StopCapture();
                isPaused = false;
            }

            OnPropertyChanged("ScopeCapturing");
            OnPropertyChanged("ScopeNotCapturing");
        }

        bool CanStopCapture { get { return ScopeCapturing; } }

        /// <summary>
        /// Any direction other than "All" only turns the time window off and spans the X axis over
        /// the data. Setting ShowTimeWindow to false re-enters this method with "All", which is
        /// where the animated and Y-axis zoom happens.
        /// </summary>
        public void ZoomExtents(string direction)
        {
            SetTimeBaseExtent(false);
            if (ShowTimeWindow)
            {
                ShowTimeWindow = false;
            }
            if (direction == "All")
            {
                ViewportManager.AnimateZoomExtentsX(TimeSpan.FromMilliseconds(500));
                foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
                {
                    IRange range = channelDataVM.YAxis.DataRange;
                    if (channelDataVM.AutoZoom)
                    {
                        channelDataVM.YAxis.VisibleRange = range;
                    }
                    else
                    {
                        channelDataVM.YAxis.VisibleRange.Max = channelDataVM.Max;
                        channelDataVM.YAxis.VisibleRange.Min = channelDataVM.Min;
                    }
                }
            }
        }

        public void PrintChart(object visual)
        {
            printService.Print(visual);
        }

        public void ExportChartToBitmap(object visual)
        {
            printService.ExportElementToBitmap(visual);
        }


        #endregion

        #region ExportChartToExcel

        /// <summary>
        /// The export runs with a copy of the current culture whose decimal separator is ".". The
        /// original culture is put back afterwards.
        /// </summary>
        public void ExportChartToExcel()
        {
            // Make sure decimal separator is '.' !!!!
            var originalCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            var pointDecimalCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
            pointDecimalCulture.NumberFormat.NumberDecimalSeparator = ".";
            Thread.CurrentThread.CurrentCulture = pointDecimalCulture;

            Dictionary<string, List<IChartDataObject>> scopeChannelsData = new Dictionary<string, List<IChartDataObject>>();
            foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
            {
                var scopeChannelData = new List<IChartDataObject>();
                // Each row is built from the X values first and then filled with the Y value at
                // the same index. This relies on the series holding equal numbers of X and Y
                // values.
                foreach (var timeStamp in channelDataVM.DataSeries.XValues)
                {
                    scopeChannelData.Add(new TmpCharData((TimeSpan)timeStamp, null));
                }

                int i = 0;
                foreach (double yVal in channelDataVM.DataSeries.YValues)
                {
                    scopeChannelData[i].Value = (float)yVal;
                    i++;
                }

                string key = DriveName + ":" + channelDataVM.Name + (!string.IsNullOrEmpty(channelDataVM.Units) ? " (" + channelDataVM.Units + ")" : string.Empty);
                // Two channels can have the same drive, name and units. The channel number is
                // added to the key so that Dictionary.Add does not throw on a duplicate.
                if (scopeChannelsData.ContainsKey(key))
                {
                    // in case of multiple drives on the same network, the key must be made unique so adding the channel index
                    key = key + channelDataVM.ChannelNo;
                }
                scopeChannelsData.Add(key, scopeChannelData);
            }

            printService.ExportToExcel(scopeChannelsData);
            // Set back original culture
            Thread.CurrentThread.CurrentCulture = originalCulture;
        }

        bool CanExportChartToExcel { get { return true; } }

        /// <summary>
        /// A simple time and value pair used only to pass series data to the Excel export.
        /// </summary>
        internal class TmpCharData : IChartDataObject
        {
            public TimeSpan TimeStamp { get; set; }

            public float? Value { get; set; }

            public TmpCharData(TimeSpan timeStamp, float? value)
            {
                TimeStamp = timeStamp;
                Value = value;
            }
        }

        #endregion

        /// <summary>
        /// Raises OnDisposed first, while the channels and the drive scope are still usable. It
        /// then detaches every handler attached in the constructor and disposes the channels and
        /// the drive scope.
        /// </summary>
        public override void Dispose()
        {
            OnDisposed?.Invoke(this, new EventArgs());
            onlineManager.AfterApplicationLogin -= onlineManager_AfterApplicationLogin;
            onlineManager.BeforeApplicationLogout -= OnlineManager_BeforeApplicationLogout;

            foreach (ChannelDataVM channelDataVM in ChannelDataVMCollection)
            {
                channelDataVM.Dispose();
            }

            DriveScope.ScopeChannelsChanged -= DriveScope_ScopeChannelsChanged;
            DriveScope.ScopeCaptureStarted -= DriveScope_ScopeCaptureStarted;
            DriveScope.DataCaptured -= DriveScope_DataCaptured;
            XAxis.VisibleRangeChanged -= XAxis_VisibleRangeChanged;
            ((IDisposable)DriveScope).Dispose();
        }

        #region Equality Members

        /// <summary>
        /// Two view models are equal when their drive scopes report the same parent drive IP
        /// address.
        /// </summary>
        public bool Equals(DriveScopeVM x, DriveScopeVM y)
        {
            return x.DriveScope.ParentDriveIpAddress == y.DriveScope.ParentDriveIpAddress;
        }

        public int GetHashCode(DriveScopeVM obj)
        {
            return obj.GetHashCode();
        }
        #endregion
    }
}
