/*
 * Tests the CFC toolbox code: whether a selection lies under a device the toolbox serves, how a
 * DSE toolbox entry becomes a structured-text function block with a global instance, and how the
 * provider builds its items. The project's selected structured-view node is what the provider
 * reads, so each test selects a folder under the application before asking. Function block
 * generation needs its Types, Enums and Instances folders and any enumeration type it refers to to
 * exist first; the precompile context then shows the resulting signatures and GVLs. The last test
 * checks that global variables are written with IEC type names and that adding one twice under
 * another letter case is refused.
 */
using System;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Device;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DUTObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.LibManObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.STObject;
using _3S.CoDeSys.VarDeclObject;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using Xunit;

namespace Seldelio.Tests.Common
{
    /// <summary>
    /// The DSE code of the CFC toolbox, below CFCCustomToolBoxManager (whose constructor needs the
    /// common plug-in's hub): the device's toolbox items, their function block, its instance.
    /// </summary>
    public class CfcToolBoxTests
    {
        /// <summary>The toolbox provider, asked whether the selection belongs to a device it serves.</summary>
        private class SelectionCheck : CustomToolBoxItemProvider
        {
            public bool ForSeldelioDevice()
            {
                // Exposes the provider's protected check; the device it finds through the out
                // parameter is discarded.
                return SelectedPOUIsForSeldelioDevice(out _);
            }
        }

        [Theory]
        [InlineData(4455, "1.7.0.0", true)]
        [InlineData(4456, "1.10", true)]
        [InlineData(4455, "1.6.9", false)]
        [InlineData(1234, "1.7.0.0", false)]
        public void ToolBoxServesListedDevicesFromFirmware17(int type, string version, bool served)
        {
            // Each case replaces the device identification, so only type and firmware version
            // decide the result.
            var device = Host.OpenProjectWithDevice();
            // "1.10" is served while "1.6.9" is not, so versions are compared by number and not as
            // text, where "1.10" would sort below "1.7".
            device.DeviceIdentification = new DeviceIdentification { Type = type, Version = version };
            var application = Host.Application(device);
            var folder = CodesysFunctionBlockFactory.CreateFolder(application, "Logic");
            var project = SystemInstances.Engine.Projects.PrimaryProject;
            // The provider works from the selected node, so a folder under the application is
            // selected to give it a path up to the device.
            project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, Guid.Empty).GetNode(folder.ObjectGuid) };

