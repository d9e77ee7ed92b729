using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;

namespace Seldelio.AP.AC30Device.plugin.ViewModel
{
    public partial class AC30DeviceVM : IProjectArchiveSvcFactoryProvider
    {
        private DriveFirmwareVM driveFirmware;
        private IProjectArchiveSvcFactory projectArchiveSvcFactory;

        /// <summary>
        /// The drive firmware page: the local firmware library, the drives on the LAN and their upgrade.
        /// </summary>
        public DriveFirmwareVM DriveFirmware
        {
            get { return driveFirmware; }
        }

        /// <summary>
        /// The common plug-in's project archive services.
        /// </summary>
        public IProjectArchiveSvcFactory ProjectArchiveSvcFactory
        {
            get
            {
                if (projectArchiveSvcFactory == null)
                {
                    projectArchiveSvcFactory = ((IAC30Common9)common).GetProjectArchiveSvcFactory();
                }
                return projectArchiveSvcFactory;
            }
        }

        /// <summary>
        /// Lets go of the services; the common plug-in owns and disposes them.
        /// </summary>
        public void ProjectArchiveSvcFactoryDispose()
        {
            projectArchiveSvcFactory = null;
        }

        partial void CreateDriveFirmware()
        {
            driveFirmware = new DriveFirmwareVM(this);
        }

        partial void DisposeDriveFirmware()
        {
            if (driveFirmware != null)
            {
                driveFirmware.Dispose();
                driveFirmware = null;
            }
            ProjectArchiveSvcFactoryDispose();
        }
    }
}
