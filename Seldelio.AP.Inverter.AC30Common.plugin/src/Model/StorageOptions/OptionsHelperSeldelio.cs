using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Options;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.StorageOptions
{
    /// <summary>
    /// The AC30 options of the tool, kept in the host's option storage the way OptionsHelper keeps
    /// the online options.
    /// </summary>
    internal abstract class OptionsHelperSeldelio
    {
        private const string COMPACT_PARAMETER_SET = "CompactParameterSet";
        private const string MANAGE_PLACEHOLDER_VERSIONS = "ManagePlaceholderVersions";
        private const string SUB_KEY = "{0B6C2C43-8D5C-4C5B-9C54-3E0E2C1D4A71}";

        /// <summary>Whether a device keeps only the parameters of the compact parameter set.</summary>
        public static bool CompactParameterSet
        {
            get { return GetFlag(COMPACT_PARAMETER_SET); }
            set { OptionKey[COMPACT_PARAMETER_SET] = value; }
        }

        /// <summary>Whether library placeholders are resolved to the device's versions after a library load.</summary>
        public static bool ManagePlaceholderVersions
        {
            get { return GetFlag(MANAGE_PLACEHOLDER_VERSIONS); }
            set { OptionKey[MANAGE_PLACEHOLDER_VERSIONS] = value; }
        }

        private static bool GetFlag(string name)
        {
            return OptionKey.HasValue(name, typeof(bool)) && (bool)OptionKey[name];
        }

        private static IOptionKey OptionKey
        {
            get
            {
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.UserMachine).CreateSubKey(SUB_KEY);
            }
        }
    }
}
