namespace Seldelio.AP.Common
{
    /// <summary>
    /// Outcome of checking a value against a parameter's type and limits. The validators name the
    /// outcomes in several ways; names that mean the same outcome share one value.
    /// </summary>
    public enum ConversionStatus
    {
        Ok = 0,
        OK = Ok,
        Passed = Ok,
        Valid = Ok,

        /// <summary>The text is not a value of the parameter's type.</summary>
        Malformed = 1,
        WrongType = Malformed,
        ConversionFailed = Malformed,
        InvalidConversion = Malformed,
        IsWrongTypeOrWrongValue = Malformed,

        Failed = 2,

        /// <summary>The value lies outside the parameter's limits.</summary>
        Exceeded = 3,
        OutOfRange = Exceeded,
        RangeExceeded = Exceeded,

        TimeFormatError = 4,
        TimeOfDayFormatError = 5,

        /// <summary>No value was given.</summary>
        ValueNotSpecified = 6,
        IsEmpty = ValueNotSpecified,
        Blank = ValueNotSpecified,
    }

    /// <summary>
    /// The drive's parameter type codes, the first byte of a parameter signature.
    /// </summary>
    public enum ParameterTypes : byte
    {
        Float = 0,
        Bool = 1,
        SignedInt8 = 2,
        SignedInt16 = 3,
        SignedInt32 = 4,
        UnsignedInt8 = 5,
        UnsignedInt16 = 6,
        UnsignedInt32 = 7,
        UnsignedBitfieldInt8 = 8,
        UnsignedBitfieldInt16 = 9,
        UnsignedBitfieldInt32 = 10,
        UnsignedIpAddress = 11,
        String = 12,
        Enumeration = 13,
        Time = 16,
        TimeOfDay = 17,
        Date = 18,
        DateAndTime = 19,
    }

    /// <summary>
    /// How a parameter takes part in cloning a drive. Parsed from the upper-cased XML text; the
    /// mixed-case names are the same categories.
    /// </summary>
    public enum CloneCategory
    {
        NORMAL = 0,
        EXCLUDE = 1,
        EQUALBITMASK = 2,
        EqualBitmask = EQUALBITMASK,
        INPUTBITMASK = 3,
        InputBitmask = INPUTBITMASK,
        CLONENONE = 4,
        CloneNone = CLONENONE,
        STACKDEPENDENT = 5,
        StackDependent = STACKDEPENDENT,
    }
}

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The operator level from which a parameter is shown. Parsed from the upper-cased XML text.
    /// </summary>
    public enum ViewLevel
    {
        NONE = 0,
        BASIC = 1,
        ADVANCED = 2,
        Advanced = ADVANCED,
    }

    /// <summary>Where a parameter's value is saved. Parsed from the upper-cased XML text.</summary>
    public enum SaveLevel
    {
        PARAMETERS = 0,
        NONE = 1,
    }

    /// <summary>How a parameter's value is brought in line with the drive's.</summary>
    public enum ParameterSyncMode
    {
        CompareLast,
        CompareCurrent,
        CompareDefault,
        SetToDefault,
        Always,
        WriteOnSelect,
        SameAsDrive,
        SameAsProject,
        NewSavedToProject,
        NewProjectToDrive,
    }

    /// <summary>Where the values of a drive list come from.</summary>
    public enum DriveSyncMode
    {
        Project,
        InverterList,
        DriveList,
    }

    /// <summary>How the tool shows an array or a bit field.</summary>
    public enum ArrayBitFieldDisplayMode
    {
        Expanded,
        Bitfield,
        Bitfield_Or_ArrayElements,
    }
}
