// Stand-in for the host IDE's SDK (_3S.CoDeSys.DeviceEditor and the closing of views in
// _3S.CoDeSys.Core.Views): the editors and pages a device editor factory gives the frame, with the
// members the plug-ins call.
using System;
using System.ComponentModel;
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
    /// <summary>A view that is closing; setting Cancel keeps it open.</summary>
    public class ViewCancelEventArgs : CancelEventArgs
    {
        public ViewCancelEventArgs(object view)
        {
            View = view;
        }

        /// <summary>The closing view, for instance a device editor frame.</summary>
        public object View { get; }
    }

    public partial interface IEditor
    {
        _3S.CoDeSys.Core.Objects.IMetaObject GetObjectToModify();

        void Save(bool commit);
    }

    public partial interface IFrame
    {
        /// <summary>Raised before a view of the frame closes.</summary>
        event EventHandler<ViewCancelEventArgs> ViewClosing;
    }
}

namespace _3S.CoDeSys.Core
{
    public static partial class SystemInstances
    {
        /// <summary>The host's main window, or null when the host shows none.</summary>
        public static System.Windows.Forms.Form FrameForm => null;
    }
}
