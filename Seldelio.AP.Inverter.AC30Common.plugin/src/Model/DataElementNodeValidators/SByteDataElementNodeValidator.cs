/*
 * Validates, compares and converts values of an 8-bit signed device parameter, and computes a
 * CRC32 signature over its type, limits, visible name and unit. Parsing uses the base class's
 * styles and provider, and limits come from the data element when it is a range type, else the
 * full sbyte range. VerifyValue and CalculateSignature read the limits the same way, so the
 * checked range and the hashed range agree.
 */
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
  /// Validator for 8-bit signed parameters, range -128..127.
  /// </summary>
  public class SByteDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public SByteDataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
      // Integer style allows surrounding whitespace and a leading sign only, so text such as "1.0"
      // or "1,000" fails to parse.
      styles = NumberStyles.Integer;
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      // Both null and text that prints as empty are treated as not specified rather than as a
      // failed conversion.
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        conversionStatus = ConversionStatus.ValueNotSpecified;
        return null;
      }

      sbyte minValue = sbyte.MinValue;
      sbyte maxValue = sbyte.MaxValue;
      sbyte convertedValue;
      bool success = sbyte.TryParse(objectToVerify.ToString(), styles, provider, out convertedValue);
      if (success)
      {
        if (dataElement.IsRangeType)
        {
          // An unparsable limit becomes 0.
          sbyte.TryParse(dataElement.MinValue, styles, provider, out minValue);
          sbyte.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
        }
        // With limits -10..10, "20" gives OutOfRange, while "200" already fails sbyte parsing
        // above and gives ConversionFailed.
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
      // The input object is returned as given, not the parsed sbyte, whatever the status; callers
      // read the outcome from conversionStatus.
      return objectToVerify;
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      if (newValue != null && originalValue != null)
      {
        sbyte originalValueSbyte;
        // A side that fails to parse counts as 0, so "abc" against "0" reports no change, as does
        // "+5" against "5".
        sbyte.TryParse(originalValue.ToString(), styles, provider, out originalValueSbyte);
        sbyte newValueSbyte;
        sbyte.TryParse(newValue.ToString(), styles, provider, out newValueSbyte);

        return originalValueSbyte != newValueSbyte;
      }
      else
      {
        // A null on either side is never reported as a change.
        return false;
      }
    }

    public string RangeString()
    {
      // The text always shows -128 and 127, independent of the element's own limits.
      return string.Format(rangeStringFormat, dataElement.BaseType, sbyte.MinValue, sbyte.MaxValue);
    }

    public object Value(object stringValue)
    {
      try
      {
        if (stringValue != null)
        {
          sbyte num;
          // Uses current-culture parsing without "16#" support; unparsable text is returned
          // unchanged.
          if (sbyte.TryParse(stringValue.ToString(), out num))
          {
            return num;
          }
        }
      }
      catch { }
      return stringValue;
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      // The single byte is reinterpreted as signed, so 0xFF gives -1; empty or null input gives
      // null.
      if (bytes != null && bytes.Length > 0) return (sbyte)bytes[0];
      return null;
    }


    public override uint ParameterSignatureInTool(IDataElementNode5 node)
    {
      // The node argument is not used; the signature depends only on this validator's data
      // element.
      return CalculateSignature();
    }

    protected uint CalculateSignature()
    {
      var bytesToCrcFrom = new List<byte>();

      // Datentyp
      bytesToCrcFrom.Add((byte)ParameterTypes.SignedInt8);

      // Min-/Maxwerte
      sbyte minValueI = sbyte.MinValue;
      sbyte maxValueI = sbyte.MaxValue;
      if (dataElement.IsRangeType)
      {
        sbyte.TryParse(dataElement.MinValue, styles, provider, out minValueI);
        sbyte.TryParse(dataElement.MaxValue, styles, provider, out maxValueI);
      }
      // Limits are hashed as 4 big-endian bytes, sign-extended: min -5 gives FF FF FF FB and
      // min 0 gives 00 00 00 00.
      bytesToCrcFrom.AddRange(BitConverter.GetBytes((int)minValueI).Reverse());
      bytesToCrcFrom.AddRange(BitConverter.GetBytes((int)maxValueI).Reverse());

      // Name/Visible Name
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.VisibleName));

      // Einheit
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.Unit));

      // The order type, min, max, name, unit and the UTF-8 encoding fix the byte stream, so
      // changing either changes every signature.
      return CalculateSignatureUsingCrc32(bytesToCrcFrom.ToArray());
    }
  }
}
