using System;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.ProjectArchive;
using _3S.CoDeSys.Core;
using System.IO;
using System.Windows.Forms;
using System.Windows;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using _3S.CoDeSys.Common;
using System.Collections.Generic;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Commands;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.View.Windows;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys
{
    /// <summary>
    /// Batch command that uploads a source archive from a drive into a temporary file, lets the
    /// user pick the contents to extract, and opens the extracted project.
    /// </summary>
    [TypeGuid("{2DBDF186-C1A6-4401-B229-88F895AB5585}")]
    internal class SourceUploadSeldelioCommand : CommandOverrideBase, IStandardCommand, IProjectArchiveSvcFactoryProvider, IHasReturnValue
    {
        private IProjectArchiveSvcFactory projectArchiveSvcFactory;
        private static readonly string[] BATCH_COMMAND = new string[]{"online","sourceuploadparker"};

        public string[] CreateBatchArguments()
        {
            return new string[0];
        }
        
       
        public void AddedToUI()
        {
        }
        public string[] BatchCommand
        {
            get { return BATCH_COMMAND; }
        }

        public Guid Category
        {
            get { return new Guid("{8DDBE3C7-2966-4ba9-A27B-7DB46265241D}"); }
        }
        public string Description
        {
            get { return "Provides source archive upload from a Seldelio AC30 drive"; }
        }
        public bool Enabled
        {
            get { return true; }
        }
        /// <summary>
        /// The first argument, if present, is a boolean; when it parses as true the project is
        /// extracted but not opened. A second and third argument give an address and a file path
        /// and skip the dialog.
        /// </summary>
        public void ExecuteBatch(string[] arguments)
        {

            // The archive is always written to the same temporary file name, so each upload
            // overwrites the last.
            string tempPath = Path.Combine(GetCreateDirForTemporaryFiles(), "ArchiveUpload.prj");
            Returnvalue = null;
            bool skipOpenProject = false;
            bool attemptOpenOfProject;

            try
            {
                if (arguments.Length >0)
                {
                    Boolean.TryParse(arguments[0], out skipOpenProject);
                }
                

                if (arguments.Length >2) //start without dialog form
                {
                    string ipAddress = arguments[1];
                    string filePath = arguments[2];
                    ProjectArchivesVM projectArchivesVM = new ProjectArchivesVM(this, tempPath);
                    attemptOpenOfProject = projectArchivesVM.OpenArchive(ipAddress, filePath, "Archive.prj");
                    projectArchivesVM.Dispose();
                }
                else
                {
                    //Launch UI 

                    //Set up backing VM (minus window creation)
                    ProjectArchiveMainVM projectArchiveMainVM = new ProjectArchiveMainVM(this, tempPath);
                    ReadArchiveFromDriveCW readArchiveFromDriveCW = new ReadArchiveFromDriveCW();

                    //Sync 
                    readArchiveFromDriveCW.DataContext = projectArchiveMainVM;
                    // ShowDialog blocks, so the success flag is read only after the window closes.
                    readArchiveFromDriveCW.ShowDialog();

                    //Synchronous call, will always wait for us to close the window one way or another here
                    attemptOpenOfProject = projectArchiveMainVM.ArchiveDownloadedSuccessfully;
                    projectArchiveMainVM.Dispose();
                }
                if (attemptOpenOfProject)
                {
                    FileStream readFileStream = null;
                    try
                    {
                        SetDefaultExtractFolder();


                        // The archive file is opened twice, first to list its contents and then to
                        // extract them, and each stream is closed after use.
                        readFileStream = new FileStream(tempPath, FileMode.Open);
                        string projectName, iecPathName, projectGuid;
                        IEnumerable<IProjectArchiveItem> projectArchiveItems;
                        IDictionary<string, string> deviceParams;

                        IProjectArchiveService archiveService = ComponentManager.Singleton.CreateInstance<IProjectArchiveService>(new Guid("{F23B52AD-F5EC-4785-BC13-F1FB7F998DB5}"));
                        IEnumerable<string> uiHints = null;
                        IEnumerable<IProjectArchiveItem> items = null;
                        archiveService.LoadArchiveFile(readFileStream, out projectName, out items, out uiHints, out projectGuid);
                        readFileStream.Close();
                        readFileStream = null;

                        if (archiveService.SelectArchiveContentsToExtract(SystemInstances.FrameForm, projectName, items, uiHints, projectGuid,
                            out iecPathName, out projectArchiveItems, out deviceParams) == DialogResult.OK)
                        {
                            FileInfo fileInfo = new FileInfo(iecPathName);
                            AddExtractFolderToNewFolders(fileInfo.DirectoryName);
                            readFileStream = new FileStream(tempPath, FileMode.Open);
                            // Set before extraction, so it holds the path even when extraction
                            // fails.
                            this.Returnvalue = iecPathName;
                            if (archiveService.ExtractArchiveFile(readFileStream, iecPathName, projectArchiveItems, deviceParams, new NotifyHandler()))
                            {
                                if ((iecPathName != null) && (SystemInstances.Engine.CommandManager is ICommandManager2))
                                {
                                    if (!skipOpenProject)
                                    {
                                        ((ICommandManager2)SystemInstances.Engine.CommandManager).ExecuteCommand(GUID_FILEOPENCOMMAND, new string[] { iecPathName });
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        SystemInstances.Engine.MessageService.Error(e.ToString());
                    }
                    finally
                    {
                        if (readFileStream != null)
                            readFileStream.Close();
                    }
                }
            }
            catch
            {
            }
        }

        private void AddExtractFolderToNewFolders(string directoryName)
        {
            ProjectDefaultLocation projectDefaultLocation = new ProjectDefaultLocation();
            projectDefaultLocation.AddNewProjectLocation(directoryName);

        }

        /// <summary>
        /// Uses the first saved new project location, if there is one, as the extract folder.
        /// </summary>
        private static void SetDefaultExtractFolder()
        {
            ProjectDefaultLocation projectDefaultLocation = new ProjectDefaultLocation();
            if (projectDefaultLocation.NewProjectLocations != null && projectDefaultLocation.NewProjectLocations.Count > 0)
            {
                OptionsHelperProjectArchive.ExtractProjectLocation = projectDefaultLocation.NewProjectLocations[0];
            }
        }

        public bool IsVisible(bool bContextMenu)
        {
            return bContextMenu ? false : true;
        }
        
        public System.Drawing.Icon LargeIcon
        {
            get { return this.SmallIcon; }
        }
        public string Name
        {
            get { return ("SourceUpload (Seldelio)"); }
        }
        public void RemovedFromUI()
        {
        }
        public System.Drawing.Icon SmallIcon
        {
            get { return null; }
        }
        public string ToolTipText
        {
            get { return Name; }
        }
        
        /// <summary>
        /// Service to allow us to get a ProjectArchiveSvc object and also exposes the ability to stop/dispose an in-progress task.
        /// </summary>
        public IProjectArchiveSvcFactory ProjectArchiveSvcFactory
        {
            get
            {
                if(projectArchiveSvcFactory == null)
                {
                    projectArchiveSvcFactory = Common.GetProjectArchiveSvcFactory();
                }
                return projectArchiveSvcFactory;
            }
        }


        


        /// <summary>
        /// Stops serivce use and nulls out the reference
        /// </summary>
        public void ProjectArchiveSvcFactoryDispose()
        {
            if (projectArchiveSvcFactory != null)
            {
                projectArchiveSvcFactory.Dispose();
            }
            projectArchiveSvcFactory = null;
        }

        public object Returnvalue
        {
            get;
            private set;
        }



        /// <summary>
        /// Falls back to the application startup folder when the temporary folder cannot be made.
        /// </summary>
        private string GetCreateDirForTemporaryFiles()
        {
            string temporaryDirectory = null;
            try
            {
                temporaryDirectory = Path.Combine(Path.GetTempPath(), ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
                if (!Directory.Exists(temporaryDirectory))
                {
                    Directory.CreateDirectory(temporaryDirectory);
                }
                return temporaryDirectory;
            }
            catch (Exception)
            {
                return System.Windows.Forms.Application.StartupPath;
            }
        }
    }
}
