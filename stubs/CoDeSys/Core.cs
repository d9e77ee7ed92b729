// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.*): the engine, projects, the object manager
// with its structured view, devices, online values and components, with the members the plug-ins
// call, and a plain in-memory host behind them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.Core.Device
{
    public interface IDeviceIdentification
    {
        int Type { get; }

        string Id { get; }

        string Version { get; }
    }

    public class DeviceIdentification : IDeviceIdentification
    {
        public int Type { get; set; }

        public string Id { get; set; }

        public string Version { get; set; }
    }
}

namespace _3S.CoDeSys.Core.Online
{
    public enum VarRefState
    {
        Inactive,
        Ok,
        Error,
    }

    public delegate void OnlineVarRefEventHandler(IOnlineVarRef varRef);

    /// <summary>A watched value of a device that is online.</summary>
    public partial interface IOnlineVarRef
    {
        event OnlineVarRefEventHandler Changed;

        IExpression Expression { get; }

        VarRefState State { get; }

        string GetStateMessage();

        object Value { get; }

        object PreparedValue { get; set; }

        DateTime Timestamp { get; }

        void SuspendMonitoring();

        void ResumeMonitoring();

        void Release();
    }
}

namespace _3S.CoDeSys.Core
{
    /// <summary>Reports the progress of a lengthy operation to the host's status bar.</summary>
    public partial interface IProgressCallback
    {
        bool Abortable { get; set; }

        void NextTask(string task, int steps, string detail);

        void TaskProgress(string message, int progress);

        void TaskProgress(string message);

        void Finish();
    }

    public partial interface IProject
    {
        int Handle { get; }

        /// <summary>The project's file path.</summary>
        string Id { get; }

        bool Dirty { get; }

        /// <summary>Whether the project is a library.</summary>
        bool Library { get; }

        void SetDirty();

        Guid ActiveApplication { get; set; }

        ISVNode[] SelectedSVNodes { get; set; }
    }

    public partial interface IProjectManager
    {
        IProject PrimaryProject { get; }

        IProject GetProjectByHandle(int handle);
    }

    /// <summary>Shows messages to the user.</summary>
    public partial interface IMessageService
    {
        void Error(string message);

        void Information(string message);
    }

    public partial interface IEngine
    {
        IMessageService MessageService { get; }

        /// <summary>The host's main window, or null when the host shows none.</summary>
        Views.IFrame Frame { get; }

        IProjectManager Projects { get; }

        IProgressCallback StartLengthyOperation();
    }

    public class Project : IProject
    {
        public int Handle { get; set; }

        public string Id { get; set; }

        public bool Dirty { get; set; }

        public bool Library => false;

        public void SetDirty()
        {
            Dirty = true;
        }

        public Guid ActiveApplication { get; set; }

        public ISVNode[] SelectedSVNodes { get; set; } = new ISVNode[0];
    }

    public partial class ProjectManager : IProjectManager
    {
        private readonly List<Project> projects = new List<Project>();

        public IProject PrimaryProject => projects.FirstOrDefault();

        public IProject GetProjectByHandle(int handle)
        {
            return projects.FirstOrDefault(p => p.Handle == handle);
        }

        /// <summary>Opens a new, empty project as the primary project (the host's File New).</summary>
        public Project CreatePrimaryProject(string id)
        {
            projects.Clear();
            var project = new Project { Handle = 1, Id = id };
            projects.Add(project);
            return project;
        }
    }

    public partial class HostEngine : IEngine
    {
        public IMessageService MessageService { get; } = new HostMessageService();

        public Views.IFrame Frame { get; } = new Views.Frame();

        public IProjectManager Projects { get; } = new ProjectManager();

        /// <summary>Keeps the messages shown to the user, and writes them to the trace.</summary>
        public class HostMessageService : IMessageService
        {
            public List<string> Errors { get; } = new List<string>();

            public void Error(string message)
            {
                Errors.Add(message);
                System.Diagnostics.Trace.WriteLine(message);
            }

            public List<string> Informations { get; } = new List<string>();

            public void Information(string message)
            {
                Informations.Add(message);
                System.Diagnostics.Trace.WriteLine(message);
            }
        }

        public IProgressCallback StartLengthyOperation()
        {
            return new ProgressCallback();
        }

        /// <summary>Writes the progress of an operation to the trace.</summary>
        private class ProgressCallback : IProgressCallback
        {
            public bool Abortable { get; set; }

