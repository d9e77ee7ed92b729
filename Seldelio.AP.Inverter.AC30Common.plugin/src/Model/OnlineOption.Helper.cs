using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Options;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Provides static access to the Plugin options.
    /// Options are stored in a heirarchy, This contains the "root" folder for this plugin, and name-value pairs
    /// </summary>
    internal abstract class OptionsHelper
    {
        /// <summary>
        /// key for option storage
        /// </summary>
        private const string LAST_ACTIVE_DEVICE_ADDRESS = "LastActiveDeviceAddress";

        /// <summary>
        /// key for option storage
        /// </summary>
        private const string LAST_ACTIVE_DEVICE_NAME = "LastActiveDeviceName";

        /// <summary>
        /// Last Active Device Address getter/setter is handled internally by OptionStorage mechanism
        /// if not found returns an empty string
        /// </summary>
        public static string LastActiveDeviceAddress
        {
            get
            {
                // A missing value, or one not stored as a string, reads back as an empty string
                // rather than null.
                return OptionKey.HasValue(LAST_ACTIVE_DEVICE_ADDRESS, typeof(System.String)) ? (string)OptionKey[LAST_ACTIVE_DEVICE_ADDRESS] : string.Empty;
            }
            set
            {
                // The value is written straight to user-machine option storage under this plugin's
                // subkey.
                OptionKey[LAST_ACTIVE_DEVICE_ADDRESS] = value;
            }
        }

        /// <summary>
        /// Last Active Device Name getter/setter is handled internally by OptionStorage mechanism
        /// </summary>
        public static string LastActiveDeviceName
        {
            get
            {
                // As with the address, a missing or non-string value gives an empty string.
                return OptionKey.HasValue(LAST_ACTIVE_DEVICE_NAME, typeof(System.String)) ? (string)OptionKey[LAST_ACTIVE_DEVICE_NAME] : string.Empty;
            }
            set
            {
                OptionKey[LAST_ACTIVE_DEVICE_NAME] = value;
            }
        }

        /// <summary>
        /// key for option storage
        /// </summary>
        private static readonly string LAST_TCPIPADDRESS = "LastTcpIpAddress";

        /// <summary>
        /// Last TCP Ip Address getter/setter is handled internally by OptionStorage mechanism
        /// if not found returns an empty string
        /// </summary>
        public static string LastTcpIpAddress 
        {
            get {
                // A missing or non-string value gives an empty string, so callers can check with
                // string.IsNullOrEmpty.
                return OptionKey.HasValue(LAST_TCPIPADDRESS, typeof(System.String)) ? (string)OptionKey[LAST_TCPIPADDRESS] : string.Empty;
            }
            set
            {
                OptionKey[LAST_TCPIPADDRESS] = value;
            }
        }

        /// <summary>
        /// The Subkey for the options, Native CoDeSys call
        /// uses GUID for references hence the call to this SUBKEY const
        /// </summary>
        private const string SUB_KEY = "{7317CCB9-0F5F-4100-A108-9C6B2BE560B4}";

        /// <summary>
        /// option key for storing these options, It is stored as a option hierarchy.
        /// </summary>
        private static IOptionKey OptionKey
        {
            get
            {
                // Resolved again on every access; CreateSubKey is called each time to get the
                // plugin's own key under the UserMachine root.
                return SystemInstances.OptionStorage.GetRootKey(OptionRoot.UserMachine).CreateSubKey(SUB_KEY);
            }
        }
    }
}
