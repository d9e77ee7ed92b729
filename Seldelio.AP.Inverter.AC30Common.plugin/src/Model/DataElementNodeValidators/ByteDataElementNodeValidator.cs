using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
	public class ByteDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
	{
		public ByteDataElementNodeValidator(IDataElement2 dataElement)
			: base(dataElement)
		{
			styles = NumberStyles.Integer;
		}

		public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
		{
			conversionStatus = ConversionStatus.Ok;
			if (objectToVerify == null || objectToVerify.ToString() == "")
			{
				conversionStatus = ConversionStatus.IsEmpty;
				return null;
			}

			byte minValue = 0;
			byte maxValue = byte.MaxValue;
			byte parsedValue;
			// Parsed with integer styles and the en-GB culture, so "1.0" or "0x10" is rejected as
			// the wrong type.
			bool parsed = byte.TryParse(objectToVerify.ToString(), styles, provider, out parsedValue);
			if (parsed)
			{
				if (dataElement.IsRangeType)
				{
					// A bound that does not parse leaves 0 as the min, so the check is then
					// against 0.
					byte.TryParse(dataElement.MinValue, styles, provider, out minValue);
					byte.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
				}
				if (parsedValue < minValue || parsedValue > maxValue)
				{
					conversionStatus = ConversionStatus.RangeExceeded;
				}
				else
				{
					conversionStatus = ConversionStatus.Ok;
				}
			}
			else
			{
				conversionStatus = ConversionStatus.IsWrongTypeOrWrongValue;
			}

			return objectToVerify;
		}

		public bool ValueChanged(object originalValue, object newValue)
		{
			if (newValue != null && originalValue != null)
			{
				byte original;
				// A failed parse gives 0, so unparsable text equals "0".
				byte.TryParse(originalValue.ToString(), styles, provider, out original);
				byte newVal;
				byte.TryParse(newValue.ToString(), styles, provider, out newVal);

				return (original != newVal);
			}
			else
				return false;
		}

		public string RangeString()
		{
			return string.Format(rangeStringFormat, dataElement.BaseType, byte.MinValue, byte.MaxValue);
		}

		public object Value(object stringValue)
		{
			try
			{
				if (stringValue != null)
				{
					byte resultValue;
					if (byte.TryParse(stringValue.ToString(), out resultValue))
					{
						return resultValue;
					}
				}
			}
			catch { }
			return stringValue;
		}

		public object BytesToObjectValue(byte[] bytes)
		{
			if (bytes != null && bytes.Length > 0)
			{
				return bytes[0];
			}
			return null;
		}

		public override uint ParameterSignatureInTool(IDataElementNode5 node)
		{
			return CalculateSignature();
		}

		protected uint CalculateSignature()
		{
			List<byte> bytes = new List<byte>();
			byte minValueByte = 0;
			byte maxValueByte = byte.MaxValue;

			// Only USINT reads its range from the definition; BYTE always signs 0 to 255.
			if (dataElement.BaseType.ToLowerInvariant() == "usint")
			{
				bytes.Add((byte)ParameterTypes.UnsignedInt8);
				try
				{
					byte.TryParse(dataElement.MinValue, out minValueByte);
				}
				catch { }
				try
				{
					byte.TryParse(dataElement.MaxValue, out maxValueByte);
				}
				catch { }
			}
			else
			{
                //must be a byte according to the rule
				bytes.Add((byte)ParameterTypes.UnsignedBitfieldInt8);
			}

			// A byte bound fits in the last of four big-endian bytes, matching the 32-bit layout
			// of the other types.
			bytes.AddRange(new byte[] { 0, 0, 0, minValueByte });
			bytes.AddRange(new byte[] { 0, 0, 0, maxValueByte });

			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.VisibleName));
			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.Unit));
			return CalculateSignatureUsingCrc32(bytes.ToArray());
		}
	}
}
