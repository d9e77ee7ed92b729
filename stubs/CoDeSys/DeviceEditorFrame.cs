// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceEditor, _3S.CoDeSys.Core.Views,
// _3S.CoDeSys.Core.Objects, _3S.CoDeSys.DeviceObject): the device editor frame that the host opens
// for a device, with the editor and its pages, the editors' object to modify, the project save
// and close events, the object properties kept with an object and the device's device and driver
// info.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.DeviceEditor
{
    /// <summary>Tells whether the generic editor hides a parameter.</summary>
    public delegate bool HideParameterDelegate(long parameterId, string[] componentPath);

    /// <summary>A page of a device editor: a Windows Forms control that the frame shows as a tab.</summary>
    public interface IEditorPage
    {
        Control Control { get; }

        Icon Icon { get; }

        string PageName { get; }
    }

    public interface IBaseDeviceEditor : IDisposable
    {
        IDeviceEditorFrame DeviceEditorFrame { get; set; }

        IEditorPage[] Pages { get; }

        bool HideGenericEditor { get; }

        void Reload();

        HideParameterDelegate GetParameterFilter();
    }

    public partial interface IDeviceEditor : IBaseDeviceEditor
    {
    }

    /// <summary>Creates the device editors of the device types it matches.</summary>
    public interface IDeviceEditorFactory
    {
        /// <summary>How well the factory serves the device; -1 for not at all.</summary>
        int GetMatch(IDeviceObject deviceObject);

        IDeviceEditor Create(IDeviceObject deviceObject, HideParameterDelegate paramFilter);
    }

    public partial interface IDeviceEditorFrame : IEditorView
    {
    }

    /// <summary>
    /// The host's editor view of one device: it opens the editor of the factory that matches the
    /// device best, shows its pages and stands among the main window's views until the window
    /// closes it; as the view's editor it hands out the device object to modify and commits it on
    /// save.
    /// </summary>
    public class DeviceEditorFrame : IDeviceEditorFrame, IEditor
    {
        private readonly IDeviceObject deviceObject;
        private IMetaObject objectToModify;

        public DeviceEditorFrame(IDeviceObject deviceObject)
        {
            this.deviceObject = deviceObject;
        }

        /// <summary>The device editor the frame opened, or null.</summary>
        public IDeviceEditor DeviceEditor { get; private set; }

        public IEditor Editor => this;

        public Guid ObjectGuid => deviceObject.MetaObject.ObjectGuid;

        /// <summary>
        /// Opens the editor of the factory with the highest match and returns its pages; none when
        /// no factory matches.
        /// </summary>
        public IEditorPage[] Open(IEnumerable<IDeviceEditorFactory> factories)
        {
            var factory = factories.Where(f => f.GetMatch(deviceObject) >= 0).OrderByDescending(f => f.GetMatch(deviceObject)).FirstOrDefault();
            if (factory == null)
            {
                return new IEditorPage[0];
            }
            DeviceEditor = factory.Create(deviceObject, null);
            ((Frame)SystemInstances.Engine.Frame).Views.Add(this);
            DeviceEditor.DeviceEditorFrame = this;
            DeviceEditor.Reload();
            return DeviceEditor.Pages;
        }

        public IMetaObject GetObjectToRead()
        {
            return SystemInstances.ObjectMgr.GetObjectToRead(deviceObject.MetaObject.ProjectHandle, ObjectGuid);
        }

        /// <summary>The frame shows one device for its life.</summary>
        public void SetObject(int projectHandle, Guid objectGuid)
        {
        }

        public IDeviceObject GetDeviceObject(bool toModify)
        {
            return toModify ? (IDeviceObject)GetObjectToModify().Object : deviceObject;
        }

        public IMetaObject GetObjectToModify()
        {
            if (objectToModify == null || !objectToModify.IsToModify)
            {
                objectToModify = SystemInstances.ObjectMgr.GetObjectToModify(deviceObject.MetaObject.ProjectHandle, ObjectGuid);
            }
            return objectToModify;
        }

        public void Save(bool commit)
        {
            if (objectToModify != null && objectToModify.IsToModify)
            {
                SystemInstances.ObjectMgr.SetObject(objectToModify, commit, null);
            }
            objectToModify = null;
        }
    }
}

namespace _3S.CoDeSys.Core.Views
{
    public partial interface IEditor
    {
        IMetaObject GetObjectToModify();

        void Save(bool commit);
    }

    public partial class EditorView
    {
        private IMetaObject objectToModify;

        /// <summary>The object this editor changes; the same one until the editor saves it.</summary>
        public IMetaObject GetObjectToModify()
        {
            if (objectToModify == null || !objectToModify.IsToModify)
            {
                objectToModify = SystemInstances.ObjectMgr.GetObjectToModify(SystemInstances.Engine.Projects.PrimaryProject.Handle, ObjectGuid);
            }
            return objectToModify;
        }

