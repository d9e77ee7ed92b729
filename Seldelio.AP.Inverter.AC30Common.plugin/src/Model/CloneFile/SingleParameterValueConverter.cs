/*
 * Converts the first four bytes of a parameter value from a big-endian IEEE 754 single-precision
 * float to a boxed float.
 */
using Seldelio.AP.Common.AC30CloneFile;
using System;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    class SingleParameterValueConverter : IParameterValueConverter
    {
        public object BytesToObjectValue(byte[] bytes)
        {
            byte[] valueBytes = new byte[4];
            // Copies only four bytes, so longer input is truncated, and fewer than four bytes
            // makes Array.Copy throw.
            Array.Copy(bytes, valueBytes, 4);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(valueBytes);

            return BitConverter.ToSingle(valueBytes, 0);
        }
    }
}
