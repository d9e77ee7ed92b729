// Stand-in for the host IDE's online layer and the drives it reaches: the in-memory online
// manager, TCP/IP gateway, online devices, watched values and applications, and NetworkDevice, the
// state of one drive on the network, from which every service reply is computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;

namespace _3S.CoDeSys.Core.Online
{
    /// <summary>
    /// One drive on the network: its identity, its parameter definitions and raw values (big-endian,
    /// as the drive sends them), its memory and its application.
    /// </summary>
    public partial class NetworkDevice
    {
        public NetworkDevice(string name, string address, int type, int id, long version, IParameterSet definitions)
        {
            Name = name;
            Address = new DeviceAddress(address);
            Ident = new TargetIdent { Type = type, Id = id, Version = version };
            Definitions = definitions;
            foreach (IParameter parameter in definitions)
            {
                if (parameter.DefaultValue != null && parameter.HasBaseType)
                    Values[parameter.Id] = Encode(parameter, parameter.DefaultValue);
            }
        }

        public string Name { get; }

        public DeviceAddress Address { get; }

        public TargetIdent Ident { get; }

        public IParameterSet Definitions { get; }

        public Dictionary<long, byte[]> Values { get; } = new Dictionary<long, byte[]>();

        /// <summary>Readable memory areas by start address.</summary>
        public Dictionary<uint, byte[]> Memory { get; } = new Dictionary<uint, byte[]>();

        /// <summary>How often the keypad was asked to flash (identify the drive).</summary>
        public int KeypadFlashes { get; private set; }

        public string ApplicationName { get; set; } = "Application";

        public ApplicationState ApplicationState { get; set; } = ApplicationState.run;

        public Guid CodeId { get; set; } = Guid.NewGuid();

        public Guid DataId { get; set; } = Guid.NewGuid();

        /// <summary>The parameter the drive reports its operating state in, and the states it uses.</summary>
        public long OperatingStateTag { get; set; } = -1;

        public const int ConfigurationState = 3;

        /// <summary>Stops the application; without it the drive goes into configuration mode.</summary>
        public void StopApplication()
        {
            ApplicationState = ApplicationState.stop;
            if (Values.ContainsKey(OperatingStateTag))
                Values[OperatingStateTag] = Encode(Definitions.GetParameter(OperatingStateTag), ConfigurationState.ToString());
        }

        /// <summary>Reads bytes of a parameter (or memory); false when the address is unknown.</summary>
        public bool Read(uint address, uint index, int count, out byte[] bytes)
        {
            bytes = new byte[count];
            byte[] source;
            if (address == 0xffffffff)
            {
                KeypadFlashes++;
                return true;
            }
            if (address >= 8192 && address < 16384 && Definitions.Contains(address - 8192))
                source = BitConverter.GetBytes(Signature(Definitions.GetParameter(address - 8192))).Reverse().ToArray();
            else if (!Values.TryGetValue(address, out source))
            {
                var area = Memory.Concat(TraceMemory).FirstOrDefault(m => address >= m.Key && address < m.Key + m.Value.Length);
                if (area.Value == null)
                    return false;
                index += address - area.Key;
                source = area.Value;
            }
            Array.Copy(source, (int)Math.Min(index, source.Length), bytes, 0, (int)Math.Max(0, Math.Min(count, source.Length - index)));
            return true;
        }

        /// <summary>Writes a value, given in the form the tool prepares it, into a parameter.</summary>
        public void Write(long parameterId, object value)
        {
            Values[parameterId] = Encode(Definitions.GetParameter(parameterId), value);
        }

