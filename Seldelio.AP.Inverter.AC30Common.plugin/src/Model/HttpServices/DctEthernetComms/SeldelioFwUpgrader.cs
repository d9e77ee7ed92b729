using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common;
using System.IO;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// Drives one firmware upgrade. It puts the drive in bootloader mode over UDP, opens TCP to
    /// port 1000, and then reacts to each single status byte from the drive by sending the next
    /// block.
    /// </summary>
    public class SeldelioFwUpgrader : IFirmwareUpgrader, IDisposable
    {
        #region Constants

        private const int receiveBufferSize = 128;

        #endregion

        #region Variables

        int tcpPort = 1000;
        private Thread tcpListenThread;
        private SeldelioUdpClientManager seldelioUdpClientManager;
        private TcpClient tcpClient;
        private Stream tcpStream;
        /// <summary>
        /// Sized to match receiveBufferSize. The drive's status replies are expected to fit in one
        /// read.
        /// </summary>
        private byte[] receiveBuffer = new byte[receiveBufferSize];
        private IAsyncResult connectResult;
        private FwUpgraderState state;
        private DriveState driveState;
        private byte[] flashUpgradeRequestHeaderBytes;
        private byte[] firmwareHeaderBytes;
        private byte[] firmwareProgramBytes;
        private string bootModeMacId;
        ISimpleDriveInfo3 simpleDriveInfo;
        private Ping ping;
        private string firmwareVersion;
        private System.Timers.Timer bootModeKeepAwake;
        #endregion

        public delegate void RaiseMessageDelegate(string text);

        #region Events
        public event EventHandler<MessageReceivedEventArgs> TcpReceivedMessage;
        public event EventHandler<MessageReceivedEventArgs> UdpReceivedMessage;
        #endregion

        #region Properties
        public string CurrentFirmwareVersion { get { return simpleDriveInfo.Firmware; } }
        public string DriveName { get { return simpleDriveInfo.DriveName; } }
        public DriveState DriveState { get { return driveState; } set { driveState = value; } }

        public InverterType DriveType { get { return simpleDriveInfo.DriveType; } }

        private IPAddress localSubnetMask;
        private IPAddress localGateway;
        private IPAddress localIpAddress;

        public string FirmwareVersion { get { return firmwareVersion; } set { firmwareVersion = value; } }



        public bool IsBootLoaderOnly { get; set; }

        public string MacIdString { get { return simpleDriveInfo.MacIdString; } }

        public uint ProgramLength { get; set; }

        public IPAddress RemoteGateway { get { return simpleDriveInfo.Gateway; } }
        public IPAddress RemoteIpAddress { get { return simpleDriveInfo.IpAddress; } }
        public FwUpgraderState FwUpgraderState { get { return state; } set { state = value; } }
        /// <summary>
        /// This returns the PC adapter's mask, not the drive's own subnet.
        /// </summary>
        public IPAddress RemoteSubnetMask { get { return simpleDriveInfo.LocalSubnet; } }
        public bool ValidFirmware { get; set; }

        #endregion
        /// <summary>
        /// The constructor arms a 30 s timer. Once started, the timer keeps re-sending the
        /// boot-mode request and pings the drive.
        /// </summary>
        public SeldelioFwUpgrader(ISimpleDriveInfo3 simpleDriveInfo)
        {
            this.simpleDriveInfo = simpleDriveInfo;
            localIpAddress = simpleDriveInfo.LocalEthernetAdapter;
            localSubnetMask = simpleDriveInfo.LocalSubnet;
            localGateway = simpleDriveInfo.Gateway;
            bootModeMacId = simpleDriveInfo.MacIdString;
            tcpClient = new TcpClient();
            FwUpgraderState = FwUpgraderState.Waiting;
            SubscribeToUdpClientManager();
            ping = new Ping();
            ping.PingCompleted += new PingCompletedEventHandler(ping_PingCompleted);
            bootModeKeepAwake = new System.Timers.Timer();
            bootModeKeepAwake.Elapsed += new ElapsedEventHandler(bootModeKeepAwake_Elapsed);
            bootModeKeepAwake.Interval = 30000;
        }

        /// <summary>
        /// Fires every 30 s on a thread-pool thread. It re-requests boot mode only while the
        /// application is still running, and always re-checks reachability.
        /// </summary>
        void bootModeKeepAwake_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (DriveState == DriveState.ApplicationRunning)
            {
                GotoBootMode(false);
            }
            TestDriveConnection(false);
        }

        /// <summary>
        /// Any missing or failed reply is reported as the device still needing an ARP refresh.
        /// </summary>
        private void ping_PingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                FwUpgraderState = FwUpgraderState.DeviceFound;
            }
            else
            {
                FwUpgraderState = FwUpgraderState.DeviceFoundButNotOnlineRedoARP;
            }
            RaiseUdpMessage(FwUpgraderState.ToString());
        }

        /// <summary>
        /// A blocking ping first gives the drive firmware a chance to resolve the PC by ARP. Only
        /// the async result updates the state.
        /// </summary>
        private void TestDriveConnection(bool sendOnePingToAllowFirmwareToDo_ARP_Request)
        {
            try
            {
                if (sendOnePingToAllowFirmwareToDo_ARP_Request)
                {
                    ping.Send(RemoteIpAddress);
                }
                ping.SendAsync(RemoteIpAddress, new object());
            }
            catch { }
        }

        #region Methods
        private void SubscribeToUdpClientManager()
        {
            seldelioUdpClientManager = SeldelioUdpClientManager.Instance;
            seldelioUdpClientManager.UdpMessageReceived += new EventHandler<MessageReceivedEventArgs>(SeldelioUdpClientManager_UdpMessageReceived);
        }

        /// <summary>
        /// Replies from other drives are ignored. Message code 'S' from this MAC means the drive is
        /// in its bootloader.
        /// </summary>
        void SeldelioUdpClientManager_UdpMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            IResponseMessage udpReply = args.DeviceUdpReply;
            if (udpReply != null)
            {
                if (udpReply.MacIdString == bootModeMacId)
                {
                    if (udpReply.MsgCode == 'S')
                    {
                        FwUpgraderState = FwUpgraderState.BootLoader;
                    }
                    else
                    {
                        FwUpgraderState = FwUpgraderState.Unspecified;

                    }
                    RaiseUdpMessage(args);
                }
            }
        }

        private void RaiseUdpMessage(string message)
        {
            if (UdpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                UdpReceivedMessage(this, args);
            }
        }
        private void RaiseUdpMessage(MessageReceivedEventArgs args)
        {
            if (UdpReceivedMessage != null)
            {
                UdpReceivedMessage(this, args);
            }
        }

        public void Connect()
        {
            try
            {
                // Connect is skipped if the socket is already connected, so a repeated call does
                // not start a second handshake.
                if (!tcpClient.Client.Connected)
                {
                    connectResult = tcpClient.Client.BeginConnect(RemoteIpAddress.ToString(), tcpPort, TcpClientConnected, null);
                }
            }
            catch(Exception ex)
            {
                RaiseTcpMessage(ex.Message);
            }
            finally
            {
            }
        }

        private void TcpClientConnected(IAsyncResult result)
        {
            try
            {
                tcpClient.EndConnect(result);
                // Only the most recent BeginConnect is acted on. The stream and listener are
                // created once per connection.
                if (result == connectResult)
                {
                    if (tcpClient.Connected)
                    {
                        tcpStream = tcpClient.GetStream();
                        SendNextDriveMessage();
                        StartListeningThread();
                    }
                    else
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                RaiseTcpMessage(ex.Message);
            }
            finally
            {

            }
        }

        /// <summary>
        /// A one-byte reply is the drive's state code. Its DriveState name must also exist in
        /// FwUpgraderState, or Enum.Parse throws on this listener thread.
        /// </summary>
        private void RaiseTcpMessage(byte message)
        {
            driveState = (DriveState)message;
            FwUpgraderState = (FwUpgraderState)Enum.Parse(typeof(FwUpgraderState), driveState.ToString()); //Map DriveState To Upgrader State
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = FwUpgraderState.ToString();
                TcpReceivedMessage(this, args);
            }
            SendNextDriveMessage();
        }

        /// <summary>
        /// Text and error messages are passed on unchanged and do not alter driveState. The last
        /// drive state is sent again.
        /// </summary>
        private void RaiseTcpMessage(string message)
        {
            RaiseTcpErrorMessage(message);
            SendNextDriveMessage();
        }

        private void RaiseTcpErrorMessage(string message)
        {
            if (TcpReceivedMessage != null)
            {
                MessageReceivedEventArgs args = new MessageReceivedEventArgs();
                args.Message = message;
                TcpReceivedMessage(this, args);
            }
        }

        /// <summary>
        /// This is the protocol step. Each drive state selects the next block to send: request
        /// header, then firmware header, then program. Completion and error states send nothing.
        /// </summary>
        private void SendNextDriveMessage()
        {
            if (tcpStream != null && tcpStream.CanWrite)
            {
                switch (driveState)
                {
                    case DriveState.BootLoaderStart:
                        {
                            SendMessage(flashUpgradeRequestHeaderBytes);
                            break;
                        }
                    case DriveState.FrmwrReceivingHeader:
                        {
                            SendMessage(firmwareHeaderBytes);
                            break;
                        }
                    case DriveState.FrmwrReceivingProgram:
                        {
                            SendMessage(firmwareProgramBytes);
                            break;
                        }
                    case DriveState.BootLoaderAwaitingNewProgram:  //Don't need to do anything at the end of TCP blockProgram Receive.
                    case DriveState.FrmwrReceivingProgramButLengthNotCorrect:
                    case DriveState.FrmwrReceivingHeaderButHeaderNotCorrect:
                        
                        break;
                }
            }
        }

        #region SEND
        public void SendMessage(byte[] byteArray)
        {
            if (tcpStream != null)
            {
                try
                {
                    this.tcpStream.BeginWrite(byteArray, 0, byteArray.Length, WriteCompleted, null);
                }
                catch (Exception ex)
                {
                    RaiseTcpErrorMessage(ex.Message);
                }
            }
            else
            {
                RaiseTcpMessage("TcpStream is Null");
            }
        }
        #endregion

        #region RECEIVE
        private void StartListeningThread()
        {
            if (tcpListenThread == null)
            {
                tcpListenThread = new Thread(ListenThread);
                tcpListenThread.IsBackground = true;
                tcpListenThread.Name = "TCP Listening Thread";
                tcpListenThread.Start();
            }
        }

        /// <summary>
        /// One read is taken as one message. A single byte is a state code, and anything longer is
        /// shown as ASCII text. A read of 0 means the drive closed the link.
        /// </summary>
        private void ListenThread()
        {
            try
            {
                while (true)
                {
                    int bytesRead = tcpStream.Read(receiveBuffer, 0, receiveBuffer.Length);
                    if (bytesRead == 0)
                    {
                        RaiseTcpMessage("TcpConnectionClosed");
                        break;
                    }
                    List<byte> received = receiveBuffer.ToList().Take(bytesRead).ToList();
                    if (received.Count == 1)
                    {
                        RaiseTcpMessage(received[0]);
                    }
                    else
                    {
                        RaiseTcpMessage(System.Text.Encoding.ASCII.GetString(received.ToArray()));
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                Trace.WriteLine(ex.Message);
            }
            catch (ThreadInterruptedException ex)
            {
                Trace.WriteLine(ex.Message);
            }
            catch (IOException ex)
            {
                RaiseTcpMessage(ex.Message + ". TcpConnectionClosed");
            }
            catch
            {

            }
        }


        private void WriteCompleted(IAsyncResult result)
        {
            try
            {
                tcpStream.EndWrite(result);
            }
            catch (Exception ex)
            {
                RaiseTcpErrorMessage(ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Order matters. The timer is stopped first so it cannot re-trigger boot mode. Then the
        /// listener is aborted before the socket it reads from is closed. The 500 ms pause gives
        /// the close time to reach the drive.
        /// </summary>
        public void Dispose()
        {
            if (bootModeKeepAwake != null)
            {
                this.bootModeKeepAwake.Stop();
                this.bootModeKeepAwake.Elapsed -= bootModeKeepAwake_Elapsed;
            }
            if (tcpListenThread != null)
            {
                tcpListenThread.Abort();
                tcpListenThread = null;
            }
            if (tcpClient != null)
            {
                if (tcpClient.Connected)
                {
                    tcpClient.GetStream().Close();
                }
                tcpClient.Close();
                tcpClient = null;
                Thread.Sleep(500);
            }
            seldelioUdpClientManager.UdpMessageReceived -= SeldelioUdpClientManager_UdpMessageReceived;
        }

        public bool IsConnected { get { if (tcpClient != null) { return tcpClient.Connected; } else { return false; } } }

        public void GetFwBytes(Stream myStream)
        {
        }


        /// <summary>
        /// Builds a fixed 128-byte request. "Flash Upgrade" goes at offset 0, and the program
        /// length in ASCII decimal goes at offset 64. Example: 524288 gives the bytes "524288"
        /// followed by zeros up to byte 127.
        /// </summary>
        public void SendFwStream(IFirmwareFile1 selectedFirmwareFile)
        {
            this.flashUpgradeRequestHeaderBytes = new byte[receiveBufferSize];
            ASCIIEncoding.ASCII.GetBytes("Flash Upgrade").CopyTo(this.flashUpgradeRequestHeaderBytes, 0);
            int programLength = selectedFirmwareFile.FirmwareFileSize;
            byte[] programLengthText = new byte[64];
            ASCIIEncoding.ASCII.GetBytes(programLength.ToString()).CopyTo(programLengthText, 0);
            programLengthText.CopyTo(this.flashUpgradeRequestHeaderBytes, 64);

            this.firmwareHeaderBytes = selectedFirmwareFile.FirmwareHeaderBytes;
            this.firmwareProgramBytes = selectedFirmwareFile.FirmwareProgramBytes;
            Connect();
        }

        /// <summary>
        /// Returns true only if the drive reports bootloader mode within about 2 s (20 × 100 ms)
        /// after the request. An Unspecified reply ends the wait early.
        /// </summary>
        public bool GotoBootMode(bool waitForBootMode)
        {
            if (!bootModeKeepAwake.Enabled)
            {
                bootModeKeepAwake.Start();
            }
            seldelioUdpClientManager.GotoBootMode(simpleDriveInfo);
            if (waitForBootMode && FwUpgraderState != FwUpgraderState.BootLoader)
            {
                Thread.Sleep(500);
            }
            TestDriveConnection(true);
            int count = 20;
            while (count > 0)
            {
                if (FwUpgraderState == FwUpgraderState.BootLoader || FwUpgraderState == FwUpgraderState.Unspecified)
                {
                    break;
                }
                else
                {
                    Thread.Sleep(100);
                    count--;
                }
            }
            return FwUpgraderState == FwUpgraderState.BootLoader; //Only if drive has entered BootLoaderMode will it return true.
        }

        public void UpdateTcpEthernetPortSettings()
        {
            seldelioUdpClientManager.UpdateTcpEthernetPortSettings(simpleDriveInfo, RemoteIpAddress, RemoteSubnetMask, RemoteGateway);
            TestDriveConnection(false);
        }
        #endregion
    }



}
