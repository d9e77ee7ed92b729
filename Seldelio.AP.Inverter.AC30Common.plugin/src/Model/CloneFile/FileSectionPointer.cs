/*
 * Reads an 8-byte section pointer as a big-endian start address and end address, and computes the
 * section's inclusive size from them.
 */
using Seldelio.AP.Common.AC30CloneFile;
using System;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class FileSectionPointer : IFileSectionPointer
    {
        public uint Start { get; set; }
        public uint End { get; set; }
        public uint Size { get; set; }

        public FileSectionPointer(byte[] bytes)
        {
            var startBytes = bytes.Take(4).Reverse().ToArray();
            Start = BitConverter.ToUInt32(startBytes.ToArray(), 0);
            // Reverses every byte after index 4. With the 8-byte input from
            // CloneFileSectionPointers, this reads bytes 4 to 7 big-endian.
            var endBytes = bytes.Skip(4).Reverse().ToArray();
            End = BitConverter.ToUInt32(endBytes, 0);
            // Inclusive range, e.g. Start 0x100 and End 0x1FF give Size 256. End equal to Start
            // minus 1 gives 0.
            Size = End - Start + 1;
        }

        public override string ToString()
        {
            return Size.ToString() + " : " + Start.ToString("X8") + " --> " + End.ToString("X8");
        }
    }

}
