/*
 * Builds the list of drives on the LAN from the replies that reach the shared UDP client manager.
 * RefreshDrives clears the list and asks for a discovery; each reply that comes back becomes an
 * entry that replaces an equal entry or is added to the list. For each reply it finds the local
 * adapter and subnet mask that reach the drive, so each entry records how this PC reaches it.
 * Edits and single-drive refreshes go straight to the manager, and Dispose detaches the handler
 * from the shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// The drives found on the LAN, one entry per MAC ID, kept from their UDP replies, and the
    /// drive selected among them. A reply from the selected drive replaces the selection.
    /// </summary>
    public class DriveBrowser : IDriveBrowser3
    {
        #region Variables
        private readonly SeldelioUdpClientManager udpClientManager;
        private ISimpleDriveInfo selectedDrive;
        #endregion

        #region Events
        public event EventHandler OnDriveSelected;
        #endregion

        #region Constructor
        public DriveBrowser(IDriveParameterService1 driveParameterService)
        {
            Drives = new List<ISimpleDriveInfo3>();
            // The manager instance is shared, so the handler stays attached to it until Dispose
            // removes it.
            udpClientManager = SeldelioUdpClientManager.Instance;
            udpClientManager.UdpMessageReceived += UdpClientManager_UdpMessageReceived;
            // The handler is attached before this first discovery so that replies to it are
            // handled.
            RefreshDrives();
        }
        #endregion

        #region Properties
        public List<ISimpleDriveInfo3> Drives { get; private set; }

        public ISimpleDriveInfo SelectedDrive
        {
            get { return selectedDrive; }
            set
            {
                selectedDrive = value;
                // Raised on every assignment, including the reassignment made when the selected
                // drive sends a fresh reply.
                if (OnDriveSelected != null)
                {
                    OnDriveSelected(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Every setting of the selected drive by name; empty without a selection.</summary>
        public List<KeyValuePair<string, string>> SelectedDriveAllSettingsKVP
        {
            get
            {
                var settings = new List<KeyValuePair<string, string>>();
                if (selectedDrive != null)
                {
                    // GetProperties on an interface type lists only that interface's own members,
                    // so both are read; the ISimpleDriveInfo3 entries come first.
                    foreach (var property in typeof(ISimpleDriveInfo3).GetProperties().Concat(typeof(ISimpleDriveInfo).GetProperties()))
                    {
                        object value = property.GetValue(selectedDrive, null);
                        // A byte array becomes hyphenated hex, so {0x00, 0x1A} gives "00-1A"; a
                        // null value becomes an empty string.
                        settings.Add(new KeyValuePair<string, string>(property.Name, value is byte[] ? BitConverter.ToString((byte[])value) : Convert.ToString(value)));
                    }
                }
                return settings;
            }
        }
        #endregion

        #region Methods
        /// <summary>Forgets the drives found and asks the LAN again; the replies fill Drives.</summary>
        public void RefreshDrives()
        {
            // Locked because the reply handler also changes the list. Clearing before the
            // discovery means only drives that reply again reappear.
            lock (Drives)
            {
                Drives.Clear();
            }
            udpClientManager.DiscoverDrives();
        }

        public void ForceDriveRefresh(string macIdString)
        {
            udpClientManager.DiscoverDrive(macIdString);
        }

        public void UpdateDriveSettings(ISimpleDriveInfo3 updatedSimpleDriveInfo, IPAddress originalIpAddress, bool saveToFlash)
        {
            udpClientManager.UpdateDriveSettings(updatedSimpleDriveInfo, saveToFlash);
        }

        public void Dispose()
        {
            udpClientManager.UdpMessageReceived -= UdpClientManager_UdpMessageReceived;
        }
        #endregion

        #region Private Methods
        private void UdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            IResponseMessage reply = args.DeviceUdpReply;
            if (reply == null || reply.MacIdString == null)
            {
                return;
            }
            IPAddress adapter = GetLocalAdapter(reply.IpAddress);
            var drive = new SimpleDriveInfo(reply, adapter, GetSubnetMask(adapter), reply.HttpServerEnabled);
            lock (Drives)
            {
                // IndexOf and the Equals below use SimpleDriveInfo's own equality, which decides
                // whether a reply replaces an entry.
                int index = Drives.IndexOf(drive);
                if (index >= 0)
                {
                    Drives[index] = drive;
                }
                else
                {
                    Drives.Add(drive);
                }
            }
            // The selection is swapped for the new entry, so SelectedDrive holds the latest
            // settings and OnDriveSelected fires.
            if (drive.Equals(selectedDrive))
            {
                SelectedDrive = drive;
            }
        }

        /// <summary>The address of the PC's adapter that the route to the drive leaves by.</summary>
        private static IPAddress GetLocalAdapter(IPAddress driveIpAddress)
        {
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                // Connecting a UDP socket sends nothing. It only fixes the remote end, and the
                // system binds the local address of the route it would use, which LocalEndPoint
                // then reports.
                socket.Connect(driveIpAddress, 9);
                return ((IPEndPoint)socket.LocalEndPoint).Address;
            }
        }

        private static IPAddress GetSubnetMask(IPAddress adapter)
        {
            // Returns null when no adapter holds that address.
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(u => u.Address.Equals(adapter))
                .Select(u => u.IPv4Mask)
                .FirstOrDefault();
        }
        #endregion
    }
}
