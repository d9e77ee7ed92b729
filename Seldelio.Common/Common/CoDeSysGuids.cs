using System;

namespace Seldelio.Common
{
    /// <summary>
    /// Type GUIDs of the host's components that the plug-ins create through the component manager.
    /// </summary>
    public static class CoDeSysGuids
    {
        /// <summary>The host's command category of the help commands.</summary>
        public static readonly Guid HelpCategory = new Guid("{8B7E7A1C-57E4-4F1D-9E8C-1C5A2F3D6B40}");

        /// <summary>The input assistant service.</summary>
        public static readonly Guid GUID_INPUTASSISTANTSERVICE = new Guid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E30}");

        /// <summary>The input assistant's category of trace variables.</summary>
        public static readonly Guid GUID_CATEGORY_TRACE_VARIABLES = new Guid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E31}");

        /// <summary>The input assistant's category of device parameters.</summary>
        public static readonly Guid GUID_CATEGORY_PARAMETER = new Guid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E32}");

        /// <summary>The input assistant's category of global variables.</summary>
        public static readonly Guid GUID_CATEGORY_GLOBAL_VARIABLES = new Guid("{6B2A4E1C-9D3F-4C57-8E21-0A5B7C9D1E33}");
    }
}
