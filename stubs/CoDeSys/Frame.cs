// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Views, _3S.CoDeSys.NavigatorControl): the
// host's main window with its open editor views and navigator views, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using _3S.CoDeSys.Core.Objects;

namespace _3S.CoDeSys.Core.Views
{
    /// <summary>A view of the main window (an editor or a navigator).</summary>
    public interface IView
    {
    }

    public partial interface IEditorView : IView
    {
    }

    public interface IViewFactoryManager
    {
        Guid GetDefaultEditorViewFactory(Type objectType, Type[] embeddedObjectTypes);

        IEditorViewFactory GetEditorViewFactory(Guid factoryGuid);
    }

    /// <summary>A plug-in's editor kind, created by the host from its type GUID.</summary>
    public interface IEditorViewFactory
    {
    }

    public interface IModelessEditorViewFactory : IEditorViewFactory
    {
        IEditorView Create();
    }

    /// <summary>A view about to close; a handler may keep it open.</summary>
    public class ViewCancelEventArgs : EventArgs
    {
        public ViewCancelEventArgs(IView view)
        {
            View = view;
        }

        public IView View { get; }

        public bool Cancel { get; set; }
    }

    public partial interface IFrame
    {
        event EventHandler<ViewCancelEventArgs> ViewClosing;

        IViewFactoryManager ViewFactoryManager { get; }

        void CloseView(IView view);

        IView[] GetViews();

        IEditorView OpenEditorView(IMetaObjectStub metaObjectStub, Guid factoryGuid, string documentName);
    }

    /// <summary>An editor the frame shows for one object.</summary>
    public partial class EditorView : IEditorView, IEditor
    {
        public EditorView(Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }

        public IEditor Editor => this;

        public Guid ObjectGuid { get; private set; }

        public IMetaObject GetObjectToRead()
        {
            return SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, ObjectGuid);
        }

        public void SetObject(int projectHandle, Guid objectGuid)
        {
            ObjectGuid = objectGuid;
        }
    }

    /// <summary>The main window: its views, the editor in front, and the editor factories by object type.</summary>
    public class Frame : IFrame, IViewFactoryManager
    {
        public List<IView> Views { get; } = new List<IView>();

        /// <summary>The editor factory of each object type; the first assignable type wins.</summary>
        public Dictionary<Type, Guid> EditorFactories { get; } = new Dictionary<Type, Guid>();

        public IEditorView EditorViewInFront { get; set; }

        public event EventHandler<ViewCancelEventArgs> ViewClosing;

        public IViewFactoryManager ViewFactoryManager => this;

        /// <summary>Closes a view unless a handler keeps it open.</summary>
        public void CloseView(IView view)
        {
            var args = new ViewCancelEventArgs(view);
            ViewClosing?.Invoke(this, args);
            if (!args.Cancel)
            {
                Views.Remove(view);
                if (EditorViewInFront == view)
                {
                    EditorViewInFront = null;
                }
            }
        }

        public IView[] GetViews()
        {
            return Views.ToArray();
        }

        public IEditorView[] GetEditorViews()
        {
            return Views.OfType<IEditorView>().ToArray();
        }

        public IEditorView[] GetEditorViews(IMetaObjectStub metaObjectStub)
        {
            return GetEditorViews().Where(v => v.Editor.ObjectGuid == metaObjectStub.ObjectGuid).ToArray();
        }

        public IEditorView OpenEditorView(IMetaObjectStub metaObjectStub, Guid factoryGuid, string documentName)
        {
            var view = new EditorView(metaObjectStub.ObjectGuid);
            Views.Add(view);
            EditorViewInFront = view;
            return view;
        }

        public Guid GetDefaultEditorViewFactory(Type objectType, Type[] embeddedObjectTypes)
        {
            return EditorFactories.Where(f => f.Key.IsAssignableFrom(objectType)).Select(f => f.Value).FirstOrDefault();
        }

        /// <summary>The editor factory of a registered plug-in class with this type GUID, or null.</summary>
        public IEditorViewFactory GetEditorViewFactory(Guid factoryGuid)
        {
            return Components.ComponentManager.Singleton.Types.Any(t => t.GetCustomAttributes(typeof(Components.TypeGuidAttribute), false).Cast<Components.TypeGuidAttribute>().Any(a => a.Guid == factoryGuid))
                ? Components.ComponentManager.Singleton.CreateInstance(factoryGuid) as IEditorViewFactory
                : null;
        }
    }
}

namespace _3S.CoDeSys.NavigatorControl
{
    /// <summary>A navigator view of a structured view of the project (for instance the devices tree).</summary>
    public interface INavigatorControl3 : Core.Views.IView
    {
        Guid StructuredViewGuid { get; }

        ISVNode[] AllSVNodes { get; }

        ISVNode[] SelectedSVNodes { get; set; }
    }
}

namespace _3S.CoDeSys.Core.Objects
{
    public partial interface IMetaObjectStub
    {
        Type[] EmbeddedObjectTypes { get; }
    }

    public partial interface IMetaObject
    {
        Guid[] SubObjectGuids { get; }
    }
}
