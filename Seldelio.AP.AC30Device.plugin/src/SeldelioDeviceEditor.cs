using System;
using System.Linq;
using System.Threading;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceEditor;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.AC30Device.plugin.Model.Services;
using Seldelio.AP.Common;
using _3S.CoDeSys.ApplicationObject;

namespace Seldelio.AP.AC30Device.plugin
{
    /// <summary>
    /// Device editor for AC30-family drives. It hosts a single WPF configuration page and owns the
    /// parameter set provider, drive network and view model for one device.
    /// </summary>
    public class SeldelioDeviceEditor : IDeviceEditor
    {
        private const string PARAMPAGEIDENTIFIER = "AC30 Drive Configuration";
        private const string PARAMPAGEIDENTIFIER2 = "AC30 Find Drive";
        public Guid DeviceGuid { get; set; }
        public string PageName
        {
            get
            {
                if (deviceObject != null && deviceObject.DeviceInfo != null)
                {
                    if (deviceObject.DeviceInfo.Name == "AC50")
                    {
                        // The localised page name contains "AC30". For variant devices that text
                        // is replaced with the variant name; other device names keep the base
                        // name.
                        return Seldelio.Common.Localisation.Strings.SeldelioEditor_PageName.Replace("AC30", "AC50");
                    }
                    else if (deviceObject.DeviceInfo.Name == "AC30P")
                    {
                        return Seldelio.Common.Localisation.Strings.SeldelioEditor_PageName.Replace("AC30", "AC30PD");
                    }
                    else if (deviceObject.DeviceInfo.Name == "AC30PNIO")
                    {
                        return Seldelio.Common.Localisation.Strings.SeldelioEditor_PageName.Replace("AC30", "AC30PNIO");
                    }
                    else if (deviceObject.DeviceInfo.Name == "AC30EIPS")
                    {
                        return Seldelio.Common.Localisation.Strings.SeldelioEditor_PageName.Replace("AC30", "AC30EIPS");
                    }
                }
                return Seldelio.Common.Localisation.Strings.SeldelioEditor_PageName;
            }
        }

        /// <summary>generic page & appliance parameters</summary>
        private _3S.CoDeSys.DeviceEditor.IEditorPage[] pages;

        /// <summary>all device editor pages are hosted in the device editor frame</summary>
        private _3S.CoDeSys.DeviceEditor.IDeviceEditorFrame deviceEditorFrame;
        private ILanguageModelManager languageModelMgr;
        private IObjectManager objectManager;
        private IOnlineManager onlineManager;
        private _3S.CoDeSys.Core.IEngine engine;
        private _3S.CoDeSys.Core.IMessageService messageService;
        private IDeviceObject deviceObject;
        private ComponentManager componentManager;
        private Seldelio.AP.Common.IParameterSetProvider deviceParameterSetProvider;
        private Seldelio.AP.Common.IDriveNetwork5 driveNetwork;
        private Seldelio.AP.Common.IAC30Common5 common;
        private Seldelio.AP.AC30Device.plugin.ViewModel.AC30DeviceVM ac30ConfigurationVM;
        private Seldelio.AP.AC30Device.plugin.View.AC30DeviceUC ac30DeviceUC;
        private IWpfUserControlWrapper ac30DeviceWpfWrapper;
        private HostedWpfEditorPage ac30DeviceWpfPage;

        private int projectHandle = -1;

        private Guid appGuid;

        public SeldelioDeviceEditor(IDeviceObject deviceObject, HideParameterDelegate paramFilter, Seldelio.AP.Common.IAC30Common2 common)
        {
            // The current thread takes the environment's startup culture when it differs from the
            // OS, so the WPF page is localised to match.
            System.Globalization.CultureInfo cultureInfo = GetCoDeSysCultureIfItIsRunTime();
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            this.deviceObject = deviceObject;
            this.common = common as Seldelio.AP.Common.IAC30Common5;
            DeviceGuid = this.deviceObject.MetaObject.ObjectGuid;
            // Needs the device's sub-object tree to exist, because it looks for the application
            // object there.
            SetIoApplication(deviceObject);
            SetupProperty();
        }

