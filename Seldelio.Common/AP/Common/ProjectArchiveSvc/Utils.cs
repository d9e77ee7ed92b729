using System;
using System.IO;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    /// <summary>Helpers of the drive file services.</summary>
    public static class Utils
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Whole seconds since 1 January 1970, the time the drive stamps its files with.</summary>
        public static long ConvertToUnixTimestamp(DateTime date)
        {
            return (long)Math.Floor((date.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }
    }

    /// <summary>The content type a file is sent to the drive with, from its extension.</summary>
    public static class MimeTypeLookup
    {
        public static string GetMimeTypeFromFileName(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".txt":
                case ".csv":
                    return "text/plain";
                case ".htm":
                case ".html":
                    return "text/html";
                case ".xml":
                    return "text/xml";
                case ".js":
                    return "application/javascript";
                default:
                    return "application/octet-stream";
            }
        }
    }
}
