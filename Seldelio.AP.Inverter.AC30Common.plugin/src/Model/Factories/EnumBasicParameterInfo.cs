using _3S.CoDeSys.DeviceObject;
using System;
using System.Linq;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories
{
    /// <summary>
    /// Reads an enumerated drive parameter whose raw value is held big-endian in the first two
    /// bytes of RawValue; the byte size passed to the base is the parameter's bit size divided by
    /// 8.
    /// </summary>
    public class EnumBasicParameterInfo : BasicParameterInfo
    {
        private IParameter parameter;
        public ushort EnumValue
        {
            get
            {
                try
                {
                    // Only the first two bytes are read, so a raw value shorter than two bytes
                    // throws and falls to the catch.
                    byte[] rawBytes = new byte[2];
                    Array.Copy(RawValue, rawBytes, 2);
                    // The raw bytes are big-endian, so on a little-endian host they are reversed
                    // first: bytes 0x01 0x02 give 258.
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(rawBytes);
                    }
                    return BitConverter.ToUInt16(rawBytes, 0);
                }
                catch
                {
                    // Any failure while reading the raw bytes yields 999 instead of throwing.
                    return 999;
                }
            }
        }
        public override string Value
        {


            get
            {
                try
                {
                    byte[] rawBytes = new byte[2];
                    Array.Copy(RawValue, rawBytes, 2);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(rawBytes);
                    }
                    ushort result = BitConverter.ToUInt16(rawBytes, 0);
                    // The numeric value is looked up as text, first as an enumeration index and
                    // then as a visible name.
                    var enumValue = GetIEnumerationValue(result.ToString());
                    if (enumValue != null)
                    {
                        return enumValue.ToString();
                    }
                    else
                    {
                        return FallBackMessage;
                    }
                }
                catch
                {
                }
                // A read failure gives an empty string, while a value with no matching enumeration
                // entry gives FallBackMessage.
                return string.Empty;
            }
        }

        private IEnumerationValue GetIEnumerationValue(string enumIndex)
        {
            // Text carrying the "No Enum for index:" prefix is reduced to the bare index before
            // lookup.
            if (enumIndex.StartsWith("No Enum for index:"))
            {
                enumIndex = enumIndex.Replace("No Enum for index:", string.Empty).Trim();
            }
            int index = 0;
            var enumerationValue = ((IEnumerationDataElement)parameter).GetEnumerationValue(enumIndex, out index);
            if (enumerationValue == null)
            {
                // SingleOrDefault throws if two enumeration values share this visible name.
                enumerationValue = ((IEnumerationDataElement)parameter).EnumerationValues.Where(en => en.VisibleName == enumIndex.ToString()).SingleOrDefault();
            }
            return enumerationValue;
        }

        public EnumBasicParameterInfo(IParameter parameter) : base(parameter.Id, (ushort)(parameter.GetBitSize() / 8), parameter.VisibleName)
        {
            this.parameter = parameter;
        }
    }
}
