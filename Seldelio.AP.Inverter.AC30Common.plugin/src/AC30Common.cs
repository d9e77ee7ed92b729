/*
 * Serves drive devices in the CODESYS project by handing out a parameter set provider, a drive
 * network and a drive customization editor per device, each cached in a dictionary keyed by the
 * device object guid so repeated requests return the same instance. Event handlers keep these
 * caches consistent: before a matching device is updated its parameter values are copied into a
 * shared map and its cached objects are disposed and dropped, and after the update soft parameters
 * are regenerated and a restore is requested. After lazy library loads, library placeholders of
 * the active device are redirected to chosen versions. Many lookups swallow exceptions and return
 * null or false, so callers must expect null results.
 */
#region using 
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using _3S.CoDeSys;
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Compiler;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Device;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.Device;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.DUTObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.LibManObject;
using Seldelio.AP.Common;
using Seldelio.AP.Common.AC30CloneFile;
using Seldelio.AP.Common.HelpSystem;
using Seldelio.AP.Common.ParameterTreeBrowser;
using Seldelio.AP.Common.PouTreeBrowser;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Common.ProjectTemplates;
using Seldelio.AP.Common.SoftParameters;
using Seldelio.AP.Inverter.AC30Common.plugin.Model;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CloneFile;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.StorageOptions;
using Seldelio.AP.Inverter.AC30Common.plugin.ViewModel;
#endregion

namespace Seldelio.AP.Inverter.AC30Common.plugin
{
    [TypeGuid("{89851887-93C8-4B6E-A3E4-7D0AFCF5F20B}")]
    public partial class AC30Common : IAmSeldelio, IAC30Common14, IDisposable
    {
        /// <summary>
        /// Public and static, so this one flag is shared by every instance of the class; it starts
        /// as true.
        /// </summary>
        public static bool WriteArchiveAutomatically = true;
        /// <summary>
        /// Holds one parameter set provider per device, keyed by the device object's guid.
        /// CreateParameterSetProviderImpl fills it, forceNew and RemoveDeviceParameterSet dispose
        /// and drop entries, and the event handlers look providers up by the same guid.
        /// </summary>
        private Dictionary<Guid, IParameterSetProvider> parameterSetProviderDictionary;
        /// <summary>
        /// Holds one drive network per device guid. Only the private CreateDriveNetwork adds to it,
        /// under thisLock; GetDriveNetwork only reads it and RemoveDeviceParameterSet disposes and
        /// removes entries.
        /// </summary>
        private Dictionary<Guid, IDriveNetwork4> driveNetworkDictionary;
        /// <summary>
        /// Drive customization editors are created lazily by GetDriveCustomizationEditor and keyed
        /// by the owning device's guid, not by the guid of the soft parameter repository the editor
        /// is bound to.
        /// </summary>
        private Dictionary<Guid, IDriveCustomizationEditor> driveCustomizationEditorDictionary;
        /// <summary>
        /// Backing field for DriveCustomizationEditorFactory; it stays null until that property is
        /// first read.
        /// </summary>
        private IModelessEditorViewFactory driveCustomizationEditorFactory;
        /// <summary>
        /// Shared by every drive network created afterwards; CreateDriveNetwork replaces it
        /// whenever a caller passes a non-null manager.
        /// </summary>
        private IFirmwareVersionManager firmwareVersionManager;
        private IDeviceManager8 deviceManager;
        /// <summary>
        /// Identifies the editor view factory that DriveCustomizationEditorFactory asks the frame's
        /// ViewFactoryManager for.
        /// </summary>
        internal static Guid DRIVE_CUSTOMIZATION_EDITOR_FACTORY_GUID = new Guid("{3BCFAB05-BD82-4C8C-982D-6E1ABEBAA901}");
        /// <summary>
        /// Created on the first call of GetProjectArchiveSvcFactory and reused after that; the
        /// template and clone-file factories below follow the same pattern.
        /// </summary>
        private IProjectArchiveSvcFactory projectArchiveSvcFactory;
        private IProjectTemplateSvcFactory projectTemplateSvcFactory;
        private ICloneFileReadWriteFactory cloneFileReadWriteFactory;
        /// <summary>
        /// Holds one device's parameter values between StoreDeviceParameterValues and the later
        /// restore, keyed by parameter id, with each value kept as its string form. There is only
        /// one map, so storing values for a second device clears those of the first.
        /// </summary>
        private Dictionary<long, object> storedValues;
        /// <summary>
        /// Serializes AC30Common_AfterLazyLibraryLoad, so two lazy-library events cannot resolve
        /// placeholders and drain the load queue at the same time.
        /// </summary>
        private object lockObject;
        /// <summary>
        /// Serializes the private CreateDriveNetwork, so the check for an existing network and the
        /// Add into driveNetworkDictionary happen as one step even when called from different
        /// threads.
        /// </summary>
        private object thisLock;

        /// <summary>
        /// Raised at the end of AC30Common_AfterLazyLibraryLoad, after placeholders are resolved
        /// and the pending library queue is empty, with this instance as sender. It is not raised
        /// when the active device fails the id and type checks.
        /// </summary>
        public event EventHandler AC30Common_AfterLazyLibraryLoaded;

