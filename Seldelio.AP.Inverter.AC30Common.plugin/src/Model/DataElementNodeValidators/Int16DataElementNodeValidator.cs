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
  /// Validator for 16-bit signed parameters; it accepts decimal text and, in Value, IEC "16#"
  /// hexadecimal.
  /// </summary>
  public class Int16DataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public Int16DataElementNodeValidator(IDataElement2 dataElement)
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

      short minValue = short.MinValue;
      short maxValue = short.MaxValue;
      short convertedValue;
      // Text outside -32768..32767 fails to parse and gives ConversionFailed, not OutOfRange.
      bool success = short.TryParse(objectToVerify.ToString(), styles, provider, out convertedValue);
      if (success)
      {
        if (dataElement.IsRangeType)
        {
          // An unparsable limit string leaves that bound at 0.
          short.TryParse(dataElement.MinValue, styles, provider, out minValue);
          short.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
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
      // The original object is returned unchanged whatever the status.
      return objectToVerify;
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      if (newValue != null && originalValue != null)
      {
        short originalValueShort;
        // Unparsable text counts as 0 when deciding whether the value changed.
        short.TryParse(originalValue.ToString(), styles, provider, out originalValueShort);
        short newValueShort;
        short.TryParse(newValue.ToString(), styles, provider, out newValueShort);

        return originalValueShort != newValueShort;
      }
      else
      {
        return false;
      }
    }

    public string RangeString()
    {
      return string.Format(rangeStringFormat, dataElement.BaseType, short.MinValue, short.MaxValue);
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
            // Hex text is read as a raw bit pattern, so "16#FFFF" gives -1.
            return short.Parse(stringValue.ToString(), NumberStyles.AllowHexSpecifier);
          }
          return short.Parse(stringValue.ToString());
        }
      }
      catch { }
      // Any parse failure is swallowed and the input is returned unchanged.
      return stringValue;
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      if (bytes.Length >= 2)
      {
        byte[] tmpBytes = new byte[2];
        Array.Copy(bytes, tmpBytes, 2);
        if (BitConverter.IsLittleEndian) Array.Reverse(tmpBytes);
        // Only the first 2 bytes are read, as big-endian.
        return BitConverter.ToInt16(tmpBytes, 0);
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
      bytesToCrcFrom.Add((byte)ParameterTypes.SignedInt16);

      // Min-/Maxwerte
      int minValueI = short.MinValue;
      int maxValueI = short.MaxValue;
      if (dataElement.IsRangeType)
      {
        int.TryParse(dataElement.MinValue, styles, provider, out minValueI);
        int.TryParse(dataElement.MaxValue, styles, provider, out maxValueI);
      }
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
