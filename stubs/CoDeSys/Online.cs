// Stand-in for the host IDE's SDK (_3S.CoDeSys.Core.Online): the online manager, gateways, target
// descriptions, online devices with their services and watched values, and online applications,
// with the members the plug-ins call. Behind them the stand-in host keeps the drives of its
// network (NetworkDevice): their parameter values, signatures, memory and application, and answers
// the services from that state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core.LanguageModel;

namespace _3S.CoDeSys.Core.Online
{
    public enum ApplicationState
    {
        none,
        run,
        stop,
    }

    public class OnlineEventArgs : EventArgs
    {
        public OnlineEventArgs(Guid guidObject)
        {
            GuidObject = guidObject;
        }

        public Guid GuidObject { get; }
    }

    /// <summary>The address of a device behind a gateway: hex components separated by dots.</summary>
    public interface IDeviceAddress
    {
    }

    public class DeviceAddress : IDeviceAddress
    {
        private readonly string text;

        public DeviceAddress(string text)
        {
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }

        public override bool Equals(object obj)
        {
            return obj is DeviceAddress other && other.text == text;
        }

        public override int GetHashCode()
        {
            return text.GetHashCode();
        }
    }

    public interface ITargetIdent
    {
        int Type { get; }

        int Id { get; }

        long Version { get; }
    }

    /// <summary>A device a gateway found.</summary>
    public interface ITargetDescription
    {
        string Name { get; }

        ITargetIdent Ident { get; }

        IDeviceAddress Address { get; }
    }

    public delegate void EnumDevicesCallback(ITargetDescription description, IAsyncResult asyncResult);

    public interface IGateway
    {
        string Name { get; }

        Guid GatewayGuid { get; }

        bool IsConnected { get; }

        void Connect();

        void Disconnect();

        ITargetDescription[] GetCachedDevices();

        void AddDeviceToCache(ITargetDescription description);

        void ClearDeviceCache();
    }

    public interface IGateway2 : IGateway
    {
        IAsyncResult BeginEnumDevices(EnumDevicesCallback callback, AsyncCallback completeCallback, object state);

        void EndEnumDevices(IAsyncResult asyncResult);

        IAsyncResult BeginResolveAddress(int addressLength, byte[] address, EnumDevicesCallback callback, AsyncCallback completeCallback, object state);

        void EndResolveAddress(IAsyncResult asyncResult);
    }

    public interface IGatewayDriver
    {
        string Name { get; }

        Guid DriverGuid { get; }

        object CreateParams();
    }

    public enum ContentAlignment
    {
        Align40,
    }

    public interface IDataNodeWriter
    {
        void Write(uint value);

        void Write(ushort value);

        void Write(string value, Encoding encoding);

        void AlignWithFillByte(byte fill);
    }

    public interface IComplexNodeWriter
    {
        IDataNodeWriter AddDataTag(ushort tagId, ContentAlignment alignment);
    }

    /// <summary>A service request to a device: its command and tags.</summary>
    public interface ITaggedServiceWriter
    {
        IComplexNodeWriter AddComplexTag(ushort tagId);

        IDataNodeWriter AddDataTag(ushort tagId, ContentAlignment alignment);
    }

    public interface IServiceHeader
    {
        ushort CommandGroup { get; }

        ushort Command { get; }
    }

    /// <summary>A tag of a service reply: data to read, or the tags of a complex tag.</summary>
    public interface IServiceTagReader : IEnumerable
    {
        int TagId { get; }

        int ContentSize { get; }

        int UnreadContentSize { get; }

        short ReadShort();

        ushort ReadUShort();

        uint ReadUInt();

        byte[] ReadBytes(int count);
    }

    public interface IServiceReader : IEnumerable, IDisposable
    {
        IServiceHeader Header { get; }
    }

    public interface IOnlineDevice : IDisposable
    {
        bool IsConnected { get; }

        void Connect();

        void Disconnect();

        ITaggedServiceWriter CreateService(ushort commandGroup, ushort command);

        IServiceReader ExecuteService(ITaggedServiceWriter service);
    }

    public partial interface IOnlineDevice2 : IOnlineDevice
    {
        IOnlineVarRef[] PreparedVarRefs { get; }

        void WriteVariables(IOnlineVarRef[] varRefs);
    }

    public interface IOnlineDevice10 : IOnlineDevice2
    {
        Guid DeviceObjectGuid { get; }
    }

    public interface IOnlineDevice17 : IOnlineDevice10
    {
    }

    public partial interface IOnlineApplication
    {
        Guid ApplicationGuid { get; }

        ApplicationState ApplicationState { get; }

        bool IsLoggedIn { get; }

        IOnlineDevice OnlineDevice { get; }

        void Stop();
    }

    public interface IOnlineApplication19 : IOnlineApplication
    {
        Guid CodeId { get; }

        Guid DataId { get; }
    }

    public partial interface IOnlineManager
    {
        event EventHandler<OnlineEventArgs> AfterDeviceLogin;

        event EventHandler<OnlineEventArgs> AfterDeviceLogout;

        event EventHandler<OnlineEventArgs> ApplicationStateChanged;

        IGateway[] GetGateways();

        IGatewayDriver[] GetGatewayDrivers();

        IGateway AddGateway(string name, Guid driverGuid, object parameters);

        void RemoveGateway(Guid gatewayGuid);

        IOnlineDevice CreateOnlineDevice(string gatewayName, IDeviceAddress address);

        IOnlineDevice GetOnlineDevice(Guid deviceObjectGuid);

        IOnlineApplication GetApplication(Guid applicationGuid);
    }

    public interface IOnlineManager11 : IOnlineManager
    {
        IOnlineApplication[] GetLoggedInApplications(bool all);
    }
}
