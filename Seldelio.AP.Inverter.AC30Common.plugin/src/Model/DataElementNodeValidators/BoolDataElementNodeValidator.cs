using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
	public class BoolDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, IParameterValueConverter
	{
		public BoolDataElementNodeValidator(IDataElement2 dataElement)
			: base(dataElement)
		{

		}

		public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
		{
			conversionStatus = ConversionStatus.Ok;
			// Only "true" or "false" in any case is accepted; "1" and "0" are flagged as out of
			// range here even though Value accepts them.
			if (objectToVerify == null || objectToVerify.ToString() == "")
			{
				conversionStatus = ConversionStatus.IsEmpty;
				return null;
			}

			bool tempValue;
			bool isBool = bool.TryParse(objectToVerify.ToString(), out tempValue);
			if (isBool)
			{
				conversionStatus = ConversionStatus.Ok;
			}
			else
			{
				conversionStatus = ConversionStatus.RangeExceeded;
			}
			return objectToVerify;
		}
		
		public bool ValueChanged(object originalValue, object newValue)
		{
			if (newValue != null && originalValue != null)
			{
				bool original;
				// A failed parse yields false, so unparsable text compares equal to false.
				bool.TryParse(originalValue.ToString(), out original);
				bool newVal;
				bool.TryParse(newValue.ToString(), out newVal);

				return (original != newVal);
			}
			else
			{
				return false;
			}
		}

		public string RangeString()
		{
			return dataElement.BaseType + " True or False";
		}

		public object Value(object stringValue)
		{
			try
			{
				// Null, "0" and empty all map to false.
				if (stringValue == null)
					return false;

				if (stringValue.ToString() == "1")
					return true;

				if (stringValue.ToString() == "0")
					return false;

				if (stringValue.ToString() == string.Empty)
					return false;

				bool retVal;
				if (bool.TryParse(stringValue.ToString(), out retVal))
					return retVal;
			}
			catch { }
			return stringValue;
		}

		public object BytesToObjectValue(byte[] bytes)
		{
			// Any nonzero first byte gives "True".
			return BitConverter.ToBoolean(bytes, 0).ToString();
		}

		public override uint ParameterSignatureInTool(IDataElementNode5 node)
		{
			return CalculateSignature();
		}

		protected uint CalculateSignature()
		{
			List<byte> bytes = new List<byte>();
			bytes.Add((byte)ParameterTypes.Bool);
			// Fixed range: min 0 and max 1, each as four big-endian bytes.
			bytes.AddRange(new byte[4]);
			bytes.AddRange(new byte[] { 0, 0, 0, 1 });
			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.VisibleName));
			bytes.AddRange(System.Text.Encoding.UTF8.GetBytes(dataElement.Unit));
			return CalculateSignatureUsingCrc32(bytes.ToArray());
		}
	}
}
