using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Media;
using System.Xml;

namespace Seldelio.AP.Common.Scope
{
    /// <summary>
    /// The scope's capture modes, as the drive numbers them in its scope mode parameter (1165).
    /// The names that stand for the same mode share its number.
    /// </summary>
    public enum TriggerModeEnum
    {
        /// <summary>Continuous capture, read half buffer by half buffer.</summary>
        Scroll = 0,
        ContinuousCapture = Scroll,
        Buffered = Scroll,
        SingleCapture = 1,
        Trigger = 2,
        DelayedTrigger = 3,
        /// <summary>Continuous capture of triggered traces.</summary>
        Threshold = 4,
        Auto = Threshold,
    }

    /// <summary>The trigger directions, as the drive numbers them in its trigger direction parameter (1167).</summary>
    public enum TriggerDirectionEnum
    {
        Positive = 0,
        Negative = 1,
        FallingThenRising = 2,
    }

    /// <summary>The scope's time ticks, as the drive numbers them in its time tick parameter (1170).</summary>
    public enum TimeTickEnum
    {
        _1_ms = 0,
        _10mS = 1,
        TenthSecond = 2,
    }

    /// <summary>One captured sample of a channel.</summary>
    public interface IChartDataObject
    {
        float? Value { get; set; }

        TimeSpan TimeStamp { get; set; }
    }

    /// <summary>A scope channel: the drive parameter it records and how it is drawn.</summary>
    public interface IScopeChannel
    {
        event EventHandler ChannelChanged;

        /// <summary>The channel's number, counted from 1.</summary>
        uint ChannelNo { get; }

        string Name { get; set; }

        uint ParameterTag { get; set; }

        string Units { get; set; }
    }

    public interface IScopeChannel2 : IScopeChannel
    {
        bool AutoScale { get; set; }

        Color Color { get; set; }

        /// <summary>The channel's position, counted from 0.</summary>
        uint Index { get; set; }

        uint LineWidth { get; set; }

        double Max { get; set; }

        double Min { get; set; }

        string ParameterType { get; set; }
    }

    public interface IScopeChannel3 : IScopeChannel2
    {
        string ParentDriveName { get; set; }

        void UpdateChannel(uint parameterTag, string name, string units, Color color, bool autoScale, double max, double min, string parameterType, uint lineWidth);
    }

    /// <summary>Raised when a channel of the scope's setup changes.</summary>
    public class ChannelChangedEventArgs : EventArgs
    {
    }

    /// <summary>A named channel setup, kept to be applied again.</summary>
    public interface ISaveChannelSetup
    {
        Guid Id { get; set; }

        string Name { get; set; }

        List<IScopeChannel2> ScopeChannelList { get; }
    }

    /// <summary>Keeps the named channel setups and saves and reads captures in files.</summary>
    public interface ISaveScopeDataManager
    {
        IEnumerable<ISaveChannelSetup> SavedChannelSetups { get; }

        ISaveChannelSetup SelectedSavedChannelSetup { get; set; }

        void ReadChannelSetupFromFile();

        void DeleteSelectedChannelSetup();

        void SaveChannelSetupToFile(IEnumerable<IScopeChannel> channels, string channelCollectionName);

        /// <summary>The channels of a saved capture, and its data per channel; the file name is empty when none was read.</summary>
        IEnumerable<IScopeChannel2> ReadScopeDataFromFile(out IEnumerable<IEnumerable<IChartDataObject>> scopeDataAllChannels, out string scopeDataFileName);
    }

    public interface ISaveScopeDataManager1 : ISaveScopeDataManager
    {
        /// <summary>Saves a capture: the X (time) and Y values of each channel, in channel order.</summary>
        void SaveScopeData(IEnumerable<IList> xValues, IEnumerable<IList> yValues, IEnumerable<IScopeChannel> scopeChannels);
    }

    /// <summary>The drive's scope sampling and trigger parameters.</summary>
    public interface IScopeSamplingAndTriggerManager
    {
        uint NoOfChannels { get; set; }

        uint SampleNumber { get; set; }

        decimal SampleRateInMs { get; }

        decimal StackFrequencykHz { get; }

        uint SamplingNumber { get; set; }

        TimeTickEnum TimeTick { get; set; }

