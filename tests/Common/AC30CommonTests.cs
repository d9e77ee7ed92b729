/*
 * Tests AC30Common through the host. The cases cover one instance with one parameter set provider
 * per device, parameter values surviving a device update, and soft parameters following their
 * repository object. They also cover firmware feature checks, compacting on clean all, and
 * placeholder redirection on lazy library load. Most tests open a project with a device, make its
 * application active and take the provider for that device from Manage. Static options switched on
 * for a test are switched off again in finally blocks, so later tests see the defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Compiler;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Device;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.LibManObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.StorageOptions;
using Xunit;

namespace Seldelio.Tests.Common
{
    public class AC30CommonTests
    {
        /// <summary>
        /// Both assemblies are registered before the system instance is fetched, so any test may
        /// call this first.
        /// </summary>
        private static ISeldelioSystemInstance SystemInstance()
        {
            ComponentManager.Singleton.RegisterAssembly(typeof(SeldelioSystemInstance).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(AC30Common).Assembly);
            return ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
        }

        // The provider that AC30Common would create for a device (see Host.Managed), restored as
        // CreateParameterSetProvider does for a new provider.
        private static DeviceParameterSetProvider Manage(AC30Common common, IDeviceObject device, bool restore = false)
        {
            var provider = Host.Managed(device);
            if (restore)
            {
                // The private restore step is invoked by reflection with the device's object guid,
                // after the provider has been obtained.
                typeof(AC30Common).GetMethod("RestoreDeviceParameterValues", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(common, new object[] { device.MetaObject.ObjectGuid });
            }
            return provider;
        }

        private static AC30Common OpenWithActiveDevice(out DeviceObject device, Action<XElement> edit = null)
        {
            device = Host.OpenProjectWithDevice(edit: edit);
            var project = SystemInstances.Engine.Projects.PrimaryProject;
            // The device's application is made active; the first test's provider lookup without a
            // device argument runs in this state.
            project.ActiveApplication = Host.Application(device);
            return (AC30Common)SystemInstance().GetAC30Common();
        }

        [Fact]
        public void OneAC30CommonHandsOutOneProviderPerDevice()
        {
            DeviceObject device;
            var common = OpenWithActiveDevice(out device);
            Assert.Same(common, SystemInstance().GetAC30Common());
            var provider = Manage(common, device);

            // Both overloads must return the provider already managed for the device, not build a
            // new one.
            Assert.Same(provider, common.CreateParameterSetProvider(null, device));
            Assert.Same(provider, common.CreateParameterSetProvider(false));
            Assert.IsAssignableFrom<IProjectArchiveSvcFactory3>(((IAC30Common10)common).GetProjectArchiveSvcFactory());
        }

        [Fact]
        public void DeviceUpdateKeepsTheParameterValues()
        {
            DeviceObject device;
            var common = OpenWithActiveDevice(out device);
            // Parameter 1 is given a value before the device is updated from the same description
            // file.
            Manage(common, device).GetDataElement(1).Value = "42";
            var updated = Host.Load("AC30", "AC30.devdesc.xml");

            Assert.True(((DeviceManager)SystemInstances.DeviceMgr).UpdateDevice(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, updated));
            // After the update, the device is read again from the object manager and its provider
            // is restored; parameter 1 must still hold 42.
            var provider = Manage(common, (IDeviceObject)SystemInstances.ObjectMgr.GetObjectToRead(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid).Object, restore: true);

            Assert.Equal("42", provider.GetDataElement(1).Value.ToString());
        }

        private class SoftParameterRepository : HostObject, ISoftParameterRepository
        {
            public IEnumerable<ISoftParameter> SoftParameters => Enumerable.Empty<ISoftParameter>();
        }

        private static void SoftParameter(XElement description)
        {
            // Adds parameter 1800 to the device description's Section, so the device carries a
            // soft parameter next to parameter 1.
            description.Element("Section").Add(new XElement("Parameter", new XAttribute("id", 1800), new XAttribute("name", "Soft"), new XAttribute("type", "std:INT"), new XAttribute("default", "0")));
        }

        [Fact]
        public void RemovingTheSoftParameterRepositoryRemovesTheSoftParameters()
        {
            DeviceObject device;
            var common = OpenWithActiveDevice(out device, SoftParameter);
            var provider = Manage(common, device);
            var repository = new SoftParameterRepository();
            ((ObjectManager)SystemInstances.ObjectMgr).AddObject(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, Guid.NewGuid(), repository, "Drive Customization");
            // With the repository in place, parameter 1800 is present. Removing the repository
            // must drop it from both the provider and the device set while keeping the ordinary
            // parameter 1.
            Assert.NotNull(provider.GetDataElement(1800));

            SystemInstances.ObjectMgr.RemoveObject(device.MetaObject.ProjectHandle, repository.MetaObject.ObjectGuid);

            Assert.Null(provider.GetDataElement(1800));
            Assert.Null(device.DeviceParameterSet.GetParameter(1800));
            Assert.NotNull(provider.GetDataElement(1));
        }

        /// <summary>
        /// Scope is expected from 1.5.2 on but not at 1.4.9. A one-part version or null gives
        /// false, and 1.11.0 still reports no port8080enabled.
        /// </summary>
        [Theory]
        [InlineData("1.5.2", "scope", true)]
        [InlineData("1.4.9", "scope", false)]
        [InlineData("1.11.0", "port8080enabled", false)]
        [InlineData("1", "scope", false)]
        [InlineData(null, "scope", false)]
        public void FirmwareFeaturesFollowTheVersion(string firmwareVersion, string feature, bool supported)
        {
            var common = (IAC30Common10)SystemInstance().GetAC30Common();

            Assert.Equal(supported, common.FirmwareSupportsFeature(firmwareVersion, feature));
        }

        [Fact]
        public void CleanAllCompactsTheActiveDevicesParameterSet()
        {
            DeviceObject device;
            var common = OpenWithActiveDevice(out device, SoftParameter);
            Manage(common, device);
            // The option is static, so it is reset in finally whatever ClearAll does.
            OptionsHelperSeldelio.CompactParameterSet = true;
            try
            {
                ((CompileManager)SystemInstances.CompileMgr).ClearAll();
            }
            finally
            {
                OptionsHelperSeldelio.CompactParameterSet = false;
            }

            // Compacting drops parameter 1 from the set but keeps the soft parameter 1800.
            Assert.False(device.DeviceParameterSet.Contains(1));
            Assert.True(device.DeviceParameterSet.Contains(1800));
        }

        [Fact]
        public void LazyLibraryLoadResolvesThePlaceholders()
        {
            DeviceObject device;
            var common = OpenWithActiveDevice(out device);
            var libMan = new LibManObject();
            libMan.Libraries.Add(new ManagedLibManItem("AC30 Standard, 1.2.0.0 (Seldelio)", "ac30_standard", new Version(1, 2, 0, 0)));
            libMan.Libraries.Add(new ManagedLibManItem("Util, 3.5.9.0 (System)", "util", new Version(3, 5, 9, 0)));
            libMan.Libraries.Add(new ManagedLibManItem("Standard, 3.5.9.0 (System)", "standard", new Version(3, 5, 9, 0)));
            libMan.Libraries.Add(new PlaceholderLibManItem(libMan, "AC30 Standard", null));
            libMan.Libraries.Add(new PlaceholderLibManItem(libMan, "CmpIecTask", "CmpIecTask, 3.3.2.30 (System)"));
            libMan.Libraries.Add(new PlaceholderLibManItem(libMan, "Util", "Util, 3.5.4.0 (System)"));
            var application = Host.Application(device);
            ((ObjectManager)SystemInstances.ObjectMgr).AddObject(device.MetaObject.ProjectHandle, application, Guid.NewGuid(), libMan, "Library Manager");
            bool loaded = false;
            ((IAC30Common12)common).AC30Common_AfterLazyLibraryLoaded += (s, e) => loaded = true;
            // The static option is on only for the lazy load and is reset in finally.
            OptionsHelperSeldelio.ManagePlaceholderVersions = true;
            try
            {
                ((LanguageModelManager)SystemInstances.LanguageModelMgr).LoadLibraryLazily();
            }
            finally
            {
                OptionsHelperSeldelio.ManagePlaceholderVersions = false;
            }

            Assert.True(loaded);
            Assert.Equal("AC30 Standard, 1.2.0.0 (Seldelio)", libMan.Redirections["AC30 Standard"]);
            Assert.Equal("CmpIecTask,3.5.5.0(System)", libMan.Redirections["CmpIecTask"]);
            Assert.Equal("Util,3.5.9.0(System)", libMan.Redirections["Util"]);
        }
    }
}
