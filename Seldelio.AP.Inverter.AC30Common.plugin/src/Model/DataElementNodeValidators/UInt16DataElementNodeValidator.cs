namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using global::Seldelio.AP.Common;
    using global::Seldelio.AP.Common.AC30CloneFile;

    using _3S.CoDeSys.DeviceObject;

    /// <summary>
    /// Validates and converts values of an unsigned 16-bit data element against the element's
    /// configured range, and computes its parameter signature.
    /// </summary>
    public class UInt16DataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
    {
        public UInt16DataElementNodeValidator(IDataElement2 dataElement)
            : base(dataElement)
        {
            // Integer style admits surrounding whitespace and a leading sign, so "-0" parses as 0
            // while "-1" fails as an invalid conversion.
            this.styles = NumberStyles.Integer;
        }

        #region IDataElementNodeValidator3

        public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
        {
            conversionStatus = ConversionStatus.Valid;

            // Null and empty input report Blank and return null rather than the input.
            if (objectToVerify == null || objectToVerify.ToString() == "")
            {
                conversionStatus = ConversionStatus.Blank;
                return null;
            }

            ushort minval = ushort.MinValue;
            ushort maxval = ushort.MaxValue;
            ushort parsedValue;
            var isNumber = ushort.TryParse(objectToVerify.ToString(), this.styles, this.provider, out parsedValue);
            if (isNumber)
            {
                // If a configured bound fails to parse, TryParse leaves it at 0, so an unparsable
                // MaxValue makes every value but 0 out of range.
                if (dataElement.IsRangeType)
                {
                    ushort.TryParse(dataElement.MinValue, styles, provider, out minval);
                    ushort.TryParse(dataElement.MaxValue, styles, provider, out maxval);
                }

                if (parsedValue < minval || parsedValue > maxval)
                {
                    conversionStatus = ConversionStatus.OutOfRange;
                }
                else
                {
                    conversionStatus = ConversionStatus.Valid;
                }
            }
            else
            {
                conversionStatus = ConversionStatus.InvalidConversion;
            }

            // The input object is returned unchanged; callers read the outcome from
            // conversionStatus.
            return objectToVerify;
        }

        public bool ValueChanged(object originalValue, object newValue)
        {
            if (newValue != null && originalValue != null)
            {
                ushort original;
                // A value that fails to parse counts as 0, so "abc" compared with "0" is reported
                // as unchanged.
                ushort.TryParse(originalValue.ToString(), this.styles, this.provider, out original);
                ushort value;
                ushort.TryParse(newValue.ToString(), this.styles, this.provider, out value);
                return !(original == value);
            }

            return false;
        }

        public string RangeString()
        {
            // Always shows the full ushort range, not the configured MinValue and MaxValue.
            return string.Format(this.rangeStringFormat, this.dataElement.BaseType, ushort.MinValue, ushort.MaxValue);
        }

        #endregion

        #region IParameterValueConverter

        public object Value(object stringValue)
        {
            try
            {
                if (stringValue != null)
                {
                    // "16#" marks a hex literal, so "16#FF" yields 255; without the prefix, text
                    // is parsed as decimal with the current culture.
                    if (stringValue.ToString().Contains("16#"))
                    {
                        stringValue = stringValue.ToString().Replace("16#", string.Empty);
                        return ushort.Parse(stringValue.ToString(), NumberStyles.AllowHexSpecifier);
                    }

                    return ushort.Parse(stringValue.ToString());
                }
            }
            catch
            {
            }
            
            // Null or unparsable input, including overflow such as "70000", comes back as the
            // original object, not a ushort.
            return stringValue;
        }

        #endregion

        #region IDataElementNodeValidator

        public object BytesToObjectValue(byte[] bytes)
        {
            // Reads only the first two bytes, big-endian: { 0x01, 0x02 } gives 258. Shorter arrays
            // are returned as they are.
            if (bytes.Length >= 2)
            {
                var valueBytes = new byte[2];

                Array.Copy(bytes, valueBytes, 2);

                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(valueBytes);
                }

                return BitConverter.ToUInt16(valueBytes, 0);
            }

            return bytes;
        }

        #endregion

        public override uint ParameterSignatureInTool(IDataElementNode5 node)
        {
            return CalculateSignature(node);
        }

        protected uint CalculateSignature(IDataElementNode5 node)
        {
            var signatureBytes = new List<byte>();

            // Any base type other than "word" is tagged as a string parameter in the signature.
            if (dataElement.BaseType.ToLowerInvariant() == "word")
            {
                if (node.IsBitfield)
                {
                    signatureBytes.Add((byte)ParameterTypes.UnsignedBitfieldInt16);
                }
                else
                {
                    signatureBytes.Add((byte)ParameterTypes.UnsignedInt16);
                }
            }
            else
            {
                signatureBytes.Add((byte)ParameterTypes.String);
            }

            uint minval = ushort.MinValue;
            uint maxval = ushort.MaxValue;
            if (dataElement.IsRangeType)
            {
                // Bounds are parsed as uint, so a configured maximum above 65535 still enters the
                // signature.
                uint.TryParse(dataElement.MinValue, styles, provider, out minval);
                uint.TryParse(dataElement.MaxValue, styles, provider, out maxval);
            }

            // Each bound is written as four big-endian bytes, min before max; 65535 becomes 00 00
            // FF FF. Changing this order or width changes every signature.
            signatureBytes.AddRange(BitConverter.GetBytes(minval).Reverse());
            signatureBytes.AddRange(BitConverter.GetBytes(maxval).Reverse());
            // Name and unit text follow the bounds; renaming a parameter or its unit changes the
            // signature.
            signatureBytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.VisibleName));
            signatureBytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.Unit));

            return this.CalculateSignatureUsingCrc32(signatureBytes.ToArray());
        }
    }
}
