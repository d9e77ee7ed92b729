// Stand-in for the AC30 drive's Ethernet side on the LAN, listening on 127.0.0.1 (address and
// ports given to the constructor; the plug-in's settings DctBroadcastAddress and DctDriveUdpPort
// name the address and UDP port it sends to, and its firmware upgrader connects to TCP port 1000).
// Over UDP it answers discovery ("D"), writes its name and Ethernet settings ("W") and enters boot
// mode ("B"); every reply is its identity and settings as "name=value" fields, coded 'R' when its
// application runs and 'S' in its bootloader, which also repeats that reply to the requester
// while it waits. Over TCP, in boot mode, it takes a firmware image: it sends its state byte
// (1 start), takes the 128-byte request ("Flash Upgrade", the file length in ASCII at byte 64),
// sends 2, takes the 128-byte firmware header (marker "AC30FW", version at 8, program length at
// 24), sends 3, takes the program, sends 4 and runs the new version; a header that is not right
// gets 5, a program that stops short gets 6.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Seldelio.Stubs.Drive
{
    /// <summary>The drive's identity and Ethernet settings, its LAN messages and its bootloader.</summary>
    public class EthernetDrive : IDisposable
    {
        private const int HeaderLength = 128;
        private readonly UdpClient udp;
        private readonly TcpListener tcp;
        private readonly Timer bootBeacon;
        private IPEndPoint bootRequester;

        /// <summary>Listens on the address given, for UDP on udpPort and for the firmware over TCP on tcpPort.</summary>
        public EthernetDrive(string address = "127.0.0.1", int udpPort = 30718, int tcpPort = 1000)
        {
            IpAddress = address;
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), udpPort));
            tcp = new TcpListener(IPAddress.Parse(address), tcpPort);
            tcp.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            bootBeacon = new Timer(_ => { if (InBootMode && bootRequester != null) Reply(bootRequester); });
        }

        public string Name { get; set; } = "AC30";
        public string MacId { get; set; } = "00-80-F4-30-00-01";
        public string SerialNo { get; set; } = "30000001";
        public string FirmwareVersion { get; set; } = "2.14.1";
        public string BootVersion { get; set; } = "2.3";
        public string IpAddress { get; set; }
        public string Subnet { get; set; } = "255.0.0.0";
        public string Gateway { get; set; } = "127.0.0.1";
        public bool Dhcp { get; set; }
        public bool AutoIp { get; set; }
        public bool TamperProof { get; set; }
        public bool Running { get; set; }

        /// <summary>True once settings were written with "save to flash".</summary>
        public bool SavedToFlash { get; private set; }

        public bool InBootMode { get; private set; }

        /// <summary>The last firmware image taken (header and program).</summary>
        public byte[] Firmware { get; private set; }

        public void Start()
        {
            tcp.Start();
            new Thread(ListenUdp) { IsBackground = true }.Start();
            new Thread(ListenTcp) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            bootBeacon.Dispose();
            udp.Close();
            tcp.Stop();
        }

        private void ListenUdp()
        {
            while (true)
            {
                IPEndPoint remote = null;
                string[] parts;
                try
                {
                    parts = Encoding.ASCII.GetString(udp.Receive(ref remote)).Split('|');
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (parts.Length > 1 && parts[1] != MacId)
                    continue;
                if (parts[0] == "B")
                {
                    InBootMode = true;
                    bootRequester = remote;
                    bootBeacon.Change(200, 200);
                }
                else if (parts[0] == "W")
                {
                    Write(parts);
                }
                Reply(remote);
            }
        }

        /// <summary>Takes the fields given: name, addresses, DHCP and auto IP flags, lock and save.</summary>
        private void Write(string[] parts)
        {
            var fields = new Dictionary<string, string>();
            for (int i = 2; i < parts.Length; i++)
            {
                string[] field = parts[i].Split(new[] { '=' }, 2);
                fields[field[0]] = field[1];
            }
            string value;
            if (fields.TryGetValue("ShortName", out value)) Name = value;
            if (fields.TryGetValue("IpAddress", out value)) IpAddress = value;
            if (fields.TryGetValue("Subnet", out value)) Subnet = value;
            if (fields.TryGetValue("Gateway", out value)) Gateway = value;
            if (fields.TryGetValue("AutoFlags", out value))
            {
                Dhcp = (int.Parse(value) & 1) != 0;
                AutoIp = (int.Parse(value) & 2) != 0;
            }
            if (fields.TryGetValue("TpFlags", out value)) TamperProof = value == "1";
            if (fields.TryGetValue("Save", out value)) SavedToFlash = value == "1";
        }

        private void Reply(IPEndPoint remote)
        {
            int autoFlags = (Dhcp ? 1 : 0) | (AutoIp ? 2 : 0);
            int sFlags = (Running ? 1 : 0) | 0x04 | 0x08 | 0x10;
            string text = string.Format(
                "{0}|MsgType=AC30|MacId={1}|ShortName={2}|FwVersion={3}|BootVersion={4}|SerialNo={5}|Version=1|IpAddress={6}|Subnet={7}|Gateway={8}|TcpPort=1000|AutoFlags={9}|TpFlags={10}|SFlags={11}",
                InBootMode ? 'S' : 'R', MacId, Name, FirmwareVersion, BootVersion, SerialNo, IpAddress, Subnet, Gateway, autoFlags, TamperProof ? 1 : 0, sFlags);
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            try
            {
                udp.Send(bytes, bytes.Length, remote);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void ListenTcp()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = tcp.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        TakeFirmware(client.GetStream());
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>The bootloader's exchange: request, header, program, each asked for by a state byte.</summary>
        private void TakeFirmware(NetworkStream stream)
        {
            stream.ReadTimeout = 2000;
            stream.WriteByte(1);
            byte[] request = Read(stream, HeaderLength);
            int fileLength;
            int.TryParse(Encoding.ASCII.GetString(request, 64, 64).TrimEnd('\0'), out fileLength);
            stream.WriteByte(2);
            byte[] header = Read(stream, HeaderLength);
            uint programLength = BitConverter.ToUInt32(header, 24);
            if (Encoding.ASCII.GetString(request, 0, 13) != "Flash Upgrade" || Encoding.ASCII.GetString(header, 0, 6) != "AC30FW"
                || programLength != fileLength - HeaderLength)
            {
                stream.WriteByte(5);
                return;
            }
            stream.WriteByte(3);
            byte[] program = Read(stream, (int)programLength);
            if (program.Length != programLength)
            {
                stream.WriteByte(6);
                return;
            }
            Firmware = new byte[HeaderLength + program.Length];
            header.CopyTo(Firmware, 0);
            program.CopyTo(Firmware, HeaderLength);
            FirmwareVersion = Encoding.ASCII.GetString(header, 8, 16).TrimEnd('\0');
            InBootMode = false;
            bootBeacon.Change(Timeout.Infinite, Timeout.Infinite);
            stream.WriteByte(4);
        }

        /// <summary>Up to count bytes, fewer when the sender stops for longer than the read time-out.</summary>
        private static byte[] Read(NetworkStream stream, int count)
        {
            var bytes = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = stream.Read(bytes, read, count - read);
                    if (n == 0)
                        break;
                    read += n;
                }
            }
            catch (IOException)
            {
            }
            Array.Resize(ref bytes, read);
            return bytes;
        }
    }
}
