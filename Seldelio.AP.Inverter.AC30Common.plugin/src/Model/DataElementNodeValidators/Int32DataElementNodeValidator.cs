using _3S.CoDeSys;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
  /// <summary>
  /// Validator for 32-bit signed parameters, with decimal input and "16#" hex in Value.
  /// </summary>
  public class Int32DataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public Int32DataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
      styles = NumberStyles.Integer;
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        conversionStatus = ConversionStatus.ValueNotSpecified;
        return null;
      }

      int minValue = int.MinValue;
      int maxValue = int.MaxValue;
      int convertedValue;
      // Text outside the int range gives ConversionFailed; only parsable values are range checked.
      bool success = int.TryParse(objectToVerify.ToString(), styles, provider, out convertedValue);
      if (success)
      {
        if (dataElement.IsRangeType)
        {
          // A limit that does not parse leaves that bound at 0, not at the type extreme.
          int.TryParse(dataElement.MinValue, styles, provider, out minValue);
          int.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
        }
        if (convertedValue < minValue || convertedValue > maxValue)
        {
          conversionStatus = ConversionStatus.OutOfRange;
        }
        else
        {
          conversionStatus = ConversionStatus.Passed;
        }
      }
      else
      {
        conversionStatus = ConversionStatus.ConversionFailed;
      }
      return objectToVerify;
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      if (newValue != null && originalValue != null)
      {
        int originalValueInt;
        // Unparsable text counts as 0 in the comparison.
        int.TryParse(originalValue.ToString(), styles, provider, out originalValueInt);
        int newValueInt;
        int.TryParse(newValue.ToString(), styles, provider, out newValueInt);

        return originalValueInt != newValueInt;
      }
      else
      {
        return false;
      }
    }

    public string RangeString()
    {
      return string.Format(rangeStringFormat, dataElement.BaseType, int.MinValue, int.MaxValue);
    }

    public object Value(object stringValue)
    {
      try
      {
        if (stringValue != null)
        {
          if (stringValue.ToString().Contains("16#"))
          {
            stringValue = stringValue.ToString().Replace("16#", string.Empty);
            // Hex is read as raw bits: "16#FFFFFFFF" gives -1.
            return int.Parse(stringValue.ToString(), NumberStyles.AllowHexSpecifier);
          }
          return int.Parse(stringValue.ToString());
        }
      }
      catch { }
      return stringValue;
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      if (bytes.Length >= 4)
      {
        byte[] tmpBytes = new byte[4];
        Array.Copy(bytes, tmpBytes, 4);
        if (BitConverter.IsLittleEndian) Array.Reverse(tmpBytes);
        // The first 4 bytes are read as big-endian; shorter input is returned as the byte array.
        return BitConverter.ToInt32(tmpBytes, 0);
      }
      return bytes;
    }

    public override uint ParameterSignatureInTool(IDataElementNode5 node)
    {
      return CalculateSignature();
    }

    protected uint CalculateSignature()
    {
      var bytesToCrcFrom = new List<byte>();

      // Datentyp
      bytesToCrcFrom.Add((byte)ParameterTypes.SignedInt32);

      // Min-/Maxwerte
      int minValueI = int.MinValue;
      int maxValueI = int.MaxValue;
      if (dataElement.IsRangeType)
      {
        int.TryParse(dataElement.MinValue, styles, provider, out minValueI);
        int.TryParse(dataElement.MaxValue, styles, provider, out maxValueI);
      }
      // Each limit is hashed as 4 big-endian bytes after the type byte 4.
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(minValueI).Reverse());
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(maxValueI).Reverse());

      // Name/Visible Name
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.VisibleName));

      // Einheit
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.Unit));

      return CalculateSignatureUsingCrc32(bytesToCrcFrom.ToArray());
    }
  }
}
