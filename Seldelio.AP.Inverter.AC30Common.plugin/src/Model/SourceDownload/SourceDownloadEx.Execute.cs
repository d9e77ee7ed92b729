using System;
using System.IO;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.ProjectArchive;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload
{
    internal partial class SourceDownloadEx
    {
        private static readonly Guid GUID_PROJECTARCHIVESERVICE = new Guid("{F23B52AD-F5EC-4785-BC13-F1FB7F998DB5}");

        /// <summary>
        /// Builds the project archive with the given categories through the host's archive
        /// service in a temporary file, sends it to the drive by HTTP when the drive's firmware
        /// has the file browser, else by the host's file download, and disconnects if asked.
        /// </summary>
        private void ExecuteDownload(IOnlineDevice2 onlineDevice, Guid[] contents, bool compact, bool disconnect)
        {
            string archivePath = Path.Combine(Path.GetTempPath(), ARCHIVE_FILENAME);
            IProjectArchiveService archiveService = ComponentManager.Singleton.CreateInstance<IProjectArchiveService>(GUID_PROJECTARCHIVESERVICE);

            // Both writers close the stream when they are done.
            FileStream archiveStream = new FileStream(archivePath, FileMode.Create, FileAccess.ReadWrite);
            archiveService.SaveArchiveFile(activeDevice.MetaObject.ProjectHandle, archiveStream,
                contents.Select(g => (IProjectArchiveItem)new ProjectArchiveItem(archiveService.GetCategory(g), g.ToString("B"))).ToList(), compact);
            archiveStream.Flush();
            archiveStream.Seek(0, SeekOrigin.Begin);

            if (UseHttpService)
            {
                WriteStreamUsingHTTPService(drive, archiveStream);
            }
            else
            {
                WriteStreamUsingCodesysService(onlineDevice, archiveStream);
            }

            if (disconnect)
            {
                onlineDevice.Disconnect();
            }
        }
    }
}
