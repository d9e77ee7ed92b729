/*
 * Parses a drive's LAN reply once, in the constructor, into a one-character message code and a
 * table of fields by name. Every property then reads that table when asked: text fields come back
 * as stored, or null when absent. Numbers and flag bytes are parsed on each read, and the boolean
 * properties test single bits of those bytes, so a reply can be queried in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldelio.AP.Common.Firmware;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// A drive's reply on the LAN, read from its text: the message code, then "name=value" fields
    /// separated by '|'. The flags are bytes: AutoFlags bit 0 DHCP, bit 1 auto IP; TpFlags bit 0
    /// tamper proof; SFlags bit 0 running, bit 1 duplicate IP, bit 2 full duplex, bit 3 100 Mbps,
    /// bit 4 web server.
    /// </summary>
    public class ResponseMessage : IResponseMessage
    {
        #region Variables
        /// <summary>
        /// A name repeated in the reply keeps only its last value.
        /// </summary>
        private readonly Dictionary<string, string> fields = new Dictionary<string, string>();
        #endregion

        #region Constructor
        public ResponseMessage(string text)
        {
            // Example: "A|ShortName=Pump1|TcpPort=1234" splits into "A", "ShortName=Pump1" and
            // "TcpPort=1234", so MsgCode is 'A' and two fields are stored.
            string[] parts = text.Split('|');
            // Empty text, or text that starts with '|', leaves the first part empty, and the code
            // is then '\0'.
            MsgCode = parts[0].Length > 0 ? parts[0][0] : '\0';
            foreach (string part in parts.Skip(1))
            {
                int separatorIndex = part.IndexOf('=');
                // A part with no '=', or with '=' first, has no name and is dropped; only the
                // first '=' splits, so a value may itself contain '='.
                if (separatorIndex > 0)
                {
                    fields[part.Substring(0, separatorIndex)] = part.Substring(separatorIndex + 1);
                }
            }
        }
        #endregion

        #region IResponseMessage Members
        public char MsgCode { get; private set; }

        public string MsgType { get { return Field("MsgType"); } }

        /// <summary>
        /// Hex pairs joined by '-': "00-1A-2B" gives the bytes 0x00, 0x1A and 0x2B.
        /// </summary>
        public byte[] MacId { get { return MacIdString.Split('-').Select(b => Convert.ToByte(b, 16)).ToArray(); } }

        public string MacIdString { get { return Field("MacId"); } }

        public string ShortName { get { return Field("ShortName"); } }

        public string FwVersion { get { return Field("FwVersion"); } }

        public string BootVersion { get { return Field("BootVersion"); } }

        public string SerialNo { get { return Field("SerialNo"); } }

        /// <summary>
        /// A missing field reads as 0 here and in TcpPort; the address properties have no default
        /// and pass the text straight to IPAddress.Parse.
        /// </summary>
        public int Version { get { return int.Parse(Field("Version") ?? "0"); } }

        public IPAddress IpAddress { get { return IPAddress.Parse(Field("IpAddress")); } }

        public IPAddress Subnet { get { return IPAddress.Parse(Field("Subnet")); } }

        public IPAddress Gateway { get { return IPAddress.Parse(Field("Gateway")); } }

        public ushort TcpPort { get { return ushort.Parse(Field("TcpPort") ?? "0"); } }

        public byte AutoFlags { get { return Flags("AutoFlags"); } }

        public byte TpFlags { get { return Flags("TpFlags"); } }

        public byte SFlags { get { return Flags("SFlags"); } }

        public bool DhcpEnabledAutoFlag { get { return (AutoFlags & 0x01) != 0; } }

        public bool AutoIPEnabledAutoFlag { get { return (AutoFlags & 0x02) != 0; } }

        public bool TamperProofSet { get { return (TpFlags & 0x01) != 0; } }

        public bool DriveRunning { get { return (SFlags & 0x01) != 0; } }

        public bool DuplicateIpAddress { get { return (SFlags & 0x02) != 0; } }

        public bool FullDuplex { get { return (SFlags & 0x04) != 0; } }

        public bool Link100Mbps { get { return (SFlags & 0x08) != 0; } }

        public bool HttpServerEnabled { get { return (SFlags & 0x10) != 0; } }
        #endregion

        #region Private Methods
        private string Field(string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        private byte Flags(string name)
        {
            // The flag text is decimal: "10" is 0x0A, so in AutoFlags DHCP is off and auto IP is
            // on. A missing field reads as 0, with every flag off.
            return byte.Parse(Field(name) ?? "0");
        }
        #endregion
    }
}
