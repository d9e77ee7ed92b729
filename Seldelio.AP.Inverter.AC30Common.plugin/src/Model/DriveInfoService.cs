using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core;
using Seldelio.AP.Common;
using _3S.CoDeSys.DeviceEditor;


namespace Seldelio.AP.Inverter.AC30Common.plugin.Model
{
    /// <summary>
    /// Reads parameter values and application signatures from the drive through tagged online
    /// services.
    /// </summary>
    public class DriveInfoService : IDriveInfoService1
    {
        private IOnlineDevice onlineDevice;
        

        private IMessageService messageService;

        public DriveInfoService(IOnlineDevice onlineDevice, IMessageService messageService)
        {
            this.onlineDevice = onlineDevice;
            this.messageService = messageService;
        }

        /// <summary>
        /// Results and errors are written back into the passed items; failures of the whole request
        /// are swallowed, leaving items untouched.
        /// </summary>
        public void GetParameterValues(List<IBasicParameterInfo> basicParameterInfo)
        {
            try
            {
                // Create a service to get the parameter values
                if (basicParameterInfo != null)
                {
                    ITaggedServiceWriter service = this.onlineDevice.CreateService(3, 1);
                    IComplexNodeWriter complexNode = service.AddComplexTag(129);
                    // A ushort counter: with 65535 or more items it wraps before reaching Count
                    // and the loop never ends.
                    for (ushort i = 0; i < basicParameterInfo.Count; i++)
                    {
                        try
                        {
                            IDataNodeWriter dataNode = complexNode.AddDataTag(22, ContentAlignment.Align40);
                            dataNode.Write((uint)0); // SlaveAddress
                            dataNode.Write((uint)0); // Pdo
                            dataNode.Write((uint)basicParameterInfo[i].ParameterId); // Parameter
                            dataNode.Write((uint)0); //UnitSys
                            dataNode.Write(basicParameterInfo[i].MaxBytes); // DataSize
                            // Tag is the 1-based list position; 0 is kept free so the reply can
                            // use it as "no parameter".
                            dataNode.Write((ushort)(i + 1)); // ParameterTag to match up with value on response
                        }
                        catch (Exception ex)
                        {
                            // A failed request entry is marked on its item and skipped; the rest
                            // are still sent.
                            basicParameterInfo[i].Error = ex.Message;
                        }
                    }
                    IServiceReader serviceReadResponse = this.onlineDevice.ExecuteService(service);

                    // Check Correct Response
                    if (serviceReadResponse.Header.CommandGroup == 131 &&
                        serviceReadResponse.Header.Command == 1)
                    {
                        // Only tag 1 holds values; other tags are skipped.
                        foreach (IServiceTagReader serviceValuesResponse in serviceReadResponse)
                        {
                            if (serviceValuesResponse.TagId != 1)
                            {
                            }
                            else
                            {
                                // Each entry is a 2-byte tag followed by MaxBytes of value for
                                // that item.
                                while (serviceValuesResponse.UnreadContentSize >= 2)
                                {
                                    ushort paramTag = (ushort)serviceValuesResponse.ReadShort();
                                    // Bit 15 is an error flag; the low 15 bits are the 1-based
                                    // position, e.g. 0x8003 is an error for item 2 (index 2 after
                                    // decrement).
                                    int index = paramTag & (~(1 << 15));
                                    try
                                    {
                                        if (index != 0)
                                        {
                                            index--;
                                            int noOfBytes = basicParameterInfo[index].MaxBytes;
                                            byte[] rawValue = serviceValuesResponse.ReadBytes(noOfBytes);
                                            // On error no value is stored, but its bytes have
                                            // already been read, which keeps the stream aligned
                                            // for the next entry.
                                            if ((paramTag & (1 << 15)) == 0)
                                            {
                                                basicParameterInfo[index].RawValue = rawValue;
                                            }
                                            else
                                            {
                                                throw new Exception("Parameter Read Error");
                                            }
                                        }
                                        else
                                        { 
                                            // error in response
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        // An index past the list end makes the indexer throw again
                                        // here, which escapes to the outer catch and stops reading
                                        // further values.
                                        basicParameterInfo[index].Error = ex.Message;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch 
            {              
            }
        }

        /// <summary>
        /// Both GUIDs stay Guid.Empty if neither the logged-in application nor the device service
        /// supplies them.
        /// </summary>
        public void GetAppSignatures(out Guid codeSignatureGuid, out Guid dataSignatureGuid)
        {
            codeSignatureGuid = Guid.Empty;
            dataSignatureGuid = Guid.Empty;

            // get a reference to the correct online application on the target
            IOnlineApplication19 onlineApplication = GetOnlineApplication();
            if (onlineApplication != null)
            {
                codeSignatureGuid = onlineApplication.CodeId;
                dataSignatureGuid = onlineApplication.DataId;
            }
            else
            { 
                // Try Generic Application Get Info Service from Device
                int responseCode = 0;
                string requestedApp = "Application";

                try
                {
                    // Fallback when no logged-in application is found: asks the device directly
                    // for the application named "Application".
                    ITaggedServiceWriter service = this.onlineDevice.CreateService(2, 1);
                    IDataNodeWriter serviceData = service.AddDataTag(1, ContentAlignment.Align40);
                    serviceData.Write(requestedApp, Encoding.ASCII);
                    // Pads the name to the tag's alignment, as the service expects.
                    serviceData.AlignWithFillByte(0);
                    IServiceReader serviceGetInfoResponse = this.onlineDevice.ExecuteService(service);                    
                    foreach (IServiceTagReader serviceResponseComplexNode in serviceGetInfoResponse)
                    {
                        if (serviceResponseComplexNode.TagId == 129)
                        {
                           foreach(IServiceTagReader serviceResponse in serviceResponseComplexNode)
                            {              
                                // The response code comes first; signatures follow only when it is
                                // 0 and content exceeds those 2 bytes.
                                if ((serviceResponse.TagId == 0x10) || (serviceResponse.TagId == 0xff7f))
                                {
                                    responseCode = serviceResponse.ReadUShort();
                                    // success
                                    if ((responseCode == 0) && (serviceResponse.ContentSize > 2))
                                    {
                                        // The timestamp is read only to move past it to the two
                                        // 16-byte GUIDs.
                                        uint timestamp = serviceResponse.ReadUInt();
                                        codeSignatureGuid = new Guid(serviceResponse.ReadBytes(16));
                                        dataSignatureGuid = new Guid(serviceResponse.ReadBytes(16));
                                    }
                                }
                            }
                        }
                        else if (serviceResponseComplexNode.TagId == 0xff7f)
                        {
                            // Thrown into the catch below, so a device lacking this service leaves
                            // both GUIDs empty.
                            throw new InvalidOperationException("Service not supported");
                        }
                    }
                }
                catch 
                {              
                }
            }
        }

        /// <summary>
        /// Returns null when no application is logged in or the match lacks IOnlineApplication19.
        /// </summary>
        private IOnlineApplication19 GetOnlineApplication()
        {
            IOnlineManager11 onlineManager = SystemInstances.OnlineMgrOrNull as IOnlineManager11;
            IOnlineApplication[] applications = onlineManager.GetLoggedInApplications(false);

            foreach (IOnlineApplication app in applications)
            {
                // Only an application of this service's device is taken.
                if (((IOnlineDevice10)app.OnlineDevice).DeviceObjectGuid == ((IOnlineDevice10)onlineDevice).DeviceObjectGuid)
                {
                    return app as IOnlineApplication19;
                }
            }
            return null;
        }

    }
}
