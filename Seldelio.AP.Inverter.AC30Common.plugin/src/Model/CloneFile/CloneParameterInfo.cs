/*
 * Decodes one saved parameter record from a clone file. Byte 0 is the value length, bytes 1 and 2
 * are a big-endian tag, byte 3 is a not-default flag, and the value starts at byte 4. Given a
 * provider, it looks up the name, clone category and value converter for the tag; without one, the
 * value is shown as hex. TotalSize, 4 plus the value length, lets a caller step to the next
 * record. A saved soft parameter table, when given, supplies the signature for the tag.
 */
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;
using System;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile
{
    public class CloneParameterInfo : ICloneParameterInfo
    {
        public CloneCategory ParameterCloneCategory { get; private set; }
        public uint ParameterSignature { get; private set; }
        public string ParameterName { get; private set; }
        public byte ParameterSize { get; private set; }
        public long ParameterTag { get; private set; }
        public byte[] ParameterValue { get; private set; }
        public byte ParameterValueNotDefault { get; private set; }
        public string ParameterValueString { get; private set; }
        public byte TotalSize { get; private set; }

        public CloneParameterInfo(byte[] bytes, IParameterInformationProvider parameterInformationProvider, ICloneFileSavedSoftParameterValues cloneFileSavedSoftParameterValues)
        {
            ParameterSize = bytes[0];
            // The two tag bytes are swapped before a little-endian conversion, e.g. bytes 0x01,
            // 0x2C give tag 0x012C = 300.
            ParameterTag = BitConverter.ToUInt16(new byte[2] { bytes[2], bytes[1] }, 0);
            ParameterValueNotDefault = bytes[3];
            ParameterValue = new byte[ParameterSize];
            // Throws if bytes holds fewer than 4 + ParameterSize bytes.
            Array.Copy(bytes, 4, ParameterValue, 0, ParameterSize);

            if (parameterInformationProvider != null)
            {
                ParameterName = parameterInformationProvider.GetParameterName(ParameterTag);
                ParameterCloneCategory = parameterInformationProvider.GetParameterCloneCategory(ParameterTag);

                // With a provider that has no converter for the tag, ParameterValueString stays
                // null, while the name and category are still set.
                if (parameterInformationProvider.GetParameterValueConverter(ParameterTag) != null)
                {
                    try
                    {
                        ParameterValueString = parameterInformationProvider.GetParameterValueConverter(ParameterTag).BytesToObjectValue(ParameterValue).ToString();
                    }
                    catch
                    {
                        // Any exception from the converter or from ToString is caught, and the raw
                        // bytes are shown as hex after a failure prefix.
                        ParameterValueString = "Conversion failed for " + string.Concat(Array.ConvertAll(ParameterValue, x => x.ToString("X2")));
                    }
                }
            }
            else
            {
                // Each byte becomes two uppercase hex digits, e.g. { 0x00, 0x1F } gives "001F".
                ParameterValueString = string.Concat(Array.ConvertAll(ParameterValue, x => x.ToString("X2")));
            }

            if (cloneFileSavedSoftParameterValues != null)
            {
                // Without the soft parameter values, ParameterSignature stays 0.
                ParameterSignature = cloneFileSavedSoftParameterValues.GetSignature(ParameterTag);
            }
            // Header of 4 bytes plus the value length, e.g. a 4-byte value gives 8, so the next
            // record starts 8 bytes further on.
            TotalSize = (byte)(4 + ParameterSize);

        }
        public override string ToString()
        {
            // Without a provider the name is null, which concatenation renders as empty, and the
            // category is CloneCategory's default value.
            return ParameterTag.ToString() + " " + ParameterName + " " + ParameterValueString + " " + ParameterCloneCategory.ToString();
        }
    }
}
