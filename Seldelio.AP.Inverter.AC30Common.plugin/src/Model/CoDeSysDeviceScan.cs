using System;
using System.Collections.Generic;
using System.Linq;
using Seldelio.AP.Common;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.DeviceCommunicationEditor;
using _3S.CoDeSys.Core;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Factories;
using System.Collections.ObjectModel;
using System.Net;
using System.Globalization;
using System.Diagnostics;
using _3S.CoDeSys.Core.Components;
using System.IO.Ports;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Finds drives through the CODESYS gateways, keeps them unique per address and gateway, and
    /// sorts them by device address.
    /// </summary>
    public class CoDeSysDeviceScan : ICoDeSysDeviceScan1
    {
        #region Member variables
        private bool isDetectionRunning = false;
        private ObservableCollection<IInverterDrive> foundDrives = new ObservableCollection<IInverterDrive>();
        private DetectionStatusCallback statusCallback;
        private DetectionCompleteCallback completeCallback;
        private IOnlineManager onlineManager;
        private List<IGateway> gateways;
        private IDeviceObject device;
        private readonly static object GetDriveInfoLock = new object();
        private IParameterSetProvider parameterSetProvider;
        private IMessageService messageService;
        
        #endregion

        public bool IsDetectionRunning { get { return this.isDetectionRunning; } }
        public ObservableCollection<IInverterDrive> FoundDrives { get { return this.foundDrives; } }

        public event EventHandler DriveScanComplete;

        public string LastActiveDeviceAddress
        {
            get
            {
                return lastActiveDeviceAddress;
            }
            private set
            {
                lastActiveDeviceAddress = value;
                if (ActiveDeviceChanged != null)
                {
                    ActiveDeviceChanged(this, null);
                }
            }
        }

        string lastActiveDeviceAddress;
        public event EventHandler ActiveDeviceChanged;

        public CoDeSysDeviceScan(IParameterSetProvider parameterSetProvider, IOnlineManager onlineManager, IMessageService messageService)
        {
            this.parameterSetProvider = parameterSetProvider;
            this.device = parameterSetProvider.GetDevice(false);
            this.onlineManager = onlineManager;
            this.messageService = messageService;
      }

        /// <summary>
        /// Start a network scan. All drives (of all types) on the default gateway (tcpip) will be found.
        /// Multiple networks are not supported
        /// </summary>
        /// <param name="statusCallback"></param>
        /// <param name="completeCallback"></param>
        public void StartDeviceDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback)
        {
            this.StartDeviceDetection(statusCallback, completeCallback, null);
        }

        /// <summary>
        /// Returns true only when an asynchronous scan or resolve was started; completion events
        /// then fire from the gateway callbacks instead of here.
        /// </summary>
        public bool StartDeviceDetection(DetectionStatusCallback statusCallback, DetectionCompleteCallback completeCallback, IPAddress ipaddress = null)
        {
            // Clear up previously  scanned drives, if any
            ClearDownDrives();

            // Setup Scan Progress trackers
            isDetectionRunning = true;
            this.statusCallback = statusCallback;
            this.completeCallback = completeCallback;

            // Call status callback
            if (this.statusCallback != null)
            {
                this.statusCallback();
            }

            // Create new gateways if dynamic tcp is enabled.
            GetOrCreateTcpIpGateway(true);

            // Scan gateways
             return ScanGateways(ipaddress);
        }

        /// <summary>
        /// Cleans up drives from the found drives collection
        /// </summary>
        private void ClearDownDrives()
        {
            // Dispose of existing drives
            while (FoundDrives.Count > 0)
            {
                FoundDrives[0].Dispose();
                FoundDrives[0] = null;
                FoundDrives.RemoveAt(0);
            }
        }
        private void SetActiveDevice_FromOptions()
        {
        }

        /// <summary>
        /// Rebuilds the list from the gateway caches without going on the network.
        /// </summary>
        public void GetCachedDrives()
        {
            GetCachedDrives(true);
        }

        public void GetCachedDrives(bool markAsCached)
        {
            // Clear is called without disposing the drives, unlike ClearDownDrives.
            foundDrives.Clear();
            
            //get the gateways but don't clear and don't reset the runtime cache
            this.GetOrCreateTcpIpGateway(false);

            // Query the cached devices for each gateway and populate the list of found drives
            foreach (IGateway gateway in gateways)

                foreach (ITargetDescription targetDescription in gateway.GetCachedDevices().OrderBy(d => d.Name))
                {
                    IInverterDrive drive = new AC30Drive(targetDescription, parameterSetProvider,true);
                    drive.Cached = markAsCached;
                    drive.Gateway = gateway;
                    //ensure unique and ordered by ip
                    if (!foundDrives.Contains(drive, new InverterDriveEqualityComparer()))
                    {
                        Comparison<IInverterDrive> comparer = (s1, s2) => { return CompareDeviceAddress(s1.DeviceAddress, s2.DeviceAddress); };
                        foundDrives.InsertSorted(drive, comparer);
                    }
                }
        }

        /// <summary>
        /// Gets the gateways from the OnlineManager or tries to create a new one if non exist
        /// </summary>
        private void GetOrCreateTcpIpGateway(bool clearCache)
        {
            try
            {
                // Get the gateways which codesys found
                if (onlineManager != null)
                {
                    // Only when this list is empty is a default TCP/IP gateway created, so an
                    // existing gateway of any type prevents one being added.
                    gateways = onlineManager.GetGateways().ToList<IGateway>();
                    // If no gateways found, create a default one
                    if (gateways.Count==0)
                    {
                        CreateANewTcpIPGateway();
                    }
               
                }

                // Any exception here is only traced, so a failure leaves the gateways list as it
                // was before.
                if (clearCache)
                {
                    // Clear the runtime cache for all gateways
                    foreach (IGateway gateway in gateways)
                    {
                        gateway.ClearDeviceCache();
                    }
                }
                
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Create a new Tcp/Ip gateway for scanning for devices.
        /// </summary>
        private void CreateANewTcpIPGateway()
        {
            try
            {
                List<IGatewayDriver> gatewayDrivers = new List<IGatewayDriver>();
                gatewayDrivers.AddRange(onlineManager.GetGatewayDrivers());

                foreach (IGatewayDriver gatewayDriver in gatewayDrivers)
                {
                    Trace.WriteLine("AC30:GatewayDriver " + gatewayDriver.Name);
                    // Only the driver named exactly "TCP/IP" is used; the first match ends the
                    // loop.
                    if (gatewayDriver.Name == "TCP/IP")
                    {
                        // Create a gateway
                        IGateway newGateway = onlineManager.AddGateway(GetGatewayName(), gatewayDriver.DriverGuid, gatewayDriver.CreateParams());

                        if (newGateway == null)
                        {
                            Trace.WriteLine("AC30:GatewayDriver == null");
                            break;
                        }
                        Trace.WriteLine("AC30:GatewayDriver created"); 

                        // Add the gateway to the list of gateways
                        gateways.Add(newGateway);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("AC30:CreateANewTcpIPGateway");
                Trace.WriteLine(e);
            }
        }

        /// <summary>
        /// Scan each gateway on the network for devices
        /// </summary>
        private bool ScanGateways(IPAddress iPAddress = null)
        {
            bool nothingStarted=true;
            try
            {
                // Scan with each gateway
                foreach (IGateway2 gateway in gateways)
                {
                    try
                    {
                        // Connect the gateway
                        gateway.Connect();
                    }
                    catch (System.InvalidOperationException ex)
                    {
                        //probably comms port in use
                        messageService.Error(ex.Message);
                        // A failed connect leaves the result unchanged; the IsConnected check
                        // below decides whether this gateway is scanned.
                    }
                    catch(Exception ex)
                    {
                        messageService.Error(ex.Message);
                    }

                    // Scan if connected
                    if (gateway.IsConnected)
                    {
                        // With no address the whole network is enumerated; with an address only
                        // that device is resolved.
                        if (iPAddress == null)
                        {
                            nothingStarted = false;
                            // Scan the network for devices for the gateway
                            gateway.BeginEnumDevices(EnumDeviceCallback, EnumDevicesComplete, gateway);
                        }
                        else
                        {
                            IDeviceAddressHandler2 deviceAddressHandler = ComponentManager.Singleton.CreateInstance<IDeviceAddressHandler2>(new Guid("{E4609750-8D7E-4eff-A0C5-98572176C1AF}"));
                            // The IP address is turned into a CODESYS device address on port
                            // 11740.
                            IDeviceAddress deviceAddress = deviceAddressHandler.GetDeviceAddressForIPAddress(iPAddress, 11740, gateway);
                            if (deviceAddress != null)
                            {
                                nothingStarted = false;
                                gateway.Connect();
                                // Each hex component of the device address becomes two big-endian
                                // bytes, so 15 components at most fit in the 32-byte buffer.
                                byte[] data = new byte[32];
                                string remainingAddress = deviceAddress.ToString();
                                int dotindex = -1;
                                int addressComponent = -1;
                                byte i = 0;
                                while (i < 15)
                                {
                                    if (remainingAddress.Contains("."))
                                    {
                                        dotindex = remainingAddress.IndexOf(".");
                                    }
                                    else
                                    {
                                        dotindex = remainingAddress.Length;
                                    }
                                    // Each dot-separated component is parsed as hex, so "1A.3"
                                    // fills bytes 0x00 0x1A 0x00 0x03.
                                    addressComponent = Convert.ToUInt16(remainingAddress.Substring(0, dotindex), 16);
                                    data[2 * i] = (byte)(addressComponent >> 8);
                                    data[2 * i + 1] = (byte)addressComponent;

                                    if (dotindex >= remainingAddress.Length)
                                    {
                                        break;
                                    }
                                    remainingAddress = remainingAddress.Substring(dotindex + 1);

                                    i++;
                                }
                                // Converts the last component index into a count; with two
                                // components i ends at 1 and 2 is passed.
                                i++;
                                gateway.BeginResolveAddress(i, data, EnumDeviceCallback, ResolveAddressComplete, gateway);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // On an exception completion fires here, and again below if nothing was started,
                // so listeners may be called twice.
                FireCompletionEvents();
                messageService.Error(e.Message);
                Trace.WriteLine("AC30:ScanGateway");
                Trace.WriteLine(e);

            }
            // Completion fires at once when nothing asynchronous was started, so callers are never
            // left waiting.
            if (nothingStarted)
            {
                isDetectionRunning = false;
                FireCompletionEvents();
                // There are no gateways or gateways aren't yet connected.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Order is fixed: status callback, then the DriveScanComplete event, then the completion
        /// callback.
        /// </summary>
        private void FireCompletionEvents()
        {
            if (statusCallback != null)
            {
                statusCallback();
            }

            if (DriveScanComplete != null)
                DriveScanComplete(this, new EventArgs());

            if (completeCallback != null)
            {
                completeCallback();
            }
        }
        /// <summary>
        /// Enum devices Callback. 
        /// </summary>
        /// <param name="description"></param>
        /// <param name="asyncResult"></param>
        private void EnumDeviceCallback(ITargetDescription description, IAsyncResult asyncResult)
        {
            IGateway gateway = asyncResult.AsyncState as IGateway;
           
            if (gateway != null)
            {
                // Only device types listed in the DeviceDeviceTypeIdentification setting are
                // added; other devices found are ignored.
                if (Seldelio.AP.Inverter.AC30Common.plugin.Properties.Settings.Default.DeviceDeviceTypeIdentification.Contains(description.Ident.Type.ToString()))
                {
                    IInverterDrive drive=new AC30Drive(description,parameterSetProvider,false);
                    drive.Gateway = gateway;
                    //ensure unique and ordered by ip
                    if (!foundDrives.Contains(drive, new InverterDriveEqualityComparer()))
                    {
                        Comparison<IInverterDrive> comparer = (s1, s2) => { return CompareDeviceAddress(s1.DeviceAddress, s2.DeviceAddress); };
                        foundDrives.InsertSorted(drive, comparer);

                        //to speed up detection cache the descriptions (where we only want the desc to be cached not the online version)
                        gateway.AddDeviceToCache(description);

                        if (statusCallback != null)
                        {
                            statusCallback();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Compares the device address of two IID's
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        private int CompareDeviceAddress(IDeviceAddress first, IDeviceAddress second)
        {

            try
            {
                long firstAddressValue = long.Parse(first.ToString().Replace(".", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
                long secondAddressValue = long.Parse(second.ToString().Replace(".", ""), System.Globalization.NumberStyles.AllowHexSpecifier);
				return firstAddressValue.CompareTo(secondAddressValue);

            }catch{return 0;}

        }

        /// <summary>
        /// Enum devices Complete Callback. 
        /// </summary>
        /// <param name="asyncResult"></param>
        private void EnumDevicesComplete(IAsyncResult asyncResult)
        {
            IGateway2 gateway = asyncResult.AsyncState as IGateway2;
            gateway.EndEnumDevices(asyncResult);
            ScanComplete();
        }

        private void ResolveAddressComplete(IAsyncResult asyncResult)
        {
            IGateway2 gateway = asyncResult.AsyncState as IGateway2;
          
            gateway.EndResolveAddress(asyncResult);
            ScanComplete();
        }

        /// <summary>
        /// The running flag is cleared before the events fire, so handlers already see detection as
        /// finished.
        /// </summary>
        private void ScanComplete()
        {
            isDetectionRunning = false;
            FireCompletionEvents();
            SetActiveDevice_FromOptions();
        }

        /// <summary>
        /// Verifies that the drive is still on the network.
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public bool CheckCachedDriveExists(IInverterDrive drive)
        {
            bool driveExists;
            IOnlineDevice onlineDevice = null;
            try
            {
                // Create online device
                onlineDevice = onlineManager.CreateOnlineDevice(drive.Gateway.Name, drive.DeviceAddress);
                // Connect
                try
                {
                    onlineDevice.Connect();
                    driveExists = onlineDevice.IsConnected;
                }
                catch
                {
                    driveExists = false; // do nothing - connect failed
                }

                // If connected disconnect and remove cached status
                if (driveExists)
                {
                    onlineDevice.Disconnect();
                    drive.Cached = false;
                }
                else
                {
                    foundDrives.Remove(drive);
                }
            }
            catch
            {
                // A failure outside the connect attempt returns false without removing the drive.
                return false;
            }
            finally
            {
                // Make sure we are disconnected and disposed
                if (onlineDevice != null)
                {
                    if (onlineDevice.IsConnected)
                    {
                        onlineDevice.Disconnect();
                    }

                    onlineDevice.Dispose();
                    onlineDevice = null;
                }
            }

            return driveExists;
        }

        public bool GetDriveInfo(IInverterDrive drive)
        {
            try
            {
                // The static lock lets only one drive-info read run at a time across all
                // instances.
                lock (GetDriveInfoLock)
                {
                    // A drive with no gateway cannot be reached and is reported as not read.
                    if (drive.Gateway == null)
                        return false;
                    IOnlineDevice onlineDevice = onlineManager.CreateOnlineDevice(drive.Gateway.Name, drive.DeviceAddress);
                    if (onlineDevice == null)
                    {
                        return false;
                    }
                    try
                    {
                        // Connect
                        if (!onlineDevice.IsConnected)
                        {
                            onlineDevice.Connect();
                        }

                        // If connected query for drive params
                        if (onlineDevice.IsConnected)
                        {
                            drive.PopulateDriveInfo(onlineDevice, null, messageService);
                            return true;
                        }
                        return false;
                    }
                    catch (Exception e)
                    {
                        messageService.Error(e.Message);
                        return false;
                    }
                    finally
                    {
                        // Make sure we are disconnected and disposed
                        if (onlineDevice != null)
                        {
                            if (onlineDevice.IsConnected)
                            {
                                onlineDevice.Disconnect();
                            }

                            onlineDevice.Dispose();
                            onlineDevice = null;
                        }
                    }
                }

            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Picks the first unused name of the form Gateway-N, starting at Gateway-1.
        /// </summary>
        private string GetGatewayName()
        {
            int num = 0;
            string gatewayName=string.Empty;
            bool nameTaken = true;
            IGateway[] existingGateways = onlineManager.GetGateways();

            while (nameTaken)
            {
                num = num + 1;
                gatewayName = string.Format("Gateway-{0}", num);
                nameTaken = false;
                foreach(IGateway existingGateway in existingGateways)
                {
                    if (existingGateway.Name == gatewayName)
                    {
                        nameTaken = true;
                    }
                }
            }
            return gatewayName;
     
        }

        public void UpdateDeviceDetectionProgress()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Drops the references only; the found drives themselves are not disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            statusCallback = null;
            completeCallback = null;
            device = null;
            onlineManager = null;
            parameterSetProvider = null;
        }
    }

    /// <summary>
    /// Equal when both device addresses and gateway names match; null on either side is never
    /// equal.
    /// </summary>
    public class InverterDriveEqualityComparer : IEqualityComparer<IInverterDrive>
    {
        public bool Equals(IInverterDrive x, IInverterDrive y)
        {
            if (x != null && y != null && x.DeviceAddress.Equals(y.DeviceAddress) && x.Gateway.Name.Equals(y.Gateway.Name) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the drive's own hash code, not the address and gateway that Equals compares.
        /// </summary>
        public int GetHashCode(IInverterDrive obj)
        {
            if (obj != null )
                return obj.GetHashCode();
            return 0;
        }
    }
}
