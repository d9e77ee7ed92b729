using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory
{
    /// <summary>
    /// Defines a contract for providing access to an <see cref="Seldelio.AP.Common.ProjectArchiveSvc.IProjectArchiveSvcFactory"/>
    /// </summary>
	public interface IProjectArchiveSvcFactoryProvider
	{
        /// <summary>
        /// The property used to retrieve the object on which archive operations can be called.
        /// </summary>
		IProjectArchiveSvcFactory ProjectArchiveSvcFactory { get; }

        /// <summary>
        /// Disposes of the underlying <see cref="Seldelio.AP.Common.ProjectArchiveSvc.IProjectArchiveSvcFactory"/>
        /// so that subsequent attempts to access the ProjectArchiveSvcFactory will create a new instance.
        /// Needed due to the complex lifetime scoping of DeviceOnline and the IDevice.Online object.
        /// </summary>
		void ProjectArchiveSvcFactoryDispose();
	}
}