        /// <summary>The bytes the drive holds for a value of the parameter's type.</summary>
        public static byte[] Encode(IParameter parameter, object value)
        {
            string text = value.ToString();
            string type = parameter.IsEnumeration ? "UINT" : (parameter.BaseType ?? string.Empty).ToUpperInvariant();
            if (parameter.IsEnumeration && !char.IsDigit(text.FirstOrDefault()))
                text = ((IEnumerationDataElement)parameter).GetValueForEnumeration(((IEnumerationDataElement)parameter).EnumerationValues.First(e => e.VisibleName == text));
            byte[] bytes;
            switch (type)
            {
                case "BOOL": bytes = new[] { (byte)(text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1" ? 1 : 0) }; break;
                case "SINT": bytes = new[] { (byte)sbyte.Parse(text) }; break;
                case "USINT": case "BYTE": bytes = new[] { byte.Parse(text) }; break;
                case "INT": bytes = BitConverter.GetBytes(short.Parse(text)); break;
                case "UINT": case "WORD": bytes = BitConverter.GetBytes(ushort.Parse(text)); break;
                case "DINT": bytes = BitConverter.GetBytes(int.Parse(text)); break;
                case "UDINT": case "DWORD": bytes = BitConverter.GetBytes(uint.Parse(text)); break;
                case "REAL": bytes = BitConverter.GetBytes(float.Parse(text, System.Globalization.CultureInfo.InvariantCulture)); break;
                case "TIME": bytes = BitConverter.GetBytes(Milliseconds(text)); break;
                default:
                    return Encoding.UTF8.GetBytes(text.Trim('\'')).Concat(new byte[1]).ToArray();
            }
            return BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;
        }

        /// <summary>Milliseconds of a number, or of IEC time text such as T#1m30s.</summary>
        private static int Milliseconds(string text)
        {
            double number;
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                return (int)number;
            var factors = new Dictionary<string, double> { { "d", 86400000 }, { "h", 3600000 }, { "m", 60000 }, { "s", 1000 }, { "ms", 1 } };
            return (int)System.Text.RegularExpressions.Regex.Matches(text.Substring(text.IndexOf('#') + 1).ToLowerInvariant(), @"([\d.]+)(ms|d|h|m|s)")
                .Cast<System.Text.RegularExpressions.Match>()
                .Sum(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) * factors[m.Groups[2].Value]);
        }

        /// <summary>
        /// The drive's signature of a parameter: the CRC-32 of its type code, its limits as four
        /// big-endian bytes each (integers, or floats for a REAL), its name and its unit.
        /// </summary>
        public static uint Signature(IParameter parameter)
        {
            var codes = new Dictionary<string, byte> { { "BOOL", 1 }, { "SINT", 2 }, { "INT", 3 }, { "DINT", 4 }, { "USINT", 5 }, { "UINT", 6 }, { "UDINT", 7 }, { "BYTE", 8 }, { "WORD", 6 }, { "DWORD", 7 }, { "REAL", 0 } };
            var ranges = new Dictionary<string, long[]>
            {
                { "BOOL", new long[] { 0, 1 } }, { "SINT", new long[] { sbyte.MinValue, sbyte.MaxValue } }, { "INT", new long[] { short.MinValue, short.MaxValue } },
                { "DINT", new long[] { int.MinValue, int.MaxValue } }, { "USINT", new long[] { 0, byte.MaxValue } }, { "BYTE", new long[] { 0, byte.MaxValue } },
                { "UINT", new long[] { 0, ushort.MaxValue } }, { "WORD", new long[] { 0, ushort.MaxValue } }, { "UDINT", new long[] { 0, uint.MaxValue } }, { "DWORD", new long[] { 0, uint.MaxValue } },
            };
            string type = (parameter.BaseType ?? string.Empty).ToUpperInvariant();
            var bytes = new List<byte> { codes.TryGetValue(type, out byte code) ? code : (byte)12 };
            long[] range = ranges.TryGetValue(type, out range) ? range : new long[2];
            if (type == "REAL")
            {
                // A REAL's limits are big-endian floats, those of the type when it has none.
                bytes.AddRange(BitConverter.GetBytes(parameter.IsRangeType ? float.Parse(parameter.MinValue, System.Globalization.CultureInfo.InvariantCulture) : float.MinValue).Reverse());
                bytes.AddRange(BitConverter.GetBytes(parameter.IsRangeType ? float.Parse(parameter.MaxValue, System.Globalization.CultureInfo.InvariantCulture) : float.MaxValue).Reverse());
            }
            else
            {
                // Without its own limits a parameter has the limits of its type.
                long min = type != "BOOL" && parameter.IsRangeType ? long.Parse(parameter.MinValue) : range[0];
                long max = type != "BOOL" && parameter.IsRangeType ? long.Parse(parameter.MaxValue) : range[1];
                bytes.AddRange(BitConverter.GetBytes((uint)min).Reverse());
                bytes.AddRange(BitConverter.GetBytes((uint)max).Reverse());
            }
            bytes.AddRange(Encoding.UTF8.GetBytes(parameter.VisibleName + parameter.Unit));
            return System.IO.Hashing.Crc32.HashToUInt32(bytes.ToArray());
        }
    }