            Assert.Equal(served, Host.ToolBoxProvider<SelectionCheck>().ForSeldelioDevice());
        }

        [Fact]
        public void DseBoxBecomesAFunctionBlockWithItsPinsAndAnInstance()
        {
            var device = Host.OpenProjectWithDevice();
            var items = new DseToolBoxItemManager(Host.Provider(device));
            var application = Host.Application(device);
            var dse = CodesysFunctionBlockFactory.CreateFolder(application, "DSE");
            var types = CodesysFunctionBlockFactory.CreateFolder(dse.ObjectGuid, "Types");
            var enums = CodesysFunctionBlockFactory.CreateFolder(dse.ObjectGuid, "Enums");
            var instances = CodesysFunctionBlockFactory.CreateFolder(dse.ObjectGuid, "Instances");
            // MotorType has to exist in the Enums folder before the block is generated, because
            // the Motor_Type pin is declared with that type.
            var motorType = ComponentManager.Singleton.CreateInstance<IDUTObject>(CodesysObjectHelper.GUID_DUTOBJECT);
            ((ITextVarDeclObject)motorType.Interface).TextDocument.Text = "TYPE MotorType :\r\n(\r\n\tINDUCTION := 0,\r\n\tPMAC := 1\r\n) UINT;\r\nEND_TYPE\r\n";
            enums.AddObject(Guid.NewGuid(), motorType, "MotorType", -1);

            // The device has one top-level DSE group, and its first child, Speed Loop, is the
            // block built here.
            var group = Assert.Single(items.TopLevelDseToolBoxItems);
            Assert.Equal(new[] { "Speed Loop", "PID" }, group.Children.Select(c => c.Name));
            var block = new ToolBoxFunctionBlock(group.Children[0]);
            CodesysFunctionBlockFactory.AddSTFBPOU(types, CodesysFunctionBlockFactory.CreateSTFBPOU(block, enums), block.FunctionBlockType);
            CodesysFunctionBlockFactory.AddSTFBInstance("speed_loop_1", block.FunctionBlockType, block.Description, instances);
            CodesysFunctionBlockFactory.AddSTFBInstance("speed_loop_1", block.FunctionBlockType, block.Description, instances);

            var context = SystemInstances.LanguageModelMgr.GetPrecompileContext(application);
            var signature = context.FindSignature("Speed_Loop").Single();
            Assert.Equal(Operator.FunctionBlock, signature.POUType);
            // Trim appears twice: Trim_ and Trim, the pair the body's first line passes to
            // sync_INT.
            Assert.Equal(new[] { "Trim_ : INT", "Ramp_Time : REAL", "Motor_Type : MotorType", "Drive_Name : STRING(16)", "Over_Current : BOOL", "Over_Voltage : BOOL", "Under_Voltage : BOOL", "Trim : INT" },
                signature.All.Select(v => v.Name + " : " + v.Type));
            // Index 1 of All is checked to confirm that the DUT text above was parsed as an
            // enumeration.
            Assert.Equal(TypeClass.T_ENUM, context.FindSignature("MotorType").Single().All[1].Type.Class);
            var pou = (IPOUObject)SystemInstances.ObjectMgr.GetObjectToRead(device.MetaObject.ProjectHandle, signature.ObjectGuid).Object;
            string body = ((ISTImplementationObject)pou.Implementation).TextDocument.Text;
            // The body opens with the sync call and then fills pins from the drive by parameter
            // number: 976 as an unsigned value, 5 as a string and 700 as a bool.
            Assert.StartsWith("sync_INT(1, ADR(Trim), ADR(Trim_));", body);
            Assert.Contains("Motor_Type := ParamGetUint(976);", body);
            Assert.Contains("Drive_Name := ParamGetString(5);", body);
            Assert.Contains("Under_Voltage := ParamGetBool(700);", body);
            var gvl = Assert.Single(context.GVLSignatures);
            Assert.Equal("DSE_speed_loop_1", gvl.Name);
            var instance = Assert.Single(gvl.All);
            // Each instance gets its own GVL named DSE_ followed by the instance name, and the
            // block description becomes the variable comment.
            Assert.Equal("speed_loop_1 : Speed_Loop // Speed loop set-up", instance.Name + " : " + instance.Type + " // " + instance.Comment);
        }

        [Fact]
        public void ToolBoxOfTheSelectedApplicationComesThroughAC30CommonAndMakesItsObjectsOnce()
        {
            var device = Host.OpenProjectWithDevice();
            // A later sub-object of the device holds no application.
            CodesysFunctionBlockFactory.CreateFolder(device.MetaObject.ObjectGuid, "Notes");
            var folder = CodesysFunctionBlockFactory.CreateFolder(Host.Application(device), "Logic");
            var project = SystemInstances.Engine.Projects.PrimaryProject;
            project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, Guid.Empty).GetNode(folder.ObjectGuid) };
            // The same library identity is used for the library manager entry and for the language
            // model's library text, so the library's MoveAbs block becomes visible to the
            // provider.
            const string motion = "AC30_Motion, 1.0.0.0 (Seldelio)";
            var libMan = new LibManObject();
            libMan.Libraries.Add(new ManagedLibManItem(motion, "AC30_Motion", new Version(1, 0, 0, 0)));
            ((ObjectManager)SystemInstances.ObjectMgr).AddObject(project.Handle, Host.Application(device), Guid.NewGuid(), libMan, "Library Manager");
            ((LanguageModelManager)SystemInstances.LanguageModelMgr).AddLibrary(motion, "AC30_Motion", "FUNCTION_BLOCK MoveAbs\r\nVAR_INPUT\r\n\tExecute : BOOL;\r\nEND_VAR\r\nEND_FUNCTION_BLOCK\r\n");
            // Marks the device as managed before the provider is created, because the toolbox
            // items are built for a managed device.
            Host.Managed(device);
            var provider = Host.ToolBoxProvider<CustomToolBoxItemProvider>();

            var items = provider.CustomToolBoxItems;
            int objects = SystemInstances.ObjectMgr.GetAllObjects(project.Handle).Length;

            // DSE items come first, followed by the library's function blocks.
            Assert.Equal(new[] { "Speed Loop", "PID", "MoveAbs" }, items.Select(i => i.Name));
            var names = SystemInstances.ObjectMgr.GetAllObjects(project.Handle).Select(o => SystemInstances.ObjectMgr.GetMetaObjectStub(project.Handle, o).Name).ToList();
            Assert.Contains("DSE_speed_loop_1", names);
            Assert.Contains("DSE_moveabs_1", names);
            Assert.Equal(items.Select(i => i.Name), provider.CustomToolBoxItems.Select(i => i.Name));
            Assert.Equal(objects, SystemInstances.ObjectMgr.GetAllObjects(project.Handle).Length);
        }

        [Fact]
        public void GlobalVariablesAreDeclaredWithIecTypesOnce()
        {
            var device = Host.OpenProjectWithDevice();
            var application = Host.Application(device);
            int project = device.MetaObject.ProjectHandle;

            // The first call creates the Counters list; true asks for the variable in a RETAIN
            // block.
            Assert.True(CodesysObjectHelper.AddVariableToGVL("Counters", TypeClass.TCDTUDINT, "Count", true, application, project));
            Assert.True(CodesysObjectHelper.AddVariableToGVL("Counters", TypeClass.Bool, "Flag", false, application, project));
            // Both list and variable differ only in case from existing ones, and the call returns
            // false.
            Assert.False(CodesysObjectHelper.AddVariableToGVL("counters", TypeClass.T_INT, "count", false, application, project));

            var gvl = CodesysObjectHelper.GetGvlObject("Counters", application, project);
            // Retained and plain variables go in separate VAR_GLOBAL blocks. Only "\r\n" is
            // replaced, so the lone "\n" between the blocks is expected as written.
            Assert.Equal("VAR_GLOBAL RETAIN\r\n\tCount:UDINT;\r\nEND_VAR\r\n\nVAR_GLOBAL\r\n\tFlag:BOOL;\r\nEND_VAR\r\n".Replace("\r\n", Environment.NewLine),
                ((ITextVarDeclObject)gvl.Interface).TextDocument.Text);
            var count = SystemInstances.LanguageModelMgr.GetPrecompileContext(application).GVLSignatures.Single().All[0];
            // The retain flag is checked on the parsed signature as well as in the text.
            Assert.True(count.GetFlag(VarFlag.retain));
        }
    }
}
