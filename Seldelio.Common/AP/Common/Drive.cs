/*
 * Declares the contracts for finding, selecting and talking to AC30 drives. ICoDeSysDeviceScan
 * finds IInverterDrive objects on the host's gateways and reports through the callback delegates.
 * IDriveNetwork holds those drives, the selected and destination drives, and the commands that
 * start detection and reading. Values move between IDataElementNode objects and a drive through
 * IDriveReadWriteService and IUploadDownloadManager, which can also put a drive in configuration
 * mode, read raw memory and fetch the trace buffer. IFirmwareVersionManager lists the supported
 * firmware and their default projects, and each numbered interface extends the last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Windows.Input;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The callback delegates take no arguments, so a callback learns the current state by reading
    /// the scan or network it registered with, for example IsDetectionRunning or DetectionProgress.
    /// </summary>
    public delegate void DetectionStatusCallback();

    public delegate void DetectionCompleteCallback();

    public delegate void DetectionProgressCallback();

    public delegate void SelectedDriveChangedCallback();

    /// <summary>
    /// The kinds of AC30 drive, by the device type number a drive reports, and the option cards
    /// whose firmware the tool handles. The hardware codes (H8067) are the same numbers.
    /// </summary>
    public enum InverterType
    {
        /// <summary>
        /// Zero is the default of any enum, so an unset InverterType field reads as Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Ethernet takes AC30I's value, 4458, so the two names compare equal and a stored 4458
        /// cannot tell them apart.
        /// </summary>
        Ethernet = AC30I,
        /// <summary>
        /// At 2, Profibus lies far below the 4455 to 4460 range that the drive kinds use.
        /// </summary>
        Profibus = 2,
        /// <summary>
        /// 4455 and 4456 are also the two entries of the scope plug-in's default
        /// DeviceTypeIdentification setting, where they are held as strings.
        /// </summary>
        AC30 = 4455,
        AC30D = 4456,
        PD = 4457,
        AC30I = 4458,
        AC30S = 4459,
        AC30SmC = 4460,
        /// <summary>
        /// 0x8067 is 32871 in decimal, well clear of the other members.
        /// </summary>
        H8067 = 0x8067,
    }

    /// <summary>The halves of the drive's trace buffer; the two spellings name the same halves.</summary>
    public enum TraceBinBufferSection
    {
        Section0 = 0,
        Buffer_1 = Section0,
        Section1 = 1,
        Buffer_2 = Section1,
    }

    /// <summary>The target identity of a drive: its id and version.</summary>
    public interface IDeviceIdent
    {
        string TargetId { get; }

        long Version { get; }
    }

    public interface IDeviceIdent2 : IDeviceIdent
    {
    }

    /// <summary>Reads the basic information of a drive: parameter values and application signatures.</summary>
    public interface IDriveInfoService
    {
        /// <summary>
        /// Returns nothing, so values can only reach the caller through the list it passed or
        /// through the items in it.
        /// </summary>
        void GetParameterValues(List<IBasicParameterInfo> basicParameterInfo);
    }

    public interface IDriveInfoService1 : IDriveInfoService
    {
        /// <summary>
        /// Both GUIDs come back through out parameters, and they form the same pair that
        /// IInverterDrive9 stores as CodeSignatureGuid and DataSignatureGuid.
        /// </summary>
        void GetAppSignatures(out Guid codeSignatureGuid, out Guid dataSignatureGuid);
    }

    /// <summary>A drive on the network, as the tool finds and selects it.</summary>
    public interface IInverterDrive : IDisposable
    {
        string Name { get; }

        IDeviceAddress DeviceAddress { get; }

        /// <summary>
        /// Settable, so a drive can be assigned another gateway; IDriveNetwork4.GetGateways and
        /// RemoveGateWay work on the same IGateway type.
        /// </summary>
        IGateway Gateway { get; set; }

        IPAddress IPAddress { get; }

        string FirmwareVersion { get; }

        /// <summary>
        /// Pairs with ICoDeSysDeviceScan.GetCachedDrives and CheckCachedDriveExists, which deal
        /// with cached drives.
        /// </summary>
        bool Cached { get; set; }

        bool IsSelected { get; set; }

        bool Connected { get; set; }

        ApplicationState ApplicationState { get; set; }

        IBasicParameterInfo GetBasicParameterInfo(int parameterTag);

        /// <summary>
        /// Takes the online device, the parameter set provider and a message service together, so
        /// the drive's information is read against one given parameter set.
        /// </summary>
        void PopulateDriveInfo(IOnlineDevice onlineDevice, IParameterSetProvider parameterSetProvider, IMessageService messageService);
    }

    public interface IInverterDrive1 : IInverterDrive
    {
        /// <summary>
        /// Both flags are nullable, so besides true and false each can hold null, a third state
        /// that callers must handle.
        /// </summary>
        bool? IsDownloadRequired { get; set; }

        bool? IsParameterReadOk { get; set; }
    }

    public interface IInverterDrive2 : IInverterDrive1
    {
        /// <summary>
        /// Observable collections, so views bound to them update as nodes are added or removed.
        /// </summary>
        ObservableCollection<IDataElementNode> BasicDriveParameters { get; }

        ObservableCollection<IDataElementNode> DiagnosticParameters { get; }

        ObservableCollection<IDataElementNode> DriveSetpointParameters { get; }
    }

    public interface IInverterDrive3 : IInverterDrive2
    {
    }

    public interface IInverterDrive4 : IInverterDrive3
    {
        IDataElementNode DriveOperatingState { get; }

        IDataElementNode StatusWord { get; }
    }

    public interface IInverterDrive5 : IInverterDrive4
    {
    }

    public interface IInverterDrive6 : IInverterDrive5
    {
    }

    public interface IInverterDrive7 : IInverterDrive6
    {
    }

    public interface IInverterDrive8 : IInverterDrive7
    {
    }

    public interface IInverterDrive9 : IInverterDrive8
    {
        /// <summary>
        /// Settable, unlike the out parameters of IDriveInfoService1.GetAppSignatures, so a caller
        /// can store the pair read there on the drive.
        /// </summary>
        Guid CodeSignatureGuid { get; set; }

        Guid DataSignatureGuid { get; set; }
    }

    public partial interface IInverterDrive10 : IInverterDrive9
    {
        /// <summary>
        /// Typed as InverterType, and any int fits in an enum, so a device type number with no
        /// named member still fits but matches no named case.
        /// </summary>
        InverterType DriveTypeEnum { get; }
    }

    /// <summary>Finds the drives on the host's gateways.</summary>
    public interface ICoDeSysDeviceScan
    {
        /// <summary>
        /// A caller can learn that a scan has finished either through this event or through the
        /// complete callback passed to StartDeviceDetection.
        /// </summary>
        event EventHandler DriveScanComplete;

        bool IsDetectionRunning { get; }

        ObservableCollection<IInverterDrive> FoundDrives { get; }

        /// <summary>
        /// Returns nothing, unlike the ICoDeSysDeviceScan1 overload, which returns a bool and takes
        /// an optional IPAddress.
        /// </summary>
        void StartDeviceDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback);

        void GetCachedDrives();

        bool CheckCachedDriveExists(IInverterDrive drive);

        bool GetDriveInfo(IInverterDrive drive);
    }

    public interface ICoDeSysDeviceScan1 : ICoDeSysDeviceScan
    {
        /// <summary>
        /// The ipaddress argument defaults to null. A call that omits it binds here only when made
        /// through ICoDeSysDeviceScan1; through the base type, the same call binds to the void
        /// overload.
        /// </summary>
        bool StartDeviceDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, IPAddress ipaddress = null);

        event EventHandler ActiveDeviceChanged;

        string LastActiveDeviceAddress { get; }

        void UpdateDeviceDetectionProgress();
    }

    /// <summary>The drives of the network and the one selected for the project's device.</summary>
    public interface IDriveNetwork : IDisposable
    {
        event EventHandler DriveSelected;

        IOnlineDevice2 OnlineDevice { get; }

        ICoDeSysDeviceScan CodeSysDeviceScan { get; }

        /// <summary>
        /// SelectedDrive and DestinationDrive are held as separate properties, so they can name
        /// different drives.
        /// </summary>
        IInverterDrive SelectedDrive { get; set; }

        ObservableCollection<IInverterDrive> Drives { get; }

        bool DriveConnected { get; }

        bool IsOkToStartDetection { get; set; }

        bool IsOkToStartRead { get; set; }

        IParameterChangeManager ParameterChangeManager { get; }

        IParameterDefaultsManager ParameterDefaultsManager { get; }

        IInverterDrive DestinationDrive { get; set; }

        /// <summary>
        /// Both progress values are plain ints with no range set in the contract;
        /// DetectionProgressCallback and UpdateDeviceDetectionProgress carry detection updates.
        /// </summary>
        int DetectionProgress { get; set; }

        int ReadProgress { get; set; }

        /// <summary>
        /// As ICommand properties, they let a WPF view bind controls to starting detection and
        /// reading.
        /// </summary>
        ICommand StartDetectionCommand { get; }

        ICommand StartReadCommand { get; }

        void CreateOfflineDrive();

        /// <summary>
        /// Register and UnRegister take the same three delegates, so a caller keeps the delegates
        /// it registered in order to pass them back.
        /// </summary>
        void RegisterDetectionCallbackEvents(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, DetectionProgressCallback progressCallback);

        void UnRegisterDetectionCallbackEvents(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, DetectionProgressCallback progressCallback);

        void StartDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback);

        void StartDriveDetection();

        void StartDriveRead();

        void RegisterSelectedDriveChangedCallback(SelectedDriveChangedCallback driveChangedCallback);

        void UpdateDeviceDetectionProgress();
    }

    public interface IDriveNetwork2 : IDriveNetwork
    {
    }

    public interface IDriveNetwork3 : IDriveNetwork2
    {
    }

    public interface IDriveNetwork4 : IDriveNetwork3
    {
        IFirmwareVersionManager1 FirmwareVersionManager { get; set; }

        /// <summary>
        /// The setActiveDeviceAfterScan flag exists only from IDriveNetwork4 on; the base overloads
        /// offer no such choice.
        /// </summary>
        void StartDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, bool setActiveDeviceAfterScan);

        void StartDriveDetection(bool setActiveDeviceAfterScan);

        bool StartTcpIpDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback);

        /// <summary>
        /// Lets an existing network switch to another parameter set provider instead of being
        /// created again through the factory.
        /// </summary>
        void ReconfigureParameterSetProvider(IParameterSetProvider parameterSetProvider);

        List<IGateway> GetGateways();

        void RemoveGateWay(IGateway gateway);

        /// <summary>
        /// Also declared on IDriveReadWriteService3, which further adds FlashDriveGKP for a given
        /// drive and, in version 5, for an online device.
        /// </summary>
        bool FlashSelectedDriveGKP();

        void RefreshSelectedDrive(IOnlineDevice onlineDevice);
    }

    public interface IDriveNetwork5 : IDriveNetwork4
    {
    }

    /// <summary>Reads and writes parameter values with a drive through its online device.</summary>
    public interface IDriveReadWriteService
    {
        void GetParameterValue(IDataElementNode dataElementNode);

        /// <summary>
        /// The plural forms accept any IEnumerable, so a caller can pass a list, an
        /// ObservableCollection such as IInverterDrive2.BasicDriveParameters, or a query.
        /// </summary>
        void GetParameterValues(IEnumerable<IDataElementNode> dataElementNodes);

        void WriteParameterValue(IDataElementNode dataElementNode);

        void WriteParameterValues(IEnumerable<IDataElementNode> dataElementNodes);
    }

    public interface IDriveReadWriteService2 : IDriveReadWriteService
    {
        /// <summary>
        /// Pairs with IDataElementNode's ValueInDriveAtLogin and SetValueInDriveAtLogin.
        /// </summary>
        void GetValuesInDriveAtLogin(IEnumerable<IDataElementNode> dataElementNodes);

        void WriteChangedParameterValues(IEnumerable<IDataElementNode> dataElementNodes);

        void ForceWriteParameterValue(IDataElementNode dataElementNode);
    }

    public interface IDriveReadWriteService3 : IDriveReadWriteService2
    {
        List<IDataElementNode3> DriveReadErrors { get; }

        void GetParameterSignatures(IEnumerable<IDataElementNode> dataElementNodes);

        /// <summary>
        /// The count is a ushort, so one call can ask for at most 65535 bytes; the data comes back
        /// through readBytes beside the bool result.
        /// </summary>
        bool GetBytesFromDrive(uint address, ushort totalBytesToRead, out byte[] readBytes);

        bool FlashSelectedDriveGKP();

        bool FlashDriveGKP(IInverterDrive7 drive);
    }

    public interface IDriveReadWriteService4 : IDriveReadWriteService3
    {
        void ForceWriteParameterWithoutUsingValueProperty(IDataElementNode dataElementNode, object value);
    }

    public interface IDriveReadWriteService5 : IDriveReadWriteService4
    {
        bool FlashDriveGKP(IOnlineDevice17 onlineDevice);
    }

    /// <summary>Parameter transfer between the project's parameter set and the drive.</summary>
    public interface IUploadDownloadManager : IDisposable
    {
        IOnlineDevice2 OnlineDevice { get; }

        bool CanWriteAllParameters { get; }

        void GetParameterValue(IDataElementNode dataElementNode);

        void GetParameterValues(IEnumerable<IDataElementNode> dataElementCollection, bool confirmResetValues);

        void WriteParameterValue(IDataElementNode dataElementNode);

        /// <summary>Writes the value to the drive even when it has not changed.</summary>
        void ForceWriteParameterValue(IDataElementNode dataElementNode);

        void WriteParameterValues(IEnumerable<IDataElementNode> dataElementCollection);

        void WriteAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection);

        void ExportAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection);

        void ImportAllParameterValues(IEnumerable<IDataElementNode> dataElementCollection);
    }

    public interface IUploadDownloadManager1 : IUploadDownloadManager
    {
        void GetValueInDriveAtLogin(IDataElementNode dataElementNode);

        void GetValuesInDriveAtLogin(IEnumerable<IDataElementNode> dataElementCollection);
    }

    public interface IUploadDownloadManager2 : IUploadDownloadManager1
    {
        /// <summary>
        /// Redeclares the base ForceWriteParameterValue with the same signature, which hides the
        /// inherited member; one public method in an implementation satisfies both.
        /// </summary>
        void ForceWriteParameterValue(IDataElementNode dataElementNode);

        void ForceWriteParameterValues(IEnumerable<IDataElementNode> dataElementCollection);

        void GetParameterSignatures(IEnumerable<IDataElementNode> dataElementCollection);
    }

    public interface IUploadDownloadManager3 : IUploadDownloadManager2
    {
        void ForceWriteParameterValueNoConfigModeCheck(IDataElementNode dataElementNode);

        /// <summary>
        /// The second overload takes the value to write as its own argument beside the node.
        /// </summary>
        void ForceWriteParameterValueNoConfigModeCheck(IDataElementNode dataElementNode, object newValue);
    }

    public interface IUploadDownloadManager4 : IUploadDownloadManager3
    {
        List<IDataElementNode3> DriveReadErrors { get; }

        bool PutDriveInConfigurationMode();

        /// <summary>
        /// The count is again a ushort, capped at 65535, as in
        /// IDriveReadWriteService3.GetBytesFromDrive.
        /// </summary>
        bool GetBytesFromDrive(uint address, ushort bytesToRead, out byte[] readBytes);

        byte[] GetTraceBinBytesFromDrive();

        /// <summary>
        /// With this argument a caller picks Section0 or Section1, or the aliases Buffer_1 and
        /// Buffer_2, which carry the same values.
        /// </summary>
        byte[] GetTraceBinBytesFromDrive(TraceBinBufferSection traceBinBufferSection);
    }

    public interface IUploadDownloadManager5 : IUploadDownloadManager4
    {
    }

    public interface IUploadDownloadManager6 : IUploadDownloadManager5
    {
    }

    public interface IUploadDownloadManager7 : IUploadDownloadManager6
    {
        bool AutoWritePowerDefaults { get; set; }
    }

    /// <summary>A parameter's values in the project and the drive before and after a download.</summary>
    public interface IDownloadWasIs
    {
        /// <summary>
        /// The four Was and Is values are typed object, so each can hold whatever type the
        /// parameter has, and comparing two of them needs Equals, because == on object compares
        /// references.
        /// </summary>
        long ParameterId { get; set; }

        string VisibleName { get; set; }

        string PathName { get; set; }

        ParameterSyncMode ParameterSyncMode { get; set; }

        object ProjectWas { get; set; }

        object ProjectIs { get; set; }

        object DriveWas { get; set; }

        object DriveIs { get; set; }
    }
}

namespace Seldelio.Common.Interfaces
{
    /// <summary>A view model whose view closes when it asks.</summary>
    public interface IRequestCloseViewModel
    {
        /// <summary>
        /// Uses WPF's RoutedEventHandler, so a handler receives RoutedEventArgs rather than plain
        /// EventArgs.
        /// </summary>
        event System.Windows.RoutedEventHandler RequestClose;
    }
}

namespace Seldelio.AP.Common
{
    /// <summary>The firmware versions the tool supports and their default projects.</summary>
    public interface IFirmwareVersionManager
    {
        IEnumerable<string> FwVersions { get; }

        string DefaultFwVersion { get; }

        /// <summary>
        /// Each method takes the firmware version as a string, in the same form as FwVersions and
        /// DefaultFwVersion.
        /// </summary>
        bool IsFirmwareSupported(string firmware);

        string GetDefaultProjectName(string firmware);

        string GetDefaultProjectVersion(string firmware);
    }

    public interface IFirmwareVersionManager1 : IFirmwareVersionManager
    {
        bool DisableLoginIfNotFirmwareSupported { get; set; }
    }

    public interface IFirmwareVersionManager2 : IFirmwareVersionManager1
    {
    }

    public interface IFirmwareVersionManager3 : IFirmwareVersionManager2
    {
        /// <summary>
        /// Adds an industry argument to both lookups, while the one-argument forms remain from the
        /// base interface.
        /// </summary>
        string GetDefaultProjectName(string firmware, string industry);

        string GetDefaultProjectVersion(string firmware, string industry);
    }
}
