using System.Collections.Generic;

namespace Seldelio.AP.Common.SoftParameters
{
    /// <summary>
    /// When a parameter may be written. Parsed from the upper-cased XML text; the mixed-case names
    /// are the same levels. A level's text is read back, so it must be its upper-case name: the
    /// order of the names below is the one that gives that name as the text.
    /// </summary>
    public enum WriteLevel
    {
        READONLY = 0,
        ReadOnly = READONLY,
        INVERTER_ENABLED = 1,
        NoWriteLevelCheck = INVERTER_ENABLED,
        MustBeStopped = 2,
        INVERTER_DISABLED = MustBeStopped,
        CONFIGURATION = 3,
        MustBeInConfiguration = CONFIGURATION,
        CYCLIC_WRITE = 4,
        APPL = 5,
        Appl = APPL,
    }

    /// <summary>The menus of the tool that soft menus are grafted into.</summary>
    public enum SoftMenuType
    {
        DriveConfiguration,
        SOFT_MENU_ROOT_APOption600000,
    }

    /// <summary>A parameter that an application adds to the drive.</summary>
    public interface ISoftParameter
    {
        long Tag { get; }

        string ValuePointerOverride { get; }
    }

    public interface ISoftParameter1 : ISoftParameter
    {
        string CodeSysType { get; }

        string ParameterType { get; }

        string Min { get; }

        string Max { get; }

        string Default { get; }

        string Units { get; }

        int? Precision { get; }

        WriteLevel WriteQualifier { get; }
    }

    public interface ISoftParameter2 : ISoftParameter1
    {
        bool IsAliasParameter { get; }

        long? OverlayParameterTag { get; }
    }

    public interface ISoftParameter3 : ISoftParameter2
    {
        ISoftValidityRule SoftValidityRule { get; }
    }

    public interface ISoftValidityRule
    {
        int ValidityNumber { get; }
    }

    /// <summary>An enumeration type that soft parameters use.</summary>
    public interface ISoftParameterEnum
    {
        string DeviceXmlTypeName { get; }

        /// <summary>The options, split by SoftParameter.SoftParameterEnumDelimiter.</summary>
        string EnumList { get; }
    }

    /// <summary>A menu of soft parameters, with its sub-menus and parameters.</summary>
    public interface ISoftMenu
    {
        string Name { get; }

        ISoftMenuValidity SoftMenuValidity { get; }

        List<ISoftMenu> MenuChildren { get; }

        List<ISoftMenu> ParameterChildren { get; }

        long ParameterTag { get; }
    }

    public interface ISoftMenuValidity
    {
        Dictionary<string, int> ValidityMaskDictionary { get; }
    }

    /// <summary>The soft parameters of a device.</summary>
    public interface ISoftParameterRepository
    {
        IEnumerable<ISoftParameter> SoftParameters { get; }
    }

    public interface ISoftParameterRepository2 : ISoftParameterRepository
    {
        IEnumerable<ISoftMenu> SoftMenus { get; }
    }
}
