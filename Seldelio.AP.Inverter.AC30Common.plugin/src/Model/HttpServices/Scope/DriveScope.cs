using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;
using System.Net;
using System.Windows.Threading;
using System.Xml;
using System.Collections;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// Drives one oscilloscope on a networked drive: a 200 ms timer polls drive flags while
    /// capturing, downloads the trace over HTTP and splits it into one chart series per channel.
    /// </summary>
    public class DriveScope : IDriveScope4
    {
        #region Private fields
        private string GET_TRACE_DATA = "http://{0}:8080/_buf/trace.bin";
        private string GET_TRACE_BUFFER1_DATA = "http://{0}:8080/_buf/trace1.bin";
        private string GET_TRACE_BUFFER2_DATA = "http://{0}:8080/_buf/trace2.bin";
        private long PTP_LOCKED = 1688; // Tag - 0x698
        private long WEB_ACCESS = 944;
        private long SCOPE_ENABLE = 1144; // Tag - 0x478
        private long SCOPE_HOLD = 1145; // Tag - 0x479
        private long SCOPE_HALF_BUFFER_FULL = 1755; // Tag - 0x6DB
        private long SCOPE_TRANSFERRING = 1662; // Tag - 0x67E
        private IDriveParameterService3 parameterSvc;
        private DispatcherTimer timer = new DispatcherTimer();
        private bool gettingData = false;
        private WebClient webClient = null;
        private object thisLock = new object(); // For locking operations that could interfere with each other in the timer

        private IScopeSamplingAndTriggerManager scopeSamplingAndTriggerManager;
        private IScopeChannelManager scopeChannelManager;
        private SaveScopeManager saveScopeDataManager;
        private uint numberOfChannels;
        private TriggerModeEnum triggerMode;
        private bool resettingScope;

        #endregion Private fields

        #region Constructor/Destructor

        #region Constructors

        public DriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress, IDriveParameterService1 parameterSvc, IScopeSamplingAndTriggerManager scopeSamplingManager, IScopeChannelManager scopeChannelManager)
        {
            this.ScopeId = scopeId;
            this.ParentDriveName = parentDriveName;
            this.ParentDriveIpAddress = parentDriveIpAddress;
            this.parameterSvc = parameterSvc as IDriveParameterService3;
            this.scopeSamplingAndTriggerManager = scopeSamplingManager;
            this.scopeChannelManager = scopeChannelManager;

            // 200 ms polling period; each tick makes several blocking parameter reads, so a
            // shorter interval adds load on the drive.
            this.timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            this.timer.Tick += new EventHandler(timer_Tick);

            // Channels are read from the drive before the channel manager is switched, so the
            // switch acts on the populated list.
            this.UpdateScopeChannelsFromDrive();
            this.scopeChannelManager.SetScopeChannelsToADDRESS_OSC();
            this.TimeTick = TimeTickEnum._10mS;
            this.ShowScrollingMode = true;
        }

        #endregion Constructors

        public void Dispose()
        {
            if (null != this.timer)
            {
                this.timer.Stop();
                this.timer.Tick -= new EventHandler(timer_Tick);
                this.timer = null;
            }
            if (this.webClient != null)
            {
                this.webClient.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(DownloadDataCompleted);
            }
        }

        #endregion Constructor/Destructor

        #region Events

        public event EventHandler DataCaptured;

        public event EventHandler ScopeCaptureStarted;

        public event EventHandler ScopeCaptureStopped;

        public event EventHandler ScopeChannelsChanged;

        #endregion Events - Accessed

        #region Properties

        public IEnumerable<IEnumerable<IChartDataObject>> AllChartDataCapturesCollection
        {
            get
            {
                return null;
            }
        }

        [Obsolete]
        ObservableCollection<IScopeChannel> IDriveScope1.ChannelCollection
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public uint ChannelCount
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.NoOfChannels;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.NoOfChannels = value;
                this.UpdateScopeChannelsFromDrive();
            }
        }

        public List<List<IChartDataObject>> ChartDataCollection { get; } = new List<List<IChartDataObject>>();

        public List<IScopeChannel> CurrentScopeChannels { get;} = new List<IScopeChannel>();

        public bool ScopeCapturing { get; set; } = false;

        public bool SingleCapture { get; set; } = true;

        public XmlDocument DriveMenus
        {
            get
            {
                return this.parameterSvc.GetDriveMenus(this.ParentDriveIpAddress);
            }
        }

        public string FetchInterval { get; private set; }

        public bool HalfBufferFull
        {
            get
            {
                return this.GetParameterBoolValue(ParentDriveIpAddress, this.SCOPE_HALF_BUFFER_FULL);
            }
        }

        public bool IsPTPLocked
        {
            get
            {
                return this.GetParameterBoolValue(this.ParentDriveIpAddress, this.PTP_LOCKED);
            }
        }

        public IPAddress ParentDriveIpAddress { get; private set; }

        public string ParentDriveName { get; private set; }

        public uint SampleNumber
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.SampleNumber;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.SampleNumber = value;
            }
        }

        public string SampleRateInMilliSeconds
        {
            get
            {
                return "(" + this.scopeSamplingAndTriggerManager.SampleRateInMs.ToString("N3") + "ms)";
            }
        }

        public uint SamplingNumber
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.SamplingNumber;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.SamplingNumber = value;
            }
        }

        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (this.saveScopeDataManager == null)
                {
                    this.saveScopeDataManager = new SaveScopeManager();
                }
                return this.saveScopeDataManager;
            }
        }

        public byte[] ScopeBytes { get; private set; }

        public uint ScopeId { get; set; }

        public bool ShowScrollingMode { get; private set; }

        public TimeSpan TimeBaseStart { get; set; }

        public TimeSpan TimeBaseResolution { get; set; }

        public TimeTickEnum TimeTick
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TimeTick;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TimeTick = value;
            }
        }

        public bool TraceEnable
        {
            get
            {
                return this.GetParameterBoolValue(this.ParentDriveIpAddress, this.SCOPE_ENABLE);
            }
            set
            {
                this.SetParameterBoolValue(this.ParentDriveIpAddress, this.SCOPE_ENABLE, value);
            }
        }

        public bool TraceHold
        {
            get
            {
                return this.GetParameterBoolValue(this.ParentDriveIpAddress, this.SCOPE_HOLD);
            }
        }

        public bool Transferring
        {
            get
            {
                return this.GetParameterBoolValue(this.ParentDriveIpAddress, this.SCOPE_TRANSFERRING);
            }
            set
            {
                this.SetParameterBoolValue(this.ParentDriveIpAddress, this.SCOPE_TRANSFERRING, value);
            }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TriggerDirection;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TriggerDirection = value;
            }
        }

        public float TriggerLevel
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TriggerLevel;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TriggerLevel = value;
            }
        }

        public uint TriggerOffset
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TriggerOffset;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TriggerOffset = value;
            }
        }

        /// <summary>
        /// While capturing, the mode cached at the last idle read is returned, so a capture keeps
        /// one mode and the drive is not queried on each tick.
        /// </summary>
        public TriggerModeEnum TriggerMode
        {
            get
            {
                if (!this.ScopeCapturing)
                {
                    this.triggerMode = this.scopeSamplingAndTriggerManager.TriggerMode;
                }
                return this.triggerMode;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TriggerMode = value;
            }
        }

        public uint TriggerSource
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TriggerSource;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.TriggerSource = value;
            }
        }

        public List<uint> TriggerSourceNumbers
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.TriggerSourceNumbers;
            }
        }

        public bool UseFastSampleRate
        {
            get
            {
                return this.scopeSamplingAndTriggerManager.UseFastSampleRate;
            }
            set
            {
                this.scopeSamplingAndTriggerManager.UseFastSampleRate = value;
            }
        }

        public bool WebServerEnabled
        {
            get
            {                
                // The web server counts as enabled only when the access parameter reads "FULL" in
                // English.
                return ((this.GetParameterEnumValue(this.ParentDriveIpAddress, this.WEB_ACCESS) == "FULL") ? true : false);
            }
        }

        #endregion Properties

        #region Methods

        #region Private methods
        /// <summary>
        /// The lock keeps ticks from overlapping; a tick is skipped while a download is in flight
        /// or the enable flag is being rewritten.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            lock (thisLock)
            {
                if (this.ScopeCapturing)
                {
                    if (!this.gettingData & !this.resettingScope)
                    {
                        this.CheckScopeHold();
                    }
                }
            }
        }
        /// <summary>
        /// Runs when the async download ends. In Buffered mode the transferring flag is cleared
        /// until it reads back false; in other modes tracing is toggled off and back on to re-arm,
        /// unless capture has stopped.
        /// </summary>
        private void DownloadDataCompleted(Object sender, DownloadDataCompletedEventArgs e)
        {
            if (this.TriggerMode == TriggerModeEnum.Buffered)
            {
                while (this.Transferring)
                {
                    this.Transferring = false;
                }
            }
            else
            {
                this.SetScopeEnable(false);
                if (this.ScopeCapturing)
                {
                    this.SetScopeEnable(true);
                }
            }

            // e.Result throws if the download failed or was cancelled, so such a download only
            // clears gettingData and a later tick fetches data again.
            if (e.Error != null || e.Cancelled)
            {
                this.gettingData = false;
                return;
            }
            this.ScopeBytes = e.Result;
            if (null != webClient)
            {
                this.PopulateChartData();
                this.DataCaptured?.Invoke(this, new EventArgs());
                // Single captures stop after the first completed download; Buffered and Auto keep
                // running.
                if (this.SingleCapture)
                {
                    this.StopCapture();
                }
                this.gettingData = false;
            }
        }

        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
            IEnumerable<IEnumerable<IChartDataObject>> allChartDataCaptures = null;
            IEnumerable<IScopeChannel2> scopeChannels = this.SaveScopeDataManager.ReadScopeDataFromFile(out allChartDataCaptures, out scopeDataFileName);
            this.UpdateChannelSetup(scopeChannels.ToList());
            return allChartDataCaptures;
        }

        public void ReadChannelSetupFromFile()
        {
            try
            {
                ISaveChannelSetup selectedSavedChannelSetup = this.SaveScopeDataManager.SelectedSavedChannelSetup;
                if (selectedSavedChannelSetup != null)
                {
                    this.UpdateChannelSetup(selectedSavedChannelSetup.ScopeChannelList);
                }
            }
            catch
            {
            }
        }

        public void SaveScopeDataToFile()
        {
        }

        public void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues)
        {
            ((ISaveScopeDataManager1)this.SaveScopeDataManager).SaveScopeData(xValues, yValues, this.CurrentScopeChannels.ToList());
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="channelSetupName"></param>
        public void SaveChannelSetupToFile(string channelSetupName)
        {
            this.SaveScopeDataManager.SaveChannelSetupToFile(this.CurrentScopeChannels.ToList(), channelSetupName);
        }

        public void SetChannel(uint channelNo, long parameterTag, string parameterName)
        {
            IScopeChannel channel = this.scopeChannelManager.SetChannel(this.CurrentScopeChannels, channelNo, parameterTag);
            this.ScopeChannelsChanged?.Invoke(channel, new EventArgs());
        }

        public void StartCapture()
        {
            // Tracing is switched off before the channel lists are rebuilt, so no trace is fetched
            // while the channel count changes.
            this.SetScopeEnable(false);
            this.ClearAndInitializeChannelData();
            // Only Buffered and Auto run continuously; every other trigger mode takes one capture
            // and stops.
            this.SingleCapture = !((this.TriggerMode == TriggerModeEnum.Buffered) || (this.TriggerMode == TriggerModeEnum.Auto));
            this.ScopeCapturing = true;
            this.ScopeCaptureStarted?.Invoke(this, new EventArgs());
            this.SetScopeEnable(true);
            this.timer.Start();
        }

        public void StopCapture()
        {
            this.timer.Stop();
            this.ScopeCapturing = false;
            this.ScopeCaptureStopped?.Invoke(this, new EventArgs());
            this.SetScopeEnable(false);
        }
        private void CheckScopeHold()
        {
            // Continuous Buffered mode fetches half-buffer 1 when its flag is set, or half-buffer
            // 2 when hold is set during transfer; other modes wait for hold and fetch the whole
            // trace.
            if (!this.SingleCapture && (this.TriggerMode == TriggerModeEnum.Buffered))
            {
                if (this.Transferring)
                {
                    bool buffer1 = this.HalfBufferFull;
                    if ((buffer1) || (this.TraceHold))
                    {
                        this.GetData(buffer1);
                    }
                }
            }
            else if (this.TraceHold)
            {
                this.GetData(false);
            }
        }

        /// <summary>
        /// Caches the channel count used to decode the next trace and builds one empty series per
        /// channel.
        /// </summary>
        private void ClearAndInitializeChannelData()
        {
            this.numberOfChannels = this.ChannelCount;
            foreach (List<IChartDataObject> dataList in this.ChartDataCollection)
            {
                dataList.Clear();
            }
            this.ChartDataCollection.Clear();
            for (int c = 0; c < numberOfChannels; c++)
            {
                List<IChartDataObject> channelList = new List<IChartDataObject>();
                this.ChartDataCollection.Add(channelList);
            }
        }

        private void ClearScopeData()
        {
            foreach (List<IChartDataObject> dataList in this.ChartDataCollection)
            {
                dataList.Clear();
            }
        }

        /// <summary>
        /// Each record is a 4-byte timestamp followed by 4 bytes per channel. With 3 channels a
        /// record is 16 bytes and a 160-byte trace gives 10 records; trailing bytes that do not
        /// fill a record are ignored.
        /// </summary>
        private List<ByteEntry> GetTimeStampedValues(byte[] bytes)
        {
            List<ByteEntry> timeStampedValues = new List<ByteEntry>();

            int entrySize = 4 + ((int)this.numberOfChannels * 4);
            int itemCount = Convert.ToInt32(bytes.Length / entrySize);
            int i = 0;
            int offset = 0;
            while (i < itemCount)
            {
                // The timestamp is a float truncated to long and multiplied by 10 ticks, so one
                // unit is one microsecond: 2500 becomes 2.5 ms.
                long rawTimeStamp = (long)GetSingle(bytes, offset);
                long microseconds = long.Parse(rawTimeStamp.ToString());
                ByteEntry entry = new ByteEntry(new TimeSpan(microseconds * 10));
                List<byte> values = new List<byte>();
                for (int k = 1; k <= this.numberOfChannels; k++)
                {
                    float channelValue = GetSingle(bytes, offset + k * 4);
                    // Channels with parameter type "16" are divided by 1000, so a raw 1500 shows
                    // as 1.5.
                    if (((IScopeChannel2)this.CurrentScopeChannels[k - 1]).ParameterType == "16")
                    {
                        channelValue /= 1000.0f;
                    }
                    entry.Values.Add(channelValue);
                }
                timeStampedValues.Add(entry);
                offset += entrySize;
                i++;
            }

            // Only single captures are sorted; continuous half-buffers keep the order they arrived
            // in.
            if (this.SingleCapture)
            {
                timeStampedValues.Sort();
            }
            return timeStampedValues;
        }

        /// <summary>
        /// The sample bytes are big-endian; reversing them suits BitConverter on a little-endian
        /// host.
        /// </summary>
        private float GetSingle(byte[] bytes, int offset)
        {
            return BitConverter.ToSingle(new byte[] { bytes[offset+3], bytes[offset + 2], bytes[offset + 1], bytes[offset] }, 0);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="scopeChannels"></param>
        private void UpdateChannelSetup(List<IScopeChannel2> scopeChannels)
        {
            // Setting ChannelCount writes the count to the manager and re-reads the channels from
            // the drive before the saved setup is applied on top.
            this.ChannelCount = (uint)scopeChannels.Count;
            this.scopeChannelManager.UpdateChannelSetup(this.CurrentScopeChannels, scopeChannels);
            this.ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        private void UpdateScopeChannelsFromDrive()
        {
            this.scopeChannelManager.UpdateScopeChannelsFromDrive(this.CurrentScopeChannels, this.ChannelCount);
            this.ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        private bool GetParameterBoolValue(IPAddress ipAddress, long tag)
        {
            IParameterValueInfo parameterValueInfo = this.parameterSvc.GetParameterValueInfo(ipAddress, tag);
            return parameterValueInfo.Value == "1";
        }

        private string GetParameterEnumValue(IPAddress ipAddress, long tag)
        {
            IParameterValueInfo paramValueInfo = this.parameterSvc.GetEnumParameterValueInfoInEnglish(ipAddress, tag);
            return paramValueInfo.Value;
        }

        /// <summary>
        /// Only one download runs at a time; the client is made once and reused, so its completion
        /// handler is attached once.
        /// </summary>
        private void GetData(bool buffer1)
        {
            if (!this.gettingData)
            {
                this.gettingData = true;
                if (null == webClient)
                {
                    webClient = HttpFactory.CreateWebClient();
                    webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(DownloadDataCompleted);
                }
                string url = string.Format(GET_TRACE_DATA, this.ParentDriveIpAddress.ToString());
                if (this.TriggerMode == TriggerModeEnum.Buffered)
                {
                    if (buffer1)
                    {
                        url = string.Format(GET_TRACE_BUFFER1_DATA, this.ParentDriveIpAddress.ToString());
                    }
                    else
                    {
                        url = string.Format(GET_TRACE_BUFFER2_DATA, this.ParentDriveIpAddress.ToString());
                    }
                }
                webClient.DownloadDataAsync(new Uri(url));
            }
        }

        /// <summary>
        /// Spaces in the drive's text become underscores to match enum member names; any read or
        /// parse failure returns failValue.
        /// </summary>
        private T ParseEnum<T>(IPAddress ipAddress, long tag, T failValue)
        {
            try
            {
                IParameterValueInfo paramValueInfo = this.parameterSvc.GetParameterValueInfo(ipAddress, tag);
                string value = paramValueInfo.Value.Replace(" ", "_");
                return (T)Enum.Parse(typeof(T), value);
            }
            catch
            {
                return failValue;
            }
        }

        private void PopulateChartData()
        {
            this.ClearScopeData();
            List<ByteEntry> timedValues = this.GetTimeStampedValues(this.ScopeBytes);
            foreach (ByteEntry byteEntry in timedValues)
            {
                for (int i = 0; i < byteEntry.Values.Count; i++)
                {
                    // Series index follows the channel order within each record, so
                    // ChartDataCollection must hold at least numberOfChannels lists.
                    this.ChartDataCollection[i].Add(new ChartDataObject() { Value = byteEntry.Values[i], TimeStamp = byteEntry.TimeStamp });
                }
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="value"></param>
        private void SetScopeEnable(bool value)
        {
            this.resettingScope = true;
            Stopwatch sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 1000)
            {
                this.TraceEnable = value;
                if (this.TraceEnable == value)
                {
                    if (!value)
                    {
                        if (!this.TraceHold && !this.HalfBufferFull)
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            this.resettingScope = false;
        }
        private void SetParameterBoolValue(IPAddress parentDriveIpAddress, long tag, bool value)
        {
            this.parameterSvc.SetParameterValue(this.ParentDriveIpAddress, tag, value ? "1" : "0");
        }
        #endregion Private methods

        #region Public methods
        #region Interface methods
        public byte[] DownloadTraceBinary(IPAddress ipaddress)
        {
            throw new NotSupportedException();
        }
        #endregion Interface methods
        #endregion Public methods

        #endregion Methods
    }
}