            public bool Aborting => false;

            public void NextTask(string task, int steps, string detail)
            {
                System.Diagnostics.Trace.WriteLine(task);
            }

            public void TaskProgress(string message, int progress)
            {
                System.Diagnostics.Trace.WriteLine(message);
            }

            public void TaskProgress(string message)
            {
                System.Diagnostics.Trace.WriteLine(message);
            }

            public void Finish()
            {
            }
        }
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    public partial interface IObject
    {
        IMetaObject MetaObject { get; set; }
    }

    public partial interface IMetaObject
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        string Namespace { get; }

        IObject Object { get; }

        bool IsToModify { get; }
    }

    public partial interface IMetaObjectStub
    {
        int ProjectHandle { get; }

        Guid ObjectGuid { get; }

        Guid ParentObjectGuid { get; }

        string Name { get; }

        Type ObjectType { get; }

        Guid[] SubObjectGuids { get; }
    }

    public partial interface IStructuredView
    {
        ISVNode GetNode(Guid objectGuid);
    }

    public partial interface ISVNode
    {
        Guid ObjectGuid { get; }

        string Name { get; }

        Type ObjectType { get; }

        ISVNode Parent { get; }

        ISVNode[] Children { get; }

        void AddObject(Guid objectGuid, IObject obj, string name, int index);

        void Remove();

        IMetaObjectStub GetMetaObjectStub();

        IMetaObject GetObjectToRead();
    }

    public partial interface ISVNode2 : ISVNode
    {
        new ISVNode2 Parent { get; }

        bool IsFolder { get; }
    }

    public partial interface IFolderObject : IObject
    {
    }

    public class ObjectCancelEventArgs : EventArgs
    {
        public ObjectCancelEventArgs(int projectHandle, Guid objectGuid)
        {
            ProjectHandle = projectHandle;
            ObjectGuid = objectGuid;
        }

        public int ProjectHandle { get; }

        public Guid ObjectGuid { get; }

        public bool Cancel { get; set; }
    }

    public partial interface IObjectManager
    {
        event EventHandler<ObjectCancelEventArgs> ObjectRemoving;

        IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid);

        IMetaObject GetObjectToModify(IMetaObject metaObject);

        IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid);

        bool IsObjectToModify(IMetaObject metaObject);

        void SetObject(IMetaObject metaObject, bool bCommit, object context);

        IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid);

        IStructuredView GetStructuredView(int projectHandle, Guid viewGuid);

        Guid[] GetAllObjects(int projectHandle);

        string GetUniqueName(int projectHandle, Guid parentObjectGuid, string nameSpace, string baseName, out Guid foundObjectGuid);

        void RemoveObject(int projectHandle, Guid objectGuid);
    }

    /// <summary>
    /// The stand-in host's objects of all projects, in one tree per project; an object to modify is
    /// the stored object itself, and SetObject commits it.
    /// </summary>
    public partial class ObjectManager : IObjectManager
    {
        private readonly Dictionary<Guid, Entry> entries = new Dictionary<Guid, Entry>();

        public event EventHandler<ObjectCancelEventArgs> ObjectRemoving;

        /// <summary>Adds an object under a parent (Guid.Empty for the top of the project).</summary>
        public IMetaObject AddObject(int projectHandle, Guid parentObjectGuid, Guid objectGuid, IObject obj, string name)
        {
            var entry = new Entry { ProjectHandle = projectHandle, ObjectGuid = objectGuid, ParentObjectGuid = parentObjectGuid, Name = name, Object = obj };
            entries[objectGuid] = entry;
            Entry parent;
            if (entries.TryGetValue(parentObjectGuid, out parent))
            {
                parent.Children.Add(objectGuid);
            }
            obj.MetaObject = new MetaObject(entry, false);
            return obj.MetaObject;
        }

        public IMetaObject GetObjectToRead(int projectHandle, Guid objectGuid)
        {
            Entry entry;
            return entries.TryGetValue(objectGuid, out entry) && entry.ProjectHandle == projectHandle ? new MetaObject(entry, false) : null;
        }

        public IMetaObject GetObjectToModify(IMetaObject metaObject)
        {
            var entry = entries[metaObject.ObjectGuid];
            entry.Object.MetaObject = new MetaObject(entry, true);
            return entry.Object.MetaObject;
        }

        public IMetaObject GetObjectToModify(int projectHandle, Guid objectGuid)
        {
            return GetObjectToModify(GetObjectToRead(projectHandle, objectGuid));
        }

        public bool IsObjectToModify(IMetaObject metaObject)
        {
            return metaObject != null && metaObject.IsToModify;
        }

        public void SetObject(IMetaObject metaObject, bool bCommit, object context)
        {
            var entry = entries[metaObject.ObjectGuid];
            entry.Object.MetaObject = new MetaObject(entry, false);
            ((Project)SystemInstances.Engine.Projects.GetProjectByHandle(entry.ProjectHandle))?.SetDirty();
        }

        public IMetaObjectStub GetMetaObjectStub(int projectHandle, Guid objectGuid)
        {
            Entry entry;
            return entries.TryGetValue(objectGuid, out entry) ? new MetaObjectStub(entry) : null;
        }

        public IStructuredView GetStructuredView(int projectHandle, Guid viewGuid)
        {
            return new StructuredView(this, projectHandle);
        }

        public Guid[] GetAllObjects(int projectHandle)
        {
            return entries.Values.Where(e => e.ProjectHandle == projectHandle).Select(e => e.ObjectGuid).ToArray();
        }

        public string GetUniqueName(int projectHandle, Guid parentObjectGuid, string nameSpace, string baseName, out Guid foundObjectGuid)
        {
            var siblings = entries.Values.Where(e => e.ProjectHandle == projectHandle && e.ParentObjectGuid == parentObjectGuid).ToList();
            foundObjectGuid = siblings.Where(e => string.Equals(e.Name, baseName, StringComparison.OrdinalIgnoreCase)).Select(e => e.ObjectGuid).FirstOrDefault();
            string name = baseName;
            for (int i = 1; siblings.Any(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)); i++)
            {
                name = baseName + "_" + i;
            }
            return name;
        }

        public void RemoveObject(int projectHandle, Guid objectGuid)
        {
            Entry entry;
            if (!entries.TryGetValue(objectGuid, out entry))
            {
                return;
            }
            var args = new ObjectCancelEventArgs(projectHandle, objectGuid);
            ObjectRemoving?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            foreach (var child in entry.Children.ToList())
            {
                RemoveObject(projectHandle, child);
            }
            entries.Remove(objectGuid);
            Entry parent;
            if (entries.TryGetValue(entry.ParentObjectGuid, out parent))
            {
                parent.Children.Remove(objectGuid);
            }
        }

        private class Entry
        {
            public int ProjectHandle;
            public Guid ObjectGuid;
            public Guid ParentObjectGuid;
            public string Name;
            public IObject Object;
            public List<Guid> Children = new List<Guid>();
        }

        private class MetaObject : IMetaObject
        {
            private readonly Entry entry;

            public MetaObject(Entry entry, bool isToModify)
            {
                this.entry = entry;
                IsToModify = isToModify;
            }

            public int ProjectHandle => entry.ProjectHandle;

            public Guid ObjectGuid => entry.ObjectGuid;

            public Guid ParentObjectGuid => entry.ParentObjectGuid;

            public string Name => entry.Name;

            public string Namespace => string.Empty;

            public IObject Object => entry.Object;

            public bool IsToModify { get; }

            public Guid[] SubObjectGuids => entry.Children.ToArray();
        }

        private class MetaObjectStub : IMetaObjectStub
        {
            private readonly Entry entry;

            public MetaObjectStub(Entry entry)
            {
                this.entry = entry;
            }

            public int ProjectHandle => entry.ProjectHandle;

            public Guid ObjectGuid => entry.ObjectGuid;

            public Guid ParentObjectGuid => entry.ParentObjectGuid;

            public string Name => entry.Name;

            public Type ObjectType => entry.Object.GetType();

            public Guid[] SubObjectGuids => entry.Children.ToArray();

            public Type[] EmbeddedObjectTypes => Type.EmptyTypes;
        }

        private class StructuredView : IStructuredView
        {
            private readonly ObjectManager manager;
            private readonly int projectHandle;

            public StructuredView(ObjectManager manager, int projectHandle)
            {
                this.manager = manager;
                this.projectHandle = projectHandle;
            }

            public ISVNode GetNode(Guid objectGuid)
            {
                Entry entry;
                return manager.entries.TryGetValue(objectGuid, out entry) ? new Node(manager, entry) : null;
            }
        }

        private class Node : ISVNode2
        {
            private readonly ObjectManager manager;
            private readonly Entry entry;

            public Node(ObjectManager manager, Entry entry)
            {
                this.manager = manager;
                this.entry = entry;
            }

            public Guid ObjectGuid => entry.ObjectGuid;

            public string Name => entry.Name;

            public Type ObjectType => entry.Object.GetType();

            public bool IsFolder => entry.Object is IFolderObject;

            public ISVNode2 Parent
            {
                get
                {
                    Entry parent;
                    return manager.entries.TryGetValue(entry.ParentObjectGuid, out parent) ? new Node(manager, parent) : null;
                }
            }

            ISVNode ISVNode.Parent => Parent;

            public ISVNode[] Children => entry.Children.Select(c => (ISVNode)new Node(manager, manager.entries[c])).ToArray();

            public void AddObject(Guid objectGuid, IObject obj, string name, int index)
            {
                manager.AddObject(entry.ProjectHandle, entry.ObjectGuid, objectGuid, obj, name);
            }

            public void Remove()
            {
                manager.RemoveObject(entry.ProjectHandle, entry.ObjectGuid);
            }

            public IMetaObjectStub GetMetaObjectStub()
            {
                return new MetaObjectStub(entry);
            }

            public IMetaObject GetObjectToRead()
            {
                return new MetaObject(entry, false);
            }
        }
    }

    /// <summary>An object whose values are kept by name, as the host serialises them.</summary>
    public class GenericObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object GetSerializableValue(string name)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        public void SetSerializableValue(string name, object value)
        {
            values[name] = value;
        }
    }

    /// <summary>An object the stand-in host's objects derive from.</summary>
    public abstract class HostObject : IObject
    {
        public IMetaObject MetaObject { get; set; }
    }
}

