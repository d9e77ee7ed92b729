using System.IO;

namespace Seldelio.AP.AC30Device.plugin.Model.Services
{
    /// <summary>
    /// Reads the XML files embedded in this plug-in.
    /// </summary>
    public static class XmlResourceServices
    {
        /// <summary>
        /// The embedded resource of that file name (from src/Resources), or null when there is none.
        /// </summary>
        public static Stream GetResourceStreamByName(string name)
        {
            return typeof(XmlResourceServices).Assembly.GetManifestResourceStream("Seldelio.AP.AC30Device.plugin.Resources." + name);
        }
    }
}
