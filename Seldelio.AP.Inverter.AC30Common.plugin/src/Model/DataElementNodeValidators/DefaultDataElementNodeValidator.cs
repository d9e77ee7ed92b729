using _3S.CoDeSys;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using System.Text;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.DataElementNodeValidators
{
  /// <summary>
  /// Fallback validator for types without a dedicated check: it applies no range and no type check,
  /// so RangeString is empty.
  /// </summary>
  public class DefaultDataElementNodeValidator : DataElementNodeValidatorBase, IDataElementNodeValidator3, IDataElementNodeValidator2, IDataElementNodeValidator1, IDataElementNodeValidator, AC30CloneFile.IParameterValueConverter
  {
    public DefaultDataElementNodeValidator(IDataElement2 dataElement)
      : base(dataElement)
    {
    }

    public object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus)
    {
      conversionStatus = ConversionStatus.Passed;
      // Null and the empty string both count as "not specified"; the caller gets null back instead
      // of the input.
      if (objectToVerify == null || objectToVerify.ToString() == "")
      {
        conversionStatus = ConversionStatus.ValueNotSpecified;
        return null;
      }
      return objectToVerify;
    }
    public bool ValueChanged(object originalValue, object newValue)
    {
      // Comparison is on the text; if either side is null this reports no change.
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
      return stringValue;
    }

    public object BytesToObjectValue(byte[] bytes)
    {
      // Every byte is decoded as ASCII, including trailing zero bytes, which stay in the result.
      return Encoding.ASCII.GetString(bytes);
    }
  }
}
