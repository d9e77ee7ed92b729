// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Views and the online parts of the editors):
// the frame's editor views and their online mode, with the members the plug-ins call, and the
// device address handler that turns a drive's IP address into its device address.
using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;

namespace _3S.CoDeSys.Core.Views
{
    /// <summary>Which application, and which instance of the object, an editor shows online.</summary>
    public struct OnlineState
    {
        public Guid OnlineApplication;

        public string InstancePath;
    }

    public partial interface IEditor
    {
        Guid ObjectGuid { get; }

        IMetaObject GetObjectToRead();

        void SetObject(int projectHandle, Guid objectGuid);
    }

    public partial interface IEditorView
    {
        IEditor Editor { get; }
    }

    public interface IHasOnlineMode
    {
        OnlineState OnlineState { get; set; }
    }

    public interface IHasOnlineMode2 : IHasOnlineMode
    {
        bool NotifyOnly();
    }

    public interface IHasOnlineMode3 : IHasOnlineMode2
    {
        bool FlowControlEnabled { get; set; }
    }

    /// <summary>The host's main window and its editor views.</summary>
    public partial interface IFrame
    {
        IEditorView EditorViewInFront { get; set; }

        IEditorView[] GetEditorViews();

        IEditorView[] GetEditorViews(IMetaObjectStub metaObjectStub);
    }
}

namespace _3S.CoDeSys.Core.Online
{
    public interface IOnlineApplication12 : IOnlineApplication
    {
        bool FlowControlEnabled { get; }
    }

    /// <summary>An object of the project that is an application on a device.</summary>
    public interface IOnlineApplicationObject : IObject
    {
        Guid ApplicationGuid { get; }

        Guid ParentApplicationGuid { get; }
    }
}

namespace _3S.CoDeSys.Core.LanguageModel
{
    /// <summary>The compiled signatures of an application.</summary>
    public partial interface ICompileContext : ICompileContextCommon
    {
        string[] InstancePaths(ISignature signature, out IVariable[] variables, out ISignature[] signatures);
    }

    public interface ILanguageModelManager2 : ILanguageModelManager
    {
        ICompileContext GetReferenceContextIfAvailable(Guid applicationGuid);
    }
}

namespace _3S.CoDeSys.DeviceCommunicationEditor
{
    /// <summary>Finds the address behind a gateway of a device with a given IP address.</summary>
    public interface IDeviceAddressHandler2
    {
        IDeviceAddress GetDeviceAddressForIPAddress(System.Net.IPAddress ipAddress, int port, IGateway gateway);
    }

    /// <summary>
    /// The stand-in host's device address handler: the address of a device at an IP address is
    /// the address's four bytes in two hex components, so 192.168.1.3 is C0A8.0103.
    /// </summary>
    [TypeGuid("{E4609750-8D7E-4eff-A0C5-98572176C1AF}")]
    public class DeviceAddressHandler : IDeviceAddressHandler2
    {
        public IDeviceAddress GetDeviceAddressForIPAddress(System.Net.IPAddress ipAddress, int port, IGateway gateway)
        {
            byte[] bytes = ipAddress.GetAddressBytes();
            return new DeviceAddress(string.Format("{0:X2}{1:X2}.{2:X2}{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3]));
        }
    }
}
