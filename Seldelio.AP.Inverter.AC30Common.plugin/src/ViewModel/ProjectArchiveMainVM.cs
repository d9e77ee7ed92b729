/*
 * Lets a user list a folder on a drive at a typed IP address and read one project archive from it
 * into a local file. Refresh gets a file browser from the shared provider's factory and refills
 * Files. ReadArchive passes the selected entry to a ProjectArchivesVM built on the same provider,
 * which waits until the transfer ends. Errors from either step appear as text in Status, and a
 * successful read raises ArchiveDownloaded.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Windows.Input;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using Seldelio.Common.Command;

namespace Seldelio.AP.Inverter.AC30Common.plugin.ViewModel
{
    /// <summary>
    /// The dialog that reads a project archive from a drive: the drive's address, the archives in
    /// a folder of its disk, and the one to read.
    /// </summary>
    public class ProjectArchiveMainVM : ViewModelBase
    {
        private readonly IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider;
        private readonly ProjectArchivesVM projectArchivesVM;
        private string ipAddress = string.Empty;
        private string folder = "c:/";
        private ISimpleFileInfo selectedFile;
        private string status;

        public ProjectArchiveMainVM(IProjectArchiveSvcFactoryProvider projectArchiveSvcFactoryProvider, string destinationPath)
        {
            this.projectArchiveSvcFactoryProvider = projectArchiveSvcFactoryProvider;
            projectArchivesVM = new ProjectArchivesVM(projectArchiveSvcFactoryProvider, destinationPath);
            RefreshCommand = new RelayCommand(Refresh);
            // The condition allows a read only when a file, not a folder, is selected, because
            // ReadArchive uses SelectedFile without a null check.
            ReadArchiveCommand = new RelayCommand(ReadArchive, () => SelectedFile != null && !SelectedFile.IsFolder);
        }


        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; OnPropertyChanged("IpAddress"); }
        }

        /// <summary>The folder listed, with its disk ("c:/" or "a:/").</summary>
        public string Folder
        {
            get { return folder; }
            set { folder = value; OnPropertyChanged("Folder"); }
        }

        public ObservableCollection<ISimpleFileInfo> Files { get; } = new ObservableCollection<ISimpleFileInfo>();

        public ISimpleFileInfo SelectedFile
        {
            get { return selectedFile; }
            set { selectedFile = value; OnPropertyChanged("SelectedFile"); }
        }

        public string Status
        {
            get { return status; }
            private set { status = value; OnPropertyChanged("Status"); }
        }

        /// <summary>Whether the chosen archive was read into the destination file.</summary>
        public bool ArchiveDownloadedSuccessfully { get; private set; }

        /// <summary>Raised when the archive was read and the dialog can close.</summary>
        public event EventHandler ArchiveDownloaded;

        public ICommand RefreshCommand { get; }

        public ICommand ReadArchiveCommand { get; }

        /// <summary>Lists the folder of the drive.</summary>
        public void Refresh()
        {
            // Cleared first, so a failed listing never shows the previous folder's entries.
            Files.Clear();
            try
            {
                // The folder is split at its first ':': "c:/projects" gives diskEnd 1, disk "c"
                // and path "/projects". Without a ':', diskEnd is -1 and Substring throws into the
                // catch.
                int diskEnd = Folder.IndexOf(':');
                var browser = projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactory.CreateFileBrowser();
                foreach (var file in browser.GetFiles(IPAddress.Parse(IpAddress), Folder.Substring(0, diskEnd), Folder.Substring(diskEnd + 1)))
                {
                    Files.Add(file);
                }
                Status = string.Empty;
            }
            catch (Exception ex)
            {
                // An empty or unparsable IpAddress also ends here, with the parse message as
                // Status.
                Status = ex.Message;
            }
        }

        /// <summary>Reads the selected archive from the drive.</summary>
        public void ReadArchive()
        {
            // OpenArchive returns only after the transfer's completion event, so the flag and
            // Error read here are final.
            ArchiveDownloadedSuccessfully = projectArchivesVM.OpenArchive(IpAddress, Folder, SelectedFile.FileOrFolderName);
            Status = projectArchivesVM.Error;
            if (ArchiveDownloadedSuccessfully && ArchiveDownloaded != null)
            {
                ArchiveDownloaded(this, EventArgs.Empty);
            }
        }


        public override void Dispose()
        {
            // The archive reader destroys its file transfer through the provider's factory, so it
            // must be disposed before that factory.
            projectArchivesVM.Dispose();
            projectArchiveSvcFactoryProvider.ProjectArchiveSvcFactoryDispose();
        }
    }
}
