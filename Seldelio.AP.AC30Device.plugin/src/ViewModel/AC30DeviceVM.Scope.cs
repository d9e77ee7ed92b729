/*
 * Builds the scope view model for the drive currently selected in the drive network, and tears it
 * down again. CreateDriveScope makes an upload/download manager over the network and passes it,
 * with the drive's name and IP address, to the archive service factory's scope. It then wraps that
 * scope in DriveScopeVM. DisposeDriveScope releases both objects.
 */
using Seldelio.AP.AC30Device.plugin.Model.Scope;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using Seldelio.AP.Inverter.AC30Common.plugin;

namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    public partial class AC30DeviceVM
    {
        private DriveScopeVM driveScope;
        private IUploadDownloadManager4 scopeUploadDownloadManager;

        /// <summary>
        /// The drive scope of the selected drive.
        /// </summary>
        public ViewModelBase DriveScope
        {
            get { return driveScope; }
        }

        partial void CreateDriveScope()
        {
            IInverterDrive drive = driveNetwork.SelectedDrive;
            IProjectArchiveSvcFactory3 factory = ProjectArchiveSvcFactory as IProjectArchiveSvcFactory3;
            // The scope reads and writes through the selected drive's online device.
            scopeUploadDownloadManager = common.CreateUploadDownloadManager(driveNetwork, messageService, engine,
                driveNetwork.ParameterChangeManager, driveNetwork.ParameterDefaultsManager) as IUploadDownloadManager4;
            // When no drive is selected, the name and IP address passed on are null rather than
            // read from a missing drive.
            IDriveScope4 scope = factory.CreateDriveScopeCodesys(0, drive != null ? drive.Name : null, parameterSetProvider,
                scopeUploadDownloadManager, drive != null ? drive.IPAddress : null) as IDriveScope4;
            driveScope = new DriveScopeVM(scope, onlineManager, new PrintAndExportService(), appGuid, driveNetwork.DriveConnected);
            // The change notice is raised only after both fields are set, so views bound to
            // DriveScope see the complete new view model.
            OnPropertyChanged("DriveScope");
        }

        partial void DisposeDriveScope()
        {
            // The view model is disposed before the upload/download manager it was built over.
            // Each field is set to null after disposal, so a repeated call does nothing.
            if (driveScope != null)
            {
                driveScope.Dispose();
                driveScope = null;
            }
            if (scopeUploadDownloadManager != null)
            {
                scopeUploadDownloadManager.Dispose();
                scopeUploadDownloadManager = null;
            }
        }
    }
}
