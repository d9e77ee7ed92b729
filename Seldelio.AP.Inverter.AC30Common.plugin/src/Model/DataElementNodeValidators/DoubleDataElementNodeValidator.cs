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
  /// Validator for 64-bit floating-point parameters; it accepts comma or point as the decimal
  /// separator.
  /// </summary>
  public class DoubleDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public DoubleDataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
      styles = NumberStyles.Float;
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        conversionStatus = ConversionStatus.ValueNotSpecified;
        return null;
      }

      double minValue = double.MinValue;
      double maxValue = double.MaxValue;
      double convertedValue;
      // A comma becomes a point before parsing, so "1,5" and "1.5" give the same value and the
      // returned text always uses a point.
      var normalisedText = objectToVerify.ToString().Replace(",", ".");
      bool success = false;
      success = double.TryParse(normalisedText, styles, provider, out convertedValue);

      //ein spezielles Problem: falls es eine Konvertierung nach einem 0-Wert gab, und der originale Wert ist vorzeichenbehaftet, 
      //da stimmt etwas nicht, da TryParse() den Vorzeichenteil des Strings zu ignorieren scheint
      bool invalidNumber = (convertedValue == 0) && (objectToVerify.ToString().StartsWith("-"));
      // Values that fail to parse, or parse to zero from text starting with '-', are reported as
      // WrongType, not ConversionFailed.
      if (success && !invalidNumber)
      {
        if (dataElement.IsRangeType)
        {
          // If a limit string fails to parse, TryParse sets the bound to 0 rather than keeping
          // double.MinValue or double.MaxValue.
          double.TryParse(dataElement.MinValue, styles, provider, out minValue);
          double.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
        }
        if (convertedValue < minValue || convertedValue > maxValue)
        {
          conversionStatus = ConversionStatus.OutOfRange;
        }
        else
        {
          conversionStatus = ConversionStatus.Passed;
        }
        // The normalised text is returned even when the value is out of range; only the status
        // marks the failure.
        return normalisedText;
      }
      else
      {
        conversionStatus = ConversionStatus.WrongType;
        return normalisedText;
      }
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      if (newValue != null && originalValue != null)
      {
        double originalValueDouble;
        // No comma replacement happens here, and unparsable text becomes 0, so two unparsable
        // values compare as unchanged.
        double.TryParse(originalValue.ToString(), styles, provider, out originalValueDouble);
        double newValueDouble;
        double.TryParse(newValue.ToString(), styles, provider, out newValueDouble);

        return originalValueDouble != newValueDouble;
      }
      else
      {
        return false;
      }
    }

    public string RangeString()
    {
      return string.Format(rangeStringFormat, dataElement.BaseType, double.MinValue, double.MaxValue);
    }

    public object Value(object stringValue)
    {
      try
      {
        if (stringValue != null)
        {
          return stringValue.ToString().Replace(",", ".");
        }
      }
      catch { }
      return stringValue;
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      if (bytes.Length >= 8)
      {
        byte[] tmpBytes = new byte[8];
        Array.Copy(bytes, tmpBytes, 8);
        // Device bytes are big-endian; the first 8 are reversed on little-endian hosts, and
        // shorter arrays are returned unchanged.
        if (BitConverter.IsLittleEndian) Array.Reverse(tmpBytes);
        return BitConverter.ToDouble(tmpBytes, 0);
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
      bytesToCrcFrom.Add((byte)ParameterTypes.Float);

      // Min-/Maxwerte
      double minValueD = double.MinValue;
      double maxValueD = double.MaxValue;
      if (dataElement.IsRangeType)
      {
        double.TryParse(dataElement.MinValue, styles, provider, out minValueD);
        double.TryParse(dataElement.MaxValue, styles, provider, out maxValueD);
      }
      // Limits are hashed as 8 big-endian bytes each; the type byte 0 is the same one the
      // single-precision validator uses.
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(minValueD).Reverse());
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(maxValueD).Reverse());

      // Name/Visible Name
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.VisibleName));

      // Einheit
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.Unit));

      return CalculateSignatureUsingCrc32(bytesToCrcFrom.ToArray());
    }

    public override object GetPreparedOnlineValueForWriting(object value)
    {
      // Throws on unparsable text; comma text is not converted here.
      return double.Parse(
        value.ToString(),
        styles,
        provider);
    }
  }
}
