using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject;
using Seldelio.AP.Common;
using Seldelio.AP.Inverter.AC30Common.plugin.View.Windows;
using Seldelio.Common.Constants;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{


    public class DriveNetwork : IDriveNetwork5, IDisposable
    {

        #region Declarations
        Cursor cursor;
        ICoDeSysDeviceScan codeSysDeviceScan;           //Facade for the CoDeSys interfaces, perform device scan
        IDeviceObject deviceObject;                     //CoDeSys device object, defines the basic AC30 drive device
        IParameterSetProvider parameterSetProvider;     //Provides the parameter definitions, this is an instance of the DeviceHandler object
                                                        //but interface is used to break dependency on the actual device implementation
        IMessageService messageService;                 //Message service (for display messages in the output window)
        IOnlineManager onlineManager;
        IDriveReadWriteService3 driveReadWriteService;  //Facade for AP5 device data read/write interfaces

        IFirmwareVersionManager1 firmwareVersionManager;

        private SelectedDriveChangedCallback driveChangedCallback;
        private DetectionStatusCallback statusCallback;
        private DetectionCompleteCallback completeCallback;
        private DetectionProgressCallback progressCallback;
        private static bool changeOriginatedFromHere;
        private bool setActiveDeviceAfterScan = true;

        public event EventHandler DriveSelected;                //Fires when the selected drive is changed in the view


        private bool initializing = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct the drive network component.  Provides a network view (and access to the drives and a read and
        /// download capability.
        /// </summary>
        /// <param name="onlineManager">The CoDeSys online manager</param>
        /// <param name="messageService">The message service to use to publish messages to the CoDeSys message logging window</param>
        /// <param name="parameterSetProvider">Device object on which the AC30 drive mappings are loaded</param>
        /// <param name="firmwareVersionManager">The firmware version manager</param>
        /// <param name="cacheDrives">True to load the cached drives and select the drive matching the device address</param>
        public DriveNetwork(IOnlineManager onlineManager, IMessageService messageService, IParameterSetProvider parameterSetProvider, IFirmwareVersionManager firmwareVersionManager, bool cacheDrives)
        {
            // While this flag is true, a failed cache check during construction passes true to the
            // cached-drive reload.
            initializing = true;
            this.parameterSetProvider = parameterSetProvider;
            deviceObject = parameterSetProvider.GetDevice(false);

            this.onlineManager = onlineManager;
            this.messageService = messageService;
            this.firmwareVersionManager = firmwareVersionManager as IFirmwareVersionManager1;

            onlineManager.AfterDeviceLogin += onlineManager_AfterDeviceLogin;
            onlineManager.AfterDeviceLogout += onlineManager_AfterDeviceLogout;
            onlineManager.ApplicationStateChanged += onlineManager_ApplicationStateChanged;
            IsOkToStartDetection = true;
            ((CoDeSysDeviceScan)CodeSysDeviceScan).ActiveDeviceChanged += DriveNetwork_ActiveDeviceChanged;

            // Cache loading and the initial selection are best effort. Any failure, including a
            // null device, is swallowed so construction still completes.
            if (cacheDrives)
            {
                try
                {
                    CodeSysDeviceScan.GetCachedDrives();
               
                    var localDeviceObject = parameterSetProvider.GetDevice(false);
                    // With no stored address there is nothing to match, and no drive is
                    // preselected.
                    if (localDeviceObject.CommunicationSettings.Address != null)
                    {
                        SetSelectedDriveByDeviceAddress(localDeviceObject.CommunicationSettings.Address.ToString());
                    }
                }
                catch { }

            }

            //Create the device read write service here.  It's created independently of need by the drive network
            //component.  This maintains the CoDeSys dependency at the level of the drive network component.
            IOnlineDevice2 onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(parameterSetProvider.GetDevice(false).MetaObject.ObjectGuid) as IOnlineDevice2;

            driveReadWriteService = new DriveReadWriteService(onlineDevice, messageService);
            initializing = false;
        }

        private void DriveNetwork_ActiveDeviceChanged(object sender, EventArgs e)
        {
            // The static flag stops re-entry. Selecting a drive here can set the active device
            // again, which can raise ActiveDeviceChanged again. When a scan was started with
            // setActiveDeviceAfterScan false, changes of the active device do not move the
            // selection.
            if (changeOriginatedFromHere == false && setActiveDeviceAfterScan == true)
            {
                // Set before the call and cleared after it. The catch keeps an exception from
                // leaving the flag stuck at true, which would block every later change.
                changeOriginatedFromHere = true;
                try
                {
                    SetSelectedDriveByDeviceAddress(((CoDeSysDeviceScan)CodeSysDeviceScan).LastActiveDeviceAddress);
                }
                catch { }
                changeOriginatedFromHere = false;
            }

        }

        private void SetSelectedDriveByDeviceAddress(string deviceAddress)
        {
            try
            {
                foreach (IInverterDrive drive in CodeSysDeviceScan.FoundDrives)
                {

                    string driveAddress = drive.DeviceAddress.ToString();

                    // Only the first match is taken. Once SelectedDrive is set, every later drive
                    // in the loop is skipped.
                    if (SelectedDrive == null)
                    {
                        if (driveAddress.Substring(driveAddress.Length - 2, 2) == deviceAddress.Substring(deviceAddress.Length - 2, 2))
                        {
                            SelectedDrive = drive;
                        }

                    }

                }
            }
            catch { }
        }

        private void onlineManager_ApplicationStateChanged(object sender, OnlineEventArgs e)
        {
            if(SelectedDrive != null)
            {
                // The application state is copied before the drive info is repopulated, so the
                // refresh sees the new state. With no selected drive the event is ignored.
                SelectedDrive.ApplicationState = onlineManager.GetApplication(e.GuidObject).ApplicationState;
                SelectedDrive.PopulateDriveInfo((IOnlineDevice)OnlineDevice, null, messageService);

            }
        }

        private void onlineManager_AfterDeviceLogout(object sender, OnlineEventArgs e)
        {
            if (SelectedDrive != null)
            {
                // Only login and logout of this component's own device object change the connected
                // state. Events for other devices in the project are ignored.
                if (e.GuidObject == deviceObject.MetaObject.ObjectGuid)
                {
                    SelectedDrive.Connected = false;
                    parameterSetProvider.IsDeviceOnline = false;
                }
            }
        }

        private void onlineManager_AfterDeviceLogin(object sender, OnlineEventArgs e)
        {
            if (SelectedDrive != null)
            {
                if (e.GuidObject == deviceObject.MetaObject.ObjectGuid)
                {
                    SelectedDrive.Connected = true;
                    parameterSetProvider.IsDeviceOnline = true;
                    // The cast assumes the selected drive implements IInverterDrive10. Any other
                    // drive type gives null here and an exception on the next line.
                    var ac30Drive = SelectedDrive as IInverterDrive10;

                    //login can report as successful when device is connected by wrong IP address
                    if (ac30Drive.BasicDriveParameters.Count == 0)
                    {
                        AddToBasicDriveParameters(Tag.IPAddress);
                        AddToBasicDriveParameters(Tag.FirmwareVersion);
                        AddToBasicDriveParameters(Tag.PowerStackFitted);
                        AddToBasicDriveParameters(Tag.IOOptionFitted);
                        AddToBasicDriveParameters(Tag.CommsFitted);
                        // H8067 drives get no system-option parameter, and below they also get no
                        // system-option or low-voltage diagnostics.
                        if (ac30Drive.DriveTypeEnum != DriveTypes.H8067)
                            AddToBasicDriveParameters(Tag.SystemOptionFitted);
                        AddToBasicDriveParameters(Tag.CoDeSysApplicationName);
                        AddToBasicDriveParameters(Tag.ApplicationName);
                    }

                    if (ac30Drive.DiagnosticParameters.Count == 0)
                    {
                        AddToDiagnosticParameters(Tag.CommsDiagnostic);
                        AddToDiagnosticParameters(Tag.IOOptionDiagnostic);
                        AddToDiagnosticParameters(Tag.DriveDiagnostic);
                        if (ac30Drive.DriveTypeEnum != DriveTypes.H8067)
                        {
                            AddToDiagnosticParameters(Tag.SystemOptionStatus);
                            AddToDiagnosticParameters(Tag.LowVoltageDiagnostic);
                        }
                        AddToDiagnosticParameters(Tag.PhaseLossStatus);
                    }

                    if (ac30Drive.DriveSetpointParameters.Count == 0)
                    {
                        AddToDriveSetpointParameters(Tag.SequencingState);
                        AddToDriveSetpointParameters(Tag.LocalReference);
                        AddToDriveSetpointParameters(Tag.AppReference);
                        AddToDriveSetpointParameters(Tag.CommsReference);
                        AddToDriveSetpointParameters(Tag.Reference);
                        AddToDriveSetpointParameters(Tag.ActualSpeedPercent);
                    }
                }
            }
        }

        private void AddToDriveSetpointParameters(long parameterId)
        {
            // Linear search of all data elements per ID. Only the first element with the ID is
            // used, and none is added if it is missing.
            IDataElementNode el = parameterSetProvider.GetDataElements().Where(p => p.ParameterId == parameterId).FirstOrDefault();
            if (el != null)
                ((IInverterDrive2)SelectedDrive).DriveSetpointParameters.Add(el);
        }

        private void AddToDiagnosticParameters(long parameterId)
        {
            IDataElementNode el = parameterSetProvider.GetDataElements().Where(p => p.ParameterId == parameterId).FirstOrDefault();
            if (el != null)
                ((IInverterDrive2)SelectedDrive).DiagnosticParameters.Add(el);
        }

        private void AddToBasicDriveParameters(long parameterId)
        {
            IDataElementNode el = parameterSetProvider.GetDataElements().Where(p => p.ParameterId == parameterId).FirstOrDefault();
            if(el != null)
                ((IInverterDrive2)SelectedDrive).BasicDriveParameters.Add(el);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the code sys device scan instance.
        /// </summary>
        public ICoDeSysDeviceScan CodeSysDeviceScan
        {
            get
            {
                // Lazily creates the scanner on first access and hooks scan completion exactly
                // once. Dispose unhooks it and nulls the field, so a later access creates a fresh
                // scanner.
                if (codeSysDeviceScan == null)
                {
                    codeSysDeviceScan = new CoDeSysDeviceScan(parameterSetProvider, onlineManager, messageService);
                    codeSysDeviceScan.DriveScanComplete += codeSysDeviceScan_DriveScanComplete;
                }
                return codeSysDeviceScan;
            }
        }

        public IFirmwareVersionManager1 FirmwareVersionManager
        { get => firmwareVersionManager; set => firmwareVersionManager = value; }



        /// <summary>
        /// Gets or sets the selected drive.
        /// </summary>
        private IInverterDrive selectedDrive = null;
        public IInverterDrive SelectedDrive
        {
            get
            {
                return selectedDrive;
            }
            set
            {
                // While the selected drive is connected, the assignment is ignored. The callback
                // and the DriveSelected event below still fire, so listeners are notified even
                // when nothing changed.
                if (!DriveConnected) //Cannot change selection if a drive is already selected & connected
                {
                    // The field is assigned before validation. GetDriveInfo and SetActiveDevice
                    // read selectedDrive, and it is reset to null below if the drive cannot be
                    // used.
                    selectedDrive = value;

                    if (selectedDrive != null)
                    {
                        DeselectAllDrives();
                        selectedDrive.IsSelected = true;
                        ((IInverterDrive1)selectedDrive).IsDownloadRequired = null;
                        ((IInverterDrive1)selectedDrive).IsParameterReadOk = null;


                        // The previous override cursor is restored in finally, so an exception
                        // from the scan calls still leaves the cursor as the caller had it.
                        Cursor lastCursor = Mouse.OverrideCursor;
                        Mouse.OverrideCursor = Cursors.Wait;
                        try
                        {
                            bool cacheValid = true;
                            if (selectedDrive.Cached)//For cached drives, check the cached drives exist before select the drive
                            {
                                cacheValid = CodeSysDeviceScan.CheckCachedDriveExists(selectedDrive);
                            }


                            if (cacheValid)
                            {
                                // The cached flag is cleared before querying the drive. A failed
                                // query then reloads the cache list and drops the selection
                                // instead of leaving a half-valid cached entry selected.
                                selectedDrive.Cached = false;
                                if (CodeSysDeviceScan.GetDriveInfo(selectedDrive))
                                {
                                    SetActiveDevice();
                                }
                                else
                                {
                                    selectedDrive.IsSelected = false;
                                    ((CoDeSysDeviceScan)CodeSysDeviceScan).GetCachedDrives(false);
                                    selectedDrive = null;
                                }

                            }
                            else
                            {
                                selectedDrive.IsSelected = false;
                                ((CoDeSysDeviceScan)CodeSysDeviceScan).GetCachedDrives(initializing);
                                selectedDrive = null;
                            }

                        }
                        finally
                        {
                            Mouse.OverrideCursor = lastCursor;
                        }                        
                    }                    
                }

                if (driveChangedCallback != null)
                    driveChangedCallback();

                if (DriveSelected != null)
                    DriveSelected(this, new EventArgs());


            }
        }

        /// <summary>
        /// Clear IsSelected for all drives.
        /// </summary>
        private void DeselectAllDrives()
        {
            if (Drives != null)
            {
                foreach (IInverterDrive drive in Drives)
                {
                    drive.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Looked up on every access from the provider's current device, so it follows
        /// ReconfigureParameterSetProvider. This differs from the read/write service created in the
        /// constructor.
        /// </summary>
        public IOnlineDevice2 OnlineDevice => onlineManager.GetOnlineDevice(parameterSetProvider.GetDevice(false).MetaObject.ObjectGuid) as IOnlineDevice2;

        /// <summary>
        /// Gets the collection that contains all AC30 drives found during network scan.
        /// Uses CoDeSys driver to poll network searching for AC30 drives, result is externalised as the
        /// IManagedDrive inferface, this is expose the devices to the drive collection observable collection
        /// </summary>
        public ObservableCollection<IInverterDrive> Drives
        {
            get
            {
                return CodeSysDeviceScan.FoundDrives;
            }
        }

        /// <summary>
        /// Returns the instance of the parameter chane manager or an empty instance if there is no
        /// parameter handler available (now the default type doesn't have a handler)
        /// </summary>
        public IParameterChangeManager ParameterChangeManager
        {
            get
            {
                // Both manager properties return null when the provider does not implement the
                // matching factory interface. Callers must check for null.
                if (parameterSetProvider is IParameterChangeManagerFactory)
                    return ((IParameterChangeManagerFactory)parameterSetProvider).ParameterChangeManager;

                return null;
            }
        }
        public IParameterDefaultsManager ParameterDefaultsManager
        {
            get
            {
                if (parameterSetProvider is IParameterDefaultsManagerFactory)
                    return ((IParameterDefaultsManagerFactory)parameterSetProvider).ParameterDefaultsManager;

                return null;
            }
        }
                

        /// <summary>
        /// Returns true if a drive is selected in the DriverNetwork view.
        /// </summary>
        public bool DriveConnected
        {
            get
            {
                // False when no drive is selected, which is what allows selection changes and new
                // scans.
                if (SelectedDrive != null)
                    return SelectedDrive.Connected;
                else
                    return false;
            }
        }

        /// <summary>
        /// Okay to start detection operation.  False if one is already in progress.
        /// </summary>
        public bool IsOkToStartDetection { get; set; }

        /// <summary>
        /// Okay to start read operation.  False if one is already in progress
        /// </summary>
        public bool IsOkToStartRead { get; set; }

        #endregion


        #region Public Methods

        /// <summary>
        /// Create an offline drive.
        /// </summary>
        public void CreateOfflineDrive()
        {
            // Writes the field directly, bypassing the setter. No selection checks, callbacks or
            // DriveSelected event are triggered.
            selectedDrive = new AC30Drive();
        }

        public void RegisterDetectionCallbackEvents(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, DetectionProgressCallback progressCallback)
        {
            // Delegates are combined, so registering the same handler twice makes it run twice.
            // Unregister the same number of times to remove it.
            this.statusCallback += statusCallback;
            this.completeCallback += completeCallback;
            this.progressCallback += progressCallback;
        }

        public void UnRegisterDetectionCallbackEvents(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, DetectionProgressCallback progressCallback)
        {
            this.statusCallback -= statusCallback;
            this.completeCallback -= completeCallback;
            this.progressCallback -= progressCallback;
        }

        /// <summary>
        /// Starts the drive detection.
        /// </summary>
        /// <param name="statusCallback">The status callback.</param>
        /// <param name="completeCallback">The complete callback.</param>
        /// <param name="setActiveDeviceAfterScan">false to prevent active device change after scan.  Default is true.</param>
        public void StartDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, bool setActiveDeviceAfterScan = true)
        {
            // Stored for the ActiveDeviceChanged handler. The value stays in effect for later
            // scans until another call to this overload changes it.
            this.setActiveDeviceAfterScan = setActiveDeviceAfterScan;
            StartDriveDetection(statusCallback, completeCallback);
        }

        public void StartDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback)
        {
            try
            {

                Trace.WriteLine("AC30:StartDriveDetection");
                // A scan is refused while a drive is connected. Clearing the selection first fires
                // the changed callback and the DriveSelected event before scanning starts.
                if (DriveConnected == false)
                {
                    SelectedDrive = null;
                    // Cleared here and set back to true only when the scanner raises
                    // DriveScanComplete.
                    IsOkToStartDetection = false;
                    CodeSysDeviceScan.StartDeviceDetection(statusCallback, completeCallback);
                }
            }
            catch {

            }
        }
        public void StartDriveDetection(bool setActiveDeviceAfterScan = true)
        {
  
        }

        public bool StartTcpIpDriveDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback)
        {
            try
            {
                var ipAddressWindow = new IpAddressCW("Enter Drive's IP Address", OptionsHelper.LastTcpIpAddress);
                // Value throws if the dialog result is null. The catch turns that, and any scan
                // start failure, into a false return.
                if (ipAddressWindow.ShowDialog().Value)
                {
                    if (DriveConnected == false)
                    {
                        SelectedDrive = null;
                        IsOkToStartDetection = false;
                        // The entered address is remembered as the next dialog default only when a
                        // scan is actually started.
                        OptionsHelper.LastTcpIpAddress = ipAddressWindow.IpAddress.ToString();
                        // The cast requires a scanner that supports address-based detection. The
                        // result reports whether the scan started.
                        return ((ICoDeSysDeviceScan1)CodeSysDeviceScan).StartDeviceDetection(statusCallback, completeCallback, ipAddressWindow.IpAddress);
                    }
                }
            }
            catch { }

            return false;
        }


        /// <summary>
        /// Initiates a network scan for AC30 drives.  Drives that are found are holded within the DriverCollection
        /// property.  Scan operation typicaly takes up to 30 seconds.  This is an escalation from the previous
        /// implementation that was based on Engineering Services and the generic ECAT scanner. Progress indication is
        /// moved into the component implementation rather than UI code.
        /// <p>In addition, the library uses plug-in components and can now be scan using only these components
        /// rather than the full environment.
        /// </summary>
        public void StartDriveDetection()
        {
            // The wait cursor set here is restored in the scan-complete handler, or at once if
            // detection is skipped or throws.
            cursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {


                if (DriveConnected == false)
                {
                    SelectedDrive = null;
                    IsOkToStartDetection = false;
                    CodeSysDeviceScan.StartDeviceDetection(statusCallback, completeCallback);
                }
                else
                {
                    Mouse.OverrideCursor = cursor;
                }
            }
            catch { Mouse.OverrideCursor = cursor; }
        }

        /// <summary>
        /// This operation has now been deprecated as the CoDeSys interfaces no longer support
        /// downloading an application to the an embedded system without a user interface prompt.
        /// If you are using AP4,  consider using the functionality in FileServices.
        /// If you are using AP5, setup the parameter values in the Targetframework device object
        /// and use the save objects operation (IFileServices4?)
        /// </summary>
        [Obsolete]
        public void StartDriveRead()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// This operation has now been deprecated.  Use AC30Drive.SelectedFirmwareVersion
        /// and the firmware image manager to find the target firmware image.
        /// 
        /// </summary>
        [Obsolete]
        public IInverterDrive DestinationDrive { get; set; }

        /// <summary>
        /// This interface has now been made obsolete.  It is not possible to report read progress to
        /// an external application.  A different approach is used for download the necessary dat nto
        /// the drive.  See the following downloader components for examples:
        /// 
        /// - IFirmwareDownLoader4 FlashDataDownLoad()
        /// - IFirmwareDebugDownLoader3 DebugDataDownLoad()
        /// - IFirmwareSysParamDownLoader2 SysParamDownLoad()
        /// </summary>
        [Obsolete]
        public int DetectionProgress
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// This interface has now been made obsolete.  It is not possible to report read progress to
        /// an external application.  A different approach is used for download the necessary dat nto
        /// the drive.  See the following downloader components for examples:
        /// 
        /// - IFirmwareDownLoader4 FlashDataDownLoad()
        /// - IFirmwareDebugDownLoader3 DebugDataDownLoad()
        /// - IFirmwareSysParamDownLoader2 SysParamDownLoad()
        /// </summary>
        [Obsolete]
        public int ReadProgress
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void RegisterSelectedDriveChangedCallback(SelectedDriveChangedCallback driveChangedCallback)
        {
            // Replaces any earlier callback rather than adding to it.
            this.driveChangedCallback = driveChangedCallback;
        }

        public void UpdateDeviceDetectionProgress()
        {
            if (progressCallback != null)
                progressCallback();
        }

        void codeSysDeviceScan_DriveScanComplete(object sender, EventArgs e)
        {
            IsOkToStartDetection = true;
            // Restores the cursor saved by the parameterless StartDriveDetection. After scans
            // started by the other overloads this field may hold an older value.
            Mouse.OverrideCursor = cursor;
        }

        private void SetActiveDevice()
        {
            IDeviceObject activeDevice;

            // The project device is handled differently by host executable. The two named
            // standalone tools fetch the device with true, update the communication settings only
            // when gateway or address differ, and always save the project. Every other host
            // fetches with false and overwrites the settings without saving.
            string entryAssemblyLocation = System.Reflection.Assembly.GetEntryAssembly().Location;

            //do not change ActiveDevice if we are running PDQ
            if (entryAssemblyLocation.ToLowerInvariant().EndsWith("seldelio drive quicktool.exe") ||
                entryAssemblyLocation.ToLowerInvariant().EndsWith("pdq.exe")
                )
            {

                activeDevice = parameterSetProvider.GetDevice(true);

                // Comparing address strings avoids writing and dirtying the settings when the same
                // drive is selected again.
                if (activeDevice.CommunicationSettings.Gateway != selectedDrive.Gateway.GatewayGuid ||
                    activeDevice.CommunicationSettings.Address.ToString() != selectedDrive.DeviceAddress.ToString())
                {
                    // The cast throws if the drive's gateway GUID is null.
                    activeDevice.CommunicationSettings.Gateway = (Guid)selectedDrive.Gateway.GatewayGuid;
                    activeDevice.CommunicationSettings.Address = selectedDrive.DeviceAddress;
                }

                //always save the project
                parameterSetProvider.Save();


            }
            else
            {
                activeDevice = parameterSetProvider.GetDevice(false);
                activeDevice.CommunicationSettings.Gateway = (Guid)selectedDrive.Gateway.GatewayGuid;
                activeDevice.CommunicationSettings.Address = selectedDrive.DeviceAddress;
            }
        }


        public ICommand StartDetectionCommand
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public ICommand StartReadCommand
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        #endregion



        #region IDisoposable Implementation
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            //
            // Dispose of each drive in the collection prior to setting the Drive reference to null.
            // This is the object model that is created by CoDeSys to model the device.  Mean to cleanup
            // the library is that implements this.
            //
            foreach (IInverterDrive drive in Drives)
            {
                if (drive != null)
                    ((IDisposable)drive).Dispose();
            }

            // After this the instance cannot be reused. Most members dereference these fields
            // without null checks.
            parameterSetProvider = null;

            if (onlineManager != null)
            {
                onlineManager.AfterDeviceLogin -= onlineManager_AfterDeviceLogin;
                onlineManager.AfterDeviceLogout -= onlineManager_AfterDeviceLogout;
                onlineManager.ApplicationStateChanged -= onlineManager_ApplicationStateChanged;
                onlineManager = null;
            }

            if (codeSysDeviceScan != null)
            {
                ((CoDeSysDeviceScan)codeSysDeviceScan).ActiveDeviceChanged -= DriveNetwork_ActiveDeviceChanged;

                codeSysDeviceScan.DriveScanComplete -= codeSysDeviceScan_DriveScanComplete;
                codeSysDeviceScan = null;
            }

            if (driveReadWriteService != null)
            {
                ((IDisposable)driveReadWriteService).Dispose();
                driveReadWriteService = null;
            }
        }

        /// <summary>
        /// Reconfigures the parameter set provider on this instance. 
        /// Used when the parameter set provider has been switched after
        /// constructing the DriveNetwork.  This is only used by the
        /// Embedded finger plugin when the user switches from System
        /// Calibration to Basic Setup and back again.
        /// </summary>
        /// <param name="parameterSetProvider">The new parameter set provider</param>
        public void ReconfigureParameterSetProvider(IParameterSetProvider parameterSetProvider)
        {
            // Only the provider is replaced. deviceObject and the read/write service keep the
            // device taken at construction, so login and logout matching still uses the old
            // device.
            this.parameterSetProvider = parameterSetProvider;
        }

        public List<IGateway> GetGateways()
        {
            var gatewayarray = onlineManager.GetGateways();
            // Copies the gateway array into a new list. Changes to the list do not affect the
            // online manager.
            return gatewayarray.ToList();

        }

        public void RemoveGateWay(IGateway gateway)
        {
            var activeDevice = parameterSetProvider.GetDevice(true);
            // The gateway is disconnected and its device cache cleared before its drives are
            // removed from the list and from the online manager.
            if (gateway.IsConnected)
                gateway.Disconnect();
            gateway.ClearDeviceCache();
            // Iterates from the end so RemoveAt does not shift indices not yet visited. Each
            // removed drive is disposed before its slot is nulled and removed.
            int i = Drives.Count - 1;
            for (;i >= 0; i--)
            {
                if (Drives[i].Gateway.GatewayGuid == gateway.GatewayGuid)
                {
                    ((IDisposable)Drives[i]).Dispose();
                    Drives[i] = null;
                    Drives.RemoveAt(i);
                }
            }
            onlineManager.RemoveGateway(gateway.GatewayGuid);

            // Clearing goes through the setter, so a drive that is still connected stays selected.
            // The callbacks fire either way, and the project is then saved.
            SelectedDrive = null;
            parameterSetProvider.Save();
        }



        public bool FlashSelectedDriveGKP()
        {
            // The read/write service receives null if the selected drive does not implement
            // IInverterDrive7.
            if (SelectedDrive != null)
                return driveReadWriteService.FlashDriveGKP(SelectedDrive as IInverterDrive7);

            return false;
        }

        public void RefreshSelectedDrive(IOnlineDevice onlineDevice)
        {
            try
            {
                // Any failure, including a null selected drive, is swallowed. DriveSelected is
                // raised only after a successful refresh.
                SelectedDrive.PopulateDriveInfo(onlineDevice, null, messageService);

                if (DriveSelected != null)
                    DriveSelected(this, new EventArgs());

            }
            catch (Exception)
            {

            }

        }

        #endregion
    }
}
