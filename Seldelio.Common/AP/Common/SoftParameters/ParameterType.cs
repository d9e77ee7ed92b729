namespace Seldelio.AP.Common.SoftParameters
{
    /// <summary>
    /// The IEC type of a soft parameter or of a variable the user declares.
    /// </summary>
    public enum ParameterType
    {
        Byte,
        SINT,
        INT,
        DINT,
        UINT,
        UDINT,
        REAL,
        String,
        Enum,
    }
}
