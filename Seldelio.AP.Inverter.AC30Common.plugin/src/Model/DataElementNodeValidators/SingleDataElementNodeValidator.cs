using _3S.CoDeSys;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
  /// <summary>
  /// Validator for 32-bit floating-point parameters; it accepts comma or point as the decimal
  /// separator.
  /// </summary>
  public class SingleDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public SingleDataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
      styles = NumberStyles.Float;
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        // Unlike the other validators, empty input is reported as ConversionFailed rather than
        // ValueNotSpecified.
        conversionStatus = ConversionStatus.ConversionFailed;
        return null;
      }

      float minValue = float.MinValue;
      float maxValue = float.MaxValue;
      float convertedValue;
      // Commas are turned into points so culture-specific input parses the same with the fixed
      // provider.
      var normalisedText = objectToVerify.ToString().Replace(",", ".");
      bool success = false;
      success = float.TryParse(normalisedText, styles, provider, out convertedValue);

      //ein spezielles Problem: falls es eine Konvertierung nach einem 0-Wert gab, und der originale Wert ist vorzeichenbehaftet, 
      //da stimmt etwas nicht, da TryParse() den Vorzeichenteil des Strings zu ignorieren scheint
      bool invalidNumber = (convertedValue == 0) && (objectToVerify.ToString().StartsWith("-"));
      // Failures, including zero parsed from text starting with '-', give WrongType; the trace
      // lines below log the inputs for diagnosis.
      if (success && !invalidNumber)
      {
        if (dataElement.IsRangeType)
        {
          // An unparsable limit becomes 0 instead of the float extreme.
          float.TryParse(dataElement.MinValue, styles, provider, out minValue);
          float.TryParse(dataElement.MaxValue, styles, provider, out maxValue);
        }
        if (convertedValue < minValue || convertedValue > maxValue)
          conversionStatus = ConversionStatus.OutOfRange;
        else
          conversionStatus = ConversionStatus.Passed;
        // Normalised text is returned for both in-range and out-of-range values.
        return normalisedText;
      }
      else
      {
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + dataElement.VisibleName);
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + styles.ToString());
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + provider.EnglishName);
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + objectToVerify.ToString());
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + normalisedText.ToString());                
        System.Diagnostics.Trace.WriteLine("AC30:Verify fail " + objectToVerify.GetType().Name);

        conversionStatus = ConversionStatus.WrongType;
        return normalisedText;
      }
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      // Falsch! float-Werte spezifizieren ggf einen comma-Separator, und der wird von .Net leicht / anders 
      // interpretiert als der erwartete Punkt! .Net wandelt aber von double in float um, sieht da nen Comma, 
      // der nicht ".", dann wandelt es ihn eigenständig...
      // also: immer vorher "RichtigMachen" mit dem String.

      if (newValue != null && originalValue != null)
      {
        float originalValueFloat, newValueFloat;
        // Both sides are normalised the same way, so "1,5" and "1.5" count as equal.
        string originalText = originalValue.ToString().Replace(",", ".");
        string newText = newValue.ToString().Replace(",", ".");
        float.TryParse(originalText, styles, provider, out originalValueFloat);
        float.TryParse(newText, styles, provider, out newValueFloat);

        return originalValueFloat != newValueFloat;
      }
      else
      {
        return false;
      }
    }

    public string RangeString()
    {
      return string.Format(rangeStringFormat, dataElement.BaseType, float.MinValue, float.MaxValue);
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
      if (bytes.Length >= 4)
      {
        byte[] tmpBytes = new byte[4];
        Array.Copy(bytes, tmpBytes, 4);
        if (BitConverter.IsLittleEndian) Array.Reverse(tmpBytes);
        // The first 4 bytes are read as a big-endian IEEE single; shorter input is returned
        // unchanged.
        return BitConverter.ToSingle(tmpBytes, 0);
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
      float minValueF = float.MinValue;
      float maxValueF = float.MaxValue;
      if (dataElement.IsRangeType)
      {
        float.TryParse(dataElement.MinValue, styles, provider, out minValueF);
        float.TryParse(dataElement.MaxValue, styles, provider, out maxValueF);
      }
      // The type byte is 0, as for double, but limits take 4 bytes here, not 8, so the signatures
      // still differ.
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(minValueF).Reverse());
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(maxValueF).Reverse());

      // Name/Visible Name
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.VisibleName));

      // Einheit
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.Unit));

      return CalculateSignatureUsingCrc32(bytesToCrcFrom.ToArray());
    }

    public override object GetPreparedOnlineValueForWriting(object value)
    {
      // Throws on unparsable text; comma text is not converted here.
      return float.Parse(
        value.ToString(),
        styles,
        provider);
    }
  }
}
