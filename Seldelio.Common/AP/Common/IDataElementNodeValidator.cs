using _3S.CoDeSys.DeviceObject;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// Checks and converts the values of one data element, by its type.
    /// </summary>
    public interface IDataElementNodeValidator
    {
        object VerifyValue(object objectToVerify, out ConversionStatus conversionStatus);

        bool ValueChanged(object originalValue, object newValue);

        string RangeString();

        object Value(object stringValue);
    }

    public interface IDataElementNodeValidator1 : IDataElementNodeValidator
    {
        /// <summary>The drive's bytes of a value as the tool's value.</summary>
        object BytesToObjectValue(byte[] bytes);
    }

    public interface IDataElementNodeValidator2 : IDataElementNodeValidator1
    {
        object GetPreparedOnlineValueForReading(object value);

        object GetPreparedOnlineValueForWriting(object value);
    }

    public interface IDataElementNodeValidator3 : IDataElementNodeValidator2
    {
        string RangeStringFormat { get; }

        /// <summary>The parameter's signature as the drive computes it.</summary>
        uint ParameterSignatureInTool(IDataElementNode5 node);
    }

    public interface IDataElementNodeValidatorFactory
    {
        IDataElementNodeValidator GetValidator(IDataElement2 dataElement);

        ushort GetTypeId(string stType, ushort usDefault);

        _3S.CoDeSys.Core.LanguageModel.ICompiledType ParseType(string stType);
    }
}
