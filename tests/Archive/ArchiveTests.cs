/*
 * Runs project-archive scenarios end to end against a Drive object serving HTTP on the loopback
 * address. They cover a source download that writes and rotates archives on the drive, fetching an
 * archive back and extracting it, raw file transfers and folder browsing, template listing, and
 * the EditObject command. xUnit builds a new instance for each test, so the constructor starts the
 * drive, creates a unique temp folder and registers the component assemblies before every test.
 * Dispose stops the drive and deletes that folder afterwards. Files on the drive are seeded and
 * checked through drive.Files, keyed like "c:/Archive.prj".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.ProjectArchive;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectTemplates;
using Seldelio.AP.Inverter.AC30Common.plugin;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Commands;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using Seldelio.Common.Constants;
using Seldelio.Stubs.Drive;
using Xunit;

namespace Seldelio.Tests.Archive
{
    /// <summary>
    /// Project archives to and from the stand-in drive (listening on 127.0.0.1:8080 and :80),
    /// templates and command overrides, with the archive and template factories that AC30Common
    /// hands out to the commands.
    /// </summary>
    public class ArchiveTests : IDisposable
    {
        private static readonly Guid EditObject = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        /// <summary>
        /// Listens on fixed ports, so each test's drive can start only after the previous test's
        /// Dispose has stopped its own.
        /// </summary>
        private readonly Drive drive = new Drive("127.0.0.1", 8080, 80);
        /// <summary>
        /// A fresh, unique folder for each test instance; Dispose deletes it together with
        /// everything beneath it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ArchiveTests()
        {
            drive.Start();
            Directory.CreateDirectory(folder);
            // Registers the assemblies whose components the tests create through ComponentManager
            // and run through the command manager.
            ComponentManager.Singleton.RegisterAssembly(typeof(SeldelioSystemInstance).Assembly);
            ComponentManager.Singleton.RegisterAssembly(typeof(SourceDownloadEx).Assembly);
        }

        public void Dispose()
        {
            drive.Dispose();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SourceDownloadWritesTheArchiveToTheDriveAndKeepsTheLastOneAsBackup()
        {
            var device = Host.OpenProjectWithDevice();
            var networkDrive = Host.AddDrive("Pump", "0301.A8C0", 4455);
            // The drive gets the loopback address so that the scan, the login and the later
            // transfers reach the Drive started in the constructor.
            networkDrive.Values[Tag.IPAddress] = new byte[] { 127, 0, 0, 1 };
            networkDrive.Write(Tag.FirmwareVersion, "'2.12.1'");
            Guid application = device.ApplicationObject.MetaObject.ObjectGuid;
            // Code is generated and its compiled ids are copied onto the network drive, so the
            // drive reports the same code and data ids as the project's application.
            SystemInstances.LanguageModelMgr.GenerateCode(application, false, false);
            SystemInstances.LanguageModelMgr.GetCompiledIds(application, out Guid code, out Guid data);
            (networkDrive.CodeId, networkDrive.DataId) = (code, data);
            // Source files, one of them in a subfolder, are written where the source download
            // collects them, so the archive has content at two depths.
            string sources = SystemInstances.SourceDownloadMgr.GetSourceFileDir(application);
            Directory.CreateDirectory(sources);
            File.WriteAllText(Path.Combine(sources, "PLC_PRG.st"), "x := 1;");
            Directory.CreateDirectory(Path.Combine(sources, "Sub"));
            File.WriteAllText(Path.Combine(sources, "Sub", "Sub.st"), "y := 2;");
            var scan = new CoDeSysDeviceScan(Host.Provider(device), SystemInstances.OnlineMgr, SystemInstances.Engine.MessageService);
            scan.StartDeviceDetection(null, null, null);
            // The first found drive is the one added above; its port 8080 flag is checked only
            // after GetDriveInfo has read the drive's details.
            var ac30 = (AC30Drive)scan.FoundDrives[0];
            scan.GetDriveInfo(ac30);
            Assert.True(ac30.Port8080Enabled);
            var online = Host.Login(device, networkDrive);
            // The device editor's drive network (WPF, see README) with the drive selected, where
            // AC30Common keeps it for the device; the application is selected in the project tree.
            var networks = (System.Collections.Generic.Dictionary<Guid, IDriveNetwork4>)typeof(AC30Common).GetField("driveNetworkDictionary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Host.Common());
            // Replaces whatever network AC30Common held under this device's guid, so the commands
            // see the AC30Drive found by the scan and the online session from Login.
            networks[device.MetaObject.ObjectGuid] = new Seldelio.Tests.Common.DriveTests.SelectedDriveNetwork(ac30, online);
            var project = SystemInstances.Engine.Projects.PrimaryProject;
            project.SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, Guid.Empty).GetNode(application) };

            ((IStandardCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(new[] { "online", "sourcedownload" })).ExecuteBatch(new string[0]);
            // The batch command "online sourcedownload" has written the first archive; it is kept
            // so it can be compared with the backup after a second download.
            byte[] first = drive.Files["c:/Archive.prj"];
            // A second download with the same drive and application must move the previous
            // Archive.prj to Archive_1.prj and write a new Archive.prj.
            new SourceDownloadEx(ac30, device, application).DownloadToSelectedDevice(online, true, false);

            // These are the errors the host message service collected during both downloads; none
            // may mention sources.
            Assert.DoesNotContain(((HostEngine.HostMessageService)SystemInstances.Engine.MessageService).Errors, e => e.Contains("source"));
            Assert.Contains("ProjectArchive", System.Text.Encoding.UTF8.GetString(first));
            Assert.Equal(first, drive.Files["c:/Archive_1.prj"]);
            Assert.True(drive.Files.ContainsKey("c:/Archive.prj"));
            // Two downloads must leave exactly one backup level: Archive_1 exists and Archive_2
            // does not.
            Assert.False(drive.Files.ContainsKey("c:/Archive_2.prj"));
        }

        /// <summary>
        /// The batch upload command names its WPF dialog, so it cannot be compiled under Mono: this
        /// follows its steps from the view model that fetches the archive.
        /// </summary>
        [Fact]
        public void ArchiveFetchedFromTheDriveIsExtractedWhereNoOlderProjectStands()
        {
            string source = Path.Combine(folder, "Line.project");
            File.WriteAllText(source, "line");
            // The project is created from a file holding "line", so the extracted copy can later
            // be told apart from the "older" file by its text.
            var project = ((ProjectManager)SystemInstances.Engine.Projects).CreatePrimaryProject(source);
            var service = (IProjectArchiveService)ComponentManager.Singleton.CreateInstance(new Guid("{F23B52AD-F5EC-4785-BC13-F1FB7F998DB5}"));
            var archive = new MemoryStream();
            service.SaveArchiveFile(project.Handle, archive, new IProjectArchiveItem[0], false);
            // The archive saved from the project is placed in the drive's c: store, where the view
            // model fetches it from.
            drive.Files["c:/Archive.prj"] = archive.ToArray();
            string fetched = Path.Combine(folder, "ArchiveUpload.prj");
            // Fetched archives are written to ArchiveUpload.prj in the test folder.
            var viewModel = new ProjectArchivesVM(new SourceUploadSeldelioCommand(), fetched);

            // Drive a: has no Archive.prj, so the first fetch fails with File not found. The
            // second fetch passes the view model's error as the assert message in case it fails.
            Assert.False(viewModel.OpenArchive("127.0.0.1", "a:/", "Archive.prj"));
            Assert.Contains("File not found", viewModel.Error);
            Assert.True(viewModel.OpenArchive("127.0.0.1", "c:/", "Archive.prj"), viewModel.Error);
            string extractFolder = Path.Combine(folder, "extract");
            Directory.CreateDirectory(extractFolder);
            // Extraction goes to a folder owned by this test, in which a Line.project with
            // different text already stands.
            OptionsHelperProjectArchive.ExtractProjectLocation = extractFolder;
            File.WriteAllText(Path.Combine(extractFolder, "Line.project"), "older");
            service.LoadArchiveFile(File.OpenRead(fetched), out string name, out var items, out var categories, out string hint);
            // Lists the archive's contents and picks what to extract. The destination is then the
            // project path under the extract folder, which the "older" check below relies on.
            service.SelectArchiveContentsToExtract(null, name, items, categories, hint, out string destination, out var selected, out var folders);

            var notifyHandler = new NotifyHandler();

            // With a file already at the destination, extraction returns false and leaves that
            // file unchanged. Once it is deleted, a new extraction from a fresh stream writes the
            // archived project.
            Assert.False(service.ExtractArchiveFile(File.OpenRead(fetched), destination, selected, folders, notifyHandler));
            Assert.Equal("older", File.ReadAllText(destination));
            File.Delete(destination);
            Assert.True(service.ExtractArchiveFile(File.OpenRead(fetched), destination, selected, folders, notifyHandler));
            Assert.Equal("line", File.ReadAllText(destination));
        }

        [Fact]
        public void TransferAndBrowserReachTheDriveOnBothPorts()
        {
            var local = IPAddress.Loopback;

            // The writes run first because the later read, copy and listing need one.prj to exist
            // on the drive. Drive "A" is stored under the key "a:/...".
            Assert.Null(Transfer(t => t.WriteToDrive(local, "A", new byte[] { 1, 2, 3 }, "/projects/one.prj")));
            // The port-80 write takes no drive argument, and its file lands on c:.
            Assert.Null(Transfer(t => t.WriteToDriveUsingPort80(local, new byte[] { 4 }, "two.txt")));
            Assert.Null(Transfer(t => t.GetFromDrive(local, "a", "projects", folder, "one.prj", "copy.prj")));
            // A missing file reports File not found when downloaded and a 404 when copied.
            Assert.Contains("File not found", Transfer(t => t.GetFromDrive(local, "a", "/", folder, "missing.prj", "none.prj")));
            Assert.Contains("404", Transfer(t => t.CopyFile(local, "a", "c", "/", "/", "missing.prj", "none.prj")));

            Assert.Equal(new byte[] { 1, 2, 3 }, drive.Files["a:/projects/one.prj"]);
            Assert.Equal(new byte[] { 4 }, drive.Files["c:/two.txt"]);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "copy.prj")));
            // Only the projects folder made by the first write is listed under A:/.
            var listing = new HttpFileBrowser().GetFiles(local, "A", "/");
            Assert.Equal(new[] { "projects" }, listing.Select(f => f.FileOrFolderName));
            Assert.True(listing[0].IsFolder);
        }

        /// <summary>Runs one transfer on a new instance and waits for its end: null, or its error.</summary>
        private static string Transfer(Action<HttpFileTransfer> start)
        {
            var transfer = new HttpFileTransfer();
            var done = new ManualResetEvent(false);
            // The result stays "no answer" when neither event arrives within the ten-second wait,
            // since the result of WaitOne is not checked.
            string error = "no answer";
            // Both events are hooked because uploads and downloads each end through their own
            // event. Whichever fires sets the result and releases the wait.
            transfer.UploadCompleted += (s, e) => { error = e.Success ? null : e.Error; done.Set(); };
            transfer.DownloadCompleted += (s, e) => { error = e.Success ? null : e.Error; done.Set(); };
            start(transfer);
            done.WaitOne(10000);
            return error;
        }

        [Fact]
        public void TemplatesAreListedWithTheirVersionsAndAFreeProjectName()
        {
            // The common folder is set under the test folder, beside the templates tree built
            // next.
            ComponentManager.Singleton.CommonFolder = Path.Combine(folder, "Common");
            // The V3.01 folder name gives the template's firmware version 3.1, as the assert below
            // checks.
            string templates = Path.Combine(folder, "templates", "seldelio", "Pumps", "V3.01", "Basic");
            Directory.CreateDirectory(templates);
            File.WriteAllText(Path.Combine(templates, "Basic.project"), "template");
            File.WriteAllText(Path.Combine(templates, "Basic.template"), "<ProjectTemplate><Description DefaultString=\"Speed control\" /></ProjectTemplate>");
            // Basic_1.project already exists in the project folder, so the first free name offered
            // is Basic_2.
            File.WriteAllText(Path.Combine(folder, "Basic_1.project"), "taken");

            // The path given for the new project decides the ProjectFolder the view model reports.
            var viewModel = new ProjectTemplatesVM(new FileNewCommandOverride(), Path.Combine(folder, "new.project"));
            viewModel.SelectedProjectTemplate = viewModel.ProjectTemplates.Single();

            var template = (IProjectTypeWrapper)viewModel.SelectedProjectTemplate;
            Assert.Equal(new Version(3, 1), template.FwVersion);
            Assert.Equal("Speed control", template.Description);
            Assert.Equal(Path.Combine(templates, "Basic.template"), template.TemplatePath);
            Assert.Equal(folder, viewModel.ProjectFolder);
            Assert.Equal("Basic_2", viewModel.SelectedTemplateNewFileName);
        }

        [Fact]
        public void EditObjectBringsAnOpenCustomisationEditorToTheFrontElseOpensIt()
        {
            var device = Host.OpenProjectWithDevice();
            var objects = (ObjectManager)SystemInstances.ObjectMgr;
            var project = SystemInstances.Engine.Projects.PrimaryProject;
            // A customisation object is added under the device and selected in the project tree,
            // so EditObject acts on it.
            Guid customisation = Guid.NewGuid();
            objects.AddObject(project.Handle, device.MetaObject.ObjectGuid, customisation, new Customisation(), "Project_Config");
            ((Project)project).SelectedSVNodes = new[] { SystemInstances.ObjectMgr.GetStructuredView(project.Handle, Guid.Empty).GetNode(customisation) };
            var frame = (Frame)SystemInstances.Engine.Frame;
            // The views start empty, so the single view left afterwards can only be the one the
            // first command opened.
            frame.Views.Clear();

            ((_3S.CoDeSys.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(EditObject, new string[0]);
            var opened = frame.EditorViewInFront;
            // Clearing the front view lets the second run show whether it reuses the open view or
            // opens another one.
            frame.EditorViewInFront = null;
            ((_3S.CoDeSys.Core.Commands.ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(EditObject, new string[0]);

            // The second run must bring back the same view rather than add a new one.
            Assert.Equal(customisation, opened.Editor.ObjectGuid);
            Assert.Single(frame.Views);
            Assert.Same(opened, frame.EditorViewInFront);
        }

        /// <summary>A drive customisation object of the project.</summary>
        private class Customisation : HostObject, Seldelio.AP.Common.SoftParameters.IDriveCustomization
        {
            /// <summary>
            /// Returns a new empty array, so this customisation has no soft parameters.
            /// </summary>
            public System.Collections.Generic.IEnumerable<AP.Common.SoftParameters.ISoftParameter> SoftParameters => new AP.Common.SoftParameters.ISoftParameter[0];
        }
    }
}
