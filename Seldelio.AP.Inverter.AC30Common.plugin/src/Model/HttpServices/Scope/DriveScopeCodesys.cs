using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;
using System.Diagnostics;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope
{
    /// <summary>
    /// Scope for one drive: starts and stops captures, polls the drive's hold and half-buffer flags
    /// on a timer, and turns the binary trace into per-channel chart data.
    /// </summary>
    public class DriveScopeCodesys : IDriveScope4, ISpecialScopeVariables, IDisposable
    {
        private long PTP_LOCKED = 1688;
        private long WEB_ACCESS = 944;
        private long SCOPE_ENABLE = 1144;
        private long SCOPE_HOLD = 1145;
        private long SCOPE_HALF_BUFFER_FULL = 1755;
        private long SCOPE_TRANSFERRING = 1662;
        /// <summary>
        /// One address tag per scope channel, seven in all, matching the scroll-mode channel cases.
        /// </summary>
        List<long> channelAddressTags = new List<long>
        {
                1158,
                1159,
                1160,
                1161,
                1162,
                1163,
                1164,

        };

        private long SCOPE_OFFSET_HEX = 1176;

        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();

        private ObservableCollection<IScopeChannel> channelCollection = new ObservableCollection<IScopeChannel>();

        private bool gettingData = false;

        private List<List<IChartDataObject>> chartDataCollection = new List<List<IChartDataObject>>();

        /// <summary>
        /// Sixteen entries: the eight colours repeat once.
        /// </summary>
        private List<Color> channelColors = new List<Color>()
        {
            Colors.Red,
            Colors.Blue,
            Colors.Green,
            Colors.Purple,
            Colors.Brown,
            Colors.Orange,
            Colors.Violet,
            Colors.Pink,
            Colors.Red,
            Colors.Blue,
            Colors.Green,
            Colors.Purple,
            Colors.Brown,
            Colors.Orange,
            Colors.Violet,
            Colors.Pink
        };

        private object thisLock = new object();
        private IDriveParameterService1 parameterSvc;
        private IScopeSamplingAndTriggerManager scopeSamplingAndTriggerManager;
        private IScopeChannelManager scopeChannelManager;
        private SaveScopeManager saveScopeDataManager;
        private IUploadDownloadManager4 uploadDownloadManager;

        private uint numberOfChannels;
        private TriggerModeEnum triggerMode;

        public event EventHandler DataCaptured;
        public event EventHandler ScopeCaptureStarted;
        public event EventHandler ScopeCaptureStopped;
        public event EventHandler ScopeChannelsChanged;

        public IEnumerable<IEnumerable<IChartDataObject>> AllChartDataCapturesCollection
        {
            get { return null; }
        }

        [Obsolete]
        ObservableCollection<IScopeChannel> IDriveScope1.ChannelCollection => channelCollection;

        public List<List<IChartDataObject>> ChartDataCollection { get; } = new List<List<IChartDataObject>>();

        public uint ChannelCount
        {
            get
            {
                return scopeSamplingAndTriggerManager.NoOfChannels;
            }
            set
            {
                scopeSamplingAndTriggerManager.NoOfChannels = value;
                UpdateScopeChannelsFromDrive();
            }
        }

        public List<IScopeChannel> CurrentScopeChannels { get; } = new List<IScopeChannel>();

        public XmlDocument DriveMenus
        {
            get { return parameterSvc.GetDriveMenus(ParentDriveIpAddress); }
        }

        public bool HalfBufferFull
        {
            get { return GetParameterValue(ParentDriveIpAddress, SCOPE_HALF_BUFFER_FULL) == "True"; }
        }

        public bool IsPTPLocked
        {
            get { return GetParameterValue(ParentDriveIpAddress, PTP_LOCKED) == "True"; }
        }

        public uint OffsetHex
        {
            get
            {
                var value = GetParameterValue(ParentDriveIpAddress, SCOPE_OFFSET_HEX);

                // The drive reports this parameter as a hexadecimal string.
                return Convert.ToUInt32(value, 16);
            }
        }

        public IPAddress ParentDriveIpAddress { get; private set; }
        public string ParentDriveName { get; private set; }

        public uint SampleNumber
        {
            get { return scopeSamplingAndTriggerManager.SampleNumber; }
            set { scopeSamplingAndTriggerManager.SampleNumber = value; }
        }

        public string SampleRateInMilliSeconds
        {
            get { return $"({scopeSamplingAndTriggerManager.SampleRateInMs.ToString("N3")}ms)"; }
        }

        public uint SamplingNumber
        {
            get { return scopeSamplingAndTriggerManager.SamplingNumber; }
            set { scopeSamplingAndTriggerManager.SamplingNumber = value; }
        }

        public bool ScopeCapturing { get; set; } = false;

        public ISaveScopeDataManager SaveScopeDataManager
        {
            get
            {
                if (saveScopeDataManager == null)
                {
                    saveScopeDataManager = new SaveScopeManager();
                }

                return saveScopeDataManager;
            }
        }

        public byte[] ScopeBytes { get; private set; }

        public uint ScopeId { get; set; }

        public bool ShowScrollingMode { get; private set; }

        public bool SingleCapture { get; set; } = true;

        public TimeTickEnum TimeTick
        {
            get { return scopeSamplingAndTriggerManager.TimeTick; }
            set { scopeSamplingAndTriggerManager.TimeTick = value; }
        }

        public bool TraceEnable
        {
            get { return GetParameterValue(ParentDriveIpAddress, SCOPE_ENABLE) == "True"; }
            set { SetParameterValue(ParentDriveIpAddress, SCOPE_ENABLE, value); }
        }

        public bool TraceHold
        {
            get { return GetParameterValue(ParentDriveIpAddress, SCOPE_HOLD) == "True"; }
        }

        public bool Transferring
        {
            get { return GetParameterValue(ParentDriveIpAddress, SCOPE_TRANSFERRING) == "True"; }
            set { SetParameterValue(ParentDriveIpAddress, SCOPE_TRANSFERRING, value); }
        }

        public TriggerDirectionEnum TriggerDirection
        {
            get { return scopeSamplingAndTriggerManager.TriggerDirection; }
            set { scopeSamplingAndTriggerManager.TriggerDirection = value; }
        }

        public float TriggerLevel
        {
            get { return scopeSamplingAndTriggerManager.TriggerLevel; }
            set { scopeSamplingAndTriggerManager.TriggerLevel = value; }
        }

        public uint TriggerOffset
        {
            get { return scopeSamplingAndTriggerManager.TriggerOffset; }
            set { scopeSamplingAndTriggerManager.TriggerOffset = value; }
        }

        public TriggerModeEnum TriggerMode
        {
            get
            {
                // While capturing, the mode cached when capture began is returned without asking
                // the drive, so polling does not read it on every tick.
                if (!ScopeCapturing)
                {
                    triggerMode = scopeSamplingAndTriggerManager.TriggerMode;
                }
                return triggerMode;
            }
            set
            {
                scopeSamplingAndTriggerManager.TriggerMode = value;
            }
        }

        public uint TriggerSource
        {
            get { return scopeSamplingAndTriggerManager.TriggerSource; }
            set { scopeSamplingAndTriggerManager.TriggerSource = value; }
        }

        public List<uint> TriggerSourceNumbers
        {
            get { return scopeSamplingAndTriggerManager.TriggerSourceNumbers; }
        }

        public bool UseFastSampleRate
        {
            get { return scopeSamplingAndTriggerManager.UseFastSampleRate; }
            set { scopeSamplingAndTriggerManager.UseFastSampleRate = value; }
        }

        public bool WebServerEnabled
        {
            get { return GetParameterValue(ParentDriveIpAddress, WEB_ACCESS) == "FULL"; }
        }

        public DriveScopeCodesys(
                                    uint scopeId,
                                    string parentDriveName,
                                    bool showScrollingMode,
                                    IPAddress parentDriveIpAddress,
                                    IDriveParameterService1 parameterSvc,
                                    IScopeSamplingAndTriggerManager scopeSamplingManager,
                                    IUploadDownloadManager4 uploadDownloadManager,
                                    IScopeChannelManager scopeChannelManager
                                )
        {
            ScopeId = scopeId;
            ParentDriveName = parentDriveName;
            ShowScrollingMode = showScrollingMode;
            ParentDriveIpAddress = parentDriveIpAddress;
            this.parameterSvc = parameterSvc;
            this.scopeSamplingAndTriggerManager = scopeSamplingManager;
            this.scopeChannelManager = scopeChannelManager;
            this.uploadDownloadManager = uploadDownloadManager;

            // Polls every 200 ms; DispatcherTimer ticks on the UI thread, so each drive read below
            // blocks the UI for its duration.
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Tick += timer_Tick;

            UpdateScopeChannelsFromDrive();
            // Channel address setup happens after the channels are read from the drive.
            scopeChannelManager.SetScopeChannelsToADDRESS_OSC();

            TimeTick = TimeTickEnum._1_ms;
            // Threshold mode is swapped for Scroll when this scope offers scrolling.
            if (TriggerMode == TriggerModeEnum.Threshold && ShowScrollingMode)
            {
                TriggerMode = TriggerModeEnum.Scroll;
            }
        }

        bool resettingScope = false;
        private void timer_Tick(object sender, EventArgs e)
        {
            lock (thisLock)
            {
                if (ScopeCapturing)
                {
                    // Skips polling while a transfer is running or the enable bit is being
                    // toggled, so a tick cannot start a second read.
                    if (!gettingData & !resettingScope)
                    {
                        CheckScopeHold();
                    }
                }
            }
        }

        public void CreateSpecialScopeVariablesFile()
        {
            var folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\AC30Scope";
            var path = folder + "\\SpecialScopeVariables.xml";

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var doc = new XmlDocument();
            doc.LoadXml(Properties.Resources.SpecialScopeVariables_xml);
            doc.Save(path);

            MessageBox.Show($"{path} created.");
        }

        public IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName)
        {
            IEnumerable 
                <IEnumerable<IChartDataObject>> chartObjects = null;
            IEnumerable<IScopeChannel2> channels = SaveScopeDataManager.ReadScopeDataFromFile(out chartObjects, out scopeDataFileName);

            UpdateChannelSetup(channels.ToList());
            return chartObjects;
        }

        public void ReadChannelSetupFromFile()
        {
            try
            {
                var selectedSavedChannelSetup = SaveScopeDataManager.SelectedSavedChannelSetup;
                if (selectedSavedChannelSetup != null)
                {
                    UpdateChannelSetup(selectedSavedChannelSetup.ScopeChannelList);
                }
            }
            catch
            { }
        }

        public void SaveScopeDataToFile()
        { }

        public void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues)
        {
            ((ISaveScopeDataManager1)SaveScopeDataManager).SaveScopeData(xValues, yValues, CurrentScopeChannels.ToList());
        }

        public void SaveChannelSetupToFile(string channelSetupName)
        {
            SaveScopeDataManager.SaveChannelSetupToFile(CurrentScopeChannels.ToList(), channelSetupName);
        }

        public void SetChannel(uint channelNo, long parameterTag, string parameterName)
        {
            var scopeChannel = scopeChannelManager.SetChannel(CurrentScopeChannels, channelNo, parameterTag);
            ScopeChannelsChanged?.Invoke(scopeChannel, new EventArgs());
        }

        public void StartCapture()
        {
            // The scope is disabled first so its buffers are cleared before the channel lists are
            // rebuilt for the current count.
            SetScopeEnable(false);
     
            ClearAndInitializeChannelData();
            // Scroll and Threshold run continuously; every other mode stops after one trace.
            SingleCapture = TriggerMode == TriggerModeEnum.Scroll || TriggerMode == TriggerModeEnum.Threshold ? false : true;
            ScopeCapturing = true;

            ScopeCaptureStarted?.Invoke(this, new EventArgs());

            SetScopeEnable(true);
            timer.Start();
        }

        public void StopCapture()
        {
            timer.Stop();
            ScopeCapturing = false;

            ScopeCaptureStopped?.Invoke(this, new EventArgs());

            SetScopeEnable(false);
        }

        private void CheckScopeHold()
        {
            // Continuous scroll reads each half buffer as the drive flags it; the other modes wait
            // for the hold flag that marks a finished trace.
            if (!SingleCapture && TriggerMode == TriggerModeEnum.Scroll)
            {
                if (Transferring)
                {
                    // Read once so the same value decides both the read and which half buffer
                    // GetData fetches.
                    var halfBufferFull = HalfBufferFull;

                    if (halfBufferFull || TraceHold)
                    {
                        GetData(halfBufferFull);
                    }
                }
            }
            else if (TraceHold)
            {
                GetData();
            }
        }

        private void ClearAndInitializeChannelData()
        {
            // Cached so parsing uses the channel count that was in force when the chart lists were
            // built.
            numberOfChannels = ChannelCount;

            foreach (var list in ChartDataCollection)
            {
                list.Clear();
            }

            ChartDataCollection.Clear();

            for (int i = 0; i < numberOfChannels; i++)
            {
                var list = new List<IChartDataObject>();
                ChartDataCollection.Add(list);
            }
        }

        private void ClearScopeData()
        {
            foreach (var list in ChartDataCollection)
            {
                list.Clear();
            }
        }

        private List<ByteEntry> GetTimeStampedValues(byte[] bytes)
        {
            var byteEntries = new List<ByteEntry>();

            // Each record holds a 4-byte timestamp plus 4 bytes per channel, e.g. 3 channels gives
            // 16 bytes; bytes left after the last full record are ignored.
            var recordSize = 4 + ((int)numberOfChannels * 4);
            var recordCount = Convert.ToInt32(bytes.Length / recordSize);
            int i = 0, offset = 0;

            while (i < recordCount)
            {
                var rawTimeStamp = (long)GetSingle(bytes, offset);
                var microseconds = long.Parse(rawTimeStamp.ToString());
                // TimeSpan ticks are 100 ns, so multiplying by 10 treats the raw timestamp as
                // microseconds, e.g. 1500 becomes 1.5 ms.
                var byteEntry = new ByteEntry(new TimeSpan(microseconds * 10));
                var stringList = new List<byte>();

                for (int k = 1; k <= numberOfChannels; k++)
                {
                    var floatValue = GetSingle(bytes, offset + (k * 4));

                    // Time-type channels are divided by 1000 before charting; CurrentScopeChannels
                    // must hold at least numberOfChannels entries.
                    if (((IScopeChannel2)CurrentScopeChannels[k - 1]).ParameterType.ToLowerInvariant().StartsWith("time"))
                    {
                        floatValue /= 1000;
                    }
                    byteEntry.Values.Add(floatValue);
                }

                byteEntries.Add(byteEntry);

                offset += recordSize;
                i++;
            }

            if (SingleCapture)
            {
                // Only single-capture traces are sorted; scroll data is kept in the order
                // received.
                byteEntries.Sort();
            }

            return byteEntries;
        }

        private float GetSingle(byte[] bytes, int offset)
        {
            // The drive sends floats big-endian, so the four bytes are reversed for BitConverter
            // on a little-endian host.
            return BitConverter.ToSingle(new byte[] { bytes[offset + 3], bytes[offset + 2], bytes[offset + 1], bytes[offset] }, 0);
        }

        private string GetParameterValue(IPAddress ipAddress, long tag)
        {
            var parameterValueInfo = parameterSvc.GetParameterValueInfo(ParentDriveIpAddress, tag);
            return parameterValueInfo.Value;
        }

        private void GetData(bool buffer1 = false)
        {
            if (!gettingData)
            {
                gettingData = true;
                try
                {
                    if (TriggerMode == TriggerModeEnum.Scroll)
                    {
                        if (buffer1)
                        {
                            ScopeBytes = uploadDownloadManager.GetTraceBinBytesFromDrive(TraceBinBufferSection.Buffer_1);
                        }
                        else
                        {
                            ScopeBytes = uploadDownloadManager.GetTraceBinBytesFromDrive(TraceBinBufferSection.Buffer_2);
                        }

                    }
                    else
                    {
                        ScopeBytes = uploadDownloadManager.GetTraceBinBytesFromDrive();
                    }

                    if (TriggerMode == TriggerModeEnum.Scroll)
                    {
                        // Clearing Transferring lets the drive go on filling the next half buffer.
                        SetTransferring(false);
                    }
                    else
                    {
                        // Toggling enable re-arms a triggered capture; it stays off if capture was
                        // stopped meanwhile.
                        SetScopeEnable(false);
                        if (ScopeCapturing)
                        {
                            SetScopeEnable(true);
                        }
                    }
                    PopulateChartData();
                    DataCaptured?.Invoke(this, new EventArgs());

                    if (SingleCapture)
                    {
                        StopCapture();
                    }
                }
                finally
                {
                    // Cleared even when a read above throws, so the timer can read data again.
                    gettingData = false;
                }
            }
        }

        private void PopulateChartData()
        {
            ClearScopeData();

            var scopeValues = GetTimeStampedValues(ScopeBytes);

            foreach (var byteEntry in scopeValues)
            {
                for (int i = 0; i < byteEntry.Values.Count; i++)
                {
                    // Relies on ChartDataCollection having one list per channel, built by
                    // ClearAndInitializeChannelData.
                    ChartDataCollection[i].Add(new ChartDataObject() { Value = byteEntry.Values[i], TimeStamp = byteEntry.TimeStamp });
                }
            }
        }

        /// <summary>
        /// Rewrites the enable bit until the drive reports it back, for at most 10 seconds.
        /// Disabling also waits until hold and half-buffer flags clear. Timeout ends silently.
        /// </summary>
        private void SetScopeEnable(bool value)
        {
            resettingScope = true;
            var sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 10000)
            {
                TraceEnable = value;
                if (TraceEnable == value)
                {
                    if (!value)
                    {
                        if (!TraceHold && !HalfBufferFull)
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
            resettingScope = false;

        }

        /// <summary>
        /// Same retry loop as SetScopeEnable: gives up silently after 10 seconds.
        /// </summary>
        private void SetTransferring(bool value)
        {
            var sw = new Stopwatch();
            sw.Start();
            while (sw.ElapsedMilliseconds < 10000)
            {
                Transferring = value;
                if (Transferring == value)
                {
                    return;
                }
                
            }
        }

        private void SetParameterValue(IPAddress parentDriveIpAddress, long tag, object value)
        {
            // A null value is skipped and nothing is written.
            if(value != null)
            {
                parameterSvc.SetParameterValue(ParentDriveIpAddress, tag, value.ToString());
            }
        }

        private void UpdateChannelSetup(List<IScopeChannel2> scopeChannels)
        {
            // The channel count is written to the drive first, which also reloads the channels
            // from the drive before the saved setup is applied.
            ChannelCount = (uint)scopeChannels.Count;

            scopeChannelManager.UpdateChannelSetup(CurrentScopeChannels, scopeChannels);
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        private void UpdateScopeChannelsFromDrive()
        {
            scopeChannelManager.UpdateScopeChannelsFromDrive(CurrentScopeChannels, ChannelCount);
            ScopeChannelsChanged?.Invoke(this, new EventArgs());
        }

        public void Dispose()
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Tick -= timer_Tick;
                timer = null;
            }
        }
	}
}
