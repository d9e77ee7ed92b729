using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Options;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Provides static access to the host's project archive options: the folder a project
    /// archive is extracted to.
    /// </summary>
    internal abstract class OptionsHelperProjectArchive
    {
        /// <summary>
        /// key for option storage, the host's project archive options
        /// </summary>
        private const string SUB_KEY = "{5B2F1C2E-8E44-4B57-9C4A-2F4C4F1E6A10}";

        /// <summary>
        /// key for option storage
        /// </summary>
        private const string EXTRACT_PROJECT_LOCATION = "ExtractProjectLocation";

        /// <summary>
        /// The folder the archive extraction proposes; an empty string if none was set.
        /// </summary>
        public static string ExtractProjectLocation
        {
            get
            {
                return OptionKey.HasValue(EXTRACT_PROJECT_LOCATION, typeof(string)) ? (string)OptionKey[EXTRACT_PROJECT_LOCATION] : string.Empty;
            }
            set
            {
                OptionKey[EXTRACT_PROJECT_LOCATION] = value;
            }
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
        }
    }

    /// <summary>
    /// Provides static access to the host's source download options of the project: when the
    /// source goes to the device, to which device, what it holds and whether it is compact.
    /// </summary>
    internal abstract class ProjectOptionsHelper
    {
        /// <summary>
        /// key for option storage, the host's source download options
        /// </summary>
        private const string SUB_KEY = "{9A035D59-E636-4a81-AF5D-B193334740A9}";

        /// <summary>
        /// The device the source goes to; Guid.Empty for any.
        /// </summary>
        public static Guid GetDestinationDevice
        {
            get { return OptionKey.HasValue("DestinationDevice", typeof(Guid)) ? (Guid)OptionKey["DestinationDevice"] : Guid.Empty; }
        }

        /// <summary>
        /// The source goes to the device only on the user's command.
        /// </summary>
        public static bool OnlyOnDemand
        {
            get { return GetBool("OnlyOnDemand"); }
        }

        /// <summary>
        /// The source goes to the device with every program download.
        /// </summary>
        public static bool ImplicitlyAtDownload
        {
            get { return GetBool("ImplicitlyAtDownload"); }
        }

        /// <summary>
        /// The user is asked at every program download.
        /// </summary>
        public static bool PromptAtDownload
        {
            get { return GetBool("PromptAtDownload"); }
        }

        /// <summary>
        /// The source goes to the device when a boot project is created.
        /// </summary>
        public static bool ImplicitlyAtCreatingBootproject
        {
            get { return GetBool("ImplicitlyAtCreatingBootproject"); }
        }

        /// <summary>
        /// The archive categories the source holds; none if not set.
        /// </summary>
        public static Guid[] SourceDownloadContent2
        {
            get { return OptionKey.HasValue("SourceDownloadContent2", typeof(Guid[])) ? (Guid[])OptionKey["SourceDownloadContent2"] : new Guid[0]; }
        }

        /// <summary>
        /// Whether the archive is made compact.
        /// </summary>
        public static bool SourceDownloadCompact
        {
            get { return GetBool("SourceDownloadCompact"); }
        }

        private static bool GetBool(string name)
        {
            return OptionKey.HasValue(name, typeof(bool)) && (bool)OptionKey[name];
        }

        private static IOptionKey OptionKey
        {
            get { return SystemInstances.OptionStorage.GetRootKey(OptionRoot.User).CreateSubKey(SUB_KEY); }
        }
    }
}
