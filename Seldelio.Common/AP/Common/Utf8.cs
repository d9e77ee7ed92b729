using System.Linq;
using System.Text;

namespace Seldelio.AP.Common
{
    /// <summary>
    /// The drive keeps strings as UTF-8 bytes, one byte a character of the online value.
    /// </summary>
    public static class Utf16ToUtf8
    {
        public static string Convert(string value)
        {
            return new string(Encoding.UTF8.GetBytes(value).Select(b => (char)b).ToArray());
        }
    }

    public static class Utf8ToUtf16
    {
        public static string Convert(string value)
        {
            return Encoding.UTF8.GetString(value.Select(c => (byte)c).ToArray());
        }
    }
}
