/*
 * Adds drive discovery and firmware handling to the partial project-archive factory interfaces of
 * ProjectArchiveSvc.cs. It also declares how a drive found on the network is described. The base
 * factory creates the drive browser, but DestroyDriveBrowser exists only on
 * IProjectArchiveSvcFactory2, so a caller has to cast to that version to release the browser.
 * IDriveBrowser keeps the found drives and a selected one; IDriveBrowser2 and IDriveBrowser3 add
 * writing settings back and refreshing a single drive identified by its MAC string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Seldelio.AP.Common.Firmware;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    public partial interface IProjectArchiveSvcFactory
    {
        IDriveBrowser CreateDriveBrowser();

        IDriveParameterService CreateDriveParameterService();
    }

    public partial interface IProjectArchiveSvcFactory2
    {
        void DestroyDriveBrowser();

        IDriveFirmwareManager CreateDriveFirmwareManager();

        void DestroyDriveFirmwareManager();
    }

    /// <summary>The drives found on the LAN and the one selected.</summary>
    public interface IDriveBrowser : IDisposable
    {
        event EventHandler OnDriveSelected;

        /// <summary>
        /// Drives are typed ISimpleDriveInfo3, while SelectedDrive is the base ISimpleDriveInfo.
        /// Reading the extended fields of the selection therefore needs a cast.
        /// </summary>
        List<ISimpleDriveInfo3> Drives { get; }

        ISimpleDriveInfo SelectedDrive { get; set; }

        List<KeyValuePair<string, string>> SelectedDriveAllSettingsKVP { get; }

        void RefreshDrives();
    }

    public interface IDriveBrowser2 : IDriveBrowser
    {
        /// <summary>
        /// The original address is passed separately because IpAddress on the updated info is
        /// settable and may already differ from it.
        /// </summary>
        void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash);
    }

    public interface IDriveBrowser3 : IDriveBrowser2
    {
        void ForceDriveRefresh(string macIdString);
    }

    /// <summary>A drive as found on the LAN.</summary>
    public interface ISimpleDriveInfo : ICloneable
    {
        string DriveName { get; set; }

        string MacIdString { get; }

        IPAddress IpAddress { get; set; }

        string Firmware { get; }
    }

    /// <summary>A drive as found on the LAN, with its Ethernet settings, flags and the PC adapter it was seen on.</summary>
    public interface ISimpleDriveInfo3 : ISimpleDriveInfo
    {
        byte AutoFlags { get; }

        bool AutoIpEnabled { get; set; }

        string BootLoaderVersion { get; set; }

        bool DhcpEnabled { get; set; }

        bool DriveRunning { get; }

        InverterType DriveType { get; }

        bool DuplicateIpAddress { get; }

        IPAddress LocalEthernetAdapter { get; }

        IPAddress LocalSubnet { get; }

        bool FileBrowserSupport { get; }

        bool FullDuplex { get; }

        IPAddress Gateway { get; set; }

        bool Link100Mbps { get; }

        /// <summary>
        /// The MAC id is available both as raw bytes and, through MacIdString, as text.
        /// </summary>
        byte[] MacId { get; }

        string MsgType { get; set; }

        string SerialNo { get; set; }

        byte SFlags { get; }

        IPAddress Subnet { get; set; }

        bool TamperProofSet { get; set; }

        ushort TcpPort { get; }

        byte TpFlags { get; }

        string Version { get; set; }

        bool WebServerEnabled { get; set; }
    }
}