    public class TargetIdent : ITargetIdent
    {
        public int Type { get; set; }

        public int Id { get; set; }

        public long Version { get; set; }
    }

    public class TargetDescription : ITargetDescription
    {
        public string Name { get; set; }

        public ITargetIdent Ident { get; set; }

        public IDeviceAddress Address { get; set; }
    }

    /// <summary>The stand-in host's online manager over the drives of its network.</summary>
    public partial class OnlineManager : IOnlineManager11
    {
        private readonly List<Gateway> gateways = new List<Gateway>();
        private readonly Dictionary<Guid, OnlineDevice> onlineDevices = new Dictionary<Guid, OnlineDevice>();
        private readonly Dictionary<Guid, OnlineApplication> applications = new Dictionary<Guid, OnlineApplication>();

        /// <summary>The drives the gateways reach.</summary>
        public List<NetworkDevice> Network { get; } = new List<NetworkDevice>();

        public event EventHandler<OnlineEventArgs> AfterDeviceLogin;

        public event EventHandler<OnlineEventArgs> AfterDeviceLogout;

        public event EventHandler<OnlineEventArgs> ApplicationStateChanged;

        public IGateway[] GetGateways()
        {
            return gateways.ToArray();
        }

        public IGatewayDriver[] GetGatewayDrivers()
        {
            return new IGatewayDriver[] { new GatewayDriver() };
        }

        /// <summary>
        /// This stub ignores driverGuid and parameters and always builds the same in-memory
        /// gateway, which reaches every drive in Network; the host uses the chosen driver and its
        /// parameters to set up the gateway connection.
        /// </summary>
        public IGateway AddGateway(string name, Guid driverGuid, object parameters)
        {
            var gateway = new Gateway(this, name);
            gateways.Add(gateway);
            return gateway;
        }

        public void RemoveGateway(Guid gatewayGuid)
        {
            gateways.RemoveAll(g => g.GatewayGuid == gatewayGuid);
        }

        public IOnlineDevice CreateOnlineDevice(string gatewayName, IDeviceAddress address)
        {
            var drive = Network.FirstOrDefault(d => d.Address.Equals(address));
            return gateways.Any(g => g.Name == gatewayName) && drive != null ? new OnlineDevice(this, drive, Guid.Empty) : null;
        }

        /// <summary>The online device of a project device: the drive at its communication settings.</summary>
        public IOnlineDevice GetOnlineDevice(Guid deviceObjectGuid)
        {
            OnlineDevice onlineDevice;
            if (!onlineDevices.TryGetValue(deviceObjectGuid, out onlineDevice))
            {
                var device = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle, deviceObjectGuid)?.Object as IDeviceObject;
                var drive = device?.CommunicationSettings.Address == null ? null : Network.FirstOrDefault(d => d.Address.Equals(device.CommunicationSettings.Address));
                if (drive == null)
                    return null;
                onlineDevice = new OnlineDevice(this, drive, deviceObjectGuid);
                onlineDevices[deviceObjectGuid] = onlineDevice;
            }
            return onlineDevice;
        }

        public IOnlineApplication GetApplication(Guid applicationGuid)
        {
            OnlineApplication application;
            return applications.TryGetValue(applicationGuid, out application) ? application : null;
        }

        public IOnlineApplication[] GetLoggedInApplications(bool all)
        {
            return applications.Values.Where(a => a.IsLoggedIn).ToArray();
        }

        /// <summary>Logs in to the application of a project device (the host's Login command).</summary>
        public IOnlineApplication Login(Guid deviceObjectGuid, Guid applicationGuid)
        {
            var onlineDevice = (OnlineDevice)GetOnlineDevice(deviceObjectGuid);
            onlineDevice.Connect();
            var application = new OnlineApplication(this, applicationGuid, onlineDevice);
            applications[applicationGuid] = application;
            AfterDeviceLogin?.Invoke(this, new OnlineEventArgs(deviceObjectGuid));
            AfterApplicationLogin?.Invoke(this, new OnlineEventArgs(applicationGuid));
            return application;
        }

        internal void OnApplicationStateChanged(Guid applicationGuid)
        {
            ApplicationStateChanged?.Invoke(this, new OnlineEventArgs(applicationGuid));
        }

