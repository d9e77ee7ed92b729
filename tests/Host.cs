using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;

using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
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
        public static DeviceObject OpenProjectWithDevice(string description = "AC30.devdesc.xml")
        {
            ((ProjectManager)SystemInstances.Engine.Projects).CreatePrimaryProject("Test.project");
            var device = DeviceObject.Load("AC30", XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", description)));
            ((ObjectManager)SystemInstances.ObjectMgr).AddObject(SystemInstances.Engine.Projects.PrimaryProject.Handle, Guid.Empty, Guid.NewGuid(), device, device.Name);
            return device;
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

        private static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
