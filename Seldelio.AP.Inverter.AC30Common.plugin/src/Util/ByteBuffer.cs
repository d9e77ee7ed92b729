namespace Seldelio.AP.Inverter.AC30Common.plugin.Util.ByteBuffer
{
    /// <summary>
    /// Helpers for the names of files on a drive.
    /// </summary>
    internal static class ByteBuffer
    {
        /// <summary>
        /// Joins a drive folder and a file name with one "/" between them; an empty folder gives
        /// the name alone.
        /// </summary>
        public static string PathCombineString(string folder, string name)
        {
            return string.IsNullOrEmpty(folder) ? name : folder.TrimEnd('/', '\\') + "/" + name.TrimStart('/', '\\');
        }
    }
}