namespace _3S.CoDeSys.Core.Components
{
    /// <summary>The GUID by which the host creates a class.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class TypeGuidAttribute : Attribute
    {
        public TypeGuidAttribute(string guid)
        {
            Guid = new Guid(guid);
        }

        public Guid Guid { get; }
    }

    /// <summary>
    /// The host's component manager: it creates the classes of the registered assemblies by their
    /// [TypeGuid] and hands out one instance of each system interface.
    /// </summary>
    public partial class ComponentManager
    {
        private readonly List<Assembly> assemblies = new List<Assembly> { typeof(ComponentManager).Assembly };

        public static ComponentManager Singleton { get; } = new ComponentManager();

        public InstanceFactory InstanceFactory { get; }

        private ComponentManager()
        {
            InstanceFactory = new InstanceFactory(this);
        }

        /// <summary>Registers an assembly the host has loaded (a plug-in).</summary>
        public void RegisterAssembly(Assembly assembly)
        {
            if (!assemblies.Contains(assembly))
            {
                assemblies.Add(assembly);
            }
        }

        internal IEnumerable<Type> Types => assemblies.SelectMany(LoadableTypes).Where(t => t.IsClass && !t.IsAbstract && Loads(t));

        /// <summary>The assembly's types that load here (under Mono, those over WPF types do not).</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        /// <summary>Whether the class loads with its fields (under Mono, one with a WPF-typed field does not).</summary>
        private static bool Loads(Type type)
        {
            try
            {
                typeof(IDisposable).IsAssignableFrom(type);
                return true;
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }

        public T CreateInstance<T>(Guid typeGuid)
        {
            return (T)CreateInstance(typeGuid);
        }

        public object CreateInstance(Guid typeGuid)
        {
            var type = Types.FirstOrDefault(t => t.GetCustomAttribute<TypeGuidAttribute>()?.Guid == typeGuid);
            if (type == null)
            {
                throw new ArgumentException("No class has the type GUID " + typeGuid);
            }
            return Activator.CreateInstance(type);
        }
    }

    public partial class InstanceFactory
    {
        private readonly ComponentManager componentManager;
        private readonly Dictionary<Type, object> systemInstances = new Dictionary<Type, object>();

        internal InstanceFactory(ComponentManager componentManager)
        {
            this.componentManager = componentManager;
        }

        /// <summary>The single instance of the first class that implements T, or null.</summary>
        public T GetSystemInstance<T>() where T : class
        {
            object instance;
            if (!systemInstances.TryGetValue(typeof(T), out instance))
            {
                var type = componentManager.Types.FirstOrDefault(t => typeof(T).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
                if (type == null)
                {
                    return null;
                }
                instance = Activator.CreateInstance(type);
                systemInstances[typeof(T)] = instance;
            }
            return (T)instance;
        }
    }
}
