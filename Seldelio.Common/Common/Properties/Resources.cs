using System.Drawing;

namespace Seldelio.Common.Properties
{
    /// <summary>
    /// The icons of the tool, embedded beside this file.
    /// </summary>
    public static class Resources
    {
        public static Icon PC_Black => Load("PC_Black.ico");

        public static Icon PC_Black16 => Load("PC_Black16.ico");

        private static Icon Load(string name)
        {
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Seldelio.Common.Properties." + name))
            {
                return new Icon(stream);
            }
        }
    }
}