        TriggerDirectionEnum TriggerDirection { get; set; }

        float TriggerLevel { get; set; }

        TriggerModeEnum TriggerMode { get; set; }

        uint TriggerOffset { get; set; }

        uint TriggerSource { get; set; }

        List<uint> TriggerSourceNumbers { get; }

        bool UseFastSampleRate { get; set; }
    }

    /// <summary>Assigns drive parameters to the scope's channels.</summary>
    public interface IScopeChannelManager
    {
        void SetScopeChannelsToADDRESS_OSC();

        IScopeChannel SetChannel(IEnumerable<IScopeChannel> scopeChannels, uint channelNo, long parameterTag);

        List<IScopeChannel> UpdateScopeChannelsFromDrive(List<IScopeChannel> scopeChannels, uint newChannelCount);

        void UpdateChannelSetup(IEnumerable<IScopeChannel> currentScopeChannels, IEnumerable<IScopeChannel> newScopeChannels);
    }

    /// <summary>A scope of one drive.</summary>
    public interface IDriveScope : IDisposable
    {
        event EventHandler DataCaptured;

        event EventHandler ScopeCaptureStarted;

        event EventHandler ScopeCaptureStopped;

        event EventHandler ScopeChannelsChanged;

        IPAddress ParentDriveIpAddress { get; }

        uint ScopeId { get; }
    }

    public interface IDriveScope1 : IDriveScope
    {
        [Obsolete]
        ObservableCollection<IScopeChannel> ChannelCollection { get; }

        IEnumerable<IEnumerable<IChartDataObject>> AllChartDataCapturesCollection { get; }

        uint ChannelCount { get; set; }

        XmlDocument DriveMenus { get; }

        bool HalfBufferFull { get; }

        bool IsPTPLocked { get; }

        string ParentDriveName { get; }

        uint SampleNumber { get; set; }

        string SampleRateInMilliSeconds { get; }

        uint SamplingNumber { get; set; }

        byte[] ScopeBytes { get; }

        bool ScopeCapturing { get; }

        bool ShowScrollingMode { get; }

        bool SingleCapture { get; set; }

        bool TraceEnable { get; set; }

        bool TraceHold { get; }

        bool Transferring { get; set; }

        TimeTickEnum TimeTick { get; set; }

        TriggerDirectionEnum TriggerDirection { get; set; }

        float TriggerLevel { get; set; }

        TriggerModeEnum TriggerMode { get; set; }

        uint TriggerOffset { get; set; }

        uint TriggerSource { get; set; }

        List<uint> TriggerSourceNumbers { get; }

        bool UseFastSampleRate { get; set; }

        bool WebServerEnabled { get; }

        void SaveScopeDataToFile();

        void SetChannel(uint channelNo, long parameterTag, string parameterName);

        void StartCapture();

        void StopCapture();
    }

    public interface IDriveScope2 : IDriveScope1
    {
        ISaveScopeDataManager SaveScopeDataManager { get; }

        void ReadChannelSetupFromFile();

        IEnumerable<IEnumerable<IChartDataObject>> ReadScopeDataFromFile(out string scopeDataFileName);

        void SaveChannelSetupToFile(string channelSetupName);
    }

    public interface IDriveScope3 : IDriveScope2
    {
        void SaveScopeDataToFile(IEnumerable<IList> xValues, IEnumerable<IList> yValues);
    }

    public interface IDriveScope4 : IDriveScope3
    {
        /// <summary>The samples of the last capture, one list per channel.</summary>
        List<List<IChartDataObject>> ChartDataCollection { get; }

        List<IScopeChannel> CurrentScopeChannels { get; }
    }

    /// <summary>A scope over several drives.</summary>
    public interface IMultiDriveScope
    {
    }

    /// <summary>Writes the file of special scope variables for the user to edit.</summary>
    public interface ISpecialScopeVariables
    {
        void CreateSpecialScopeVariablesFile();
    }

    /// <summary>Exports the scope's data as CSV, and its chart as a bitmap or to the printer.</summary>
    public interface IWpfPrintAndExportService
    {
        void ExportToExcel(Dictionary<string, List<IChartDataObject>> chartData);

        void ExportElementToBitmap(object frameWorkElement);

        void Print(object frameWorkElement);
    }
}
