using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using Seldelio.Common.Constants;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Seldelio.Tests
{
    /// <summary>
    /// Sets up the host stand-in as the host does: a new primary project holding an AC30 device
    /// read from the test device description.
    /// </summary>
    internal static class Host
    {
        public static DeviceObject OpenProjectWithDevice(string description = "AC30.devdesc.xml", Action<XElement> edit = null)
        {
            ((ProjectManager)SystemInstances.Engine.Projects).CreatePrimaryProject("Test.project");
            ((OnlineManager)SystemInstances.OnlineMgr).Network.Clear();
            var device = Load("AC30", description, edit);
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            int project = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            objects.AddObject(project, Guid.Empty, Guid.NewGuid(), device, device.Name);
            Guid plcLogic = Guid.NewGuid();
            objects.AddObject(project, device.MetaObject.ObjectGuid, plcLogic, new PlcLogicObject(), "Plc Logic");
            objects.AddObject(project, plcLogic, Guid.NewGuid(), new ApplicationObject(), "Application");
            return device;
        }

        /// <summary>The device's application, under its PLC logic node.</summary>
        public static Guid Application(IDeviceObject device)
        {
            Guid plcLogic = SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid).SubObjectGuids[0];
            return SystemInstances.ObjectMgr.GetMetaObjectStub(device.MetaObject.ProjectHandle, plcLogic).SubObjectGuids[0];
        }

        public static DeviceObject Load(string name, string description, Action<XElement> edit = null)
        {
            var xml = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", description));
            edit?.Invoke(xml);
            return DeviceObject.Load(name, xml);
        }

        /// <summary>A drive on the network, with the parameters of the test device description.</summary>
        public static NetworkDevice AddDrive(string name, string address, int type)
        {
            var drive = new NetworkDevice(name, address, type, 0x16290001, 0x01070400, Load(name, "AC30.devdesc.xml").DeviceParameterSet) { OperatingStateTag = Tag.DriveOperatingState };
            ((OnlineManager)SystemInstances.OnlineMgr).Network.Add(drive);
            return drive;
        }

        /// <summary>Points the device at a drive and logs in to its application.</summary>
        public static IOnlineDevice2 Login(DeviceObject device, NetworkDevice drive)
        {
            device.CommunicationSettings.Address = drive.Address;
            return (IOnlineDevice2)((OnlineManager)SystemInstances.OnlineMgr).Login(device.MetaObject.ObjectGuid, Application(device)).OnlineDevice;
        }

        /// <summary>
        /// The provider over a device. Its constructor cannot be compiled under Mono (it creates the
        /// ParameterChangeManager, whose CollectionViewSource field is WPF), so the provider is
        /// made without it: its field initialisers are set, then SetDevice does what the
        /// constructor does for the visibility managers.
        /// </summary>
        public static DeviceParameterSetProvider Provider(IDeviceObject device)
        {
            var provider = (DeviceParameterSetProvider)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(DeviceParameterSetProvider));
            SetField(provider, "dataElementNodes", new ObservableCollection<IDataElementNode>());
            SetField(provider, "dataElementNodeValidatorFactory", new DataElementNodeValidatorFactory());
            SetField(provider, "INITIAL_OPERATOR_LEVEL", ViewLevel.Advanced);
            provider.SetDevice(device);
            return provider;
        }

        /// <summary>
        /// The CFC toolbox provider (or a class over it) as the host makes it outside PDQ. Its
        /// constructor sets its fields and then reads the path of the entry assembly, which the test
        /// runner has not: the constructor is run on the object up to that read.
        /// </summary>
        public static T ToolBoxProvider<T>() where T : Seldelio.AP.Inverter.AC30Common.plugin.CustomToolBoxItemProvider
        {
            var provider = (T)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(T));
            try
            {
                typeof(T).GetConstructor(Type.EmptyTypes).Invoke(provider, null);
            }
            catch (TargetInvocationException e) when (e.InnerException is NullReferenceException && Assembly.GetEntryAssembly() == null)
            {
            }
            return provider;
        }

        /// <summary>
        /// The provider that AC30Common holds for a device, with its toolbox managers: it is put in
        /// AC30Common's place for the device, as CreateParameterSetProvider does with a provider it
        /// constructs (which Mono cannot, see Provider).
        /// </summary>
        public static DeviceParameterSetProvider Managed(IDeviceObject device)
        {
            var common = Common();
            var provider = Provider(device);
            SetField(provider, "dseToolBoxItemManager", new DseToolBoxItemManager(provider));
            SetField(provider, "cfcCustomToolBoxManager", new CFCCustomToolBoxManager(provider));
            var providers = (System.Collections.Generic.Dictionary<Guid, IParameterSetProvider>)typeof(AC30Common).GetField("parameterSetProviderDictionary", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(common);
            providers[device.MetaObject.ObjectGuid] = provider;
            return provider;
        }

        /// <summary>The AC30Common that the host's Seldelio system instance hands another plug-in.</summary>
        public static IAC30Common14 Common()
        {
            ComponentManager.Singleton.RegisterAssembly(typeof(SeldelioSystemInstance).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(AC30Common).Assembly);
            return (IAC30Common14)ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>().GetAC30Common();
        }

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
