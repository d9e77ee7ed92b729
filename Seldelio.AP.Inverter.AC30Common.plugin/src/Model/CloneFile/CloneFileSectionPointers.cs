/*
 * Decodes the 128-byte block of section pointers held at bytes 128 to 255 of a clone file frame.
 * The constructor cuts out that block and passes it to Initialize. Initialize pins the bytes and
 * marshals them onto ClonePointersHeaderDataStructure. It then turns the 8-character description
 * into a string and each of the seven 8-byte pointer fields into a FileSectionPointer. Every
 * property is replaced on each call to Initialize.
 */
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;
using System.Linq;
using System.Runtime.InteropServices;
using System;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class CloneFileSectionPointers : ICloneFileSectionPointers
    {
        public string FileDescription { get; set; }
        public IFileSectionPointer SavedFixedParameterSection { get; set; }
        public IFileSectionPointer SavedSoftParameterSection { get; set; }
        public IFileSectionPointer SavedFixedAutoSaveParameterSection { get; set; }
        public IFileSectionPointer CurrentParameterValueSection { get; set; }
        public IFileSectionPointer ApplicationBinarySection { get; set; }
        public IFileSectionPointer ApplicationRetainedAreaSection { get; set; }
        public IFileSectionPointer ApplicationPersistentAreaSection { get; set; }

        /// <summary>
        /// Serves as both the size of the pointer block and the offset where the block starts in
        /// the frame.
        /// </summary>
        const int clonePointerHeaderSize = 128;
        /// <summary>
        /// RawDataToObject rejects any input whose length differs from this value.
        /// </summary>
        const int headerTotalDataSize = clonePointerHeaderSize;

        /// <summary>
        /// Sequential layout with Pack = 1 leaves no padding. Under the default ANSI marshaling,
        /// each of the 8 description chars takes one byte, so the fields add up to 8 + 7 × 8 + 64 =
        /// 128 bytes, matching headerTotalDataSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal class ClonePointersHeaderDataStructure
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public char[] fileDescription = new char[8]; //MAX_FILE_DESCRIPTION_LENGTH
            /// <summary>
            /// Each pointer is 8 bytes, which FileSectionPointer reads as a big-endian start
            /// address followed by a big-endian end address.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] savedFixedParameterSection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] savedSoftParameterSection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] savedFixedAutoSaveParameterSection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] currentParameterValueSection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] applicationBinarySection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] applicationRetainedAreaSection = new byte[8];
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] applicationPersistentAreaSection = new byte[8];
            // Don't care about these
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] unusedSections = new byte[64];
        }

        public CloneFileSectionPointers(byte[] frame)
        {
            // Skip drops the first 128 bytes and Take keeps the next 128. A frame shorter than 256
            // bytes gives fewer than 128, so Initialize then throws "Incorrect Data length in
            // Message".
            var sectionPointerBytes = frame
                .Skip(clonePointerHeaderSize)
                .ToArray()
                .Take(clonePointerHeaderSize)
                .ToArray();
            Initialize(sectionPointerBytes);
        }

        /// <summary>
        /// Public and virtual, so a caller can pass an already extracted 128-byte block, or a
        /// subclass can change the decoding.
        /// </summary>
        public virtual void Initialize(byte[] sectionPointerBytes)
        {
            var clonePointersHeaderDataStructure = (ClonePointersHeaderDataStructure)RawDataToObject(ref sectionPointerBytes, typeof(ClonePointersHeaderDataStructure), headerTotalDataSize);

            // Trailing NUL padding is stripped, so a description of all NULs becomes an empty
            // string.
            FileDescription = GetString(clonePointersHeaderDataStructure.fileDescription);

            SavedFixedParameterSection = GetFileSectionPointer(clonePointersHeaderDataStructure.savedFixedParameterSection);
            SavedSoftParameterSection = GetFileSectionPointer(clonePointersHeaderDataStructure.savedSoftParameterSection);
            SavedFixedAutoSaveParameterSection = GetFileSectionPointer(clonePointersHeaderDataStructure.savedFixedAutoSaveParameterSection);
            CurrentParameterValueSection = GetFileSectionPointer(clonePointersHeaderDataStructure.currentParameterValueSection);
            ApplicationBinarySection = GetFileSectionPointer(clonePointersHeaderDataStructure.applicationBinarySection);
            ApplicationRetainedAreaSection = GetFileSectionPointer(clonePointersHeaderDataStructure.applicationRetainedAreaSection);
            ApplicationPersistentAreaSection = GetFileSectionPointer(clonePointersHeaderDataStructure.applicationPersistentAreaSection);

        }

        private IFileSectionPointer GetFileSectionPointer(byte[] bytes)
        {
            return new FileSectionPointer(bytes);
        }

        private string GetCloneFileVersion(byte[] cloneVersionBytes)
        {
            return BitConverter.ToString(cloneVersionBytes);
        }

        private uint GetUint(byte[] bytes)
        {
            int i = 0;
            byte[] reversedBytes = new byte[4] { bytes[i + 3], bytes[i + 2], bytes[i + 1], bytes[i] };

            return BitConverter.ToUInt32(reversedBytes, 0);
        }

        private string GetVersion(byte[] firmwareVersionBytes)
        {
            return firmwareVersionBytes[0] + "." + firmwareVersionBytes[1] + "." + BitConverter.ToUInt16(new byte[2] { firmwareVersionBytes[3], firmwareVersionBytes[2] }, 0).ToString("X");
        }

        /// <summary>
        /// Overlays raw bytes onto a sequential-layout type. The length check must pass first,
        /// because PtrToStructure reads as many bytes as the type needs from the given address.
        /// </summary>
        protected object RawDataToObject(ref byte[] rawData, Type overlayType, int dataTotalSize)
        {
            if (rawData.Length != dataTotalSize)
                throw new Exception("Incorrect Data length in Message");

            object rawDataStructure = null;
            // Pinning keeps the garbage collector from moving the array while its raw address is
            // in use. The handle is freed in finally, so it is released even if marshaling throws.
            GCHandle gCHandle = GCHandle.Alloc(rawData, GCHandleType.Pinned);

            try
            {
                IntPtr pointer = gCHandle.AddrOfPinnedObject();
                rawDataStructure = Marshal.PtrToStructure(pointer, overlayType);
            }
            finally
            {
                gCHandle.Free();
            }

            return rawDataStructure;
        }
        protected string GetString(char[] chars)
        {
            // The string keeps every char, including embedded NULs. Only the trailing ones are
            // removed, e.g. { 'A', 'B', '\0', '\0' } gives "AB".
            var s = new string(chars);
            return s.TrimEnd('\0');
        }
    }
}
