using System;
using System.Linq;
using System.Text;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms
{
    /// <summary>
    /// A firmware image file: a 128-byte header followed by the program. The header holds the
    /// marker "AC30FW" at offset 0, the version in ASCII at offset 8 (16 bytes, zero-padded), the
    /// program length at offset 24 (UInt32, little-endian), the drive type at offset 28 (UInt16)
    /// and the flags at offset 30 (bit 0 bootloader only, bit 1 factory application included).
    /// </summary>
    public class FirmwareFile : IFirmwareFile1
    {
        #region Constants

        public const int HeaderLength = 128;
        public const string Marker = "AC30FW";

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the header of the bytes given. The firmware is valid when the marker is there and
        /// the program that follows the header has the length the header gives.
        /// </summary>
        public FirmwareFile(byte[] fileBytes)
        {
            FirmwareFileSize = fileBytes.Length;
            if (fileBytes.Length >= HeaderLength)
            {
                FirmwareHeaderBytes = fileBytes.Take(HeaderLength).ToArray();
                FirmwareProgramBytes = fileBytes.Skip(HeaderLength).ToArray();
                FwVersion = Encoding.ASCII.GetString(fileBytes, 8, 16).TrimEnd('\0');
                uint programLength = BitConverter.ToUInt32(fileBytes, 24);
                DriveType = (InverterType)BitConverter.ToUInt16(fileBytes, 28);
                IsBootLoaderOnly = (fileBytes[30] & 0x01) != 0;
                FactoryApplicationIncluded = (fileBytes[30] & 0x02) != 0;
                ValidFirmware = Encoding.ASCII.GetString(fileBytes, 0, Marker.Length) == Marker
                    && programLength == FirmwareProgramBytes.Length;
            }
        }

        #endregion

        #region IFirmwareFile1 Members

        public string FwVersion { get; private set; }

        public int FirmwareFileSize { get; private set; }

        public byte[] FirmwareHeaderBytes { get; private set; }

        public byte[] FirmwareProgramBytes { get; private set; }

        public bool ValidFirmware { get; private set; }

        public bool IsBootLoaderOnly { get; private set; }

        public InverterType DriveType { get; private set; }

        public bool FactoryApplicationIncluded { get; private set; }

        #endregion
    }
}