        /// <summary>
        /// Adds an empty ScopeChannelConfigs property to the device object the first time only. If
        /// it fails, any object left open for modification is released without saving and the error
        /// is shown.
        /// </summary>
        private void SetupProperty()
        {
            _3S.CoDeSys.Core.Objects.IMetaObject metaObject = null;
            try
            {
                System.Guid prop_guid = new System.Guid("{089592AD-8A18-4720-B44D-D8D2243F781D}");
                int projectHandle = _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                // Read access is enough to test for the property. Write access is taken only when
                // the property must be added.
                metaObject = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, this.DeviceGuid);

                if (metaObject.GetProperty(prop_guid) == null)
                {
                    metaObject = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetObjectToModify(projectHandle, this.DeviceGuid);

                    // instanciate a new property instance
                    var configs = new ScopeChannelConfigs();

                    // add and save the property
                    metaObject.AddProperty(configs);
                    _3S.CoDeSys.Core.SystemInstances.ObjectMgr.SetObject(metaObject, true, null);
                }
            }
            catch (System.Exception except)
            {
                if ((metaObject != null) && metaObject.IsToModify)
                    _3S.CoDeSys.Core.SystemInstances.ObjectMgr.SetObject(metaObject, false, null);
                _3S.CoDeSys.Core.SystemInstances.Engine.MessageService.Error(except.Message);
            }
        }

        private void SetIoApplication(IDeviceObject deviceObject)
        {
            _3S.CoDeSys.DeviceObject.IDeviceObject2 device2 = deviceObject as _3S.CoDeSys.DeviceObject.IDeviceObject2;
            // Only deviceObject is checked. If the device does not implement IDeviceObject2,
            // device2 is null and the DriverInfo access throws.
            if (deviceObject != null)
            {
                _3S.CoDeSys.Core.Objects.IMetaObjectStub deviceMos = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(deviceObject.MetaObject.ProjectHandle, deviceObject.MetaObject.ObjectGuid);
                this.appGuid = FindApplicationObjectGuid(deviceMos);
                _3S.CoDeSys.DeviceObject.IDriverInfo2 driverInfo = (_3S.CoDeSys.DeviceObject.IDriverInfo2)(object)(device2.DriverInfo);
                if (driverInfo != null)
                {
                    // An IO application that is already set is kept. Only an empty one is pointed
                    // at the found application, and that may itself be Guid.Empty.
                    if (driverInfo.IoApplication == System.Guid.Empty)    // not set
                    {
                        driverInfo.IoApplication = this.appGuid;
                    }
                }
            }
        }

        internal _3S.CoDeSys.Core.Components.ComponentManager ComponentManager
        {
            get
            {
                if (this.componentManager == null)
                {
                    this.componentManager = _3S.CoDeSys.Core.Components.ComponentManager.Singleton;
                }
                return this.componentManager;
            }
            set
            {
                this.componentManager = value;
            }
        }

        internal _3S.CoDeSys.Core.IEngine Engine
        {
            get
            {
                if (this.engine == null)
                {
                    this.engine = _3S.CoDeSys.Core.SystemInstances.Engine;
                }
                return this.engine;
            }
            set
            {
                this.engine = value;
            }
        }

        internal ILanguageModelManager LanguageModelMgr
        {
            get
            {
                if (this.languageModelMgr == null)
                {
                    this.languageModelMgr = _3S.CoDeSys.Core.SystemInstances.LanguageModelMgr;
                }
                return this.languageModelMgr;
            }
            set
            {
                this.languageModelMgr = value;
            }
        }

        internal _3S.CoDeSys.Core.IMessageService MessageService
        {
            get
            {
                if (this.messageService == null)
                {
                    this.messageService = _3S.CoDeSys.Core.SystemInstances.Engine.MessageService;
                }
                return this.messageService;
            }
            set
            {
                this.messageService = value;
            }
        }

