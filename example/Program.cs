/*
 * Main registers the plug-in assemblies with the shared ComponentManager.Singleton, creates the
 * device editor factories, builds the project and then runs one action chosen by its first
 * argument. Registration has to come before any CreateInstance, and the project has to exist
 * before the switch, because every action reads the device, the primary project or the command
 * manager through SystemInstances. Each action returns the process exit code. It is 0 on success,
 * and 1 for no arguments, an unknown action, a batch command that is not found, or a
 * TypeLoadException when WPF types cannot be loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.CFCObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Options;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;

namespace Seldelio.Example
{
    /// <summary>
    /// The start: does the host's part for the plug-ins and no more. It opens a project holding an
    /// AC30 device (from AC30.devdesc.xml beside it), registers the plug-in assemblies, creates their
    /// classes by [TypeGuid] as the host does and performs the host action named on its command line.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// ReadToolBox creates the toolbox provider through the component manager by this GUID, so
        /// it must match the [TypeGuid] of a class in a registered assembly.
        /// </summary>
        private static readonly Guid CustomToolBoxItemProviderGuid = new Guid("{833EDF87-4119-4C73-8FEF-DD8D6063F561}");
        /// <summary>
        /// ShowOptions creates the option page editor by this GUID.
        /// </summary>
        private static readonly Guid AC30OptionEditorGuid = new Guid("{D4E407B8-6F22-42E2-8C86-9ED8ADD3A2D3}");
        /// <summary>
        /// Main creates the factories in this order, "match" prints them in it, and OpenEditor
        /// hands them to the editor frame in it.
        /// </summary>
        private static readonly Guid[] DeviceEditorFactoryGuids =
        {
            new Guid("{05589A1C-5681-4F9E-8B74-B023F95CE2F0}"),
            new Guid("{6C2E4B1F-3A57-4D8E-9F20-5B7A1C3D9E64}"),
            new Guid("{59CB4197-5C9B-4BBA-A895-609D3C30EE1A}"),
        };

        private static int Main(string[] args)
        {
            // With no action the program returns 1 before any assembly is registered or any
            // project is made.
            if (args.Length == 0)
            {
                Console.WriteLine("usage: Seldelio.Example.exe toolbox | options | match | open | save | close | batch <command words> [-- <arguments>]");
                return 1;
            }
            // The host's message window and progress bar: the stand-in host writes them to the trace.
            System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
            // The types named here serve only to pick each assembly. Registering all five comes
            // first, so that the CreateInstance calls below can find their classes.
            ComponentManager.Singleton.RegisterAssembly(typeof(Seldelio.AP.Common.SeldelioSystemInstance).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(Seldelio.AP.Inverter.AC30Common.plugin.CustomToolBoxItemProvider).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(Seldelio.AP.AC30Device.plugin.SeldelioDeviceEditorFactory).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(Seldelio.AP.AC30Motor.plugin.SeldelioMotorEditorFactory).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(Seldelio.AP.Scope.Plugin.SeldelioEditorFactory).Assembly);
            // Main creates the factories for every action, including those that never use them.
            IDeviceEditorFactory[] factories = DeviceEditorFactoryGuids.Select(g => (IDeviceEditorFactory)ComponentManager.Singleton.CreateInstance(g)).ToArray();
            // The project is built before the switch, so each action runs against a primary
            // project whose application is active and selected.
            DeviceObject device = OpenProject();
            switch (args[0])
            {
                case "toolbox":
                    return ReadToolBox(device);
                case "options":
                    return ShowOptions();
                case "match":
                    foreach (IDeviceEditorFactory factory in factories)
                    {
                        Console.WriteLine(factory.GetType().FullName + ": " + factory.GetMatch(device));
                    }
                    return 0;
                case "open":
                    return OpenEditor(device, factories);
                case "save":
                case "close":
                    // Save and close share one path. The handle is the project the device was
                    // added to.
                    return SaveOrClose(args[0], device.MetaObject.ProjectHandle);
                case "batch":
                    // The action word is dropped. Given "batch file open -- x.project",
                    // RunBatchCommand receives {"file","open","--","x.project"}.
                    return RunBatchCommand(args.Skip(1).ToArray());
                default:
                    Console.WriteLine("unknown action: " + args[0]);
                    return 1;
            }
        }

        /// <summary>
        /// A new primary project with the AC30 device, its application (under the device's PLC logic
        /// node) active and selected.
        /// </summary>
        private static DeviceObject OpenProject()
        {
            ((ProjectManager)SystemInstances.Engine.Projects).CreatePrimaryProject("Example.project");
            IProject project = SystemInstances.Engine.Projects.PrimaryProject;
            // The device description is read from the executable's folder, not from the current
            // directory.
            DeviceObject device = DeviceObject.Load("AC30", XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AC30.devdesc.xml")));
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            // Guid.Empty as the parent places the device at the top of the project. Its object
            // GUID is new on each run.
            objects.AddObject(project.Handle, Guid.Empty, Guid.NewGuid(), device, device.Name);
            Guid plcLogic = Guid.NewGuid();
            // The tree is device, then "Plc Logic", then "Application", each added under the one
            // before it.
            objects.AddObject(project.Handle, device.MetaObject.ObjectGuid, plcLogic, new PlcLogicObject(), "Plc Logic");
            Guid application = Guid.NewGuid();
            objects.AddObject(project.Handle, plcLogic, application, new ApplicationObject(), "Application");
            // Commands that act on the active application or on the selection find it. For
            // example, "object edit" opens each node of SelectedSVNodes.
            project.ActiveApplication = application;
            project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, Guid.Empty).GetNode(application) };
            return device;
        }

        /// <summary>The CFC editor asks for its toolbox: the items, then the objects they made in the project.</summary>
        private static int ReadToolBox(DeviceObject device)
        {
            var provider = (ICFCCustomToolBoxItemProvider)ComponentManager.Singleton.CreateInstance(CustomToolBoxItemProviderGuid);
            // The items are read before the tree is printed, so any objects made in the project by
            // reading them show up below.
            ICFCCustomToolBoxItem[] items = provider.CustomToolBoxItems;
            Console.WriteLine("toolbox items: " + items.Length);
            foreach (ICFCCustomToolBoxItem item in items)
            {
                Console.WriteLine("  " + item.Name);
            }
            Console.WriteLine("project objects:");
            // Printing starts at the device, not at the project root, so only the device's subtree
            // is listed.
            PrintTree(device.MetaObject.ProjectHandle, device.MetaObject.ObjectGuid, "  ");
            return 0;
        }

        /// <summary>
        /// Recursion is depth-first and each level adds two spaces: the device is printed at two
        /// spaces, "Plc Logic" at four and "Application" at six.
        /// </summary>
        private static void PrintTree(int projectHandle, Guid objectGuid, string indent)
        {
            IMetaObjectStub stub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            Console.WriteLine(indent + stub.Name + " (" + stub.ObjectType.Name + ")");
            foreach (Guid child in stub.SubObjectGuids)
            {
                PrintTree(projectHandle, child, indent + "  ");
            }
        }

        /// <summary>The host's File Save or File Close; the editor factories keep their editors' values in the project.</summary>
        private static int SaveOrClose(string action, int projectHandle)
        {
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            // Only a TypeLoadException is caught. Any other exception leaves Main uncaught.
            try
            {
                if (action == "save")
                {
                    objects.SaveProject(projectHandle);
                }
                else
                {
                    objects.CloseProject(projectHandle);
                }
            }
            catch (TypeLoadException e)
            {
                Console.WriteLine("the device editor factory keeps WPF editors, which Mono cannot load: " + e.Message);
                return 1;
            }
            // The message is printed only when the save or close did not throw.
            Console.WriteLine(action == "save" ? "project saved" : "project closed");
            return 0;
        }

        /// <summary>The host opens the device's editor frame with the best-matching editor and shows its pages.</summary>
        private static int OpenEditor(DeviceObject device, IDeviceEditorFactory[] factories)
        {
            try
            {
                // Page names are printed as the frame's pages are enumerated. If loading fails
                // partway, the names already printed remain and the result is still 1.
                foreach (IEditorPage page in new DeviceEditorFrame(device).Open(factories))
                {
                    Console.WriteLine("page: " + page.PageName);
                }
            }
            catch (TypeLoadException e)
            {
                Console.WriteLine("the editor holds WPF pages, which Mono cannot load: " + e.Message);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// A batch command as the host runs it from a script: found by its words through the command
        /// manager (a plug-in's override in its original's place), then run with its arguments.
        /// </summary>
        private static int RunBatchCommand(string[] args)
        {
            // The command words are everything before the first "--". With no "--", all of args
            // are words.
            string[] words = args.TakeWhile(a => a != "--").ToArray();
            // The arguments are everything after the first "--", and empty when there is none. A
            // second "--" stays among the arguments.
            string[] arguments = args.SkipWhile(a => a != "--").Skip(1).ToArray();
            // A command that is found but is not an IStandardCommand also gives null, so it is
            // reported as "no batch command".
            var command = SystemInstances.Engine.CommandManager.GetBatchCommand(words) as IStandardCommand;
            if (command == null)
            {
                Console.WriteLine("no batch command: " + string.Join(" ", words));
                return 1;
            }
            // When a customised override has taken the original's place, this is the name it
            // reports.
            Console.WriteLine("running " + command.Name);
            try
            {
                // The arguments go through unchanged. CreateBatchArguments is never called, so
                // nothing is asked of the user.
                command.ExecuteBatch(arguments);
            }
            catch (TypeLoadException e)
            {
                Console.WriteLine("this command shows a WPF window, which Mono cannot load: " + e.Message);
                return 1;
            }
            // The result is printed only for commands that implement IHasReturnValue. The wrapper
            // that stands in a customised override's place implements only IStandardCommand, so
            // nothing is printed for such a command.
            var result = command as _3S.CoDeSys.Common.IHasReturnValue;
            if (result != null)
            {
                Console.WriteLine("returned: " + result.Returnvalue);
            }
            return 0;
        }

        /// <summary>The host's options dialog with the AC30 page; closing the window saves the page.</summary>
        private static int ShowOptions()
        {
            var editor = (IOptionEditor)ComponentManager.Singleton.CreateInstance(AC30OptionEditorGuid);
            using (var form = new Form { Text = editor.Name, Width = 400, Height = 160 })
            {
                // This control is the one shown in the window and, afterwards, the one handed to
                // Save.
                Control page = editor.CreateControl();
                page.Dock = DockStyle.Fill;
                form.Controls.Add(page);
                // Application.Run blocks until the window is closed, so Save runs only after the
                // user has finished with the page.
                Application.Run(form);
                // message and failedControl are ref arguments for Save to fill. Only the boolean
                // result is printed.
                string message = null;
                Control failedControl = null;
                Console.WriteLine("saved: " + editor.Save(page, ref message, ref failedControl));
            }
            // A fresh control is created to read back what was stored. It is disposed after its
            // values are printed.
            using (Control stored = editor.CreateControl())
            {
                // Only check boxes that are direct children of the page are listed. Those nested
                // in containers are not.
                foreach (CheckBox option in stored.Controls.OfType<CheckBox>())
                {
                    Console.WriteLine(option.Text + ": " + option.Checked);
                }
            }
            return 0;
        }
    }
}
