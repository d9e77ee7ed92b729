using Seldelio.AP.Common.HelpSystem;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Help
{
    /// <summary>
    /// The help system of the AC30 plug-ins; there is one for the whole host.
    /// </summary>
    public class HelpSystemManager : IHelpSystemManager
    {
        private HelpSystemManager()
        {
        }

        /// <summary>
        /// Gets the single help system.
        /// </summary>
        public static HelpSystemManager Instance { get; } = new HelpSystemManager();
    }
}