        public void Save(bool commit)
        {
            if (objectToModify != null && objectToModify.IsToModify)
            {
                SystemInstances.ObjectMgr.SetObject(objectToModify, commit, null);
            }
            objectToModify = null;
        }
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    /// <summary>A property kept with an object, found by its class's type GUID.</summary>
    public interface IObjectProperty
    {
    }

    public partial interface IMetaObject
    {
        IObjectProperty GetProperty(Guid propertyGuid);

        void AddProperty(IObjectProperty property);
    }

    public class ProjectSavingEventArgs : EventArgs
    {
        public ProjectSavingEventArgs(int projectHandle)
        {
            ProjectHandle = projectHandle;
        }

        public int ProjectHandle { get; }
    }

    public class ProjectClosingEventArgs : EventArgs
    {
        public ProjectClosingEventArgs(int projectHandle)
        {
            ProjectHandle = projectHandle;
        }

        public int ProjectHandle { get; }
    }

    public class ProjectClosedEventArgs : EventArgs
    {
        public ProjectClosedEventArgs(int projectHandle)
        {
            ProjectHandle = projectHandle;
        }

        public int ProjectHandle { get; }
    }

    public partial interface IObjectManager
    {
        event EventHandler<ProjectSavingEventArgs> ProjectSaving;

        event EventHandler<ProjectClosingEventArgs> ProjectClosing;

        event EventHandler<ProjectClosedEventArgs> ProjectClosed;
    }

    public partial class ObjectManager
    {
        public event EventHandler<ProjectSavingEventArgs> ProjectSaving;

        public event EventHandler<ProjectClosingEventArgs> ProjectClosing;

        public event EventHandler<ProjectClosedEventArgs> ProjectClosed;

        /// <summary>Saves a project (the host's File Save): tells the plug-ins, then the project is clean.</summary>
        public void SaveProject(int projectHandle)
        {
            ProjectSaving?.Invoke(this, new ProjectSavingEventArgs(projectHandle));
            ((Project)SystemInstances.Engine.Projects.GetProjectByHandle(projectHandle)).Dirty = false;
        }

        /// <summary>Closes a project (the host's File Close): tells the plug-ins, then drops its objects.</summary>
        public void CloseProject(int projectHandle)
        {
            ProjectClosing?.Invoke(this, new ProjectClosingEventArgs(projectHandle));
            foreach (var entry in entries.Values.Where(e => e.ProjectHandle == projectHandle).ToList())
            {
                entries.Remove(entry.ObjectGuid);
            }
            ((ProjectManager)SystemInstances.Engine.Projects).Remove(projectHandle);
            ProjectClosed?.Invoke(this, new ProjectClosedEventArgs(projectHandle));
        }

        private partial class Entry
        {
            public List<IObjectProperty> Properties = new List<IObjectProperty>();
        }

        private partial class MetaObject
        {
            public IObjectProperty GetProperty(Guid propertyGuid)
            {
                return entry.Properties.FirstOrDefault(p => p.GetType().GetCustomAttribute<TypeGuidAttribute>()?.Guid == propertyGuid);
            }

            public void AddProperty(IObjectProperty property)
            {
                entry.Properties.Add(property);
            }
        }
    }
}

namespace _3S.CoDeSys.Core
{
    public partial class ProjectManager
    {
        internal void Remove(int projectHandle)
        {
            projects.RemoveAll(p => p.Handle == projectHandle);
        }
    }
}

namespace _3S.CoDeSys.DeviceObject
{
    /// <summary>The driver settings of a device.</summary>
    public interface IDriverInfo
    {
    }

    public interface IDriverInfo2 : IDriverInfo
    {
        /// <summary>The application that runs the device's I/O.</summary>
        Guid IoApplication { get; set; }
    }

    public interface IDeviceObject2 : IDeviceObject
    {
        IDriverInfo DriverInfo { get; }
    }

    public class DriverInfo : IDriverInfo2
    {
        public Guid IoApplication { get; set; }
    }

    /// <summary>What the device description says of the device.</summary>
    public interface IDeviceInfo
    {
        string Name { get; }
    }

    public class DeviceInfo : IDeviceInfo
    {
        public string Name { get; set; }
    }

    public partial interface IDeviceObject
    {
        IDeviceInfo DeviceInfo { get; }
    }

    public partial class DeviceObject : IDeviceObject2
    {
        public IDeviceInfo DeviceInfo { get; set; }

        public IDriverInfo DriverInfo { get; } = new DriverInfo();
    }
}