        public IModelessEditorViewFactory DriveCustomizationEditorFactory {
            get {
                // The factory is resolved once. If the frame has no such factory, or it is not an
                // IModelessEditorViewFactory, the field stays null and the lookup is repeated on
                // the next read.
                if (this.driveCustomizationEditorFactory == null) {
                    this.driveCustomizationEditorFactory = SystemInstances.Engine.Frame.ViewFactoryManager.GetEditorViewFactory(DRIVE_CUSTOMIZATION_EDITOR_FACTORY_GUID) as IModelessEditorViewFactory;
                }
                return this.driveCustomizationEditorFactory;
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs before a clear-all, for the active device only. If that device matches and has a
        /// cached provider, the provider is switched to its compact parameter set in compact mode;
        /// otherwise, and only for fewer than 200 data elements, the device replace batch command
        /// is run on the device.
        /// </summary>
        private void AC30Common_BeforeClearAll(object sender, EventArgs e) {
            // safeguard - double check that the currently active device is a
            // device from this plugin.
           
            IDeviceObject device = this.GetActiveDevice();
            if (this.IsSeldelioDevice(device)) {
                // get the parameter set object, if there is one
                if (this.parameterSetProviderDictionary.ContainsKey(device.MetaObject.ObjectGuid)) {
                    // The cast assumes the cached provider implements IParameterSetProvider4; an
                    // entry that does not makes this line throw.
                    IParameterSetProvider4 parameterSet = (IParameterSetProvider4)this.parameterSetProviderDictionary[device.MetaObject.ObjectGuid];
                    // release all handles so that the objects can be modified
                    if (OptionsHelperSeldelio.CompactParameterSet) {
                        parameterSet.UseCompactParameterSet();
                    }
                    else {
                        // only try to replace the devices when there are less than 200 parameters
                        // in the device: there seems to be a WeakReference Bug preventing Codesys from cleanly
                        // reinitializing the parameter list devices...
                        if (parameterSet.GetDataElements().Count < 200)
                        {
                            IDeviceIdentification deviceIdentification = device.DeviceIdentification;
                            String[] commandString = { "device", "replace"}; 
                            // The command is looked up by its two-part batch name; if the lookup
                            // yields null the replace is skipped without any message.
                            IStandardCommand command = (IStandardCommand)SystemInstances.Engine.CommandManager.GetBatchCommand(commandString) ;
                            if (command != null)
                            {
                                // arguments defined according to the string.Format call in DeviceRegenerateCommand
                                String [] args = {device.MetaObject.ProjectHandle.ToString(),
                            deviceIdentification.Type.ToString(),
                            deviceIdentification.Id,
                            deviceIdentification.Version,
                            device.MetaObject.ObjectGuid.ToString() };
                                // Arguments are, in order, project handle, device type, device id,
                                // device version and device object guid, all as strings; this
                                // order must match what the replace command expects.
                                command.ExecuteBatch(args);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles the language model's lazy library load event under lockObject. For a matching
        /// active device it fixes library placeholders, drains every queued library pre-compile
        /// context, then notifies subscribers of AC30Common_AfterLazyLibraryLoaded.
        /// </summary>
        private void AC30Common_AfterLazyLibraryLoad(object sender, EventArgs e) {
            lock (this.lockObject)
            {
                // GetActiveDevice returns null when there is no primary project, no active
                // application or no device behind it; IsSeldelioDevice then returns false and the
                // handler does nothing.
                IDeviceObject device = this.GetActiveDevice();
                if (this.IsSeldelioDevice(device))
                {
                    // detach the event handler temporarilly
                    SystemInstances.LanguageModelMgr.AfterLazyLibraryLoad -= new EventHandler(this.AC30Common_AfterLazyLibraryLoad);
                    // replace the null placeholders with well-known placeholders 
                    this.TryResolvingNullPlaceholders(device);

                    // There might be some libraries queued and waiting to free up the lock. We need to process all pending libraries
                    // here manually, since Compile will be never called after Build, Online -> CreateBoot, Login.
                    while (SystemInstances.LanguageModelMgr.PendingLibrariesInLoadQueue > 0) {
                        // The loop repeats until PendingLibrariesInLoadQueue reaches zero, so
                        // libraries queued while placeholders were being changed are processed
                        // here. While it runs this handler is detached, so any lazy load event
                        // raised meanwhile does not re-enter it.
                        SystemInstances.LanguageModelMgr.ProcessQueuedLibraryPreCompileContexts(true);
                    }

                    // reattach the event handler, and we're done.
                    SystemInstances.LanguageModelMgr.AfterLazyLibraryLoad += new EventHandler(this.AC30Common_AfterLazyLibraryLoad);

                    // The event is raised while lockObject is still held, so subscribers run
                    // inside the lock and must not wait on another lazy library load handler.
                    if (this.AC30Common_AfterLazyLibraryLoaded != null) this.AC30Common_AfterLazyLibraryLoaded(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// When a device editor view closes, only the provider's link to that editor is cleared.
        /// The provider stays cached, so its values survive, and CreateParameterSetProviderImpl
        /// attaches the next editor frame because it only fills a DeviceEditorFrame that is null.
        /// </summary>
        private void AC30Common_ViewClosing(object sender, ViewCancelEventArgs e) {
            // See if it's a device editor ...
            IDeviceEditorFrame deviceEditorFrame = e.View as IDeviceEditorFrame;
            if (deviceEditorFrame != null) {
                // See if the device is one whose parameters we are managing in our model ...
                Guid deviceGuid = deviceEditorFrame.GetDeviceObject(false).MetaObject.ObjectGuid;
                if (this.parameterSetProviderDictionary.ContainsKey(deviceGuid)) {
                    // Yes it is, so gracefully remove its association with the device editor;
                    // setting it back to null causes the model to create a new device editor
                    // instance on demand ...
                    if (this.parameterSetProviderDictionary[deviceGuid] != null) {
                        this.parameterSetProviderDictionary[deviceGuid].DeviceEditorFrame = null;
                    }
                }
            }
        }

        /// <summary>
        /// Before an object is removed from the primary project, checks whether it is a soft
        /// parameter repository. If so, the nearest device above it in the object tree has its
        /// managed soft parameters removed and its drive customization editor disposed and dropped
        /// from the cache. Removals in other projects are ignored.
        /// </summary>
        private void OnObjectRemoving(object sender, ObjectCancelEventArgs e) {
            // We are only interested in removal requests on the PrimaryProject ...
            if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.Handle == e.ProjectHandle) {
                IMetaObjectStub childMos = SystemInstances.ObjectMgr.GetMetaObjectStub(e.ProjectHandle, e.ObjectGuid);

                // See if it's an object that implements ISoftParameterRepository ...
                if (typeof(ISoftParameterRepository).IsAssignableFrom(childMos.ObjectType)) {
                    // Yes it does.  It may be that it is the object we are managing
                    // for soft parameter repository querying/editing, so check against
                    // the types we are managing ...
                    IDeviceObject device = this.FindDeviceObject(childMos);
                    // FindDeviceObject starts at the repository's parent and returns the nearest
                    // ancestor of device type, or null when none is found or the walk throws.
                    if (device != null) {
                        // The cached provider is cast to IManageSoftParameters without a check, so
                        // a provider stored for a device that hosts a repository must implement
                        // that interface.
                        if (this.parameterSetProviderDictionary.ContainsKey(device.MetaObject.ObjectGuid)) {
                            // We are managing this as a host to managed soft parameters.
                            // Remove all managed soft parameters from host ...
                            ((IManageSoftParameters)this.parameterSetProviderDictionary[device.MetaObject.ObjectGuid]).RemoveAllSoftParameters();
                        }

                        // There is a possibility that the device with the editor
                        // and the device for the attached drive customization are 
                        // different, so check agin explicitly ...
                        // and...
                        if (this.driveCustomizationEditorDictionary.ContainsKey(device.MetaObject.ObjectGuid)) {
                            // Close, dispose, and remove from managed collection ...
                            ((System.IDisposable)this.driveCustomizationEditorDictionary[device.MetaObject.ObjectGuid]).Dispose();
                            // The editor is only disposed and forgotten here, without closing its
                            // view through the frame as RemoveDriveCustomizationEditor does; the
                            // next GetDriveCustomizationEditor call for the device builds a new
                            // one.
                            this.driveCustomizationEditorDictionary.Remove(device.MetaObject.ObjectGuid);
                        }

                        // end of if currently managing a parameter set provider
                        // against the deleted device.
                    }
                }
            }
        }

        /// <summary>
        /// Before a matching device is updated, its values are saved into storedValues while the
        /// provider still exists; then the provider, drive network and customization editor for the
        /// device are disposed and dropped, and any open device editor for it is closed. Saving
        /// must come before RemoveDeviceParameterSet, which discards the provider the values are
        /// read from.
        /// </summary>
        private void deviceManager_DeviceUpdating(object sender, DeviceCancelEventArgs e) {
            // See if the device being updated is a Seldelio device ...
            Guid deviceObjectGuid = e.ObjectGuid;
            if (this.IsSeldelioDevice(e.ProjectHandle, deviceObjectGuid)) {
                // Yes it is, so store its parameter values, then remove it ... 
                this.StoreDeviceParameterValues(deviceObjectGuid);
                this.RemoveDeviceParameterSet(deviceObjectGuid);
                this.RemoveDriveCustomizationEditor(deviceObjectGuid);

                // Finally close the host device editor associated with the device, if present ...
                // note: this does not reliably work yet, hopefully the old editor subscribes itself to the
                //       objectmanager updates.
                this.CloseDeviceEditor(deviceObjectGuid);
            }
        }

        /// <summary>
        /// Looks up the application object for the device and, under it, the folder named DSE, and
        /// removes that folder; both lookups are expected to find something.
        /// </summary>
        private void RemoveDSEFolder(DeviceEventArgs e) {
            IApplicationObject5 applicationObject = CodesysObjectHelper.GetApplicationObjectForDevice(e.ProjectHandle, e.ObjectGuid);
            ISVNode2 dseFolder = CodesysObjectHelper.GetFolder(applicationObject.MetaObject.ObjectGuid, "DSE", e.ProjectHandle);
            dseFolder.Remove();
        }

        /// <summary>
        /// Same save-and-drop sequence as deviceManager_DeviceUpdating, for the removal step of a
        /// device update, but open device editors are left alone.
        /// </summary>
        private void deviceManager_UpdateDeviceRemoving(object sender, DeviceCancelEventArgs e) {
            // See if the device being updated is a Seldelio device ...
            Guid deviceObjectGuid = e.ObjectGuid;
            if (this.IsSeldelioDevice(e.ProjectHandle, deviceObjectGuid)) {
                // Yes it is, so store its parameter values, then remove it ... 
                this.StoreDeviceParameterValues(deviceObjectGuid);
                this.RemoveDeviceParameterSet(deviceObjectGuid);
                this.RemoveDriveCustomizationEditor(deviceObjectGuid);
            }
        }

        /// <summary>
        /// After a matching device is updated, GetDriveCustomizationEditor builds a fresh editor,
        /// since the updating handlers dropped the cached one, and the device's soft parameters are
        /// regenerated through it. Only then is RestoreDeviceParameterValues called with the device
        /// guid, so it runs against the regenerated soft parameters.
        /// </summary>
        private void deviceManager_DeviceUpdated(object sender, DeviceEventArgs e) {
            // See if the device was just updated was a Seldelio device ...
            IDeviceObject device;
            // This overload also hands back the device object, so it need not be read from the
            // object manager a second time.
            if (this.IsSeldelioDevice(e.ProjectHandle, e.ObjectGuid, out device)) {
                // Yes it is, so restore it with the prior stored values ...
                IDriveCustomizationEditor2 driveCustomizationEditor2 = this.GetDriveCustomizationEditor(device) as IDriveCustomizationEditor2;
                if (driveCustomizationEditor2 != null) {
                    driveCustomizationEditor2.RegenerateSoftParametersInDevice();
                }
                this.RestoreDeviceParameterValues(e.ObjectGuid);
            }
        }

        #endregion

        #region Private/Protected Methods

        // Helper that stores all current parameter values in a class-level Dictionary so we
        // can restore them after a device update
        private void StoreDeviceParameterValues(Guid devGuid) {
            // The try covers the whole loop: any exception, such as a repeated ParameterId making
            // Add throw, ends the copying with the values gathered so far and is not reported.
            try {
                if (this.parameterSetProviderDictionary.ContainsKey(devGuid)) {
                    // Cleared only when the device has a cached provider; for a device without
                    // one, values stored earlier for another device remain in place.
                    this.storedValues.Clear();

                    foreach (IDataElementNode dataElementNode in this.parameterSetProviderDictionary[devGuid].GetDataElements()) {
                        // Parameters 985 and 986 are never stored, so the restore step has nothing
                        // to write back for them.
                        if ((dataElementNode.ParameterId != 985) && (dataElementNode.ParameterId != 986)) {

                            // Null values are skipped; any other value is kept as its ToString
                            // text, so a numeric value of 50 is stored as the string 50.
                            if (dataElementNode.Value != null) {
                                this.storedValues.Add(dataElementNode.ParameterId, dataElementNode.Value.ToString());
                            }
                        }
                    }
                }
            }
            catch {
            }
        }
        /// <summary>
        /// Runs only when the ManagePlaceholderVersions option is on. It looks up the managed
        /// ac30_standard, standard and util libraries in the device's library manager, walks the
        /// placeholder library items, redirects selected placeholders to fixed or managed versions,
        /// gives any still-unresolved placeholder its default resolution, and finally writes the
        /// library manager object back to the project.
        /// </summary>
        private void TryResolvingNullPlaceholders(IDeviceObject deviceObject) {
            if (OptionsHelperSeldelio.ManagePlaceholderVersions) {
                ILibManObject5 lmo = null;
                try {
                    if (deviceObject != null) {
                        lmo = CodesysObjectHelper.GetLibManObject(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
                        IManagedLibManItem2 AC30StandardLibraryItem = this.GetLibManItem(lmo, "ac30_standard");
                        IManagedLibManItem2 IoStandardLibraryItem = this.GetLibManItem(lmo, "iostandard");
                        IManagedLibManItem2 StandardLibraryItem = this.GetLibManItem(lmo, "standard");
                        IManagedLibManItem2 UtilLibraryItem = this.GetLibManItem(lmo, "util");
                        foreach (ILibManItem lmi in lmo.GetAllLibraries(true)) {
                            // Only placeholder items are handled; the cast yields null for every
                            // other kind of library item.
                            IPlaceholderLibManItem4 plmi = lmi as IPlaceholderLibManItem4;
                            if (plmi != null) {
                                // The AC30 STANDARD placeholder is matched ignoring case and
                                // redirected to the managed ac30_standard library's name unless it
                                // already resolves to a library with exactly that display name; it
                                // is left untouched when that managed library was not found.
                                if (plmi.PlaceholderName.ToUpperInvariant() == "AC30 STANDARD" && AC30StandardLibraryItem != null) {
                                    // 05/DIC/2014: BUGFIX: We should check here if the library marked as "user-omitted" is the respective, correct one.
                                    //                      Otherwise the drive would not disappead from an online configuration after switching from desktop to cli.
                                    if (plmi.EffectiveResolution == null || plmi.EffectiveResolution.DisplayName != AC30StandardLibraryItem.Name) {
                                        // resolve it to this version ...
                                        lmo.PlaceholderRedirection.SetRedirectedPlaceholderResolution(plmi.PlaceholderName, AC30StandardLibraryItem.Name);
                                    }
                                }
                                this.SetLibraryPlaceholderVersion(lmo, plmi, "CmpIecTask", "3.3.2.30", "3.5.5.0");
                                this.SetLibraryPlaceholderVersion(lmo, plmi, "SysSocket", "3.4.2.0", "3.5.5.0");
                                // Util and Standard placeholders are redirected unconditionally to
                                // the version of the matching managed library, so they follow that
                                // library; when it was not found the placeholder is left as is.
                                if (UtilLibraryItem != null) {
                                    this.SetLibraryPlaceholderVersion(lmo, plmi, "Util", UtilLibraryItem.ManagedLibrary.Version.ToString());
                                }
                                if (StandardLibraryItem != null) {
                                    this.SetLibraryPlaceholderVersion(lmo, plmi, "Standard", StandardLibraryItem.ManagedLibrary.Version.ToString());
                                }
                                // 24/NOV/2014: Also there was a bug that made it impossible to compile a project in 3.12.3.5
                                //              when some of the libraries are marked as "Unknown". The project must be compilable.
                                if (plmi.EffectiveResolution == null) {
                                    // A placeholder still without an effective resolution at this
                                    // point falls back to its own DefaultResolution.
                                    lmo.PlaceholderRedirection.SetRedirectedPlaceholderResolution(plmi.PlaceholderName, plmi.DefaultResolution);
                                }
                            }
                        }
                    }
                }
                catch {
                }
                finally {
                    // 03/DIC/2014: We must persist the library changes so that it can be exchanged and reloaded properly.
                    if (lmo != null) {
                        // This runs in finally, so the library manager is written back whenever it
                        // was obtained, even if a step above threw part-way through; a failure of
                        // the save itself is swallowed as well.
                        try {
                            SystemInstances.ObjectMgr.SetObject(lmo.MetaObject, true, null);
                        }
                        catch { /* This error may occur while closing the project and ending debugging before the call of CreateBoot() */}
                    }
                }
            }
        }
        /// <summary>
        /// Redirects the placeholder to its own name, a comma, versionToSet and (System) when its
        /// name equals libraryName ignoring case and it is either unresolved or has a display name
        /// containing versionToCheckFor. The check is a plain substring test on the display name,
        /// and the placeholder's own spelling, not libraryName, goes into the resolution string.
        /// </summary>
        private void SetLibraryPlaceholderVersion(ILibManObject5 lmo, IPlaceholderLibManItem4 lmi, String libraryName, String versionToCheckFor, String versionToSet) {
            if (lmi.PlaceholderName.ToUpperInvariant() == libraryName.ToUpperInvariant()) {
                if (lmi.EffectiveResolution == null || lmi.EffectiveResolution.DisplayName.Contains(versionToCheckFor)) {
                    // resolve it to this version ...
                    lmo.PlaceholderRedirection.SetRedirectedPlaceholderResolution(lmi.PlaceholderName, lmi.PlaceholderName + "," + versionToSet + "(System)");
                }
            }
        }
        /// <summary>
        /// Unconditional form: a placeholder whose name matches ignoring case is redirected to the
        /// given version whatever it currently resolves to.
        /// </summary>
        private void SetLibraryPlaceholderVersion(ILibManObject5 lmo, IPlaceholderLibManItem4 lmi, String libraryName, String versionToSet) {
            if (lmi.PlaceholderName.ToUpperInvariant() == libraryName.ToUpperInvariant()) {
                lmo.PlaceholderRedirection.SetRedirectedPlaceholderResolution(lmi.PlaceholderName, lmi.PlaceholderName + "," + versionToSet + "(System)");
            }
        }
        /// <summary>
        /// Returns the first library whose Namespace equals libraryName ignoring case, cast to
        /// IManagedLibManItem2. The cast gives null when that first match is not a managed item,
        /// and null is also returned when nothing matches.
        /// </summary>
        private IManagedLibManItem2 GetLibManItem(ILibManObject5 lmo, String libraryName) {
            ILibManItem[] itemArray = lmo.GetAllLibraries(false);
            foreach (ILibManItem item in itemArray) {
                if (item.Namespace.ToUpperInvariant() == libraryName.ToUpperInvariant()) {
                    return item as IManagedLibManItem2;
                }
            }
            return null;
        }

        /// <summary>
        /// Closes every open device editor view showing the given device object. All editor views
        /// are copied into a list first, so closing views does not change the sequence being
        /// walked.
        /// </summary>
        private void CloseDeviceEditor(Guid deviceEditorGuid) {
            List<IEditorView> editorViews = null;
            IDeviceEditorFrame deviceEditorFrame = null;
            //This doesn't appear to be updatable any longer since the device editor is detached
            editorViews = SystemInstances.Engine.Frame.GetEditorViews().ToList();
            if (editorViews != null) {
                foreach (IEditorView editorView in editorViews) {
                    if (editorView is IDeviceEditorFrame) {
                        deviceEditorFrame = editorView as IDeviceEditorFrame;
                        if (deviceEditorFrame.GetDeviceObject(false).MetaObject.ObjectGuid == deviceEditorGuid) {
                            //This has the potential to fail in the Compact version where the device editor is a modal screen
                            SystemInstances.Engine.Frame.CloseView(editorView);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Resolves the device from the active application of the primary project; forceNew
        /// discards any cached provider for that device first.
        /// </summary>
        public IParameterSetProvider CreateParameterSetProvider(bool forceNew) {
            return this.CreateParameterSetProviderImpl(null, null, forceNew);
        }
        /// <summary>
        /// Takes hostDeviceObject, or the editor frame's device when it is null, and never forces a
        /// new provider.
        /// </summary>
        public IParameterSetProvider CreateParameterSetProvider(IDeviceEditorFrame deviceEditorFrame, IDeviceObject hostDeviceObject) {
            return this.CreateParameterSetProviderImpl(deviceEditorFrame, hostDeviceObject, false);
        }
        /// <summary>
        /// Returns the one provider cached for a device, creating it on first use. The device comes
        /// from hostDeviceObject, else from the editor frame, else from the active application;
        /// with none of these, or an empty guid, the result is null, and any exception also yields
        /// null.
        /// </summary>
        private IParameterSetProvider CreateParameterSetProviderImpl(IDeviceEditorFrame deviceEditorFrame, IDeviceObject hostDeviceObject, bool forceNew) {
            try {
                // there are three methods of getting a parameter set provider:
                // if we are creating a new one, we are either passed a device editor frame
                //   or the active device. form there we can resolve the device object
                Guid deviceObjectGuid = Guid.Empty;
                if (hostDeviceObject == null) {
                    if (deviceEditorFrame != null) {
                        hostDeviceObject = deviceEditorFrame.GetDeviceObject(false);
                    }
                    else {
                        if (SystemInstances.Engine.Projects.PrimaryProject != null && SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication != Guid.Empty) {
                            hostDeviceObject = this.GetActiveDevice(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                                             SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);
                        }
                    }
                }
                if (hostDeviceObject == null) {
                    return null;
                }
                deviceObjectGuid = hostDeviceObject.MetaObject.ObjectGuid;

                if (deviceObjectGuid == Guid.Empty) {
                    return null;
                }

                // now that we have a device object to work with, see if we have a dictionary
                // entry for it.  There is no safe way to de-assign it here, because the device
                // could be open and changes are pending, and we can't accurately assume
                // that the dirty flag is accurate at this point in time.  To take care of
                // this problem we will handle events in implementing classes so we can get notification
                // when the device is updated or closed

                // additionally, implement the forcenew parameter, so that cloning or other functions
                // can ensure a fresh start, without impacting any open editor
                if (forceNew) {
                    // With forceNew the cached provider is disposed and removed, so the creation
                    // branch below runs and its restore call follows.
                    if (this.parameterSetProviderDictionary.ContainsKey(deviceObjectGuid)) {
                        IParameterSetProvider temporary = this.parameterSetProviderDictionary[deviceObjectGuid];
                        if (temporary != null) {
                            if (temporary is IDisposable) {
                                ((IDisposable)temporary).Dispose();
                            }
                            this.parameterSetProviderDictionary.Remove(deviceObjectGuid);
                        }
                    }
                }
                if (!this.parameterSetProviderDictionary.ContainsKey(deviceObjectGuid)) {
                    // A new provider is bound to the given editor frame, which is null when the
                    // caller had none, and then RestoreDeviceParameterValues is called with the
                    // device guid.
                    IParameterSetProvider parameterSetProvider = new DeviceParameterSetProvider(deviceEditorFrame, hostDeviceObject);
                    this.parameterSetProviderDictionary.Add(deviceObjectGuid, parameterSetProvider);

                    // We've got a new model on our hands, so signal the model to
                    // restore any previously-stored device parameter values ...
                    this.RestoreDeviceParameterValues(deviceObjectGuid);
                }
                else {
                    IParameterSetProvider foundParameterSetProvider = this.parameterSetProviderDictionary[deviceObjectGuid];

                    // A cached provider whose device can no longer be fetched is replaced by a new
                    // one for the same device; unlike the creation branch, no restore is requested
                    // for it.
                    if (foundParameterSetProvider.GetDevice(false) == null) {
                        foundParameterSetProvider = new DeviceParameterSetProvider(deviceEditorFrame, hostDeviceObject);
                    }

                    // update the device editor so on screen parameters get recognized
                    if (foundParameterSetProvider.DeviceEditorFrame == null) {
                        // An existing frame is never overwritten, so a later call with a different
                        // editor frame gets the provider still linked to the first frame until
                        // AC30Common_ViewClosing clears it.
                        foundParameterSetProvider.DeviceEditorFrame = deviceEditorFrame;
                    }

                    // Writing back keeps the dictionary pointing at the replacement when one was
                    // built above.
                    this.parameterSetProviderDictionary[deviceObjectGuid] = foundParameterSetProvider;
                }
                return this.parameterSetProviderDictionary[deviceObjectGuid];
            }
            catch {
                return null;
            }
        }
        public IDataElementNode CreateDataElementNode(IParameter parameter,
                                                     IDataElementNodeValidatorFactory dataElementNodeValidatorFactory,
                                                    IParameterSetProvider parameterSetProvider) {
            return new DataElementNode(parameter, dataElementNodeValidatorFactory, parameterSetProvider);
        }
        public IValidityRuleManager CreateValidityRuleManager(IParameterSetProvider parameterSetProvider) {
            return new ValidityRuleManager(parameterSetProvider);
        }
        /// <summary>
        /// Cached variant that keeps using the firmware version manager this instance already
        /// holds.
        /// </summary>
        public IDriveNetwork CreateDriveNetwork(IOnlineManager onlineManager,
                                                IObjectManager objectManager,
                                                IMessageService messageService,
                                                IEngine engine,
                                                IParameterSetProvider parameterSetProvider) {
            return this.CreateDriveNetwork(onlineManager, messageService, parameterSetProvider, this.firmwareVersionManager, true);
        }
        /// <summary>
        /// Uncached variant that also keeps the firmware version manager this instance already
        /// holds.
        /// </summary>
        public IDriveNetwork CreateUnCachedDriveNetwork(IOnlineManager onlineManager,
                                                        IObjectManager objectManager,
                                                        IMessageService messageService,
                                                        IEngine engine,
                                                        IParameterSetProvider parameterSetProvider) {
            return this.CreateDriveNetwork(onlineManager, messageService, parameterSetProvider, this.firmwareVersionManager, false);
        }
        /// <summary>
        /// Cached variant; a non-null firmwareVersionManager becomes the shared manager for this
        /// and all later networks.
        /// </summary>
        public IDriveNetwork CreateDriveNetwork(IOnlineManager onlineManager,
                                                        IObjectManager objectManager,
                                                        IMessageService messageService,
                                                        IEngine engine,
                                                        IParameterSetProvider parameterSetProvider,
                                                        IFirmwareVersionManager firmwareVersionManager) {
            return this.CreateDriveNetwork(onlineManager, messageService, parameterSetProvider, firmwareVersionManager, true);
        }
        public IDriveNetwork CreateUnCachedDriveNetwork(IOnlineManager onlineManager,
                                                        IObjectManager objectManager,
                                                        IMessageService messageService,
                                                        IEngine engine,
                                                        IParameterSetProvider parameterSetProvider,
                                                        IFirmwareVersionManager firmwareVersionManager) {
            return this.CreateDriveNetwork(onlineManager, messageService, parameterSetProvider, firmwareVersionManager, false);
        }

        //CreateDriveNetwork with or without caching
        private IDriveNetwork CreateDriveNetwork(IOnlineManager onlineManager,
                                        IMessageService messageService,
                                        IParameterSetProvider parameterSetProvider,
                                        IFirmwareVersionManager firmwareVersionManager,
                                        bool cached) {
            lock (this.thisLock) { //allow this to be opened on Main or UI Threads
                // Any non-null manager replaces the shared one before the lookup, even when an
                // existing network is then returned.
                if (firmwareVersionManager != null) {
                    this.firmwareVersionManager = firmwareVersionManager;
                }
                if (parameterSetProvider != null && parameterSetProvider.GetDevice(false) != null) {
                    Guid deviceGuid = parameterSetProvider.GetDevice(false).MetaObject.ObjectGuid;
                    if (deviceGuid != Guid.Empty) {
                        if (!this.driveNetworkDictionary.ContainsKey(deviceGuid)) {
                            IDriveNetwork driveNetwork = new DriveNetwork(onlineManager,
                                                                          messageService,
                                                                          parameterSetProvider,
                                                                          this.firmwareVersionManager,
                                                                          cached);
                            // The network is stored as IDriveNetwork4, the interface that
                            // GetDriveNetwork and RemoveDeviceParameterSet work with.
                            this.driveNetworkDictionary.Add(deviceGuid, driveNetwork as IDriveNetwork4);
                        }
                        if (this.driveNetworkDictionary.ContainsKey(deviceGuid)) {
                            return this.driveNetworkDictionary[deviceGuid];
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the manager around a single online device; the overload below builds it around a
        /// drive network instead.
        /// </summary>
        public IUploadDownloadManager CreateUploadDownloadManager(IOnlineDevice2 onlineDevice,
                                                                     IMessageService messageService,
                                                                     IEngine engine,
                                                                     IParameterChangeManager parameterChangeManager,
                                                                     IParameterDefaultsManager parameterDefaultsManager) {
            return new UploadDownloadManager(onlineDevice,
                                             messageService,
                                             parameterChangeManager,
                                             parameterDefaultsManager);
        }
        public IUploadDownloadManager CreateUploadDownloadManager(IDriveNetwork4 driveNetwork,
                                                                     IMessageService messageService,
                                                                     IEngine engine,
                                                                     IParameterChangeManager parameterChangeManager,
                                                                     IParameterDefaultsManager parameterDefaultsManager) {
            return new UploadDownloadManager(driveNetwork, messageService, parameterChangeManager, parameterDefaultsManager);
        }
        /// <summary>
        /// Every call builds a new FirmwareVersionManager from the stream; it is not stored, so the
        /// drive network methods use it only when it is passed to them.
        /// </summary>
        public IFirmwareVersionManager CreateFirmwareVersionManager(Stream resourceStream) {
            return new FirmwareVersionManager(resourceStream);
        }

        /// <summary>
        /// Builds a fieldbus file generator for the provider and shows it; nothing is returned or
        /// kept.
        /// </summary>
        public void CreateFieldbusDataFile(IParameterSetProvider parameterSetProvider) {
            Model.FieldbusFileGenerator.FieldbusFileGeneratorManager manager = new Model.FieldbusFileGenerator.FieldbusFileGeneratorManager(parameterSetProvider);
            manager.Show();
        }

        /// <summary>
        /// Returns the shared HelpSystemManager.Instance rather than a new object.
        /// </summary>
        public IHelpSystemManager GetHelpSystemManager() {
            return Model.Help.HelpSystemManager.Instance;
        }

        /// <summary>
        /// A null provider yields null; otherwise the repository is found through the provider's
        /// device.
        /// </summary>
        public ISoftParameterRepository GetSoftParameterRepository(IParameterSetProvider parameterSetProvider) {
            if (parameterSetProvider != null) {
                return this.GetSoftParameterRepository(parameterSetProvider.GetDevice(false));
            } return null;
        }

        /// <summary>
        /// The repository is the object the device's drive customization editor reads. If no editor
        /// can be obtained, or anything throws, the result is null. Calling this may create and
        /// cache an editor for the device.
        /// </summary>
        public ISoftParameterRepository GetSoftParameterRepository(IDeviceObject device) {
            try {
                IEditor driveCustomizationEditorView = this.GetDriveCustomizationEditor(device) as IEditor;
                if (driveCustomizationEditorView != null) {
                    return driveCustomizationEditorView.GetObjectToRead().Object as ISoftParameterRepository;
                }
                return null;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Null when there is no repository or it is not an IDriveCustomization.
        /// </summary>
        public IDriveCustomization GetDriveCustomization(IDeviceObject device) {
            return this.GetSoftParameterRepository(device) as IDriveCustomization;
        }

        public IDriveCustomization GetDriveCustomization(IParameterSetProvider parameterSetProvider) {
            return this.GetSoftParameterRepository(parameterSetProvider) as IDriveCustomization;
        }

        /// <summary>
        /// returns a drive customization editor given a device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private IDriveCustomizationEditor GetDriveCustomizationEditor(IDeviceObject device) {
            try {
                // A null device throws here and, like every failure in this method, ends in a null
                // result.
                IMetaObject deviceMetaObject = device.MetaObject;
                // The primary project's handle is used for the search and the editor, whatever
                // project the device belongs to.
                int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                // Depth-first search below the device for the first object whose type is an
                // ISoftParameterRepository; Guid.Empty means there is none and no editor is made.
                Guid deviceSoftParameterRepositoryGuid = this.GetSoftParameterRepositoryGuid(projectHandle, deviceMetaObject.ObjectGuid);
                if (deviceSoftParameterRepositoryGuid != Guid.Empty) {
                    if (!this.driveCustomizationEditorDictionary.ContainsKey(deviceMetaObject.ObjectGuid)) {
                        // If the factory returns something that is not an IEditor, nothing is
                        // cached and the method returns null.
                        IEditor driveCustomizationEditorView = this.DriveCustomizationEditorFactory.Create() as IEditor;
                        if (driveCustomizationEditorView != null) {
                            driveCustomizationEditorView.SetObject(projectHandle, deviceSoftParameterRepositoryGuid);
                            this.driveCustomizationEditorDictionary.Add(deviceMetaObject.ObjectGuid, driveCustomizationEditorView as IDriveCustomizationEditor);
                        }
                    }

                    if (this.driveCustomizationEditorDictionary.ContainsKey(deviceMetaObject.ObjectGuid)) {
                        return this.driveCustomizationEditorDictionary[deviceMetaObject.ObjectGuid];
                    }
                }
                return null;
            }
            catch {
                return null;
            }
        }

        /// <summary>
        /// Finds the first IDriveCustomization below the device, in the same depth-first order used
        /// for soft parameter repositories.
        /// </summary>
        private Guid GetDriveCustomizationGuid(int projectHandle, Guid deviceObjectGuid) {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, deviceObjectGuid);

            return this.GetGuidForObjectType<IDriveCustomization>(projectHandle, mos);
        }
        private Guid GetSoftParameterRepositoryGuid(int projectHandle, Guid deviceObjectGuid) {
            IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, deviceObjectGuid);

            return this.GetGuidForObjectType<ISoftParameterRepository>(projectHandle, mos);
        }
        /// <summary>
        /// Depth-first, pre-order search of the object tree under parentMetaObjectStub: each child
        /// is tested before its own children, and the first match is read and returned; default(T),
        /// null for interfaces, means no match. Stubs are fetched with projectHandle, while the
        /// matching object is read with the primary project's handle.
        /// </summary>
        private T GetObjectType<T>(int projectHandle, IMetaObjectStub parentMetaObjectStub) {
            foreach (Guid subGuid in parentMetaObjectStub.SubObjectGuids) {
                IMetaObjectStub childMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, subGuid);
                if (typeof(T).IsAssignableFrom(childMetaObjectStub.ObjectType)) {
                    return (T)SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                                        subGuid).Object;
                }

                T childObject = GetObjectType<T>(projectHandle, childMetaObjectStub);
                if (childObject != null) {
                    return childObject;
                }
            }
            return default(T);
        }
        /// <summary>
        /// Same depth-first order as GetObjectType but returns only the guid. Example: for a device
        /// with children A and B, where A has a matching child A1 and B itself matches, A is
        /// tested, then A1 is found and returned before B is looked at.
        /// </summary>
        private Guid GetGuidForObjectType<T>(int projectHandle, IMetaObjectStub parentMetaObjectStub) {
            foreach (Guid subGuid in parentMetaObjectStub.SubObjectGuids) {
                IMetaObjectStub childMetaObjectStub = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle, subGuid);
                if (typeof(T).IsAssignableFrom(childMetaObjectStub.ObjectType)) {
                    return childMetaObjectStub.ObjectGuid;
                }

                Guid guid = this.GetGuidForObjectType<T>(projectHandle, childMetaObjectStub);
                if (guid != Guid.Empty) {
                    return guid;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Created once per instance on the first call and reused afterwards.
        /// </summary>
        public ICloneFileReadWriteFactory GetCloneFileReadWriteFactory() {
            if (this.cloneFileReadWriteFactory == null) {
                this.cloneFileReadWriteFactory = new CloneFileReadWriteFactory();
            }
            return this.cloneFileReadWriteFactory;
        }

        /// <summary>
        /// Lookup only: returns null for a null device or MetaObject, or when no network has been
        /// created for it yet; CreateDriveNetwork must have run first.
        /// </summary>
        public IDriveNetwork4 GetDriveNetwork(IDeviceObject deviceObject) {
            if (deviceObject != null && deviceObject.MetaObject != null) {
                if (this.driveNetworkDictionary.ContainsKey(deviceObject.MetaObject.ObjectGuid)) {
                    return this.driveNetworkDictionary[deviceObject.MetaObject.ObjectGuid];
                }
            }
            return null;
        }

        public IProjectArchiveSvcFactory GetProjectArchiveSvcFactory() {
            if (this.projectArchiveSvcFactory == null) {
                this.projectArchiveSvcFactory = new Model.HttpServices.Factory.ProjectArchiveSvcFactory();
            }
            return this.projectArchiveSvcFactory;
        }

        public IProjectTemplateSvcFactory GetProjectTemplateSvcFactory() {
            if (this.projectTemplateSvcFactory == null) {
                this.projectTemplateSvcFactory = new Model.ProjectTemplateSvc.ProjectTemplateSvcFactory();
            }
            return this.projectTemplateSvcFactory;
        }

        /// <summary>
        /// A new factory on every call, unlike the archive and template factories.
        /// </summary>
        public IParameterTreeBrowserFactory GetParameterTreeBrowserFactory(IParameterSetProvider parameterSetProvider) {
            return new Model.ParameterTreeBrowser.ParameterTreeBrowserFactory(parameterSetProvider);
        }

        public IPouTreeBrowserFactory GetPouTreeBrowserFactory() {
            return new Model.PouTreeBrowser.PouTreeBrowserFactory();
        }

        /// <summary>
        /// For the active application's device, fetches data element 1001 through the cached
        /// provider and writes it to the online device three times, setting PreparedOnlineValue to
        /// false, true and false before each write. Any failure, including no primary project or no
        /// active device, is shown as an error message, and the read-write service is disposed in
        /// all cases.
        /// </summary>
        public void SaveAllParametersForActiveApplication() {
            IDriveReadWriteService2 driveReadWriteService = null;
            try {
                IDeviceObject device = this.GetActiveDevice(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                            SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);
                // The online device is cast with as, so one that is not an IOnlineDevice2 reaches
                // the service as null.
                IOnlineDevice2 onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(device.MetaObject.ObjectGuid) as IOnlineDevice2;

                // Uses the provider cached for the device, creating one if needed, without forcing
                // a new one.
                IParameterSetProvider parameterSetProvider = this.CreateParameterSetProvider(null, device);
                IDataElementNode dataElementNode = parameterSetProvider.GetDataElement(1001);

                driveReadWriteService = new DriveReadWriteService(onlineDevice,
                                                                  SystemInstances.Engine.MessageService);
                dataElementNode.PreparedOnlineValue = false;
                driveReadWriteService.WriteParameterValue(dataElementNode);
                dataElementNode.PreparedOnlineValue = true;
                driveReadWriteService.WriteParameterValue(dataElementNode);
                dataElementNode.PreparedOnlineValue = false;
                driveReadWriteService.WriteParameterValue(dataElementNode);
            }
            catch (Exception ex) {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }
            finally {
                if (driveReadWriteService != null) {
                    ((IDisposable)driveReadWriteService).Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the primary project, then its active application guid, then the application's
        /// DeviceGuid, then the device object; a null or empty value at any step returns null.
        /// </summary>
        public IDeviceObject GetActiveDevice() {
            if (SystemInstances.ObjectMgr == null) {
                return null;
            }
            if (SystemInstances.Engine.Projects.PrimaryProject == null) {
                return null;
            }
            if (SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication == Guid.Empty) {
                return null;
            }

            IMetaObject activeApplicationMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                                                                SystemInstances.Engine.Projects.PrimaryProject.ActiveApplication);
            if (activeApplicationMetaObject == null) {
                return null;
            }
            IApplicationObject activeApplication = activeApplicationMetaObject.Object as IApplicationObject;
            if (activeApplication == null || activeApplication.DeviceGuid == Guid.Empty) {
                return null;
            }
            IMetaObject deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(SystemInstances.Engine.Projects.PrimaryProject.Handle,
                                                                                     activeApplication.DeviceGuid);
            if (deviceMetaObject == null) {
                return null;
            }

            return deviceMetaObject.Object as IDeviceObject;
        }

        /// <summary>
        /// Same chain for a caller-given project handle and application guid; a primary project
        /// must still exist even though its handle is not used here.
        /// </summary>
        public IDeviceObject GetActiveDevice(int projectHandle, Guid activeApplicationGuid) {
            if (SystemInstances.ObjectMgr == null) {
                return null;
            }
            if (SystemInstances.Engine.Projects.PrimaryProject == null) {
                return null;
            }
            if (activeApplicationGuid == Guid.Empty) {
                return null;
            }

            IMetaObject activeApplicationMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle,
                                                                                                activeApplicationGuid);
            if (activeApplicationMetaObject == null) {
                return null;
            }
            IApplicationObject activeApplication = activeApplicationMetaObject.Object as IApplicationObject;
            if (activeApplication == null || activeApplication.DeviceGuid == Guid.Empty) {
                return null;
            }
            IMetaObject deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle,
                                                                                     activeApplication.DeviceGuid);
            if (deviceMetaObject == null) {
                return null;
            }

            return deviceMetaObject.Object as IDeviceObject;
        }

        /// <summary>
        /// Walks up through ParentObjectGuid from the given stub and returns the first ancestor
        /// whose type is an IDeviceObject; the starting object itself is not tested. Reaching a
        /// stub with an empty parent guid, or any exception, gives null.
        /// </summary>
        private IDeviceObject FindDeviceObject(IMetaObjectStub childMos) {
            try {
                int projectHandle = SystemInstances.Engine.Projects.PrimaryProject.Handle;

                while (childMos.ParentObjectGuid != Guid.Empty) {
                    childMos = SystemInstances.ObjectMgr.GetMetaObjectStub(projectHandle,
                                                                           childMos.ParentObjectGuid);
                    if (typeof(IDeviceObject).IsAssignableFrom(childMos.ObjectType)) {
                        IMetaObject deviceMetaObject = SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, childMos.ObjectGuid);

                        return deviceMetaObject.Object as IDeviceObject;
                    }
                }
            }
            catch {
            }
            return null;
        }

        public bool FirmwareSupportsFeature(string firmwareVersion, string featureName) {
            return FirmwareSupportsFeatureStatic(firmwareVersion, featureName);
        }

        /// <summary>
        /// Reads only the first two dot-separated numbers of firmwareVersion, so 1.6.3 is compared
        /// as 1.6. Listed features need 1.5, or 1.6 for brakeswitchfittedindicator; for example
        /// firmware 1.5 supports scope but not brakeswitchfittedindicator. A null version, a
        /// version without a second number, a non-numeric part or a null feature name all end in
        /// false.
        /// </summary>
        public static bool FirmwareSupportsFeatureStatic(string firmwareVersion, string featureName) {
            if (firmwareVersion != null) {
                Version firmwareDriveVersion = null;
                Version firmwareVersionRequiredForFeature = null;
                try {
                    firmwareDriveVersion = new Version(int.Parse(firmwareVersion.Split('.')[0]),
                                                           int.Parse(firmwareVersion.Split('.')[1]));
                    // Feature names are compared in lower case, so Scope and scope select the same
                    // case.
                    switch (featureName.ToLowerInvariant()) {
                        case "encoderfeedback":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "sourceuploaddownload":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "scope":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "parametersignatures":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "identifydrive":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "saveall":
                            firmwareVersionRequiredForFeature = new Version(1, 5);
                            break;
                        case "brakeswitchfittedindicator":
                            firmwareVersionRequiredForFeature = new Version(1, 6);
                            break;
                        case "port8080enabled":
                            // This case looks only at the minor number and ignores the major one:
                            // 1.12 and 2.12 both pass, 2.11 does not.
                            return (firmwareDriveVersion.Minor >= 12); //More complicated than can be captured in here but we will treat later versions (Minor>= 12) as supporting 
                        default:
                            // Feature names not listed above reach this comparison with no
                            // required version set.
                            return (firmwareDriveVersion >= firmwareVersionRequiredForFeature);
                    }
                    return (firmwareDriveVersion >= firmwareVersionRequiredForFeature);
                }
                catch {
                }
            }
            return false;
        }

        #endregion

        #region Resource Cleanup

        // these remove any behavior that is happening during idle
        // times - ideally and always this should be called in
        // relation to a try/finally block or using()

        private void RemoveDeviceParameterSet(Guid deviceObjectGuid) {
            // see if we have an element for the device in question
            if (this.parameterSetProviderDictionary.ContainsKey(deviceObjectGuid)) {
                // Disposes the device's cached provider and drive network, when present and
                // disposable, and removes both entries, so the next CreateParameterSetProvider or
                // CreateDriveNetwork call for the device starts fresh.
                IParameterSetProvider temporary = this.parameterSetProviderDictionary[deviceObjectGuid];
                if (temporary is IDisposable) {
                    ((IDisposable)temporary).Dispose();
                }
                this.parameterSetProviderDictionary.Remove(deviceObjectGuid);
            }
            if (this.driveNetworkDictionary.ContainsKey(deviceObjectGuid)) {
                IDriveNetwork4 temporary = this.driveNetworkDictionary[deviceObjectGuid];
                if (temporary is IDisposable) {
                    ((IDisposable)temporary).Dispose();
                }
                this.driveNetworkDictionary.Remove(deviceObjectGuid);
            }
        }

        /// <summary>
        /// Disposes the cached editor, then closes its view through the frame, then removes it from
        /// the cache, so GetDriveCustomizationEditor creates a new editor on its next call for the
        /// device.
        /// </summary>
        private void RemoveDriveCustomizationEditor(Guid deviceObjectGuid) {
            // see if we have a drive customization editor for the device in question ...
            if (this.driveCustomizationEditorDictionary.ContainsKey(deviceObjectGuid)) {
                // ... and if we do, kill it.
                ((System.IDisposable)this.driveCustomizationEditorDictionary[deviceObjectGuid]).Dispose();
                SystemInstances.Engine.Frame.CloseView(this.driveCustomizationEditorDictionary[deviceObjectGuid] as IEditorView);
                this.driveCustomizationEditorDictionary.Remove(deviceObjectGuid);
            }
        }

        #endregion

        #region Device Validation

        /// <summary>
        /// A device matches only when both its id and its type appear in the plugin settings lists;
        /// the id is checked first and a null device fails.
        /// </summary>
        private bool IsSeldelioDevice(IDeviceObject device) {
            if (this.CheckForDeviceIdMatch(device)) {
                if (this.CheckForDeviceTypeMatch(device)) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The object is read only after its stub shows a device type, so other objects are
        /// rejected without being loaded; any exception returns false.
        /// </summary>
        private bool IsSeldelioDevice(int nProjectHandle, Guid objectGuid) {
            IDeviceObject device = null;
            try {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType)) {
                    device = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object as IDeviceObject;
                    if (this.CheckForDeviceIdMatch(device)) {
                        if (this.CheckForDeviceTypeMatch(device)) {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// device is set as soon as the object is read, so it can be non-null even when the result
        /// is false because the id or type did not match.
        /// </summary>
        private bool IsSeldelioDevice(int nProjectHandle, Guid objectGuid, out IDeviceObject device) {
            device = null;
            try {
                IMetaObjectStub mos = SystemInstances.ObjectMgr.GetMetaObjectStub(nProjectHandle, objectGuid);

                if (typeof(IDeviceObject).IsAssignableFrom(mos.ObjectType)) {
                    device = SystemInstances.ObjectMgr.GetObjectToRead(nProjectHandle, objectGuid).Object as IDeviceObject;
                    if (this.CheckForDeviceIdMatch(device)) {
                        if (this.CheckForDeviceTypeMatch(device)) {
                            return true;
                        }
                    }
                }
            }
            catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Compares the device type's string form exactly and case-sensitively against each entry
        /// of DeviceDeviceTypeIdentification, stopping at the first match.
        /// </summary>
        private bool CheckForDeviceTypeMatch(IDeviceObject deviceObject) {
            if (deviceObject == null) {
                return false;
            }
            bool result = false;

            foreach (string deviceTypeId in global::Seldelio.AP.Inverter.AC30Common.plugin.Properties.Settings.Default.DeviceDeviceTypeIdentification) {
                if (deviceTypeId == deviceObject.DeviceIdentification.Type.ToString()) {
                    result = true;
                    break;
                }
            }

            return result;
        }
        /// <summary>
        /// Same exact, case-sensitive comparison for the device id against each entry of
        /// DeviceDeviceDeviceId.
        /// </summary>
        private bool CheckForDeviceIdMatch(IDeviceObject deviceObject) {
            if (deviceObject == null) {
                return false;
            }
            bool result = false;

            foreach (string deviceId in global::Seldelio.AP.Inverter.AC30Common.plugin.Properties.Settings.Default.DeviceDeviceDeviceId) {
                if (deviceId == deviceObject.DeviceIdentification.Id.ToString()) {
                    result = true;
                    break;
                }
            }

            return result;
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            this.Dispose(true);
        }

        #endregion
    }
}
