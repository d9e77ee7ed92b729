using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
	/// <summary>
	/// Enumeration parameters; values move between a visible name, an IEnumerationValue and a
	/// numeric index string.
	/// </summary>
	public class EnumDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
	{
		public EnumDataElementNodeValidator(IDataElement2 dataElement)
			: base(dataElement)
		{
		}

		public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
		{
			conversionStatus = ConversionStatus.Ok;
			return objectToVerify;
		}

		public bool ValueChanged(object originalValue, object newValue)
		{
			// A null new value over an existing one is a change; null to a value is not.
			if (newValue == null && originalValue != null)
				return true;

			if (newValue != null && originalValue != null)
			{
				try
				{
					return (originalValue.ToString() != newValue.ToString());
				}
				catch { }
			}
			return false;
		}

		public string RangeString()
		{
			return string.Empty;
		}

		public object Value(object stringValue)
		{
			if (stringValue != null)
			{
				if (stringValue is IEnumerationValue)
				{
					return stringValue;
				}

				try
				{
					return GetIEnumerationValue(stringValue.ToString());
				}
				catch { }
			}
			return stringValue;
		}

		public object BytesToObjectValue(byte[] bytes)
		{
			//some enums are boolean
			if (bytes.Length == 1)
			{
				return bytes[0];
			}
			else
			{
				byte[] valueBytes = new byte[2];
				Array.Copy(bytes, valueBytes, 2);
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(valueBytes);
				}

				return BitConverter.ToInt16(valueBytes, 0);
			}
		}

		public override object GetPreparedOnlineValueForReading(object value)
		{
			if (value != null)
			{
				return GetIEnumerationValue(value.ToString());
			}
			return null;
		}

		public override object GetPreparedOnlineValueForWriting(object value)
		{
			return GetEnumIndex(value.ToString());
		}

		private string GetEnumIndex(object enumValue)
		{
			// Numeric text is taken as the index itself and sent without lookup.
			if (IsNumeric(enumValue))
				return enumValue.ToString();

			if (enumValue != null)
			{
				string enumIndex = null;
				IEnumerationValue enumerationValue = enumValue as IEnumerationValue;
				if (enumerationValue == null)
					enumerationValue = (dataElement as IEnumerationDataElement).EnumerationValues.Where(en => en.VisibleName == enumValue.ToString()).SingleOrDefault();

				try
				{
					enumIndex =  (dataElement as IEnumerationDataElement).GetValueForEnumeration(enumerationValue);

					if (string.IsNullOrEmpty(enumIndex))
						enumIndex = null;
				}
				catch { }

				return enumIndex;
			}
			//error
			return null;
		}

		private bool IsNumeric(object enumValue)
		{
			double retNum = 0;
			return double.TryParse(enumValue.ToString(), out retNum);
		}

		private IEnumerationValue GetIEnumerationValue(string enumIndex)
		{
			// Strips the placeholder shown for unknown indices so that the bare index can be
			// looked up again.
			if (enumIndex.StartsWith("No Enum for index:"))
			{
				enumIndex = enumIndex.Replace("No Enum for index:", String.Empty).Trim();
			}
			int tmpIndex = 0;
			IEnumerationValue enumValue = (dataElement as IEnumerationDataElement).GetEnumerationValue(enumIndex, out tmpIndex);
			if (enumValue == null)
				enumValue = (dataElement as IEnumerationDataElement).EnumerationValues.Where(en => en.VisibleName == enumIndex.ToString()).SingleOrDefault();
			return enumValue;
		}

		public override uint ParameterSignatureInTool(IDataElementNode5 node)
		{
			return CalculateSignature();
		}

		protected uint CalculateSignature()
		{
			List<byte> bytes = new List<byte>();
			// Type code 13, then every visible name in declaration order; reordering or renaming
			// entries changes the signature.
			bytes.Add((byte)ParameterTypes.Enumeration);
			foreach (IEnumerationValue enumerationValue in ((IEnumerationDataElement)dataElement).EnumerationValues)
			{
				bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(enumerationValue.VisibleName));
			}
			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.VisibleName));
			return CalculateSignatureUsingCrc32(bytes.ToArray());
		}
	}
}
