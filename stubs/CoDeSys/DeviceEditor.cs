// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceEditor): the frame that hosts a device
// editor's pages, with the members the plug-ins call.
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.DeviceEditor
{
    /// <summary>The editor of the device object that the frame shows.</summary>
    public partial interface IDeviceEditor
    {
        void Save(bool commit);
    }

    public partial interface IDeviceEditorFrame
    {
        /// <summary>The host's editor of the device object, which the frame shows.</summary>
        Core.Views.IEditor Editor { get; }

        IDeviceObject GetDeviceObject(bool toModify);
    }
}
