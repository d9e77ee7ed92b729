// Stand-in for the host IDE's SDK (_3S.CoDeSys.Device, _3S.CoDeSys.Core.Compiler): the host's
// device manager, which updates a device of the project to another version of its description,
// the compile manager, whose "clean all" clears what was compiled, and the language model's news of
// a library loaded late. They tell the plug-ins before and after, as the host does.
using System;
using _3S.CoDeSys.Core.Compiler;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Device;

namespace _3S.CoDeSys.Device
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(int projectHandle, Guid objectGuid)
        {
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; }

        public Guid ObjectGuid { get; }
    }

    public class DeviceCancelEventArgs : DeviceEventArgs
    {
        public DeviceCancelEventArgs(int projectHandle, Guid objectGuid) : base(projectHandle, objectGuid)
        {
        }

        public bool Cancel { get; set; }
    }

    public interface IDeviceManager8
    {
        event EventHandler<DeviceCancelEventArgs> DeviceUpdating;

        event EventHandler<DeviceCancelEventArgs> UpdateDeviceRemoving;

        event EventHandler<DeviceEventArgs> DeviceUpdated;
    }

    /// <summary>Updates devices of the project, telling the plug-ins before and after.</summary>
    public class DeviceManager : IDeviceManager8
    {
        public event EventHandler<DeviceCancelEventArgs> DeviceUpdating;

        public event EventHandler<DeviceCancelEventArgs> UpdateDeviceRemoving;

        public event EventHandler<DeviceEventArgs> DeviceUpdated;

        /// <summary>
        /// Puts the updated device (read from the new version of its description) in place of the
        /// device object, under the same GUID; a plug-in may cancel before it starts.
        /// </summary>
        public bool UpdateDevice(int projectHandle, Guid objectGuid, IObject updatedDevice)
        {
            var updating = new DeviceCancelEventArgs(projectHandle, objectGuid);
            DeviceUpdating?.Invoke(this, updating);
            if (updating.Cancel)
            {
                return false;
            }
            UpdateDeviceRemoving?.Invoke(this, new DeviceCancelEventArgs(projectHandle, objectGuid));
            ((ObjectManager)Core.SystemInstances.ObjectMgr).ReplaceObject(objectGuid, updatedDevice);
            DeviceUpdated?.Invoke(this, new DeviceEventArgs(projectHandle, objectGuid));
            return true;
        }
    }
}

namespace _3S.CoDeSys.Core.Compiler
{
    public interface ICompileManager
    {
        event EventHandler BeforeClearAll;
    }

    /// <summary>The host's compiler: "clean all" tells the plug-ins before it clears.</summary>
    public class CompileManager : ICompileManager
    {
        public event EventHandler BeforeClearAll;

        public void ClearAll()
        {
            BeforeClearAll?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace _3S.CoDeSys.Core.LanguageModel
{
    public partial class LanguageModelManager
    {
        public event EventHandler AfterLazyLibraryLoad;

        /// <summary>A library that an application referenced has been loaded after the project was opened.</summary>
        public void LoadLibraryLazily()
        {
            AfterLazyLibraryLoad?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    public partial class ObjectManager
    {
        /// <summary>Puts another object in the place of an object, keeping its GUID, name and children.</summary>
        public void ReplaceObject(Guid objectGuid, IObject obj)
        {
            var entry = entries[objectGuid];
            entry.Object = obj;
            obj.MetaObject = new MetaObject(entry, false);
        }
    }
}

namespace _3S.CoDeSys.Core
{
    public static partial class SystemInstances
    {
        public static IDeviceManager8 DeviceMgr { get; } = new DeviceManager();

        public static ICompileManager CompileMgr { get; } = new CompileManager();
    }
}
