namespace Seldelio.Common.Constants
{
    /// <summary>
    /// The tags from SoftParameterStartTag up to the higher fixed range (2500) belong to soft
    /// parameters; their enumeration types are made under SoftParameterEnumType.
    /// </summary>
    public static class SoftParameter
    {
        public const long SoftParameterStartTag = 1800;

        public const string SoftParameterEnumType = "std:INT";

        public const char SoftParameterEnumDelimiter = ';';
    }

    /// <summary>Tags of the drive parameters that the tool reads by name.</summary>
    public enum Tag : long
    {
        /// <summary>The application's name; its section is the application section.</summary>
        CoDeSysApplicationName = 1158,
    }
}
