using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Properties;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// The one UDP client that talks to the drives on the LAN. Requests go to the broadcast
    /// address and the drives' port of the settings (DctBroadcastAddress, DctDriveUdpPort), as
    /// text: the message code, then the target drive's MAC ID and "name=value" fields, separated
    /// by '|'. "D" asks every drive (or the one named) for its settings, "B" puts a drive in boot
    /// mode, "W" writes the fields given to a drive. Every reply is raised as UdpMessageReceived.
    /// </summary>
    public class SeldelioUdpClientManager
    {
        #region Variables
        private static readonly object instanceLock = new object();
        private static SeldelioUdpClientManager instance;
        private readonly UdpClient udpClient;
        #endregion

        #region Events
        public event EventHandler<MessageReceivedEventArgs> UdpMessageReceived;
        #endregion

        #region Constructor
        private SeldelioUdpClientManager()
        {
            udpClient = new UdpClient(0);
            udpClient.EnableBroadcast = true;
            Thread listenThread = new Thread(ListenThread);
            listenThread.IsBackground = true;
            listenThread.Name = "UDP Listening Thread";
            listenThread.Start();
        }
        #endregion

        #region Properties
        public static SeldelioUdpClientManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new SeldelioUdpClientManager();
                    }
                    return instance;
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>Asks every drive on the LAN for its settings.</summary>
        public void DiscoverDrives()
        {
            Send("D");
        }

        /// <summary>Asks one drive for its settings.</summary>
        public void DiscoverDrive(string macIdString)
        {
            Send("D|" + macIdString);
        }

        public void GotoBootMode(ISimpleDriveInfo3 simpleDriveInfo)
        {
            Send("B|" + simpleDriveInfo.MacIdString);
        }

        public void UpdateTcpEthernetPortSettings(ISimpleDriveInfo3 simpleDriveInfo, IPAddress ipAddress, IPAddress subnetMask, IPAddress gateway)
        {
            Send(string.Format("W|{0}|IpAddress={1}|Subnet={2}|Gateway={3}", simpleDriveInfo.MacIdString, ipAddress, subnetMask, gateway));
        }

        /// <summary>
        /// Writes the drive's name, Ethernet settings and lock; with saveToFlash the drive keeps
        /// them over a power cycle.
        /// </summary>
        public void UpdateDriveSettings(ISimpleDriveInfo3 simpleDriveInfo, bool saveToFlash)
        {
            int autoFlags = (simpleDriveInfo.DhcpEnabled ? 0x01 : 0) | (simpleDriveInfo.AutoIpEnabled ? 0x02 : 0);
            Send(string.Format("W|{0}|ShortName={1}|IpAddress={2}|Subnet={3}|Gateway={4}|AutoFlags={5}|TpFlags={6}|Save={7}",
                simpleDriveInfo.MacIdString, simpleDriveInfo.DriveName, simpleDriveInfo.IpAddress, simpleDriveInfo.Subnet,
                simpleDriveInfo.Gateway, autoFlags, simpleDriveInfo.TamperProofSet ? 1 : 0, saveToFlash ? 1 : 0));
        }

        private void Send(string message)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(message);
            IPEndPoint drives = new IPEndPoint(IPAddress.Parse(Settings.Default.DctBroadcastAddress), Settings.Default.DctDriveUdpPort);
            udpClient.Send(bytes, bytes.Length, drives);
        }

        private void ListenThread()
        {
            while (true)
            {
                IPEndPoint remote = null;
                byte[] bytes;
                try
                {
                    bytes = udpClient.Receive(ref remote);
                }
                catch (SocketException)
                {
                    continue;
                }
                string text = Encoding.ASCII.GetString(bytes);
                if (UdpMessageReceived != null)
                {
                    MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                    args.Message = text;
                    args.DeviceUdpReply = new ResponseMessage(text);
                    UdpMessageReceived(this, args);
                }
            }
        }
        #endregion
    }
}