        /// <summary>
        /// -1 marks an unset handle. The primary project's handle is read on first use and cached
        /// after that.
        /// </summary>
        internal int ProjectHandle
        {
            get
            {
                if (projectHandle == -1)
                {
                    projectHandle = _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                }

                return this.projectHandle;
            }
            set
            {
                this.projectHandle = value;
            }
        }

        internal IObjectManager ObjectManager
        {
            get
            {
                if (this.objectManager == null)
                {
                    this.objectManager = _3S.CoDeSys.Core.SystemInstances.ObjectMgr;
                }
                return this.objectManager;
            }
            set
            {
                this.objectManager = value;
            }
        }

        internal IOnlineManager OnlineManager
        {
            get
            {
                if (this.onlineManager == null)
                {
                    this.onlineManager = _3S.CoDeSys.Core.SystemInstances.OnlineMgr;
                }
                return this.onlineManager;
            }
            set
            {
                this.onlineManager = value;
            }
        }

        internal IDeviceObject GetDeviceObject(bool bToModify)
        {
            try
            {
                // Any exception here, including a null frame, is swallowed and gives null.
                return this.deviceEditorFrame.GetDeviceObject(bToModify);
            }
            catch
            {
            }
            return null;
        }

        internal IDeviceObject GetHost(bool bToModify)
        {
            // find the host node of this device. the root node.
            try
            {
                Guid deviceGuid = GetDeviceObject(false).MetaObject.ObjectGuid;

                // iterate the tree
                _3S.CoDeSys.Core.Objects.IMetaObjectStub mostStart =
                    this.ObjectManager.GetMetaObjectStub(ProjectHandle, deviceGuid);

                // Walks up the parent links to the root node, whose parent GUID is empty.
                while (mostStart.ParentObjectGuid != Guid.Empty)
                {
                    mostStart = this.ObjectManager.GetMetaObjectStub(ProjectHandle, mostStart.ParentObjectGuid);
                }

                // got the root node most
                if (!bToModify)
                {
                    _3S.CoDeSys.Core.Objects.IMetaObject mo =
                        this.ObjectManager.GetObjectToRead(ProjectHandle, mostStart.ObjectGuid);
                    if (mo != null)
                    {
                        return mo.Object as IDeviceObject;
                    }
                }
                else
                {
                    // The object is read first, and write access is requested only if it is not
                    // already open for modification.
                    _3S.CoDeSys.Core.Objects.IMetaObject mo =
                         this.ObjectManager.GetObjectToRead(ProjectHandle, mostStart.ObjectGuid);
                    if (!mo.IsToModify)
                    {
                        mo = this.ObjectManager.GetObjectToModify(ProjectHandle, mostStart.ObjectGuid);
                    }
                    if (mo != null)
                    {
                        return mo.Object as IDeviceObject;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Retrieves a parameter set from the device object.
        /// The result is cached.
        /// </summary>
        internal Seldelio.AP.Common.IParameterSetProvider1 GetParameterSetProvider()
        {
            // The provider is created once per frame, because setting DeviceEditorFrame clears the
            // cache. A failed creation leaves it null, so the next call tries again.
            if (this.deviceParameterSetProvider == null)
            {
                try
                {
                    this.deviceParameterSetProvider = this.common.CreateParameterSetProvider(DeviceEditorFrame, GetHost(false));
                }
                catch (Exception)
                {
                }
            }
            return (Seldelio.AP.Common.IParameterSetProvider1)this.deviceParameterSetProvider;
        }

        public _3S.CoDeSys.DeviceEditor.IDeviceEditorFrame DeviceEditorFrame
        {
            get
            {
                return deviceEditorFrame;
            }
            set
            {
                // Assigning null keeps the cached provider, so Dispose can still stop monitoring
                // its elements.
                if (value != null)
                {
                    this.deviceParameterSetProvider = null;
                }

                deviceEditorFrame = value;
            }
        }

        public HideParameterDelegate GetParameterFilter()
        {
            return null;
        }

        public bool HideGenericEditor
        {
            get
            {
                return false;
            }
        }

        public IEditorPage[] Pages
        {
            get
            {
                return this.pages;
            }
        }

        #region IBaseDeviceEditor Members

        public void Reload()
        {
            if (this.driveNetwork == null)
            {
                this.driveNetwork = this.common.GetDriveNetwork(this.deviceObject) as Seldelio.AP.Common.IDriveNetwork5;
            }
            // No drive network exists yet for this device, so a new one is built from the embedded
            // firmware version list.
            if (this.driveNetwork == null)
            {
                Seldelio.AP.Common.IFirmwareVersionManager1 firmwareVersionManager =
                    this.common.CreateFirmwareVersionManager(
                        XmlResourceServices.GetResourceStreamByName("FirmwareVersions.xml")) as Seldelio.AP.Common.IFirmwareVersionManager1;
                // Login stays enabled even when the drive firmware is not in the supported list.
                firmwareVersionManager.DisableLoginIfNotFirmwareSupported = false;
                this.driveNetwork = this.common.CreateDriveNetwork(
                    this.OnlineManager,
                    this.ObjectManager,
                    this.MessageService,
                    this.Engine,
                    GetParameterSetProvider(),
                    firmwareVersionManager) as Seldelio.AP.Common.IDriveNetwork5;
            }

            // The view model, WPF control and page are built together once. After CloseProject
            // clears the view model, the next Reload builds new ones.
            if (this.ac30ConfigurationVM == null)
            {
                // This passes the objectManager field rather than the ObjectManager property, so
                // it is null unless that property has been read before.
                this.ac30ConfigurationVM = new Seldelio.AP.AC30Device.plugin.ViewModel.AC30DeviceVM(this.driveNetwork,
                    GetParameterSetProvider(), this.objectManager, this.OnlineManager, this.LanguageModelMgr, this.Engine, this.MessageService, this.common, appGuid);
                this.ac30DeviceUC = new Seldelio.AP.AC30Device.plugin.View.AC30DeviceUC();
                // hook a data context to wpf control & Create wrapper to allow intergration within CodeSys
                this.ac30DeviceUC.DataContext = this.ac30ConfigurationVM;
                ac30DeviceWpfWrapper = new WpfUserControlWrapper(ac30DeviceUC,
                    Seldelio.Common.Properties.Resources.PC_Black16, PageName, PARAMPAGEIDENTIFIER, true);
                ac30DeviceWpfPage = new HostedWpfEditorPage(ac30DeviceWpfWrapper);
                ac30DeviceWpfPage.Disposed += new EventHandler(ac30DeviceWpfPage_Disposed);
                this.pages = null;
            }
            if (this.pages == null)
            {
                this.pages = new IEditorPage[] {
                                this.ac30DeviceWpfPage,
                                };
            }
        }

        private void ac30DeviceWpfPage_Disposed(object sender, EventArgs e)
        {
            if (ac30DeviceWpfPage != null)
            {
                // A new delegate for the same method and target compares equal, so this does
                // unsubscribe the handler.
                ac30DeviceWpfPage.Disposed -= new EventHandler(ac30DeviceWpfPage_Disposed);
                ac30DeviceWpfPage = null;
            }
        }

        public void Save(bool bCommit)
        {
            // persist the drive parameter set
            GetParameterSetProvider().Save();
        }

        internal void CloseProject()
        {
            this.ac30ConfigurationVM = null;
        }
        #endregion

        private static object lockObject = new object();
        public static System.Globalization.CultureInfo GetCoDeSysCultureIfItIsRunTime()
        {
            // The lock serialises reads of the culture, because every editor constructor calls
            // this.
            lock (lockObject)
            {
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentUICulture;
                if (ComponentManager.Singleton != null)
                {
                    if (!ComponentManager.Singleton.SameStartupCultureAsOS)
                        cultureInfo = ComponentManager.Singleton.SpecificStartupCulture;
                }
                return cultureInfo;
            }
        }

        private Guid FindApplicationObjectGuid(_3S.CoDeSys.Core.Objects.IMetaObjectStub parentDeviceMos)
        {
            // find object beneath the device object
            try
            {
                // Only the device's first sub-object is searched, and only its direct children. It
                // returns the first application object found, or Guid.Empty when there is none or
                // a lookup fails.
                if (parentDeviceMos.SubObjectGuids.Count<Guid>() > 0)
                {
                    _3S.CoDeSys.Core.Objects.IMetaObjectStub firstSubObjectMos = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, parentDeviceMos.SubObjectGuids[0]);
                    foreach (Guid subObjectChildGuid in firstSubObjectMos.SubObjectGuids)
                    {
                        _3S.CoDeSys.Core.Objects.IMetaObjectStub childMos = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetMetaObjectStub(ProjectHandle, subObjectChildGuid);
                        if (typeof(_3S.CoDeSys.ApplicationObject.IApplicationObject).IsAssignableFrom(childMos.ObjectType))
                        {
                            _3S.CoDeSys.Core.Objects.IMetaObject myMetaObject = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetObjectToRead(ProjectHandle, subObjectChildGuid);
                            return myMetaObject.Object.MetaObject.ObjectGuid;
                        }
                    }
                }
            }
            catch
            {
            }
            return System.Guid.Empty;
        }

        /// <summary>
        /// Returns the scope channel configuration stored on the device, or null when it is missing
        /// or the read fails. In the failure case the error is also shown.
        /// </summary>
        public static ScopeChannelConfigs AccessSerializationProperty(System.Guid deviceObjectGuid)
        {
            _3S.CoDeSys.Core.Objects.IMetaObject metaObjectIO = null;
            try
            {
                System.Guid prop_guid = new System.Guid("{089592AD-8A18-4720-B44D-D8D2243F781D}");
                int projectHandle = _3S.CoDeSys.Core.SystemInstances.Engine.Projects.PrimaryProject.Handle;
                metaObjectIO = _3S.CoDeSys.Core.SystemInstances.ObjectMgr.GetObjectToRead(projectHandle, deviceObjectGuid);

                if (metaObjectIO.GetProperty(prop_guid) != null)
                {
                    return metaObjectIO.GetProperty(prop_guid) as ScopeChannelConfigs;
                }
            }
            catch (System.Exception except)
            {
                if ((metaObjectIO != null) && metaObjectIO.IsToModify)
                    _3S.CoDeSys.Core.SystemInstances.ObjectMgr.SetObject(metaObjectIO, false, null);
                _3S.CoDeSys.Core.SystemInstances.Engine.MessageService.Error(except.Message);
            }
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The hosted control is disposed before the page that wraps it.
                if (this.ac30DeviceWpfPage != null)
                {
                    this.ac30DeviceWpfPage.Control.Dispose();
                    this.ac30DeviceWpfPage.Dispose();
                    this.ac30DeviceWpfPage = null;
                }

                if (ac30ConfigurationVM != null)
                {
                    ac30ConfigurationVM.Dispose();
                    ac30ConfigurationVM = null;
                }

                if (pages != null)
                {
                    // Each page is disposed and its slot replaced with a DummyEditor, so anything
                    // still holding the array never sees a null page.
                    for (int i = pages.Count() - 1; i >= 0; i--)
                    {
                        ((IDisposable)pages[i]).Dispose();
                        pages[i] = null;

                        pages[i] = new DummyEditor();
                    }
                    pages = null;
                }

                // When a frame is set, this can create a provider during disposal just so its
                // monitoring can be stopped.
                Seldelio.AP.Common.IParameterSetProvider paraSetProvider = GetParameterSetProvider();

                if (paraSetProvider != null && paraSetProvider.GetDataElements() != null)
                {
                    foreach (IDataElementNode deNode in paraSetProvider.GetDataElements())
                    {
                        deNode.StopMonitoring();
                    }
                }

                this.driveNetwork = null;
            }
        }
    }
}
