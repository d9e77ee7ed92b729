/*
 * Reads the fixed 128-byte header at the start of a clone file into plain properties. The
 * constructor takes the leading bytes and Initialize overlays them onto a packed sequential
 * structure by pinning the array and marshalling from its address. Each field is then converted on
 * its own: character arrays become strings with trailing nulls trimmed, the file length is read
 * big-endian, the clone file version becomes hyphenated hex and the firmware bytes a dotted
 * string. The three required-option bytes are copied as they are, and the crc32 and unused fields
 * are marshalled but never read.
 */
using Seldelio.AP.Common.AC30CloneFile;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using _3S.CoDeSys.Core;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class CloneFileHeader : ICloneFileHeader
    {
        public uint FileLength { get; set; }
        public string CloneDescriptor { get; set; }
        public string CloneFileVersion { get; set; }
        public uint PowerStackRequired { get; set; }
        public uint OptionCommsRequired { get; set; }
        public uint OptionIORequired { get; set; }
        public string DriveName { get; set; }
        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }
        public string ApplicationName { get; set; }

        /// <summary>
        /// The length RawDataToObject demands. The constructor's Take(128) uses its own literal, so
        /// both must stay equal to the structure size.
        /// </summary>
        private int headerTotalDataSize = 128;

        public CloneFileHeader(byte[] frame)
        {
            // Take yields fewer than 128 bytes for a short frame, which makes RawDataToObject
            // throw.
            byte[] headerBytes = frame.Take(128).ToArray();
            Initialize(headerBytes);
        }
        
        /// <summary>
        /// Overwrites every property from the given bytes. Because it is public and virtual, it can
        /// be rerun on other 128-byte input or replaced by a derived class. A length exception
        /// propagates to the caller.
        /// </summary>
        public virtual void Initialize(byte[] headerBytes) {
            CloneHeaderDataStructure cloneHeader = (CloneHeaderDataStructure)RawDataToObject(ref headerBytes
                ,  typeof(CloneHeaderDataStructure), headerTotalDataSize);

            CloneDescriptor = GetString(cloneHeader.cloneDescriptor);
            CloneFileVersion = GetCloneFileVersion(cloneHeader.cloneFileVersion);
            ApplicationName = GetString(cloneHeader.applicationName);
            DriveName = GetString(cloneHeader.driveName);
            FirmwareVersion = GetVersion(cloneHeader.firmware_version);
            // Comes from the header field, not from frame.Length, so it can differ from the number
            // of bytes actually supplied.
            FileLength = GetUint(cloneHeader.fileLength);
            SerialNumber = GetString(cloneHeader.serialNumber);
            // These bytes are widened to uint with no further decoding.
            PowerStackRequired = cloneHeader.requiredPowerStack;
            OptionCommsRequired = cloneHeader.requiredOptionComms;
            OptionIORequired = cloneHeader.requiredIOOption;
        }

        private string GetCloneFileVersion(byte[] cloneVersionBytes)
        {
             // Hyphen-separated hex, e.g. bytes 01 02 00 00 give "01-02-00-00".
             return System.BitConverter.ToString(cloneVersionBytes);
        }

        /// <summary>
        /// Returns the Uint
        /// </summary>
        private uint GetUint(byte[] bytes)
        {
            // BitConverter follows the host byte order, so reversing the bytes gives a big-endian
            // result only on a little-endian host.
            int offset = 0;
            // Big-endian read: bytes 00 00 01 00 give 256.
            return System.BitConverter.ToUInt32(new byte[4] { bytes[offset + 3], bytes[offset + 2] , bytes[offset + 1], bytes[offset] }, 0);
           
        }

        /// <summary>
        /// Returns the Firmware version in X.Y.Z format.
        /// </summary>
        private string GetVersion(byte[] firmwareVersionBytes)
        {
            // The third part is big-endian and shown in hex: bytes 02 05 00 1A give "2.5.1A".
            return firmwareVersionBytes[0] + "." + firmwareVersionBytes[1] + "." + System.BitConverter.ToUInt16(new byte[2] {firmwareVersionBytes[3], firmwareVersionBytes[2] },0).ToString("X");
        }
        #region C to CS conversion

        /// <summary>
        /// The input must be exactly dataTotalSize bytes; it is pinned so the structure can be
        /// marshalled from its address.
        /// </summary>
        protected object RawDataToObject(ref byte[] rawData, Type overlayType, int dataTotalSize)
        {
            if (rawData.Length != dataTotalSize)
                throw new Exception("Incorrect Data length in Message");

            Object structure = null;

            // Pinning stops the garbage collector from moving the array while PtrToStructure reads
            // from its address. The finally block releases the pin even if marshalling throws.
            GCHandle dataHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);

            try
            {
                IntPtr rawDataPtr = dataHandle.AddrOfPinnedObject();

                // perform the conversion
                structure = Marshal.PtrToStructure(rawDataPtr, overlayType);
            }
            finally
            {
                // cleanup the pinned object
                dataHandle.Free();
            }

            return structure;
        }

        /// <summary>
        /// TrimEnd removes only trailing nulls, so text after an embedded null is kept. For
        /// example, A B \0 C \0 \0 gives "AB\0C".
        /// </summary>
        protected string GetString(char[] chars)
        {
            string temp = new string(chars);
            // Fields are fixed-width and padded with nulls, which are trimmed.
            return temp.TrimEnd('\0');
        }
        
        /// <summary>
        /// The packed layout totals 128 bytes and must stay in line with headerTotalDataSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class CloneHeaderDataStructure
        {
            /// <summary>
            /// Under the default ANSI character set each char marshals as one byte. The field sizes
            /// then add up to exactly 128: 4+4+8+16+4+1+1+1+1+32+16+4+24+12.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] crc32 = new byte[4];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] fileLength = new byte[4];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] unused1 = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] cloneDescriptor = new char[16];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] cloneFileVersion = new byte[4];
            [MarshalAs(UnmanagedType.U1)]
            public byte requiredPowerStack;
            [MarshalAs(UnmanagedType.U1)]
            public byte requiredOptionComms;
            [MarshalAs(UnmanagedType.U1)]
            public byte requiredIOOption;
            [MarshalAs(UnmanagedType.U1)]
            public byte unused2;
            /// <summary>
            /// Byte offsets in the header are driveName at 40, serialNumber at 72, firmware_version
            /// at 88 and applicationName at 92.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] driveName = new char[32];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public char[] serialNumber = new char[16];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] firmware_version = new byte[4];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
            public char[] applicationName = new char[24];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] unused3 = new byte[12];
        }

        #endregion
        
    }
}
