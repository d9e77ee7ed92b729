using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;
using static _3S.CoDeSys.Core.SystemInstances;
using _3S.CoDeSys.DeviceObject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using _3S.CoDeSys.CFCObject;
using Seldelio.AP.Common;

namespace Seldelio.AP.Inverter.AC30Common.plugin
{
    /// <summary>
    /// This class provides the toolbox items for valid devices found in the project tree.
    /// </summary>
    [TypeGuid("{833EDF87-4119-4C73-8FEF-DD8D6063F561}")]
    public class CustomToolBoxItemProvider : ICFCCustomToolBoxItemProvider
    {
        #region Member Vars

        /// <summary>
        /// Set once in the constructor and never changed, so the source of the device is fixed for
        /// the life of this provider.
        /// </summary>
        private bool isPDQ;
        /// <summary>
        /// Compared with System.Version rules: 1.6.9 is below, 1.7 and 1.7.0 pass, and 1.10 passes
        /// because parts compare as numbers, not as text.
        /// </summary>
        private Version minDeviceVersionForDSEToolBoxSupport = new Version(1, 7); // First device firmware version to support DSE Toolbox

        #endregion

        #region Constructor

        // Run when object is created
        public CustomToolBoxItemProvider()
        {
            this.SetIsPDQ();                // Check if PDQ
        }

        #endregion

        #region Private Methods

        private void SetIsPDQ()
        {
            // This is a case-insensitive suffix match on the full path of the host executable. A
            // renamed executable counts as the non-PDQ host.
            string executablePath = Assembly.GetEntryAssembly().Location;
            if(executablePath.ToLowerInvariant().EndsWith(@"seldelio drive quicktool.exe") ||
               executablePath.ToLowerInvariant().EndsWith(@"pdq.exe"))
            {
                this.isPDQ = true;
            }
        }

        #endregion


        #region ICFCCustomToolBoxItemProvider

        /// <summary>
        /// Returns the custom toolbox items of the Seldelio device. 
        /// </summary>
        public ICFCCustomToolBoxItem[] CustomToolBoxItems
        {
            get
            {
                // The list is built again on every read, so it follows the current selection.
                List<ICFCCustomToolBoxItem> toolBox = this.CreateCustomToolBox();

                return toolBox.ToArray();
            }
        }

        /// <summary>
        /// This function compiles a list of custom toolbox items based on the device's installed options.
        /// </summary>
        /// <returns>List of toolbox items to add to toolbox</returns>
        public List<ICFCCustomToolBoxItem> CreateCustomToolBox()
        {
            List<ICFCCustomToolBoxItem> toolBox = new List<ICFCCustomToolBoxItem>();

            try
            {
                // If selected POU for this Seldelio device?
                if (this.SelectedPOUIsForSeldelioDevice(out IDeviceObject deviceObject))
                {
                    // Get custom toolbox manager
                    var systemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
                    // A failed cast here, a null from the "as" below, or any other exception lands
                    // in the catch. The host then gets an empty toolbox instead of the exception.
                    var ac30Common = (IAC30Common5)systemInstance.GetAC30Common();
                    var customToolBoxManagerFactory = ac30Common.CreateParameterSetProvider(null, deviceObject) as ICFCCustomToolBoxManagerFactory;
                    var customToolboxManager = customToolBoxManagerFactory.CFCCustomToolBoxManager;

                    // Return "CustomToolBoxItems" from module installation manager
                    return customToolboxManager.CustomToolBoxItems;
                }

                // Reached when no listed device with new enough firmware is found. An empty list
                // adds no items.
                return toolBox;
            }
            catch
            {
                return toolBox;
            }
        }

        /// <summary>
        /// If the currently selected POU is for a Seldelio device, this function will return
        /// the device object of that POU.
        /// </summary>
        /// <param name="deviceObject">Device object of currently selected POU</param>
        /// <returns>True - if POU is for Seldelio device</returns>
        protected bool SelectedPOUIsForSeldelioDevice(out IDeviceObject deviceObject)
        {           
            // This can stay set to a checked device even when false is returned. Callers should go
            // by the return value only.
            deviceObject = null;

            if (!this.isPDQ)
            {
                ISVNode[] selectedNodes = _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.SelectedSVNodes;

                // No selection, or more than one selected node, gives no toolbox.
                if (selectedNodes.Count() == 1)
                {
                    ISVNode svNode = selectedNodes[0];

                    IMetaObjectStub metaObjectStub = svNode.GetMetaObjectStub();                    
                    int nPrimaryProjectHandle = _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;

                    // Walk up the tree to find the device
                    for (ISVNode currentSvNode = svNode.Parent; currentSvNode != null; currentSvNode = (currentSvNode.Parent))
                    {
                        // The walk starts at the parent. Ancestors whose type is not listed are
                        // skipped, and the nearest listed device ancestor decides the result.
                        if (typeof(IDeviceObject).IsAssignableFrom(currentSvNode.ObjectType))
                        {
                            deviceObject = currentSvNode.GetObjectToRead().Object as IDeviceObject;

                            if (this.CheckForDeviceTypeMatch(deviceObject.DeviceIdentification))
                            {
                                return this.DseToolBoxSupport(deviceObject);
                            }
                        }
                    }
                }
            }
            else
            {
                var systemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<ISeldelioSystemInstance>();
                var ac30Common = (IAC30Common5)systemInstance.GetAC30Common();
                // In PDQ the device comes from the parameter set provider, not from the project
                // selection.
                var parameterSetProvider = ac30Common.CreateParameterSetProvider(false);

                deviceObject = parameterSetProvider.GetDevice(false);

                if (this.CheckForDeviceTypeMatch(deviceObject.DeviceIdentification))
                {
                    return this.DseToolBoxSupport(deviceObject);
                }
            }

            return false;
        }

        /// <summary>
        /// Does the device type match a device supported by this plugin?
        /// </summary>
        /// <param name="deviceIdentification">Device identification of device</param>
        /// <returns>True - device supported </returns>
        private bool CheckForDeviceTypeMatch(_3S.CoDeSys.Core.Device.IDeviceIdentification deviceIdentification)
        {
            // Does this plugin support this device type?
            bool blnDeviceTypeFound = false;
            foreach (string stDeviceType in Properties.Settings.Default.DeviceDeviceTypeIdentification)
            {
                // This is an exact, case-sensitive string comparison with Type.ToString(). An
                // empty settings list matches nothing.
                if(stDeviceType == deviceIdentification.Type.ToString())
                {
                    blnDeviceTypeFound = true;
                    break;
                }
            }

            return blnDeviceTypeFound;
        }

        /// <summary>
        /// Does the minimum device version of the selected device support the DSE Toolbox?
        /// </summary>
        /// <param name="deviceObject">Device object</param>
        /// <returns>True - yes DSE toolbox supported</returns>
        private bool DseToolBoxSupport(IDeviceObject deviceObject)
        {
            var deviceIdentification = deviceObject.DeviceIdentification;
            // Version.Parse throws on a null or malformed version string. The exception reaches
            // the catch in CreateCustomToolBox.
            var deviceVersion = Version.Parse(deviceIdentification.Version);

            // This repeats the type check the callers already make, so the method gives the same
            // answer when called on its own.
            if (deviceVersion >= this.minDeviceVersionForDSEToolBoxSupport && CheckForDeviceTypeMatch(deviceIdentification))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
