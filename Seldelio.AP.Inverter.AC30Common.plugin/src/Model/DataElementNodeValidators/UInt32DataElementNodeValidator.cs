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
    /// Validates and converts values of an unsigned 32-bit data element against the element's
    /// configured range, and computes its parameter signature.
    /// </summary>
    public class UInt32DataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
    {
        public UInt32DataElementNodeValidator(IDataElement2 dataElement)
            : base(dataElement)
        {
            // Integer style admits surrounding whitespace and a leading sign, so "-0" parses as 0
            // while any other negative value fails as an invalid conversion.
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

            uint minval = uint.MinValue;
            uint maxval = uint.MaxValue;
            uint parsedValue;
            var isNumber = uint.TryParse(objectToVerify.ToString(), this.styles, this.provider, out parsedValue);
            if (isNumber)
            {
                // If a configured bound fails to parse, TryParse leaves it at 0, so an unparsable
                // MaxValue makes every value but 0 out of range.
                if (dataElement.IsRangeType)
                {
                    uint.TryParse(dataElement.MinValue, styles, provider, out minval);
                    uint.TryParse(dataElement.MaxValue, styles, provider, out maxval);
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
                uint original;
                // A value that fails to parse counts as 0, so unparsable text compared with "0" is
                // reported as unchanged.
                uint.TryParse(originalValue.ToString(), this.styles, this.provider, out original);
                uint value;
                uint.TryParse(newValue.ToString(), this.styles, this.provider, out value);
                return !(original == value);
            }

            return false;
        }

        public string RangeString()
        {
            // Always shows the full uint range, not the configured MinValue and MaxValue.
            return string.Format(this.rangeStringFormat, this.dataElement.BaseType, uint.MinValue, uint.MaxValue);
        }

        #endregion

        #region IParameterValueConverter

        public object Value(object stringValue)
        {
            try
            {
                if (stringValue != null)
                {
                    // "16#" marks a hex literal, so "16#FFFFFFFF" yields 4294967295; without the
                    // prefix, text is parsed as decimal with the current culture.
                    if (stringValue.ToString().Contains("16#"))
                    {
                        stringValue = stringValue.ToString().Replace("16#", string.Empty);
                        return uint.Parse(stringValue.ToString(), NumberStyles.AllowHexSpecifier);
                    }

                    return uint.Parse(stringValue.ToString());
                }
            }
            catch
            {
            }
            
            // Null or unparsable input, including values above uint.MaxValue, comes back as the
            // original object, not a uint.
            return stringValue;
        }

        #endregion

        #region IDataElementNodeValidator

        public object BytesToObjectValue(byte[] bytes)
        {
            // Reads only the first four bytes, big-endian: { 0, 0, 1, 0 } gives 256. Shorter
            // arrays are returned as they are.
            if (bytes.Length >= 4)
            {
                var valueBytes = new byte[4];
                Array.Copy(bytes, valueBytes, 4);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(valueBytes);
                }

                return BitConverter.ToUInt32(valueBytes, 0);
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

            // The IP address check runs before the bitfield check, so a node flagged as both is
            // tagged as an IP address.
            if (dataElement.BaseType.ToLowerInvariant() == "dword")
            {
                if (node.IsIpAddress)
                {
                    signatureBytes.Add((byte)ParameterTypes.UnsignedIpAddress);
                }
                else if (node.IsBitfield)
                {
                    signatureBytes.Add((byte)ParameterTypes.UnsignedBitfieldInt32);
                }
                else
                {
                    signatureBytes.Add((byte)ParameterTypes.UnsignedInt32);
                }
            }
            else
            {
                // Any base type other than "dword" is tagged as a signed 32-bit parameter.
                signatureBytes.Add((byte)ParameterTypes.SignedInt32);
            }

            uint minval = uint.MinValue;
            uint maxval = uint.MaxValue;
            if (dataElement.IsRangeType)
            {
                uint.TryParse(dataElement.MinValue, styles, provider, out minval);
                uint.TryParse(dataElement.MaxValue, styles, provider, out maxval);
            }

            // Each bound is written as four big-endian bytes, min before max; 4294967295 becomes
            // FF FF FF FF. Changing this order changes every signature.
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
