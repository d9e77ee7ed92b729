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
    public static class Tag
    {
        /// <summary>The application's name; its section is the application section.</summary>
        public const long CoDeSysApplicationName = 1158;

        public const long FirmwareVersion = 1205;
        public const long IPAddress = 1206;
        public const long PowerStackFitted = 1207;
        public const long IOOptionFitted = 1208;
        public const long CommsFitted = 1209;
        public const long SystemOptionFitted = 1210;
        public const long ApplicationName = 1211;
        public const long CommsDiagnostic = 1212;
        public const long IOOptionDiagnostic = 1213;
        public const long DriveDiagnostic = 1214;
        public const long SystemOptionStatus = 1215;
        public const long SequencingState = 1216;
        public const long LocalReference = 1217;
        public const long AppReference = 1218;
        public const long CommsReference = 1219;
        public const long Reference = 1220;
        public const long ActualSpeedPercent = 1221;
        public const long DriveName = 1222;
        public const long DriveOperatingState = 1223;
        public const long StatusWord = 1224;
        public const long PhaseLossStatus = 1533;
        public const long LowVoltageDiagnostic = 1743;
    }
}
