using System.Net;
using Seldelio.AP.Common.Scope;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    public partial interface IProjectArchiveSvcFactory3
    {
        /// <summary>
        /// The drive scope of a drive, reading and writing its scope parameters through the host's
        /// online device.
        /// </summary>
        IDriveScope CreateDriveScope(uint scopeId, string parentDriveName, IPAddress parentDriveIpAddress);

        IMultiDriveScope CreateMultiDriveScope();

        IScopeSamplingAndTriggerManager CreateScopeSamplingManager(IPAddress parentDriveIpAddress);

        void DestroyDriveScope();

        IDriveScope CreateDriveScopeCodesys(uint scopeId, string parentDriveName, IParameterSetProvider1 parameterSetProvider, IUploadDownloadManager4 uploadDownloadManager, IPAddress parentDriveIpAddress);
    }
}