        internal void OnAfterDeviceLogout(Guid deviceObjectGuid)
        {
            AfterDeviceLogout?.Invoke(this, new OnlineEventArgs(deviceObjectGuid));
        }

        private class GatewayDriver : IGatewayDriver
        {
            public string Name => "TCP/IP";

            public Guid DriverGuid { get; } = new Guid("{3e5a8d5a-5a0c-4b14-b5e2-6e3a1f6d2b01}");

            public object CreateParams()
            {
                return new Dictionary<string, object>();
            }
        }
    }

    /// <summary>A TCP/IP gateway; it reaches every drive of the stand-in's network.</summary>
    public class Gateway : IGateway2
    {
        private readonly OnlineManager manager;
        private readonly List<ITargetDescription> cache = new List<ITargetDescription>();

        public Gateway(OnlineManager manager, string name)
        {
            this.manager = manager;
            Name = name;
        }

        public string Name { get; }

        public Guid GatewayGuid { get; } = Guid.NewGuid();

        public bool IsConnected { get; private set; }

        /// <summary>
        /// This stub only sets IsConnected; the host opens a connection to the gateway and can fail
        /// when it is unreachable.
        /// </summary>
        public void Connect()
        {
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public ITargetDescription[] GetCachedDevices()
        {
            return cache.ToArray();
        }

        public void AddDeviceToCache(ITargetDescription description)
        {
            cache.Add(description);
        }

        public void ClearDeviceCache()
        {
            cache.Clear();
        }

        private static ITargetDescription Describe(NetworkDevice drive)
        {
            return new TargetDescription { Name = drive.Name, Ident = drive.Ident, Address = drive.Address };
        }

        /// <summary>Reports each drive of the network, then completes.</summary>
        public IAsyncResult BeginEnumDevices(EnumDevicesCallback callback, AsyncCallback completeCallback, object state)
        {
            var result = new CompletedResult(state);
            foreach (var drive in manager.Network.ToList())
            {
                callback(Describe(drive), result);
            }
            completeCallback(result);
            return result;
        }

        public void EndEnumDevices(IAsyncResult asyncResult)
        {
        }

        /// <summary>Reports the drive at the address given as big-endian 16-bit components.</summary>
        public IAsyncResult BeginResolveAddress(int addressLength, byte[] address, EnumDevicesCallback callback, AsyncCallback completeCallback, object state)
        {
            var result = new CompletedResult(state);
            string text = string.Join(".", Enumerable.Range(0, addressLength).Select(i => ((address[2 * i] << 8) | address[2 * i + 1]).ToString("X4")));
            foreach (var drive in manager.Network.Where(d => d.Address.ToString() == text))
            {
                callback(Describe(drive), result);
            }
            completeCallback(result);
            return result;
        }

        public void EndResolveAddress(IAsyncResult asyncResult)
        {
        }

        private class CompletedResult : IAsyncResult
        {
            public CompletedResult(object state)
            {
                AsyncState = state;
            }

            public object AsyncState { get; }

            public System.Threading.WaitHandle AsyncWaitHandle => new System.Threading.ManualResetEvent(true);

            public bool CompletedSynchronously => true;

            public bool IsCompleted => true;
        }
    }

    /// <summary>The connection to one drive; it answers services from the drive's state.</summary>
    public partial class OnlineDevice : IOnlineDevice17
    {
        private readonly OnlineManager manager;
        private readonly List<OnlineVarRef> varRefs = new List<OnlineVarRef>();

        public OnlineDevice(OnlineManager manager, NetworkDevice drive, Guid deviceObjectGuid)
        {
            this.manager = manager;
            Drive = drive;
            DeviceObjectGuid = deviceObjectGuid;
        }

        public NetworkDevice Drive { get; }

