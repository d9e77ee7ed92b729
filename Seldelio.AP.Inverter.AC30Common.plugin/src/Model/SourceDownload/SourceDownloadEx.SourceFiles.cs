using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.Factory;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.DeviceObject.DeviceIdentification;
using _3S.CoDeSys;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.SourceDownload;
using System.Windows;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload
{
    /// <summary>
    /// Downloads the project source files to a connected drive, one archive call per target folder,
    /// after checking that the drive's device type and signatures match the compiled application.
    /// </summary>
    internal partial class SourceDownloadEx
    {

        private IInverterDrive10 driveData;
        private IDeviceObject deviceObject;
        protected IOnlineDevice onlineDevice;
        private IDictionary<string, IEnumerable<string>> sourceFolderMapping;

        public SourceDownloadEx(IInverterDrive driveData, IDeviceObject deviceObject, Guid appObjectGuid)
        {
            this.driveData = driveData as IInverterDrive10;
            this.deviceObject = deviceObject;
        }

        /// <summary>
        /// Any exception is caught and shown as an error message, so callers never see it thrown.
        /// </summary>
        public void DownloadToSelectedDevice(IOnlineDevice2 onlineDevice, bool onlyTheSelectedApplication, bool loginWasDone)
        {
            ISourceDownloadBASICParametersEx sourceDownloadParameters = null;
            this.onlineDevice = onlineDevice;
            try
            {
                bool allFoldersDownloaded;
                // The device type and both compiled signatures must match the drive before
                // anything is sent.
                if (!IsCorrectDeviceWithSameAppSignature())
                {
                    SystemInstances.Engine.MessageService.Error(Locale.Localize("STR_WRONG_DEVICE_ID_FOR_SOURCE_DOWNLOAD",
                        "Cannot download Project source to the connected device.\nThe connected device is not compatible with the Project source."));
                    return;
                }

                IEnumerable<string> uploadedSourceFileList;
                IEnumerable<string> subFoldersToCreate;
                
                GetListOfSourceFilesAndFolders(deviceObject, out uploadedSourceFileList, out subFoldersToCreate);
                IDictionary<string, IEnumerable<string>> sourceFilesGroupedByFolder =
                    MakeFilesListIntoDictionary(uploadedSourceFileList, subFoldersToCreate);


                // The 30000 ms timeout is applied to the shared default parameter object for each
                // folder's download.
                sourceDownloadParameters = SystemInstances.SourceDownloadMgr.DefaultSourceDownloadParameters;
                sourceDownloadParameters.TimeoutInMs = 30000;
                // The flag starts true and stays false once any folder download fails.
                allFoldersDownloaded = true;
                foreach (var item  in sourceFilesGroupedByFolder)
                {
                    bool folderDownloaded = SystemInstances.SourceDownloadMgr.PerformSourceDownload(this, onlineDevice,
                                                                                        item,
                                                                                        sourceDownloadParameters);
                    if (folderDownloaded == false)
                    {
                        allFoldersDownloaded = false;
                    }
                }
                // On AC30D drives the file share is released and the drive marked as having none.
                if (driveData.DriveTypeEnum == InverterType.AC30D)
                {
                    //Destroy the file share object, we no longer need it
                    if (projectArchiveSvcFactory != null)
                    {
                        projectArchiveSvcFactory.DestroyFileTransfer();
                    }
                    driveData.FileShareService = null;
                    driveData.IsFileShareServiceAvailable = false;
                }
                // Set whether or not every folder downloaded.
                driveData.SDCardReady = true; // ready for drives with reset after flash access
                if (!allFoldersDownloaded)
                {
                    SystemInstances.Engine.MessageService.Error(Locale.Localize("STR_SOURCE_DOWNLOAD_FAILED",
                        "Project source download to the connected device failed."));
                }
                // A differing target serial means the downloaded drive is not the recorded one, so
                // the recorded serial is updated to match.
                bool targetSerialChanged = (driveData.TargetDriveSerialNumberValue != driveData.DriveDepTgtSerial);
                if (targetSerialChanged)
                {
                    UpdateConnectedDrive();
                }

                // The signatures are refreshed from the engine only when the caller reports that a
                // login happened.
                if (loginWasDone == true)
                {
                    Guid codeSignature, dataSignature;
                    SystemInstances.LanguageModelMgr.GetCompiledIds(deviceObject.ApplicationObject.MetaObject.ObjectGuid, out codeSignature, out dataSignature);
                    driveData.CodeSignatureGuid = codeSignature;
                    driveData.DataSignatureGuid = dataSignature;
                }
            }
            catch (Exception ex)
            {
                SystemInstances.Engine.MessageService.Error(ex.Message);
            }            
        }

        /// <summary>
        /// Returns true only when the device identification is of the expected type, an online
        /// device is set, the device type equals the drive type, the drive has an application
        /// signature, and the drive's code and data signatures both equal the compiled ones.
        /// </summary>
        bool IsCorrectDeviceWithSameAppSignature()
        {
            if (deviceObject != null && deviceObject.DeviceIdentification != null && deviceObject.DeviceIdentification is DeviceIdentificationSeldelioDevice3)
            {

                var deviceIdentification = (DeviceIdentificationSeldelioDevice3)deviceObject.DeviceIdentification;
                if (deviceIdentification != null && onlineDevice != null)
                {
                    if (deviceIdentification.deviceType == (int)driveData.DriveTypeEnum)
                    {
                        if (driveData.CodeSignatureGuid != Guid.Empty &&
                            deviceObject.ApplicationObject != null && deviceObject.ApplicationObject.MetaObject != null)
                        {
                            Guid appObjectGuid = deviceObject.ApplicationObject.MetaObject.ObjectGuid;
                            Guid compiledCodeSignature;
                            Guid compiledDataSignature;

                            SystemInstances.LanguageModelMgr.GetCompiledIds(appObjectGuid, out compiledCodeSignature, out compiledDataSignature);
                            bool codeSignatureMatches = driveData.CodeSignatureGuid.Equals(compiledCodeSignature);
                            bool dataSignatureMatches = driveData.DataSignatureGuid.Equals(compiledDataSignature);
                            if (codeSignatureMatches && dataSignatureMatches)
                                return true;
                        }
                        
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// When the source directory is missing, an error is shown and both out lists are empty, so
        /// no download runs.
        /// </summary>
        void GetListOfSourceFilesAndFolders(IDeviceObject device, out IEnumerable<string> uploadedSourceFileList, out IEnumerable<string> subFoldersToCreate)
        {
            Guid appObjectGuid = device.ApplicationObject.MetaObject.ObjectGuid;
            Guid compiledCodeSignature;
            Guid compiledDataSignature;
            SystemInstances.LanguageModelMgr.GetCompiledIds(appObjectGuid, out compiledCodeSignature, out compiledDataSignature);

            // The file list comes from the mapping, not from the directory scan, so a file must be
            // in the mapping to be sent.
            string fileDir = SystemInstances.SourceDownloadMgr.GetSourceFileDir(appObjectGuid);

            if (!Directory.Exists(fileDir))
            {
                SystemInstances.Engine.MessageService.Error(Locale.Localize("STR_NO_SOURCE_FILES",
                    "No source files found in the indicated location. Cannot download project source to the connected device."));
                uploadedSourceFileList = new List<string>();
                subFoldersToCreate = new List<string>();
            }
            else
            {
                IEnumerable<string> deviceSourceFileList;
                IDictionary<string, IEnumerable<string>> mapping;
                List<string> sourceFileList = new List<string>();
                mapping = SystemInstances.SourceDownloadMgr.MapProjectSourceFilesToTargetArchiveFilenames(appObjectGuid, compiledCodeSignature);

                foreach (var kvp in mapping)
                {
                    sourceFileList.AddRange(kvp.Value);
                }

                string[] sourceFilenames = Directory.GetFiles(fileDir, "*.???", SearchOption.AllDirectories);
                deviceSourceFileList = SystemInstances.SourceDownloadMgr.OrderSourceFileListAccordingToDeviceUpload(sourceFilenames);
                uploadedSourceFileList = sourceFileList;
                subFoldersToCreate = mapping.Keys;
                sourceFolderMapping = mapping;
            }
        }
        private IDictionary<string, IEnumerable<string>> MakeFilesListIntoDictionary(
        IEnumerable<string> uploadedSourceFileList, IEnumerable<string> subFoldersToCreate)
        {
            // Groups the mapped files by the folder they are mapped to.
            Dictionary<string, IEnumerable<string>> filesByFolder = new Dictionary<string, IEnumerable<string>>();
            List<string> folderFiles = new List<string>();
            
            //Filter the source files to only those necessary for setting up the file folder structure.
            foreach (string folder in subFoldersToCreate)
            {
                foreach (var file in uploadedSourceFileList)
                {
                    if (sourceFolderMapping != null && sourceFolderMapping[folder].Contains(file) && !folderFiles.Contains(file))
                    {
                        folderFiles.Add(file);
                    }
                }

                // Add throws on a duplicate folder key, which the outer catch reports as an error.
                filesByFolder.Add(folder, folderFiles.AsEnumerable());
                folderFiles = new List<string>();
            }

            SetOrderFilesInDict(ref filesByFolder);
           

            return filesByFolder;
        }
        /// <summary>
        /// Rebuilds each entry with paths joined to their folder key; ToList snapshots the pairs so
        /// the dictionary can be changed in the loop.
        /// </summary>
        private void SetOrderFilesInDict(ref Dictionary<string,IEnumerable<string>> dict)
        {
            List<string> joinedPaths = new List<string>();

            foreach (KeyValuePair<string, IEnumerable<string>> kvp in dict.ToList())
            {
                foreach (string file in kvp.Value)
                {
                    joinedPaths.Add(Util.ByteBuffer.ByteBuffer.PathCombineString(kvp.Key, file));
                }

                dict.Remove(kvp.Key);
                dict.Add(kvp.Key, joinedPaths.AsEnumerable());
                joinedPaths = new List<string>();
            }
        }
        private void UpdateConnectedDrive()
        {      
            driveData.DriveDepTgtSerial = driveData.TargetDriveSerialNumberValue;
        }
       
        
    }
}
