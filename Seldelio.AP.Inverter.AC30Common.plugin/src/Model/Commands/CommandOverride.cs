using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.NavigatorControl;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectTemplates;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.ProjectTemplateSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.View.Windows;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.Commands
{
    #region CommandOverrideBase

    /// <summary>
    /// CommandOverrideBase class to be inherited by command extension override classes.
    /// </summary>
    public class CommandOverrideBase
    {
        #region member variables

        /// <summary>
        /// Fileopen command.
        /// </summary>
        protected static readonly Guid GUID_FILEOPENCOMMAND = new Guid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}");

        private static readonly Guid GUID_DEVICES_STRUCTUREDVIEW = new Guid("d9b2b2cc-ea99-4c3b-aa42-1e5c49e65b84");

        #endregion

        #region Properties

        /// <summary>
        /// Common driver object.
        /// </summary>
        public IAC30Common10 Common
        {
            // Null if the common object does not implement IAC30Common10; every caller of Common
            // then needs that interface to be present.
            get { return this.seldelioSystemInstance.GetAC30Common() as IAC30Common10; }
        }

        #endregion

        #region ICustomizedCommand Members

        /// <summary>
        /// Invokes mainCommand.CreateBatchArguments.
        /// </summary>
        /// <param name="bInvokedByContextMenu">contextual information.</param>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>command batch string.</returns>
        public virtual string[] CreateBatchArguments(bool bInvokedByContextMenu, IStandardCommand originalCommand)
        {
            return originalCommand.CreateBatchArguments();
        }

        /// <summary>
        /// Invokes mainCommand.AddedToUI.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        public void AddedToUI(ICommand originalCommand)
        {
            originalCommand.AddedToUI();
        }

        /// <summary>
        /// Invokes mainCommand.RemovedFromUI.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        public void RemovedFromUI(ICommand originalCommand)
        {
            originalCommand.RemovedFromUI();
        }

        /// <summary>
        /// Delegates to mainCommand.Category.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>command category.</returns>
        public Guid GetCategory(ICommand originalCommand)
        {
            return originalCommand.Category;
        }

        /// <summary>
        /// Delegates to mainCommand.Name.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>command name.</returns>
        public string GetName(ICommand originalCommand)
        {
            return originalCommand.Name;
        }

        /// <summary>
        /// Delegates to mainCommand.Description.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>command description.</returns>
        public string GetDescription(ICommand originalCommand)
        {
            return originalCommand.Description;
        }

        /// <summary>
        /// Delegates to mainCommand.ToolTipText.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>tooltip text.</returns>
        public string GetToolTipText(ICommand originalCommand)
        {
            return originalCommand.ToolTipText;
        }

        /// <summary>
        /// Delegates to mainCommand.SmallIcon.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>small icon.</returns>
        public System.Drawing.Icon GetSmallIcon(ICommand originalCommand)
        {
            return originalCommand.SmallIcon;
        }

        /// <summary>
        /// Delegates to mainCommand.LargeIcon.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>large icon.</returns>
        public System.Drawing.Icon GetLargeIcon(ICommand originalCommand)
        {
            return originalCommand.LargeIcon;
        }

        /// <summary>
        /// Delegates to mainCommand.Enabled.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>true if command is enabled, false if disabled.</returns>
        public bool GetEnabled(ICommand originalCommand)
        {
            return originalCommand.Enabled;
        }

        /// <summary>
        /// Delegates to mainCommand.IsVisible.
        /// </summary>
        /// <param name="bContextMenu">true if contextual information.</param>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>true if command is visible, false if hidden.</returns>
        public bool IsVisible(bool bContextMenu, ICommand originalCommand)
        {
            return originalCommand.IsVisible(bContextMenu);
        }

        /// <summary>
        /// Delegates to mainCommand.BatchCommand.
        /// </summary>
        /// <param name="originalCommand">command implementation.</param>
        /// <returns>batch command string.</returns>
        public string[] GetBatchCommand(ICommand originalCommand)
        {
            return originalCommand.BatchCommand;
        }
        #endregion ICustomizedCommand Members

        #region Helper methods
        /// <summary>
        /// Resolve guid of first application under device.
        /// </summary>
        /// <returns>application guid.</returns>
        protected Guid GetApplicationGuidForDevice(int nProjectHandle, IDeviceObject deviceObject)
        {
            Guid applicationGuid = Guid.Empty;
            // Returns the first application found among the device's direct sub-objects only, in
            // SubObjectGuids order; Guid.Empty if there is none.
            foreach (Guid subObjectGuid in deviceObject.MetaObject.SubObjectGuids)
            {
                IMetaObjectStub subMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, subObjectGuid);
                if (typeof(IApplicationObject).IsAssignableFrom(subMetaObjectStub.ObjectType))
                {
                    applicationGuid = subMetaObjectStub.ObjectGuid;
                    break;
                }
            }
            return applicationGuid;
        }
        /// <summary>
        /// Check whether currently selected application is held under Seldelio device guid.
        /// </summary>
        /// <returns>application selected true / false.</returns>
        protected bool ActiveApplicationIsForSeldelioDevice()
        {
            IDeviceObject device = null;
            Guid applicationGuid = Guid.Empty;
            return this.ActiveApplicationIsForSeldelioDevice(out device, out applicationGuid);
        }

        /// <summary>
        /// Check whether currently selected application is held under Seldelio device guid.
        /// </summary>
        /// <param name="device">Selected application seldelio device.</param>
        /// <param name="applicationGuid">Selected application guid.</param>
        /// <returns>true if seldelio device else false.</returns>
        protected bool ActiveApplicationIsForSeldelioDevice(out IDeviceObject device, out Guid applicationGuid)
        {
            device = null;
            // PrimaryProject is assumed non-null here; with no project open this throws before any
            // check.
            applicationGuid = SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication;
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            var structuredView = SystemInstances.ObjectMgr.GetStructuredView(nProjectHandle, GUID_DEVICES_STRUCTUREDVIEW);
            ISVNode node = structuredView.GetNode(applicationGuid);
            if (node != null)
            {
                ISVNode parent = node.Parent;
                // Walks every ancestor, so an application nested several levels below a matching
                // device still counts; the device itself is never tested.
                while (parent != null)
                {
                    if (IsSeldelioDevice(nProjectHandle, parent.ObjectGuid, out device) == true)
                    {
                        return true;
                    }

                    parent = parent.Parent;
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether selected application is held under Seldelio device guid.
        /// </summary>
        /// <param name="device">Selected application seldelio device.</param>
        /// <param name="applicationGuid">Selected application guid.</param>
        /// <returns>application selected true / false.</returns>
        protected bool SelectedApplicationIsForSeldelioDevice(out IDeviceObject device, out Guid applicationGuid)
        {
            device = null;
            applicationGuid = Guid.Empty;
            int nProjectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
            var selectedSVNodes = SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;

            // With nothing selected in the tree, the active application decides instead of the
            // selection.
            if (selectedSVNodes.Length == 0)
            {
                return ActiveApplicationIsForSeldelioDevice(out device, out applicationGuid);
            }

            ISVNode selectedSVNode = null;
            // Only the first selected node that is, or sits below, a device is used; later
            // selections are ignored.
            foreach (var currentNode in selectedSVNodes)
            {
                if (currentNode != null)
                {
                    var metaObjectStub = currentNode.GetMetaObjectStub();
                    if (typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
                    {
                        selectedSVNode = currentNode;
                        break;
                    }
                    else
                    {
                        var parentNode = currentNode.Parent;
                        while (parentNode != null)
                        {
                            metaObjectStub = parentNode.GetMetaObjectStub();
                            if (typeof(IDeviceObject).IsAssignableFrom(metaObjectStub.ObjectType))
                            {
                                selectedSVNode = parentNode;
                                break;
                            }

                            parentNode = parentNode.Parent;
                        }
                    }
                }
            }

            if (selectedSVNode != null)
            {
                // Looks for the application only among the grandchildren reached through the
                // device's first child node; applicationGuid stays empty if none is there.
                var subNode = selectedSVNode.Children[0];
                foreach (var currentchild in subNode.Children)
                {
                    var metaObjectStub = currentchild.GetMetaObjectStub();
                    if (typeof(IApplicationObject).IsAssignableFrom(metaObjectStub.ObjectType))
                    {
                        applicationGuid = metaObjectStub.ObjectGuid;
                        break;
                    }
                }
            }

            // Checked after the application search so applicationGuid is already set when a device
            // was found.
            if (selectedSVNode == null)
            {
                return false;
            }

            return IsSeldelioDevice(nProjectHandle, selectedSVNode.ObjectGuid, out device);
        }

        /// <summary>
        /// Selects the node two levels above the active application in the devices tree, but only
        /// when that node is a matching device.
        /// </summary>
        protected void SetActiveDevice()
        {
            int nProjectHandle;
            IDeviceObject device;
            var navigatorControl = this.GetNavigatorControl(out nProjectHandle);

            if (navigatorControl != null)
            {
                List<ISVNode> treeNodes = new List<ISVNode>();

                foreach (ISVNode node in navigatorControl.AllSVNodes)
                {
                    if (node.GetMetaObjectStub().ObjectGuid == SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication)
                    {
                        // Assumes the application sits exactly two levels below its device.
                        if (IsSeldelioDevice(nProjectHandle, node.Parent.Parent.ObjectGuid, out device))
                        {
                            treeNodes.Add(node.Parent.Parent);
                            navigatorControl.SelectedSVNodes = treeNodes.ToArray();
                            break;
                        }
                    }
                }
            }
        }

        protected bool IsActiveDeviceSeldelioDevice(out IDeviceObject device)
        {
            device = null;
            int nProjectHandle;
            var navigatorControl = this.GetNavigatorControl(out nProjectHandle);

            if ((navigatorControl != null) && (navigatorControl.SelectedSVNodes.Length >= 1))
            {
                // A single selected node is tested directly; with several, the selection is first
                // narrowed to the active application's device.
                if (navigatorControl.SelectedSVNodes.Length == 1)
                {
                    return IsSeldelioDevice(nProjectHandle, navigatorControl.SelectedSVNodes[0].ObjectGuid, out device);
                }
                else
                {
                    SetActiveDevice();
                    // If no matching device was found, the selection stays as it was and this
                    // falls through to return false.
                    if (navigatorControl.SelectedSVNodes.Length == 1)
                    {
                        return IsSeldelioDevice(nProjectHandle, navigatorControl.SelectedSVNodes[0].ObjectGuid, out device);
                    }
                }
            }
            else
            {
                // Used only when no navigator is available or nothing is selected: the first
                // matching device in the project wins.
                if (SystemInstances.Engine.Projects.PrimaryProject != null)
                {
                    int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                    foreach (var objectGuid in SystemInstances.ObjectMgr.GetAllObjects(projectHandle))
                    {
                        IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
                        if (typeof(IDeviceObject).IsAssignableFrom(meta.ObjectType))
                        {
                            // Project may contain AC30 Drive and some other device. Here we are looking for early instance of AC30 drive.
                            try
                            {
                                // A device that fails to load is skipped so one bad object does
                                // not stop the search.
                                if (IsSeldelioDevice(projectHandle, objectGuid, out device))
                                {
                                    return true;
                                }
                            }
                            catch
                            {
                                // catch if something goes wrong for loading device object.
                                continue;
                            }                            
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Is seldelio device.
        /// </summary>
        /// <param name="nProjectHandle">project handle.</param>
        /// <param name="objectGuid">object guid.</param>
        /// <param name="device">device object.</param>
        /// <returns>true if seldelio device else false.</returns>
        protected bool IsSeldelioDevice(int nProjectHandle, Guid objectGuid, out IDeviceObject device)
        {
            // Cleared first so callers never get a stale device when the result is false; a device
            // object that fails the ID checks is still assigned to device but false is returned.
            device = null;
            try
            {
                IMetaObjectStub meta = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                // Changes are required to target seldelio device only and not onboard device
                if (typeof(IDeviceObject).IsAssignableFrom(meta.ObjectType))
                {
                    var objectToRead = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid);
                    device = objectToRead.Object as IDeviceObject;
                    // The device must match both a configured ID and a configured type; either
                    // list being empty rejects every device.
                    if (this.CheckForDeviceIdMatch(device) && this.CheckForDeviceTypeMatch(device))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Consume the exception, assume this isn't a Seldelio device object.
            }

            return false;
        }

        protected void ShowFindDriveEditorPage()
        {
            // Runs the standard "object edit" batch command with default arguments on the current
            // selection.
            string[] commandString = new string[] { "object", "edit" };
            IStandardCommand mainCommand = (IStandardCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(commandString);
            if (mainCommand != null)
            {
                string[] arguments = mainCommand.CreateBatchArguments();
                mainCommand.ExecuteBatch(arguments);
            }
        }

        private INavigatorControl3 GetNavigatorControl(out int projectHandle)
        {
            INavigatorControl3 navigatorControl = null;
            projectHandle = -1;

            if (SystemInstances.Engine.Projects.PrimaryProject != null)
            {
                projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;
                // navigatorControl was just set to null, so this branch always runs when a project
                // is open.
                if (navigatorControl == null)
                {
                    // In some circumstances the view hasn't been opened yet and the property doesn't initialise.
                    // Opening the devices view first makes the navigatorControl search work as expected.
                    string[] viewDeviceCommandString = new string[] { "view", "devices" };
                    IStandardCommand viewDevicesCommand = (IStandardCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(viewDeviceCommandString);
                    if (viewDevicesCommand != null)
                    {
                        string[] viewDevicesArguments = viewDevicesCommand.CreateBatchArguments();
                        viewDevicesCommand.ExecuteBatch(viewDevicesArguments);
                    }

                    // If several navigator views show the devices structure, the last one listed
                    // is returned.
                    foreach (var currentView in SystemInstances.Engine.Frame.GetViews())
                    {
                        if (currentView is INavigatorControl3)
                        {
                            if (((INavigatorControl3)currentView).StructuredViewGuid.Equals(GUID_DEVICES_STRUCTUREDVIEW))
                            {
                                navigatorControl = currentView as INavigatorControl3;
                            }
                        }
                    }
                }
            }

            return navigatorControl;
        }

        private bool CheckForDeviceTypeMatch(IDeviceObject deviceObject)
        {
            bool validSeldelioDevice = false;
            var deviceTypeIds = Seldelio.AP.Inverter.AC30Common.plugin.Properties.Settings.Default.DeviceDeviceTypeIdentification;
            foreach (string deviceTypeId in deviceTypeIds)
            {
                // Compared as exact strings against the configured list, so case and spacing must
                // match the stored settings.
                if (deviceTypeId == deviceObject.DeviceIdentification.Type.ToString())
                {
                    validSeldelioDevice = true;
                    break;
                }
            }

            return validSeldelioDevice;
        }

        private bool CheckForDeviceIdMatch(IDeviceObject deviceObject)
        {
            bool validSeldelioDevice = false;
            var deviceIds = Seldelio.AP.Inverter.AC30Common.plugin.Properties.Settings.Default.DeviceDeviceDeviceId;
            foreach (string deviceId in deviceIds)
            {
                if (deviceId == deviceObject.DeviceIdentification.Id.ToString())
                {
                    validSeldelioDevice = true;
                    break;
                }
            }

            return validSeldelioDevice;
        }
        
        #region IEC Functions

        private Guid GetDefaultEditorViewFactory(IMetaObjectStub mos)
        {
            Type objectType = mos.ObjectType;
            Type[] embeddedObjectTypes = mos.EmbeddedObjectTypes;
            return SystemInstances.Engine.Frame.ViewFactoryManager.GetDefaultEditorViewFactory(objectType, embeddedObjectTypes);
        }

        /// <summary>
        /// Opens the object in its type's default editor, even if another editor is already showing
        /// it.
        /// </summary>
        public void EditObject(int nProjectHandle, Guid objectGuid)
        {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

            // find the factory to open the editor
            Guid factoryGuid = this.GetDefaultEditorViewFactory(mos);

            // open the editor
            SystemInstances.Engine.Frame.OpenEditorView(mos, factoryGuid, null);
        }
        #endregion IEC Functions

        #endregion Helper methods

        #region Member variables
        private ISeldelioSystemInstance seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory
                .GetSystemInstance<ISeldelioSystemInstance>();
        #endregion
    }
    #endregion CommandOverrideBase

    #region EditObjectCommandOverride

    /// <summary>
    /// EditObject command extension for Seldelio Project_Config and Param_Config objects.
    /// If the selected object is already open in an editor, that editor is brought to the front
    /// instead of opening the object again.
    /// </summary>
    [TypeGuid("{8783CA84-CB60-4996-94A4-685D065E6D4C}")]
    public class EditObjectCommandOverride : CommandOverrideBase, ICustomizedStandardCommand
    {
        #region Private variables
        private static readonly Guid GUID_EDITOBJECT_COMMAND = new Guid("{42F6ACB9-BD6E-42e7-94BB-6E2A03973B83}");
        #endregion Private variables

        #region Plugin override
        /// <summary>
        /// Plugin override task.
        /// Used to detemine if an edit of Parkers Project_Config or Param_Config has been requested.
        /// If such an object is already open, its editor is brought to the front and the original command is not executed.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="originalCommand"></param>
        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        {
            IProject activeProject = SystemInstances.Engine.Projects.PrimaryProject;
            // Only Project_Config and Param_Config objects already open in an editor
            // short-circuit; everything else falls through to the original command.
            foreach(var selectedNode in activeProject.SelectedSVNodes)
            {
                var metaObjectStub = selectedNode.GetMetaObjectStub();
                if(typeof(Common.SoftParameters.IDriveCustomization).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    // Must be Project_Config file...
                    foreach (var editorView in SystemInstances.Engine.Frame.GetEditorViews())
                    {
                        // Brings the first editor for the same object to the front and skips the
                        // original command, so no second editor is opened.
                        if (editorView.Editor.ObjectGuid == metaObjectStub.ObjectGuid)
                        {
                            SystemInstances.Engine.Frame.EditorViewInFront = editorView;
                            return;
                        }
                    }
                }
                if (typeof(Common.CustomLanguages.ICustomLanguageProject).IsAssignableFrom(metaObjectStub.ObjectType))
                {
                    // Must be Param_Config file...
                    foreach (var editorView in SystemInstances.Engine.Frame.GetEditorViews())
                    {
                        if (editorView.Editor.ObjectGuid == metaObjectStub.ObjectGuid)
                        {
                            SystemInstances.Engine.Frame.EditorViewInFront = editorView;
                            return;
                        }
                    }
                }
            }

            originalCommand.ExecuteBatch(arguments);
        }

        /// <summary>
        /// Returns command Guid.
        /// </summary>
        public Guid OriginalCommandGuid
        {
            get { return GUID_EDITOBJECT_COMMAND; }
        }
        #endregion Plugin override
    }

    #endregion EditObjectCommandOverride

    #region SourceDownloadToConnectedDeviceCommandOverride

    /// <summary>
    /// Source downloadToConectedDevice CommandOverride class.
    /// </summary>
    [TypeGuid("{0D6A5BB2-D511-4DF2-BC1D-B01C703D57DF}")]
    public class SourceDownloadToConnectedDeviceCommandOverride : CommandOverrideBase,
        ICustomizedStandardCommand
    {
        #region Private Variables

        private static readonly Guid GUID_SOURCEDOWNLOADTOCONNECTED_COMMAND =
            new Guid("{42545C70-5715-41de-B98D-CC3FEC79F536}");

        #endregion Private Variables

        #region ICustomizedCommand Members

        /// <summary>
        /// execute overriden command
        /// </summary>
        /// <param name="arguments">batch arguments</param>
        /// <param name="originalCommand">original command</param>
        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        {
            bool connectedHere = false;
            IDriveNetwork4 driveNetwork = null;
            IDeviceObject device = null;
            IOnlineDevice onlineDevice = null;
            Model.SourceDownload.SourceDownloadEx sourceDownloadEx = null;
            Guid applicationGuid = Guid.Empty; 

            try
            {
                // Non-Seldelio targets get the standard source download unchanged; a matching
                // device that was returned as null does nothing at all.
                if (!this.ActiveApplicationIsForSeldelioDevice(out device, out applicationGuid))
                {
                    originalCommand.ExecuteBatch(arguments);
                }
                else if (device != null)
                {
                    driveNetwork = this.Common.GetDriveNetwork(device);
                    if (driveNetwork == null)
                    {
                        SystemInstances.Engine.MessageService.Error("No Drive Network");
                        return;
                    }

                    IInverterDrive10 drive = driveNetwork.SelectedDrive as IInverterDrive10;
                    if (drive == null)
                    {
                        SystemInstances.Engine.MessageService.Error("No Drive Selected");
                        return;
                    }

                    // Check correct drivetype target (AC30D stored in type 0)
                    if (drive.DriveTypeEnum == InverterType.AC30D && device.DeviceIdentification.Id != "1629 0001")
                    {
                        SystemInstances.Engine.MessageService.Error("Selected Target system 'AC30D' is different from the connected device 'AC30'");
                        return;
                    }
                    else if (drive.DriveTypeEnum != InverterType.AC30D && device.DeviceIdentification.Id != "1629 0002")
                    {
                        SystemInstances.Engine.MessageService.Error("Selected Target system 'AC30' is different from the connected device 'AC30D'");
                        return;
                    }

                    // Check if software in drive is new enough.
                    if (!this.Common.FirmwareSupportsFeature(drive.FirmwareVersion, "sourceuploaddownload"))
                    {
                        SystemInstances.Engine.MessageService.Error("Drive FW does not support Source download");
                        return;
                    }

                    // The SD card is checked only for AC30D drives.
                    if (drive.DriveTypeEnum == InverterType.AC30D && !drive.SDCardReady)
                    {
                        SystemInstances.Engine.MessageService.Error("AC30 Drive SD Card Not Ready");
                        return;
                    }

                    // The source is refused unless both the code and data signatures of the
                    // compiled application match the drive, so the stored source fits what runs on
                    // it.
                    if (!this.MatchingProjectAndDriveApplication(applicationGuid, drive))
                    {
                        SystemInstances.Engine.MessageService.Error("Project application does not match Drive application : Login and download first.");
                        return;
                    }

                    sourceDownloadEx = new Model.SourceDownload.SourceDownloadEx(drive, device, applicationGuid);
                    // The result is cast to IOnlineDevice2; if that cast fails, onlineDevice is
                    // null and IsConnected throws, which the catch below reports.
                    onlineDevice =
                        SystemInstances.OnlineMgr.GetOnlineDevice(device.MetaObject.ObjectGuid) as
                            IOnlineDevice2;
                    // connectedHere records that this command opened the link, so the download step
                    // knows it made the connection.
                    if (!onlineDevice.IsConnected)
                    {
                        connectedHere = true;
                        onlineDevice.Connect();
                    }

                    sourceDownloadEx.DownloadToSelectedDevice(onlineDevice, true, connectedHere);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the connection attempt, is shown to the user rather than
                // passed to the IDE.
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally
            {
                driveNetwork = null;
                device = null;
                onlineDevice = null;
                sourceDownloadEx = null;
            }
        }

        /// <summary>
        /// Original command guid
        /// </summary>
        public Guid OriginalCommandGuid
        {
            get { return GUID_SOURCEDOWNLOADTOCONNECTED_COMMAND; }
        }

        #endregion ICustomizedCommand Members

        #region Private Methods

        /// <summary>
        /// determine if project matches drive
        /// </summary>
        /// <param name="appObjectGuid">application object guid</param>
        /// <param name="drive">drive</param>
        /// <returns>true if project matches drive</returns>
        private bool MatchingProjectAndDriveApplication(Guid appObjectGuid, IInverterDrive9 drive)
        {
            try
            {
                Guid codeGuid, dataGuid;
                // Throws when there is no compiled application; the catch turns that into a
                // mismatch.
                SystemInstances.LanguageModelMgr.GetCompiledIds(appObjectGuid, out codeGuid, out dataGuid);
                bool codeOk = drive.CodeSignatureGuid.Equals(codeGuid);
                bool dataOk = drive.DataSignatureGuid.Equals(dataGuid);

                if (codeOk && dataOk)
                {
                    return true;
                }
            }
            catch
            {
                // Probably no plc app.
            }

            return false;
        }

        /// <summary>
        /// code generation
        /// </summary>
        /// <param name="appObjectGuid">application object guid</param>
        private void GenerateCodeForProject(Guid appObjectGuid)
        {
            // check application source guids
            try
            {
                // remove trace listeners as some plugins may report code errors here (e.g. CFC conversion loss) 
                // and we do not want to see these during source download.
                TraceListener[] savedListeners = new TraceListener[Debug.Listeners.Count];
                // Listeners are copied before Clear so they can be put back after code generation.
                Debug.Listeners.CopyTo(savedListeners, 0);
                Debug.Listeners.Clear();

                // If this throws, the catch leaves Debug.Listeners empty because AddRange is then
                // skipped.
                SystemInstances.LanguageModelMgr.GenerateCode(appObjectGuid, false, false);

                Debug.Listeners.AddRange(savedListeners);
            }
            catch
            {
                // Probably no plc app.
            }
        }

        #endregion Private Methods
    }
    #endregion SourceDownloadToConnectedDeviceCommandOverride

    #region FileNewCommandOverride class

    /// <summary>
    /// File New command override class
    /// </summary>
    [TypeGuid("{F257E500-0F86-49FA-AF1D-E869F2A5B0E2}")]
    class FileNewCommandOverride : CommandOverrideBase, ICustomizedStandardCommand, IProjectTemplateSvcFactoryProvider
    {
        #region Private members
        private static readonly Guid GUID_FILENEW_COMMAND = new Guid("{142063FF-039A-46ff-AFD8-16C0C4AFAACD}");
        private static readonly Guid GUID_PAM_CUSTOMFILENEW_COMMAND = new Guid("{D84637F4-E488-433D-82FE-5F8EEE4E516E}");

        private IProjectTemplateSvcFactory projectTemplateSvcFactory;
        private ICustomizedStandardCommand pamCustomFileNewCommand;

        #endregion

        #region CommandOverrideBase override

        /// <summary>
        /// Override - delegates to the custom file new command if it is installed, otherwise to the base behaviour.
        /// </summary>
        /// <param name="bInvokedByContextMenu"></param>
        /// <param name="originalCommand"></param>
        /// <returns></returns>
        public override string[] CreateBatchArguments(bool bInvokedByContextMenu, IStandardCommand originalCommand)
        {
            // If Seldelio AC30 toolbox installed then we wish to override the same command provided by that plugin too.
            pamCustomFileNewCommand = ComponentManager.Singleton.InstanceFactory.TryCreateInstance<ICustomizedStandardCommand>(GUID_PAM_CUSTOMFILENEW_COMMAND, new NewestVersionConstraint());

            if (pamCustomFileNewCommand != null)
            {
                return pamCustomFileNewCommand.CreateBatchArguments(bInvokedByContextMenu, originalCommand);
            }
            else
            {
                return base.CreateBatchArguments(bInvokedByContextMenu, originalCommand);
            }
        }
        #endregion CommandOverrideBase override

        #region ICustomizedCommand Members
        /// <summary>
        /// Invokes mainCommand.ExecuteBatch.
        /// </summary>
        /// <param name="arguments">execute arguments.</param>
        /// <param name="originalCommand">command implementation.</param>
        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        {
            try
            {
                if (pamCustomFileNewCommand != null)
                {
                    pamCustomFileNewCommand.ExecuteBatch(arguments, originalCommand);
                }
                else
                {
                    if (ComponentManager.Singleton.ActiveProfileName.ToLowerInvariant() == "quicktool")
                    {
                        // Same dialog as PAM for selecting custom language project templates.
                        if (arguments.Length == 1)
                        {
                            string templateNewFilePath = arguments[0];
                            ProjectTemplatesVM viewModel = new ProjectTemplatesVM(this, templateNewFilePath);

                            ProjectTemplatesCW projectTemplatesDlg = new ProjectTemplatesCW();
                            projectTemplatesDlg.DataContext = viewModel;
                            if (projectTemplatesDlg.ShowDialog() == true)
                            {
                                if (viewModel.SelectedProjectTemplate is IProjectTypeWrapper)
                                {
                                    // The original command receives template path, file name,
                                    // folder and file name again, in this order.
                                    arguments =
                                        new string[]
                                        {
                                        ((IProjectTypeWrapper) viewModel.SelectedProjectTemplate).TemplatePath,
                                        viewModel.SelectedTemplateNewFileName, viewModel.ProjectFolder,
                                        viewModel.SelectedTemplateNewFileName
                                        };

                                    originalCommand.ExecuteBatch(arguments);
                                }
                            }
                            // Reached whether the dialog was accepted or cancelled, so the next
                            // dialog gets a new factory through the lazy property.
                            viewModel.Dispose();
                            this.ProjectTemplateSvcFactoryDispose();
                        }
                        else
                        {
                            originalCommand.ExecuteBatch(arguments);
                        }
                    }
                    else
                    {
                        originalCommand.ExecuteBatch(arguments);
                    }
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Project template service factory.
        /// </summary>
        public IProjectTemplateSvcFactory ProjectTemplateSvcFactory
        {
            get
            {
                // Created lazily; ProjectTemplateSvcFactoryDispose resets it so the next access
                // builds a new one.
                if (this.projectTemplateSvcFactory == null)
                {
                    this.projectTemplateSvcFactory = Common.GetProjectTemplateSvcFactory();
                }

                return this.projectTemplateSvcFactory;
            }
        }

        /// <summary>
        /// Dispose of the project template service factory.
        /// </summary>
        public void ProjectTemplateSvcFactoryDispose()
        {
            if (this.projectTemplateSvcFactory != null)
            {
                this.projectTemplateSvcFactory.Dispose();
            }
            this.projectTemplateSvcFactory = null;
        }

        /// <summary>
        /// Returns command Guid.
        /// </summary>
        public Guid OriginalCommandGuid
        {
            get { return GUID_FILENEW_COMMAND; }
        }
        #endregion ICustomizedCommand Members
    }
    #endregion FileNewCommandOverride class

    #region SourceUploadCommandOverride class

    /// <summary>
    /// Source Upload command override class
    /// </summary>
    [TypeGuid("{BEE2B728-123F-4312-8C7B-C1EFDCEABEAA}")]
    class SourceUploadCommandOverride : CommandOverrideBase, ICustomizedStandardCommand
    {
        private static readonly Guid GUID_SOURCEUPLOAD_COMMAND = new Guid("{5637CD44-CB3D-4f7c-BA9A-80E81482CD7B}");
        private static readonly Guid GUID_SOURCEUPLOADPARKERCOMMAND = new Guid("{2DBDF186-C1A6-4401-B229-88F895AB5585}");

        /// <summary>
        /// Override code here to see which type of source upload we wish to perform.
        /// Start the Seldelio version if this is QuickTool or the user requests it.
        /// Otherwise execute the normal IEC 3S source upload sequence (original command) if the user requests it.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="originalCommand"></param>
        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        {
            try
            {

                // The profile name is compared in lower case, so any casing of "quicktool" skips
                // the prompt and starts the drive explorer at once.
                if (ComponentManager.Singleton.ActiveProfileName.ToLowerInvariant() == "quicktool")
                {
                    // Autofire command with the run command versoin - drive explorer.
                    SystemInstances.Engine.CommandManager.GetCommand(GUID_SOURCEUPLOADPARKERCOMMAND).ExecuteBatch(new string[] { "pdq" });
                }
                else
                {
                    MessageBoxButton button = MessageBoxButton.YesNoCancel;
                    MessageBoxImage image = MessageBoxImage.Question;

                    // Yes starts the drive explorer, No runs the standard upload, Cancel does
                    // nothing.
                    MessageBoxResult result = MessageBox.Show("Use Seldelio AC30 drive explorer ? (Requires minimum FW 1.12 or 2.12) ",
                            "Seldelio AC30 series", button, image);

                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        originalCommand.ExecuteBatch(arguments);
                    }
                    else
                    {
                        // The drive explorer is started with no arguments here, unlike the
                        // QuickTool path.
                        SystemInstances.Engine.CommandManager.GetCommand(GUID_SOURCEUPLOADPARKERCOMMAND).ExecuteBatch(new string[] { });
                    }
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
        }

        /// <summary>
        /// Command implemented by this class.
        /// </summary>
        public Guid OriginalCommandGuid
        {
            get { return GUID_SOURCEUPLOAD_COMMAND; }
        }
    }
    #endregion SourceUploadCommandOverride class

    #region WriteActiveApplicationCommandOverride

    /// <summary>
    /// Write active application command override class
    /// </summary>
    [TypeGuid("{B3A2E1BB-8991-48D5-A56C-769215BC6BCD}")]
    public class WriteActiveApplicationCommandOverride : CommandOverrideBase, ICustomizedStandardCommand
    {
        #region member methods

        /// <summary>
        /// command Guid
        /// </summary>
        public Guid OriginalCommandGuid
        {
            get { return GUID_WRITEACTIVEAPPLICATIONCOMMAND; }
        }

        /// <summary>
        /// execute original command batch
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="originalCommand"></param>
        public void ExecuteBatch(string[] arguments, ICommand originalCommand)
        {
            originalCommand.ExecuteBatch(arguments);
        }
        #endregion member methods

        #region Private members

        private static readonly Guid GUID_WRITEACTIVEAPPLICATIONCOMMAND = new Guid("{975591C7-7BC5-46ee-9B49-2940D6C13003}");

        #endregion
    }
    #endregion WriteActiveApplicationCommandOverride
}
