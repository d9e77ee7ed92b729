// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Components): the host's installation folder
// (its startup culture is in HelpCommands.cs), which the plug-ins read to find their help files.
using System;

namespace _3S.CoDeSys.Core.Components
{
    public partial class ComponentManager
    {
        /// <summary>The host's installation folder: the folder the host was started from.</summary>
        public string RootFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
    }
}
