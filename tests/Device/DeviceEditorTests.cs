/*
 * Tests the plug-in's device editors and what they use, each on a fresh project that Host opens
 * with one AC30 device. Editor factories are created by their type GUID through the component
 * manager and asked to match devices whose identification type is edited. The motor view model and
 * the provider's Save run over a provider made by Host. The firmware list is read from an embedded
 * resource, and the PDD manual command runs against a common folder that ManualFolder moves to a
 * new temporary directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.AC30Device.plugin;
using Seldelio.AP.AC30Device.plugin.Model.Services;
using Seldelio.AP.AC30Motor.plugin;
using Seldelio.AP.AC30Motor.ViewModel;
using Seldelio.AP.Common;
using Seldelio.AP.Common.Plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Xunit;

namespace Seldelio.Tests.Device
{
    public class DeviceEditorTests
    {
        /// <summary>The factory as the host creates it, by its type GUID.</summary>
        private static IDeviceEditorFactory Create(Type factoryType)
        {
            // The factory's assembly is registered before CreateInstance resolves its GUID,
            // together with the Seldelio system instance's assembly, as Host.Common also does.
            ComponentManager.Singleton.RegisterAssembly(typeof(SeldelioSystemInstance).Assembly);
            ComponentManager.Singleton.RegisterAssembly(factoryType.Assembly);
            // Takes the first TypeGuidAttribute declared on the factory type itself (inherit
            // false); a type without one throws IndexOutOfRangeException here.
            var guid = ((TypeGuidAttribute)factoryType.GetCustomAttributes(typeof(TypeGuidAttribute), false)[0]).Guid;
            return (IDeviceEditorFactory)ComponentManager.Singleton.CreateInstance(guid);
        }

        private static DeviceObject DeviceOfType(int type)
        {
            // Rewrites the type attribute of DeviceIdentification, so cases differ only in device
            // type.
            return Host.OpenProjectWithDevice(edit: x => x.Element("DeviceIdentification").SetAttributeValue("type", type));
        }

        /// <summary>
        /// Each factory expects 1000 for its own device type and -1 for the other: the device and
        /// scope factories take 4455, the motor factory takes 4457.
        /// </summary>
        [Theory]
        [InlineData(typeof(SeldelioDeviceEditorFactory), 4455, 1000)]
        [InlineData(typeof(SeldelioDeviceEditorFactory), 4457, -1)]
        [InlineData(typeof(SeldelioMotorEditorFactory), 4457, 1000)]
        [InlineData(typeof(SeldelioMotorEditorFactory), 4455, -1)]
        [InlineData(typeof(Seldelio.AP.Scope.Plugin.SeldelioEditorFactory), 4455, 1000)]
        [InlineData(typeof(Seldelio.AP.Scope.Plugin.SeldelioEditorFactory), 4457, -1)]
        public void EditorFactoriesMatchTheirDeviceTypesOnly(Type factoryType, int deviceType, int match)
        {
            Assert.Equal(match, Create(factoryType).GetMatch(DeviceOfType(deviceType)));
        }

        /// <summary>
        /// The motor page's view model over the device's provider (the motor editor holds its WPF
        /// page, so the test enters at the view model): the page's list holds the device's type.
        /// </summary>
        [Fact]
        public void MotorPageSelectsTheDevicesMotorType()
        {
            var provider = Host.Provider(Host.OpenProjectWithDevice());
            // Set before the view model is built; the asserts expect MotorType to come back as
            // this value.
            provider.GetDataElement(976).Value = "PMAC";

            var motor = new MotorViewModel(provider);

            Assert.Contains((string)motor.MotorType, motor.MotorTypes);
            Assert.Equal("PMAC", motor.MotorType);
        }

        /// <summary>
        /// The editor's Save: the provider the editor holds has the editor's frame, so the values go
        /// into the device object the frame hands out to modify, and the frame commits it.
        /// </summary>
        [Fact]
        public void EditorSaveCommitsValuesThroughItsFrame()
        {
            var device = Host.OpenProjectWithDevice();
            var provider = Host.Provider(device);
            provider.DeviceEditorFrame = new DeviceEditorFrame(device);
            provider.GetDataElement(1).Value = "42";
            ((Project)SystemInstances.Engine.Projects.PrimaryProject).SetDirty();

            provider.Save();

            // IsToModify false shows the frame committed the object it handed out; a new provider
            // then reads parameter 1 as short 42, so the string "42" was stored as a typed value.
            Assert.False(device.MetaObject.IsToModify);
            Assert.Equal("42", device.DeviceParameterSet.GetParameter(1).UserComment);
            Assert.Equal((short)42, Host.Provider(device).GetDataElement(1).Value);
        }

        /// <summary>
        /// The firmware list the editor's Reload builds its drive network with: the embedded
        /// FirmwareVersions.xml, read as AC30Common.CreateFirmwareVersionManager reads it.
        /// </summary>
        [Fact]
        public void EditorFirmwareListNamesTheSupportedVersionsAndTheirProjects()
        {
            var manager = (IFirmwareVersionManager1)Host.Common().CreateFirmwareVersionManager(XmlResourceServices.GetResourceStreamByName("FirmwareVersions.xml"));

            Assert.Equal("1.7.4.0", manager.DefaultFwVersion);
            Assert.True(manager.IsFirmwareSupported("2.12.0.0"));
            Assert.False(manager.IsFirmwareSupported("1.6.0.0"));
            Assert.Equal("AC30 General Purpose", manager.GetDefaultProjectName("1.7.4.0"));
        }

        private static string ManualFolder()
        {
            // A GUID-named root keeps each test's folders apart; the manual path sits beside
            // Common under it but is not created here.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            ComponentManager.Singleton.CommonFolder = Path.Combine(root, "Common");
            Directory.CreateDirectory(ComponentManager.Singleton.CommonFolder);
            return Path.Combine(root, "Seldelio PDD manual");
        }

        [Fact]
        public void PddManualOpensDefaultHtml()
        {
            // The manual's start page is a script here, so that starting it leaves a mark.
            string manual = ManualFolder();
            string mark = Path.Combine(manual, "opened");
            Directory.CreateDirectory(manual);
            string page = Path.Combine(manual, "default.html");
            // The start page is a shell script that writes the mark; chmod makes it executable,
            // which needs /bin/sh and chmod on the machine.
            File.WriteAllText(page, "#!/bin/sh\necho opened > \"" + mark + "\"\n");
            Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
            var command = new PDDHelpCommand();

            command.ExecuteBatch(command.CreateBatchArguments());

            // Polls up to 50 times at 100 ms, about five seconds, because the started process runs
            // apart from the test.
            for (int i = 0; i < 50 && !File.Exists(mark); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(mark));
        }

        [Fact]
        public void PddManualMissingSaysSo()
        {
            ManualFolder();
            var messages = (HostEngine.HostMessageService)SystemInstances.Engine.MessageService;
            // Cleared so that Single sees only the message this command posts.
            messages.Informations.Clear();

            ComponentManager.Singleton.RegisterAssembly(typeof(PDDHelpCommand).Assembly);
            // Found through the command manager by its two-part batch name, after its assembly is
            // registered, not constructed directly.
            var command = (IStandardCommand)ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ICommandManager>().GetBatchCommand(new[] { "PDD Manual", "PDD Manual" });

            command.ExecuteBatch(command.CreateBatchArguments());

            // ManualFolder never creates the manual folder, so the command finds no files and
            // posts exactly one information.
            Assert.Equal("PDD Manual files not found", messages.Informations.Single());
        }
    }
}
