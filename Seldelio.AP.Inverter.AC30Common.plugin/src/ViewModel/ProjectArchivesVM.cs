using System;
using System.IO;
using System.Net;
using System.Threading;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// Fetches a project archive from a drive into a local file, through the file transfer of the
    /// archive service factory.
    /// </summary>
    public class ProjectArchivesVM : IDisposable
    {
        private readonly IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        private readonly string destinationPath;
        private IFileTransfer fileTransfer;
        private bool completed;
        private bool success;

        /// <param name="destinationPath">The local file the archive is written to.</param>
        public ProjectArchivesVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, string destinationPath)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            this.destinationPath = destinationPath;
        }

        /// <summary>The reason the last fetch failed, or null.</summary>
        public string Error { get; private set; }

        /// <summary>
        /// Fetches the archive and waits for it. The folder is given with its disk ("c:/folder");
        /// without a disk the archive is fetched from the drive's port 80.
        /// </summary>
        /// <returns>true when the archive was written to the destination file.</returns>
        public bool OpenArchive(string ipAddress, string folder, string archiveName)
        {
            fileTransfer = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateFileTransfer();
            completed = false;
            Error = null;
            fileTransfer.DownloadCompleted += FileTransfer_DownloadCompleted;
            try
            {
                string destinationFolder = Path.GetDirectoryName(destinationPath);
                string destinationFileName = Path.GetFileName(destinationPath);
                int diskEnd = folder.IndexOf(':');
                if (diskEnd > 0)
                {
                    fileTransfer.GetFromDrive(IPAddress.Parse(ipAddress), folder.Substring(0, diskEnd), folder.Substring(diskEnd + 1), destinationFolder, archiveName, destinationFileName);
                }
                else
                {
                    ((IFileTransfer1)fileTransfer).GetFromDriveUsingPort80(IPAddress.Parse(ipAddress), folder, destinationFolder, archiveName, destinationFileName);
                }

                // The transfer reports its end through its event, which may need this thread's
                // messages, so they are let through while waiting.
                while (!completed)
                {
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                success = false;
            }
            finally
            {
                fileTransfer.DownloadCompleted -= FileTransfer_DownloadCompleted;
            }
            return success;
        }

        private void FileTransfer_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            success = e.Success;
            Error = e.Error;
            completed = true;
        }

        public void Dispose()
        {
            projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.DestroyFileTransfer();
            fileTransfer = null;
        }
    }
}