        public Guid DeviceObjectGuid { get; }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// This stub only sets IsConnected, and ExecuteService then answers from the in-memory
        /// drive; the host opens a connection to the device through its gateway, which can fail.
        /// </summary>
        public void Connect()
        {
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Dispose()
        {
        }

        public ITaggedServiceWriter CreateService(ushort commandGroup, ushort command)
        {
            return new ServiceWriter(commandGroup, command);
        }

        /// <summary>
        /// Answers a parameter read (group 3) with one entry a requested data tag: its index, with
        /// the top bit set when the drive has no such address, and its bytes; and an application
        /// information request (group 2) with the application's signatures.
        /// </summary>
        public IServiceReader ExecuteService(ITaggedServiceWriter service)
        {
            if (!IsConnected)
                throw new InvalidOperationException("The device is not connected.");
            var request = (ServiceWriter)service;
            var reply = new ServiceReader((ushort)(request.CommandGroup | 0x80), request.Command);
            if (request.CommandGroup == 3)
            {
                var content = new MemoryStream();
                foreach (var data in request.Tags.SelectMany(t => t.Children))
                {
                    var reader = new BinaryReader(new MemoryStream(data.Content.ToArray()));
                    reader.ReadUInt32();
                    reader.ReadUInt32();
                    uint address = reader.ReadUInt32();
                    uint index = reader.ReadUInt32();
                    ushort count = reader.ReadUInt16();
                    ushort id = reader.ReadUInt16();
                    byte[] bytes;
                    bool found = Drive.Read(address, index, count, out bytes);
                    content.Write(BitConverter.GetBytes((ushort)(found ? id : id | 0x8000)), 0, 2);
                    content.Write(bytes, 0, bytes.Length);
                }
                reply.Tags.Add(new ServiceTagReader(1, content.ToArray()));
            }
            else if (request.CommandGroup == 2)
            {
                string name = Encoding.ASCII.GetString(request.Tags.First().Content.ToArray()).TrimEnd('\0');
                var content = new List<byte>(BitConverter.GetBytes((ushort)(name == Drive.ApplicationName ? 0 : 1)));
                if (name == Drive.ApplicationName)
                {
                    content.AddRange(BitConverter.GetBytes(0u));
                    content.AddRange(Drive.CodeId.ToByteArray());
                    content.AddRange(Drive.DataId.ToByteArray());
                }
                reply.Tags.Add(new ServiceTagReader(129, new List<ServiceTagReader> { new ServiceTagReader(0x10, content.ToArray()) }));
            }
            return reply;
        }

        /// <summary>Watches a parameter (or one element of it) of the drive.</summary>
        public OnlineVarRef CreateVarRef(long parameterId, IDataElement element)
        {
            var varRef = new OnlineVarRef(this, parameterId, element);
            varRefs.Add(varRef);
            return varRef;
        }

        public IOnlineVarRef[] PreparedVarRefs => varRefs.Where(v => v.PreparedValue != null).ToArray();

        public void WriteVariables(IOnlineVarRef[] varRefsToWrite)
        {
            foreach (OnlineVarRef varRef in varRefsToWrite)
            {
                Drive.Write(varRef.ParameterId, varRef.PreparedValue);
                varRef.PreparedValue = null;
            }
        }
    }

    /// <summary>A watched parameter value of a drive.</summary>
    public class OnlineVarRef : IOnlineVarRef
    {
        private readonly OnlineDevice device;
        private readonly IDataElement element;

        public OnlineVarRef(OnlineDevice device, long parameterId, IDataElement element)
        {
            this.device = device;
            this.element = element;
            ParameterId = parameterId;
        }

        public long ParameterId { get; }

        public event OnlineVarRefEventHandler Changed;

        public IExpression Expression => new VarExpression(CompiledType.Parse(element.BaseType ?? "BYTE"));

        public VarRefState State => device.IsConnected ? VarRefState.Ok : VarRefState.Inactive;

        public string GetStateMessage()
        {
            return State.ToString();
        }

        /// <summary>The drive's current value, converted from its big-endian bytes.</summary>
        public object Value
        {
            get
            {
                byte[] bytes;
                int count = (int)((element.GetBitSize() + 7) / 8);
                return device.Drive.Read((uint)ParameterId, 0, count, out bytes)
                    ? SystemInstances.LanguageModelMgr.ConvertRaw(bytes, Expression.Type, Guid.Empty, ByteOrder.BigEndian)
                    : null;
            }
        }

        public object PreparedValue { get; set; }

        public DateTime Timestamp { get; } = DateTime.Now;

        public void SuspendMonitoring()
        {
        }

        public void ResumeMonitoring()
        {
            Changed?.Invoke(this);
        }

        public void Release()
        {
        }

        private class VarExpression : IExpression
        {
            public VarExpression(ICompiledType type)
            {
                Type = type;
            }

            public ICompiledType Type { get; }

