using _3S.CoDeSys;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
  /// <summary>
  /// Validator for string parameters; values are shown wrapped in single quotes.
  /// </summary>
  public class StringDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public StringDataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        conversionStatus = ConversionStatus.ValueNotSpecified;
        return null;
      }
      return objectToVerify;
    }

    public bool ValueChanged(object originalValue, object newValue)
    {
      if (newValue != null && originalValue != null)
        return originalValue.ToString() != newValue.ToString();
      else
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
        char[] chars = new[] { '\u0000', '\'' } ;
        // Leading and trailing NULs and quotes are stripped first, so quoting an already quoted
        // value does not double the quotes.
        var current = stringValue.ToString().Trim(chars);
        return "'" + current + "'";
      }
      // Null becomes the quoted empty string.
      return "''";
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      var textBytes = new List<byte>();
      foreach (var b in bytes)
      {
        // The device string is treated as NUL-terminated; anything after the first zero byte is
        // dropped.
        if (b == 0) break;
        textBytes.Add(b);
      }
      var asciiString = Encoding.ASCII.GetString(textBytes.ToArray());

      return "'" + asciiString + "'";
    }

    public override object GetPreparedOnlineValueForWriting(object value)
    {
      char[] chars = new[] { '\u0000', '\'' };
      var current = value.ToString().Trim(chars);
      // Quotes and NULs are stripped before the value is encoded for writing.
      return Utf16ToUtf8.Convert(current);
    }

    public override uint ParameterSignatureInTool(IDataElementNode5 node)
    {
      return CalculateSignature();
    }

    protected uint CalculateSignature()
    {
      var bytesToCrcFrom = new List<byte>();

      // Datentyp
      bytesToCrcFrom.Add((byte)ParameterTypes.String);

      // Min-/Maxwerte
      uint minValueI = 0;
      // The default maximum is the declared length, or 0 if the base type has none.
      uint maxValueI = GetStringLength();
      if (dataElement.IsRangeType)
      {
        uint.TryParse(dataElement.MinValue, styles, provider, out minValueI);
        uint.TryParse(dataElement.MaxValue, styles, provider, out maxValueI);
      }
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(minValueI).Reverse());
      bytesToCrcFrom.AddRange(BitConverter.GetBytes(maxValueI).Reverse());

      // Name/Visible Name
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.VisibleName));

      // Einheit
      bytesToCrcFrom.AddRange(Encoding.UTF8.GetBytes(dataElement.Unit));

      return CalculateSignatureUsingCrc32(bytesToCrcFrom.ToArray());
    }

    /// <summary>
    /// Reads n from a base type such as "STRING[20]", ignoring case; a missing or unparsable length
    /// gives 0.
    /// </summary>
    private uint GetStringLength()
    {
      uint stringLength = 0;
      if (dataElement.HasBaseType)
      {
        var matchString = Regex.Match(dataElement.BaseType, @"string\[([0-9]*)\]", RegexOptions.IgnoreCase);
        if (matchString.Success)
        {
          try
          {
            stringLength = uint.Parse(matchString.Groups[1].Value);
          }
          catch { }
        }
      }
      return stringLength;
    }

  }
}
