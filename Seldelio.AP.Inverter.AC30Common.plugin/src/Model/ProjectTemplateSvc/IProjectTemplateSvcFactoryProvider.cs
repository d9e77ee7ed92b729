using Seldelio.AP.Common.ProjectTemplates;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc
{
    /// <summary>
    /// Defines a contract for providing access to an <see cref="Seldelio.AP.Common.ProjectTemplates.IProjectTemplateSvcFactory"/>
    /// </summary>
    public interface IProjectTemplateSvcFactoryProvider
    {
        /// <summary>
        /// The property used to retrieve the object on which template service operations can be called.
        /// </summary>
        IProjectTemplateSvcFactory ProjectTemplateSvcFactory { get; }

        /// <summary>
        /// Disposes of the underlying <see cref="Seldelio.AP.Common.ProjectTemplates.IProjectTemplateSvcFactory"/>
        /// so that subsequent attempts to access the ProjectTemplateSvcFactory will create a new instance.
        /// Needed due to the complex lifetime scoping of DeviceOnline and the IDevice.Online object.
        /// </summary>
        void ProjectTemplateSvcFactoryDispose();
    }
}