            public bool IsLiteral => false;
        }
    }

    /// <summary>A logged-in application on a drive.</summary>
    public partial class OnlineApplication : IOnlineApplication19
    {
        private readonly OnlineManager manager;
        private readonly OnlineDevice device;

        public OnlineApplication(OnlineManager manager, Guid applicationGuid, OnlineDevice device)
        {
            this.manager = manager;
            this.device = device;
            ApplicationGuid = applicationGuid;
        }

        public Guid ApplicationGuid { get; }

        public ApplicationState ApplicationState => device.Drive.ApplicationState;

        public bool IsLoggedIn => device.IsConnected;

        public IOnlineDevice OnlineDevice => device;

        public Guid CodeId => device.Drive.CodeId;

        public Guid DataId => device.Drive.DataId;

        public void Stop()
        {
            device.Drive.StopApplication();
            manager.OnApplicationStateChanged(ApplicationGuid);
        }
    }

    internal class ServiceWriter : ITaggedServiceWriter
    {
        public ServiceWriter(ushort commandGroup, ushort command)
        {
            CommandGroup = commandGroup;
            Command = command;
        }

        public ushort CommandGroup { get; }

        public ushort Command { get; }

        public List<DataNode> Tags { get; } = new List<DataNode>();

        public IComplexNodeWriter AddComplexTag(ushort tagId)
        {
            var node = new DataNode(tagId);
            Tags.Add(node);
            return node;
        }

        public IDataNodeWriter AddDataTag(ushort tagId, ContentAlignment alignment)
        {
            var node = new DataNode(tagId);
            Tags.Add(node);
            return node;
        }
    }

    /// <summary>A tag of a request: data written little-endian, or child tags.</summary>
    internal class DataNode : IComplexNodeWriter, IDataNodeWriter
    {
        public DataNode(ushort tagId)
        {
            TagId = tagId;
        }

        public ushort TagId { get; }

        public List<byte> Content { get; } = new List<byte>();

        public List<DataNode> Children { get; } = new List<DataNode>();

        public IDataNodeWriter AddDataTag(ushort tagId, ContentAlignment alignment)
        {
            var node = new DataNode(tagId);
            Children.Add(node);
            return node;
        }

        public void Write(uint value)
        {
            Content.AddRange(BitConverter.GetBytes(value));
        }

        public void Write(ushort value)
        {
            Content.AddRange(BitConverter.GetBytes(value));
        }

        public void Write(string value, Encoding encoding)
        {
            Content.AddRange(encoding.GetBytes(value));
        }

        public void AlignWithFillByte(byte fill)
        {
            while (Content.Count % 4 != 0)
                Content.Add(fill);
        }
    }

    internal class ServiceReader : IServiceReader, IServiceHeader
    {
        public ServiceReader(ushort commandGroup, ushort command)
        {
            CommandGroup = commandGroup;
            Command = command;
        }

        public ushort CommandGroup { get; }

        public ushort Command { get; }

        public IServiceHeader Header => this;

        public List<ServiceTagReader> Tags { get; } = new List<ServiceTagReader>();

        public IEnumerator GetEnumerator()
        {
            return Tags.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    internal class ServiceTagReader : IServiceTagReader
    {
        private readonly byte[] content;
        private readonly List<ServiceTagReader> children = new List<ServiceTagReader>();
        private int position;

        public ServiceTagReader(int tagId, byte[] content)
        {
            TagId = tagId;
            this.content = content;
        }

        public ServiceTagReader(int tagId, List<ServiceTagReader> children)
        {
            TagId = tagId;
            this.children = children;
            content = new byte[0];
        }

        public int TagId { get; }

        public int ContentSize => content.Length;

        public int UnreadContentSize => content.Length - position;

        public IEnumerator GetEnumerator()
        {
            return children.GetEnumerator();
        }

        public byte[] ReadBytes(int count)
        {
            var bytes = content.Skip(position).Take(count).ToArray();
            position += count;
            return bytes;
        }

        public short ReadShort()
        {
            return BitConverter.ToInt16(ReadBytes(2), 0);
        }

        public ushort ReadUShort()
        {
            return BitConverter.ToUInt16(ReadBytes(2), 0);
        }

        public uint ReadUInt()
        {
            return BitConverter.ToUInt32(ReadBytes(4), 0);
        }
    }
}
