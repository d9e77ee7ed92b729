/*
 * Decodes one soft parameter record. Byte 0 is the value length, bytes 1 and 2 are a big-endian
 * tag, bytes 3 to 6 are a big-endian signature, and the value starts at byte 7. Unlike
 * CloneParameterInfo, the record has no not-default flag, so ParameterValueNotDefault stays 0. The
 * name and category are filled only when a converter exists for the tag.
 */
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;
using System;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class SoftParameterInfo : ICloneParameterInfo
    {
        public CloneCategory ParameterCloneCategory { get; private set; }
        public uint ParameterSignature { get; private set; }
        public byte ParameterSize { get; private set; }
        public string ParameterName { get; private set; }
        public long ParameterTag { get; private set; }
        public byte[] ParameterValue { get; private set; }
        public byte ParameterValueNotDefault { get; private set; }
        public string ParameterValueString { get; private set; }
        public byte TotalSize { get; private set; }

        public SoftParameterInfo(byte[] bytes, IParameterInformationProvider parameterInformationProvider)
        {            
            ParameterSize = bytes[0];
            ParameterTag = BitConverter.ToUInt16(new byte[2] { bytes[2], bytes[1] }, 0);
            // Bytes 3 to 6 are reversed before a little-endian read, e.g. 00 00 01 02 gives
            // signature 258.
            ParameterSignature = BitConverter.ToUInt32(new byte[4] { bytes[6], bytes[5], bytes[4], bytes[3] }, 0);
            ParameterValue = new byte[ParameterSize];
            // Throws if bytes holds fewer than 7 + ParameterSize bytes.
            Array.Copy(bytes, 7, ParameterValue, 0, ParameterSize);

            // When there is no provider or no converter, the name stays null, the category keeps
            // its default value, and the value is shown as hex.
            if (parameterInformationProvider != null && parameterInformationProvider.GetParameterValueConverter(ParameterTag) != null)
            {
                // There is no try/catch here, so an exception from the converter leaves the
                // constructor.
                ParameterValueString = parameterInformationProvider.GetParameterValueConverter(ParameterTag).BytesToObjectValue(ParameterValue).ToString();
                ParameterName = parameterInformationProvider.GetParameterName(ParameterTag);
                ParameterCloneCategory = parameterInformationProvider.GetParameterCloneCategory(ParameterTag);
            }
            else
            {
                ParameterValueString = string.Concat(Array.ConvertAll(ParameterValue, x => x.ToString("X2")));
            }


            // Header of 7 bytes plus the value length gives the offset of the next record.
            TotalSize = (byte)(7 + ParameterSize);
        }

        public override string ToString()
        {
            return ParameterTag.ToString() + " " + ParameterSignature.ToString() + " " + ParameterValueString;
        }
    }
}
