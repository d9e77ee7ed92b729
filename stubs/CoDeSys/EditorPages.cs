// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceEditor, and the editor a device editor frame
// shows in _3S.CoDeSys.Core.Views): the editors and pages a device editor factory gives the frame,
// with the members the plug-ins call.
using System;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.DeviceEditor
{
    /// <summary>Tells whether the generic editor hides a parameter of the device.</summary>
    public delegate bool HideParameterDelegate(long parameterId, string[] componentPath);

    /// <summary>One page of a device editor, shown as a tab of the frame.</summary>
    public interface IEditorPage
    {
        System.Windows.Forms.Control Control { get; }

        System.Drawing.Icon Icon { get; }

        string PageName { get; }
    }

    public partial interface IDeviceEditor : IDisposable
    {
        /// <summary>The frame that shows this editor; the host sets it when the editor opens.</summary>
        IDeviceEditorFrame DeviceEditorFrame { get; set; }

        int ConnectorId { get; set; }

        /// <summary>Whether the frame hides its generic parameter editor beside these pages.</summary>
        bool HideGenericEditor { get; }

        IEditorPage[] Pages { get; }

        void Reload();
    }

    /// <summary>
    /// Creates the editor of the devices it matches; the host asks every factory for its match and
    /// takes the highest.
    /// </summary>
    public interface IDeviceEditorFactory
    {
        /// <summary>How well this factory fits the device; negative when it does not.</summary>
        int GetMatch(IDeviceObject deviceObject);

        IDeviceEditor Create(IDeviceObject deviceObject, HideParameterDelegate paramFilter);
    }
}

namespace _3S.CoDeSys.Core.Views
{
    public partial interface IEditor
    {
        _3S.CoDeSys.Core.Objects.IMetaObject GetObjectToModify();

        void Save(bool commit);
    }

    public partial class EditorView
    {
        private _3S.CoDeSys.Core.Objects.IMetaObject objectToModify;

        /// <summary>The object this editor changes; the same one until the editor saves it.</summary>
        public _3S.CoDeSys.Core.Objects.IMetaObject GetObjectToModify()
        {
            if (objectToModify == null)
            {
                objectToModify = SystemInstances.ObjectMgr.GetObjectToModify(SystemInstances.Engine.Projects.PrimaryProject.Handle, ObjectGuid);
            }
            return objectToModify;
        }

        /// <summary>Writes the changed object back to the project; a commit ends the change.</summary>
        public void Save(bool commit)
        {
            if (objectToModify != null)
            {
                SystemInstances.ObjectMgr.SetObject(objectToModify, commit, null);
                if (commit)
                {
                    objectToModify = null;
                }
            }
        }
    }
}
