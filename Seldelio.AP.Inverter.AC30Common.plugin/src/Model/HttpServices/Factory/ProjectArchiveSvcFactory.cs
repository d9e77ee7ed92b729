/*
 * Creates and caches the HTTP-backed services the drive tools use: file transfer, file browser,
 * drive browser, firmware manager and drive scopes. The file transfer, file browser, drive browser
 * and firmware manager are built on first request and kept in fields, so repeated Create calls
 * return the same object until the matching Destroy method disposes it and clears the field.
 * Parameter services, sampling managers and scopes are built new on every call. A scope is
 * assembled from a parameter service, a sampling-and-trigger manager and a channel manager, and
 * the Codesys variant builds these from a given parameter set provider and upload/download
 * manager. Dispose runs the Destroy methods.
 */
using System;
using System.Net;
using _3S.CoDeSys.Core.Components;
using IParameterSetProvider = Seldelio.AP.Common.IParameterSetProvider;
using IParameterSetProvider1 = Seldelio.AP.Common.IParameterSetProvider1;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Firmware;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.Scope;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.DctEthernetComms;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope;
using ScopeChannelManager = Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope.ScopeChannelManager;
using ScopeSamplingAndTriggerManager = Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Scope.ScopeSamplingAndTriggerManager;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory
{
    public class ProjectArchiveSvcFactory : IProjectArchiveSvcFactory3
    {
        #region Private Fields

        /// <summary>
        /// Set by CreateDriveBrowser and cleared by DestroyDriveBrowser, so all callers share one
        /// browser between those calls.
        /// </summary>
        private IDriveBrowser driveBrowser;

        private IDriveScope driveScope;

        /// <summary>
        /// Each cached service is created lazily and then shared until its Destroy method disposes
        /// it and sets the field back to null.
        /// </summary>
        private IFileBrowser fileBrowser;
        private IFileTransfer fileTransfer;

        /// <summary>
        /// These two are created together in CreateDriveFirmwareManager and released together in
        /// DestroyDriveFirmwareManager.
        /// </summary>
        private IDriveFirmwareManager driveFirmwareManager;
        private IDriveBrowser firmwareDriveBrowser;
        #endregion Private Fields

        #region Public Methods

        /// <returns>FileTransfer class instance</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public IFileTransfer CreateFileTransfer()
        {
            // After DestroyFileTransfer clears the field, the next call builds a fresh instance
            // rather than returning the disposed one.
            if (fileTransfer == null)
            {
                fileTransfer = new HttpFileTransfer();
            }
            return fileTransfer;
        }

        /// <returns>FileBrowser class instance</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public IFileBrowser CreateFileBrowser()
        {
            if (fileBrowser == null)
            {
                fileBrowser = new HttpFileBrowser();
            }
            return fileBrowser;
        }

        /// <returns>DriveBrowser class instance</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public IDriveBrowser CreateDriveBrowser()
        {
            if (driveBrowser == null)
            {
                // The as cast hands DriveBrowser a null if the new DriveParameterService does not
                // implement IDriveParameterService1.
                driveBrowser = new DriveBrowser(CreateDriveParameterService() as IDriveParameterService1);
            }
            return driveBrowser;
        }

        public IDriveFirmwareManager CreateDriveFirmwareManager()
        {
            if (driveFirmwareManager == null)
            {
                // The firmware manager receives its own drive browser, separate from the one
                // CreateDriveBrowser hands out, and it is disposed with the manager.
                firmwareDriveBrowser = new DriveBrowser(CreateDriveParameterService() as IDriveParameterService1);
                // The folder comes from GetFirmwareFolder, and the browser is passed through an as
                // cast to IDriveBrowser2, which gives null if that interface is not implemented.
                driveFirmwareManager = new DriveFirmwareManager(GetFirmwareFolder(), firmwareDriveBrowser as IDriveBrowser2);
            }
            return driveFirmwareManager;
        }

        /// <returns>DriveParameterService class instance</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public IDriveParameterService CreateDriveParameterService()
        {
            // Not cached: every call returns a separate service, and several Create methods call
            // this to give each object its own parameter service.
            return new DriveParameterService();
        }

        /// <summary>
        /// Used for the sampling manager of a Codesys scope, while the scope and channel manager
        /// use the scope-specific service below.
        /// </summary>
        private IDriveParameterService1 CreateDriveParameterServiceCodesys(IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager4 uploadDownloadManager)
        {
            return new DriveParameterServiceCodesys(parameterSetProvider, uploadDownloadManager);
        }
        private IDriveParameterService1 CreateDriveScopeParameterServiceCodesys(IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager4 uploadDownloadManager)
        {
            return new DriveScopeParameterServiceCodesys(parameterSetProvider, uploadDownloadManager);
        }

        private IScopeChannelManager CreateScopeChannelManager(IDriveParameterService3 driveScopeChannelParameterService, IPAddress parentDriveIpAddress, string parentDriveName)
        {
            return new ScopeChannelManager(driveScopeChannelParameterService, parentDriveIpAddress, parentDriveName);
        }

        /// <returns>DriveScope class instance</returns>
        /// <remarks>Called by ScopeControlViewModel></remarks>
        public IDriveScope CreateDriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress)
        {
            // This one service instance is shared by the channel manager and the DriveScope, while
            // the sampling manager gets its own from CreateScopeSamplingManager.
            var scopeParameterService = CreateDriveParameterService() as IDriveParameterService3;

            var samplingManager = CreateScopeSamplingManager(parentDriveIpAddress);
            var scopeChannelManager = CreateScopeChannelManager(scopeParameterService, parentDriveIpAddress, parentDriveName);

            return new DriveScope(scopeId,
                                  parentDriveName,
                                  parentDriveIpAddress,
                                  scopeParameterService,
                                  samplingManager,
                                  scopeChannelManager);
        }

        /// <returns>DriveScope class instance</returns>
        /// <remarks>Called by ScopeControlViewModel></remarks>
        public IDriveScope CreateDriveScopeCodesys(uint scopeId, string parentDriveName, IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager4 uploadDownloadManager, IPAddress parentDriveIpAddress)
        {
            // The same service object goes to both the channel manager and the DriveScopeCodesys;
            // the as cast yields null if DriveScopeParameterServiceCodesys is not an
            // IDriveParameterService3.
            IDriveParameterService3 scopeParameterService = this.CreateDriveScopeParameterServiceCodesys(parameterSetProvider, uploadDownloadManager) as IDriveParameterService3;

            var samplingManager =   this.CreateScopeSamplingManagerCodesys(parameterSetProvider, uploadDownloadManager, parentDriveIpAddress);
            var scopeChannelManager = CreateScopeChannelManager(scopeParameterService, parentDriveIpAddress, parentDriveName);
            // Version.Parse needs at least major and minor parts and throws on a malformed string,
            // so an unreadable device version stops scope creation here.
            Version devVersion = Version.Parse(parameterSetProvider.GetDevice(false).DeviceIdentification.Version);
            // Only the minor part is compared: "1.12.0" gives true, "1.11.9" gives false, and
            // "2.3" gives false.
            bool capture5kHzPwmCad = devVersion.Minor>=12;
            return new DriveScopeCodesys(scopeId,
                                  parentDriveName,
                                  capture5kHzPwmCad,
                                  parentDriveIpAddress,
                                  scopeParameterService,
                                  samplingManager,
                                  uploadDownloadManager,
                                  scopeChannelManager);
        }

        public IMultiDriveScope CreateMultiDriveScope()
        {
            return null;
        }

        public IScopeSamplingAndTriggerManager CreateScopeSamplingManager(IPAddress parentDriveIpAddress)
        {
            // Each sampling manager receives its own new parameter service, separate from the one
            // the scope and channel manager share.
            return new ScopeSamplingAndTriggerManager(parentDriveIpAddress, CreateDriveParameterService() as IDriveParameterService1);
        }

        private IScopeSamplingAndTriggerManager CreateScopeSamplingManagerCodesys(IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager4 uploadDownloadManager, IPAddress parentDriveIpAddress)
        {
            // Built on DriveParameterServiceCodesys, not on the scope parameter service the
            // channel manager receives.
            return new ScopeSamplingAndTriggerManager(parentDriveIpAddress, this.CreateDriveParameterServiceCodesys(parameterSetProvider, uploadDownloadManager));
        }

        /// <returns>none</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public void DestroyDriveBrowser()
        {
            // The null check makes a second call, or a call before CreateDriveBrowser, do nothing.
            if (driveBrowser != null)
            {
                driveBrowser.Dispose();
                driveBrowser = null;
            }
        }

        public void DestroyDriveFirmwareManager()
        {
            // The manager is disposed before the drive browser it was given, so it never runs with
            // an already disposed browser.
            if (driveFirmwareManager != null)
            {
                driveFirmwareManager.Dispose();
                driveFirmwareManager = null;
            }
            // Checked separately so the browser is still released if the manager field is already
            // null.
            if (firmwareDriveBrowser != null)
            {
                firmwareDriveBrowser.Dispose();
                firmwareDriveBrowser = null;
            }
        }

        /// <returns>none</returns>
        /// <remarks>Called by ScopeControlViewModel></remarks>
        public void DestroyDriveScope()
        {
            // Disposes whatever scope the field holds; a scope returned by the Create methods is
            // not stored here.
            if (driveScope != null)
            {
                driveScope.Dispose();
                driveScope = null;
            }
        }

        /// <returns>none</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public void DestroyFileBrowser()
        {
            if (fileBrowser != null)
            {
                fileBrowser.Dispose();
                fileBrowser = null;
            }
        }

        /// <returns>none</returns>
        /// <remarks>Called by FileBrowserViewModel></remarks>
        public void DestroyFileTransfer()
        {
            if (fileTransfer != null)
            {
                fileTransfer.Dispose();
                fileTransfer = null;
            }
        }

        private string GetFirmwareFolder()
        {
            // CommonFolder is read from the CoDeSys component manager at the time of the call.
            string projectArchiveToolFolder = ComponentManager.Singleton.CommonFolder; //i.e. C:\\ProgramData\\Seldelio\\ACSD\\Common
            // Replace is case-sensitive and changes every "Common" in the path, so a path such as
            // "D:\CommonTools\Common" would become "D:\AC30FirmwareTools\AC30Firmware".
            return projectArchiveToolFolder.Replace(@"Common", @"AC30Firmware"); //i.e. C:\\ProgramData\\Seldelio\\ACSD\\AC30Firmware

        }
        #endregion Public Methods

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            // The Dispose(bool) overload already releases everything, so finalization is
            // suppressed to skip a second pass.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag is not read. Every cached service is destroyed either way, with the drive
        /// browser destroyed before the firmware manager. Calling this again is a
        /// no-op because each Destroy method checks for null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DestroyDriveBrowser();
            DestroyDriveFirmwareManager();

            DestroyFileBrowser();
            DestroyFileTransfer();
            DestroyDriveScope();
        }
        #endregion IDisposable implementation
    }
}
