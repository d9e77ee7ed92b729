using System;

using System.Net;

using System.Reflection;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Snapshot of one drive's discovery reply plus the local adapter it was seen on. Two instances
    /// are equal when their MAC ID strings match.
    /// </summary>
    internal class SimpleDriveInfo : ISimpleDriveInfo3, ICloneable
    {
        #region ISimpleDriveInfo3 Members

        public byte AutoFlags { get; private set; }

        public bool AutoIpEnabled { get; set; }

        public string BootLoaderVersion { get; set; }

        public bool DhcpEnabled { get; set; }

        public string DriveName { get; set; }

        public bool DriveRunning { get; private set; }

        public InverterType DriveType { get; private set; }

        public bool DuplicateIpAddress { get; private set; }

        public IPAddress LocalEthernetAdapter { get; private set; }

        public IPAddress LocalSubnet { get; private set; }

        public bool FileBrowserSupport { get; private set; }

        public string Firmware { get; private set; }

        public bool FullDuplex { get; private set; }

        public IPAddress Gateway { get; set; }

        public IPAddress IpAddress { get; set; }

        public bool Link100Mbps { get; private set; }

        public byte[] MacId { get; private set; }

        public string MacIdString { get; private set; }

        public string MsgType { get; set; }

        public string SerialNo { get; set; }

        public byte SFlags { get; private set; }

        public IPAddress Subnet { get; set; }

        public bool TamperProofSet { get; set; }

        public ushort TcpPort { get; private set; }

        public byte TpFlags { get; private set; }

        public string Version { get; set; }

        public bool WebServerEnabled { get; set; }

        #endregion


        /// <summary>
        /// Copy constructor used by Clone. Properties are read from the source's runtime type and
        /// written back through the same PropertyInfo. Any that cannot be set on this instance are
        /// silently skipped by the empty catch.
        /// </summary>
        private SimpleDriveInfo(ISimpleDriveInfo simpleDriveInfo)
        {
            foreach (PropertyInfo property in simpleDriveInfo.GetType().GetProperties())
            {
                try
                {
                    PropertyInfo sourceProperty = simpleDriveInfo.GetType().GetProperty(property.Name);
                    property.SetValue(this, sourceProperty.GetValue(simpleDriveInfo, null), null);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Builds the snapshot from a UDP reply. The adapter address and mask belong to the PC, not
        /// the drive, and the caller must give them.
        /// </summary>
        public SimpleDriveInfo(IResponseMessage responseMsg, IPAddress ethernetAdapterIpAddress,
                               IPAddress ethernetAdapterMask, bool fileBrowserSupport)
        {
            AutoFlags = responseMsg.AutoFlags;
            AutoIpEnabled = responseMsg.AutoIPEnabledAutoFlag;
            BootLoaderVersion = responseMsg.BootVersion;
            DhcpEnabled = responseMsg.DhcpEnabledAutoFlag;
            DriveName = responseMsg.ShortName;
            DriveRunning = responseMsg.DriveRunning;
            DuplicateIpAddress = responseMsg.DuplicateIpAddress;
            LocalEthernetAdapter = ethernetAdapterIpAddress;
            LocalSubnet = ethernetAdapterMask;
            FileBrowserSupport = fileBrowserSupport;
            FullDuplex = responseMsg.FullDuplex;
            Firmware = responseMsg.FwVersion;
            Gateway = responseMsg.Gateway;
            IpAddress = responseMsg.IpAddress;
            Link100Mbps = responseMsg.Link100Mbps;
            MacId = responseMsg.MacId;
            MacIdString = responseMsg.MacIdString;
            MsgType = responseMsg.MsgType;
            SerialNo = responseMsg.SerialNo;
            SFlags = responseMsg.SFlags;
            Subnet = responseMsg.Subnet;
            TamperProofSet = responseMsg.TamperProofSet;
            TcpPort = responseMsg.TcpPort;
            TpFlags = responseMsg.TpFlags;
            Version = responseMsg.Version.ToString();
            WebServerEnabled = responseMsg.HttpServerEnabled;

            // DriveType comes only from the leading major number of the firmware string, for
            // example "3.x" gives AC30SmC. Any other prefix leaves the default enum value.
            // Firmware must not be null here.
            if (Firmware.StartsWith("2."))
            {
                DriveType = InverterType.AC30I;
            }
            if (Firmware.StartsWith("3."))
            {
                DriveType = InverterType.AC30SmC;
            }
            if(Firmware.StartsWith("4."))
            {
                DriveType= InverterType.AC30S;
            }
        }


        /// <summary>
        /// Identity is the MAC ID alone, so the same drive with a changed IP or name still compares
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ISimpleDriveInfo3;
            if (other != null)
            {
                return MacIdString.Equals(other.MacIdString);
            }
            return false;
        }

        /// <summary>
        /// Hashes the MAC ID string, so equal instances hash alike and hashed collections treat
        /// them as the same key.
        /// </summary>
        public override int GetHashCode()
        {
            return MacIdString != null ? MacIdString.GetHashCode() : 0;
        }



        #region ICloneable Members

        public object Clone()
        {
            return new SimpleDriveInfo(this);
        }

        #endregion
    }
}
