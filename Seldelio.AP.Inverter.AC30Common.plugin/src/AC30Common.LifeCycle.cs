/*
 * Sets up the shared caches and subscribes to the host's compile, library, object, view and
 * device-update events in the constructor, and undoes all of this in Dispose(bool). Between those
 * two points, RestoreDeviceParameterValues writes values buffered by StoreDeviceParameterValues
 * back into a device's parameter set.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Views;
using _3S.CoDeSys.Device;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin
{
    public partial class AC30Common
    {
        /// <summary>
        /// The host creates the one AC30Common by its type GUID; it follows the host's device and
        /// project events for as long as it lives.
        /// </summary>
        public AC30Common() {
            // All caches are keyed by the device object's GUID, except storedValues, which is
            // keyed by parameter ID and holds values from one device at a time.
            this.parameterSetProviderDictionary = new Dictionary<Guid, IParameterSetProvider>();
            this.driveNetworkDictionary = new Dictionary<Guid, IDriveNetwork4>();
            this.driveCustomizationEditorDictionary = new Dictionary<Guid, IDriveCustomizationEditor>();
            this.storedValues = new Dictionary<long, object>();
            this.lockObject = new object();
            this.thisLock = new object();
            // The 'as' cast leaves deviceManager null if the host's manager lacks IDeviceManager8;
            // the device-update handlers are then never attached, here or in Dispose.
            this.deviceManager = SystemInstances.DeviceMgr as IDeviceManager8;

            SystemInstances.CompileMgr.BeforeClearAll += new EventHandler(this.AC30Common_BeforeClearAll);
            SystemInstances.LanguageModelMgr.AfterLazyLibraryLoad += new EventHandler(this.AC30Common_AfterLazyLibraryLoad);
            SystemInstances.ObjectMgr.ObjectRemoving += new EventHandler<ObjectCancelEventArgs>(this.OnObjectRemoving);
            // ViewClosing is subscribed only when a frame exists at construction time; Dispose
            // repeats the same check before unsubscribing.
            if (SystemInstances.Engine.Frame != null) {
                SystemInstances.Engine.Frame.ViewClosing += new EventHandler<ViewCancelEventArgs>(this.AC30Common_ViewClosing);
            }
            if (this.deviceManager != null) {
                this.deviceManager.DeviceUpdating += new EventHandler<DeviceCancelEventArgs>(this.deviceManager_DeviceUpdating);
                this.deviceManager.UpdateDeviceRemoving += new EventHandler<DeviceCancelEventArgs>(this.deviceManager_UpdateDeviceRemoving);
                this.deviceManager.DeviceUpdated += new EventHandler<DeviceEventArgs>(this.deviceManager_DeviceUpdated);
            }
        }

        // Counterpart of StoreDeviceParameterValues: puts the stored values back into the
        // device's parameter set, once there is one, and forgets them.
        private void RestoreDeviceParameterValues(Guid devGuid) {
            try {
                // Nothing happens unless a provider for this device is already cached. Otherwise
                // the values stay buffered until CreateParameterSetProviderImpl builds one and
                // calls this again.
                if (this.parameterSetProviderDictionary.ContainsKey(devGuid) && this.storedValues.Count > 0) {
                    IParameterSetProvider parameterSetProvider = this.parameterSetProviderDictionary[devGuid];
                    foreach (KeyValuePair<long, object> storedValue in this.storedValues) {
                        // Stored IDs with no matching element, for example soft parameters not yet
                        // regenerated, are skipped. The buffered string is assigned as the
                        // element's value.
                        IDataElementNode dataElementNode = parameterSetProvider.GetDataElement(storedValue.Key);
                        if (dataElementNode != null) {
                            dataElementNode.Value = storedValue.Value;
                        }
                    }
                    // The buffer is cleared only after the whole loop; if a setter throws, the
                    // catch leaves the remaining values buffered.
                    this.storedValues.Clear();
                }
            }
            catch {
            }
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Unsubscribing with new delegate instances works because delegates compare equal
                // by target and method.
                SystemInstances.CompileMgr.BeforeClearAll -= new EventHandler(this.AC30Common_BeforeClearAll);
                SystemInstances.LanguageModelMgr.AfterLazyLibraryLoad -= new EventHandler(this.AC30Common_AfterLazyLibraryLoad);
                SystemInstances.ObjectMgr.ObjectRemoving -= new EventHandler<ObjectCancelEventArgs>(this.OnObjectRemoving);
                if (SystemInstances.Engine.Frame != null) {
                    SystemInstances.Engine.Frame.ViewClosing -= new EventHandler<ViewCancelEventArgs>(this.AC30Common_ViewClosing);
                }
                if (this.deviceManager != null) {
                    this.deviceManager.DeviceUpdating -= new EventHandler<DeviceCancelEventArgs>(this.deviceManager_DeviceUpdating);
                    this.deviceManager.UpdateDeviceRemoving -= new EventHandler<DeviceCancelEventArgs>(this.deviceManager_UpdateDeviceRemoving);
                    this.deviceManager.DeviceUpdated -= new EventHandler<DeviceEventArgs>(this.deviceManager_DeviceUpdated);
                }
                // The keys are copied first because RemoveDeviceParameterSet removes entries from
                // the dictionary being walked.
                foreach (Guid deviceObjectGuid in new List<Guid>(this.parameterSetProviderDictionary.Keys)) {
                    this.RemoveDeviceParameterSet(deviceObjectGuid);
                }
                // RemoveDeviceParameterSet also drops drive networks, so this loop only reaches
                // networks whose device never had a cached provider.
                foreach (Guid deviceObjectGuid in new List<Guid>(this.driveNetworkDictionary.Keys)) {
                    this.RemoveDeviceParameterSet(deviceObjectGuid);
                }
                // Editors are disposed without closing their views; the dictionary is cleared only
                // after the loop, because changing it during enumeration would throw.
                foreach (IDriveCustomizationEditor driveCustomizationEditor in this.driveCustomizationEditorDictionary.Values) {
                    ((IDisposable)driveCustomizationEditor).Dispose();
                }
                this.driveCustomizationEditorDictionary.Clear();
                this.storedValues.Clear();
            }
        }
    }
}
