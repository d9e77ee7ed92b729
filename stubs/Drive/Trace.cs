// Stand-in for the AC30 drive on the network: its high-speed scope trace, which the drive serves
// as "/restricted/trace.bin" and "/_buf/trace.bin", and its halves, "/_buf/trace1.bin" and
// "/_buf/trace2.bin".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seldelio.Stubs.Drive
{
    public partial class Drive
    {
        /// <summary>The samples of the last capture: each a time, then one value per channel.</summary>
        public List<float[]> TraceSamples { get; } = new List<float[]>();

        /// <summary>
        /// The capture as the drive sends it (half 0), or its first (1) or second (2) half: every
        /// value of every sample as a big-endian float.
        /// </summary>
        private byte[] TraceBin(int half)
        {
            int first = half == 2 ? TraceSamples.Count / 2 : 0;
            int end = half == 1 ? TraceSamples.Count / 2 : TraceSamples.Count;
            var bytes = new List<byte>();
            foreach (float value in TraceSamples.Skip(first).Take(end - first).SelectMany(sample => sample))
            {
                byte[] b = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
                bytes.AddRange(b);
            }
            return bytes.ToArray();
        }
    }
}
