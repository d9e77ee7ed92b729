using System;
using System.Collections.Generic;
using System.Net;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Common.Firmware
{
    /// <summary>
    /// A drive's state as its bootloader reports it, one byte over TCP. The second set of names
    /// is the install dialog's name for the same state.
    /// </summary>
    public enum DriveState : byte
    {
        ApplicationRunning = 0,
        Idle = ApplicationRunning,
        BootLoaderStart = 1,
        Bootloader_Entered = BootLoaderStart,
        FrmwrReceivingHeader = 2,
        Bootloader_Erasing = FrmwrReceivingHeader,
        FrmwrReceivingProgram = 3,
        Bootloader_Uploading = FrmwrReceivingProgram,
        BootLoaderAwaitingNewProgram = 4,
        Bootloader_Complete = BootLoaderAwaitingNewProgram,
        FrmwrReceivingHeaderButHeaderNotCorrect = 5,
        Bootloader_Error = FrmwrReceivingHeaderButHeaderNotCorrect,
        FrmwrReceivingProgramButLengthNotCorrect = 6,
        Bootloader_Timeout = FrmwrReceivingProgramButLengthNotCorrect,
    }

    /// <summary>
    /// The state of a firmware upgrade: the upgrader's own states, then every drive state under
    /// each of its names.
    /// </summary>
    public enum FwUpgraderState
    {
        Waiting = 100,
        DeviceFound,
        DeviceFoundButNotOnlineRedoARP,
        BootLoader,
        Unspecified,
        ApplicationRunning = DriveState.ApplicationRunning,
        Idle = ApplicationRunning,
        BootLoaderStart = DriveState.BootLoaderStart,
        Bootloader_Entered = BootLoaderStart,
        FrmwrReceivingHeader = DriveState.FrmwrReceivingHeader,
        Bootloader_Erasing = FrmwrReceivingHeader,
        FrmwrReceivingProgram = DriveState.FrmwrReceivingProgram,
        Bootloader_Uploading = FrmwrReceivingProgram,
        BootLoaderAwaitingNewProgram = DriveState.BootLoaderAwaitingNewProgram,
        Bootloader_Complete = BootLoaderAwaitingNewProgram,
        FrmwrReceivingHeaderButHeaderNotCorrect = DriveState.FrmwrReceivingHeaderButHeaderNotCorrect,
        Bootloader_Error = FrmwrReceivingHeaderButHeaderNotCorrect,
        FrmwrReceivingProgramButLengthNotCorrect = DriveState.FrmwrReceivingProgramButLengthNotCorrect,
        Bootloader_Timeout = FrmwrReceivingProgramButLengthNotCorrect,
    }

    /// <summary>The contents of a firmware image file.</summary>
    public interface IFirmwareFile1
    {
        string FwVersion { get; }

        int FirmwareFileSize { get; }

        byte[] FirmwareHeaderBytes { get; }

        byte[] FirmwareProgramBytes { get; }

        bool ValidFirmware { get; }

        bool IsBootLoaderOnly { get; }

        InverterType DriveType { get; }

        bool FactoryApplicationIncluded { get; }
    }

    /// <summary>A firmware image in the local firmware library.</summary>
    public interface IFirmware
    {
        string Version { get; }

        string Path { get; }

        InverterType DriveType { get; }

        bool FactoryApplicationIncluded { get; }
    }

    /// <summary>The local firmware library and the start of an upgrade.</summary>
    public interface IDriveFirmwareManager : IDisposable
    {
        List<IFirmware> FirmwareVersions { get; }

        string FwSourceFolder { get; }

        bool FirmwareWithAppAvailable(IFirmware selectedFirmware);

        IFirmwareFile1 GetFirmwareFile(string firmwareFilePath, bool useFirmwareWithApp);

        void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash);

        IFirmware AddFirmwareFile(string firmwareFilePath);

        void RemoveFirmwareFile(IFirmware selectedFirmware);

        IFirmwareUpgrader CreateFirmwareUpgrader(ISimpleDriveInfo3 selectedDrive);
    }

    /// <summary>Upgrades one drive's firmware over Ethernet.</summary>
    public interface IFirmwareUpgrader : IDisposable
    {
        event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;

        event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;

        DriveState DriveState { get; }

        bool GotoBootMode(bool waitForBootMode);

        void SendFwStream(IFirmwareFile1 selectedFirmwareFile);
    }

    /// <summary>A drive's reply to a LAN message: its identity, its Ethernet settings and its flags.</summary>
    public interface IResponseMessage
    {
        char MsgCode { get; }

        string MsgType { get; }

        byte[] MacId { get; }

        string MacIdString { get; }

        string ShortName { get; }

        string FwVersion { get; }

        string BootVersion { get; }

        string SerialNo { get; }

        int Version { get; }

        IPAddress IpAddress { get; }

        IPAddress Subnet { get; }

        IPAddress Gateway { get; }

        ushort TcpPort { get; }

        byte AutoFlags { get; }

        byte TpFlags { get; }

        byte SFlags { get; }

        bool AutoIPEnabledAutoFlag { get; }

        bool DhcpEnabledAutoFlag { get; }

        bool TamperProofSet { get; }

        bool DriveRunning { get; }

        bool DuplicateIpAddress { get; }

        bool FullDuplex { get; }

        bool Link100Mbps { get; }

        bool HttpServerEnabled { get; }
    }

    /// <summary>A message from a drive: its text, and the reply it came in when it came over UDP.</summary>
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; set; }

        public IResponseMessage DeviceUdpReply { get; set; }
    }
}
