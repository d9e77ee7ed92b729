// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Components): the host's installation folder
// and the culture it was started in, which the plug-ins read to find their help files.
using System;
using System.Globalization;

namespace _3S.CoDeSys.Core.Components
{
    public partial class ComponentManager
    {
        /// <summary>The host's installation folder: the folder the host was started from.</summary>
        public string RootFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>Whether the host runs in the operating system's culture; else in SpecificStartupCulture.</summary>
        public bool SameStartupCultureAsOS { get; set; } = true;

        /// <summary>The culture chosen in the host's options, used when SameStartupCultureAsOS is false.</summary>
        public CultureInfo SpecificStartupCulture { get; set; } = CultureInfo.InvariantCulture;
    }
}
