using Seldelio.AP.Common.ProjectArchiveSvc;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Lists, deletes and renames the files on a drive's disks through the drive's web server. A
    /// file is named by its disk and path, as "c:/folder/name".
    /// </summary>
    public class HttpFileBrowser : IFileBrowser2
    {
        #region Fields

        private string LIST_FOLDER = "http://{0}:8080/dir.js?path={1}";
        private string DELETE_FILE = "http://{0}:8080/delete.js?path={1}";
        private string RENAME_FILE = "http://{0}:8080/rename.js?path={1}&to={2}";

        #endregion

        #region Methods

        /// <summary>
        /// The drive answers one line per entry, "name|length|unix time", with the length
        /// "&lt;DIR&gt;" for a folder. Folders come first, then files, each by name.
        /// </summary>
        public List<ISimpleFileInfo> GetFiles(IPAddress ipaddress, string disk, string folder)
        {
            List<ISimpleFileInfo> files = new List<ISimpleFileInfo>();
            string listing = Request(string.Format(LIST_FOLDER, ipaddress, DrivePath(disk, folder)));
            foreach (string line in listing.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split('|');
                DateTime creationDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(long.Parse(fields[2])).ToLocalTime();
                files.Add(new SimpleFileInfo(fields[0], fields[1], creationDate, disk));
            }
            files.Sort(new SimpleFileInfoComparer());
            return files;
        }

        public void DeleteFile(IPAddress ipaddress, string disk, string filename)
        {
            Request(string.Format(DELETE_FILE, ipaddress, DrivePath(disk, filename)));
        }

        public void RenameFileOrFolder(IPAddress ipaddress, string disk, string name, string newName)
        {
            Request(string.Format(RENAME_FILE, ipaddress, DrivePath(disk, name), HttpUtility.UrlEncode(newName.TrimStart('/'))));
        }

        private static string DrivePath(string disk, string path)
        {
            return HttpUtility.UrlEncode(disk.ToLowerInvariant() + ":/" + path.TrimStart('/'));
        }

        private static string Request(string address)
        {
            using (WebClient webClient = HttpFactory.CreateWebClient())
            {
                return webClient.DownloadString(address);
            }
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
