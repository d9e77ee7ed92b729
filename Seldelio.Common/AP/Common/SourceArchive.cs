using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.ProjectTemplates;
using Seldelio.Common.Localisation;

namespace Seldelio.AP.Common
{
    public partial interface IAC30Common9
    {
        IProjectArchiveSvcFactory GetProjectArchiveSvcFactory();
    }

    public partial interface IAC30Common10
    {
        IProjectTemplateSvcFactory GetProjectTemplateSvcFactory();
    }

    /// <summary>What the source archive download needs to know of a drive, and keeps about it.</summary>
    public partial interface IInverterDrive10
    {
        /// <summary>Whether the drive's web server takes files on port 8080 (else on port 80).</summary>
        bool Port8080Enabled { get; }

        /// <summary>Whether the drive reports a project archive on its SD card (disk A).</summary>
        bool ProjectArchivePresent { get; }

        /// <summary>Whether the drive reports a project archive in its internal flash (disk C).</summary>
        bool ProjectArchivePresentInternalFlash { get; }

        bool SDCardReady { get; set; }

        uint TargetDriveSerialNumberValue { get; }

        /// <summary>The serial number of the drive the project source was last downloaded to.</summary>
        uint DriveDepTgtSerial { get; set; }

        IFileTransfer FileShareService { get; set; }

        bool IsFileShareServiceAvailable { get; set; }
    }

    /// <summary>Texts of the tool by resource key, with the text to use where the key has none.</summary>
    public static class Locale
    {
        public static string Localize(string key, string defaultText)
        {
            return Strings.ResourceManager.GetString(key, Strings.Culture) ?? defaultText;
        }
    }
}

namespace Seldelio.AP.Common.CustomLanguages
{
    /// <summary>A project object that holds the parameter configuration of a custom language (Param_Config).</summary>
    public interface ICustomLanguageProject
    {
    }
}
