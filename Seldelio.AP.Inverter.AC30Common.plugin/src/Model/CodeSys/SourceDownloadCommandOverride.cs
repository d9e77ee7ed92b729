/*
 * Replaces the standard source download command. Applications not meant for this plugin's devices
 * are passed to the original command. For this plugin's devices, checks run in a fixed order:
 * drive network, selected drive, drive type against device id, firmware feature support, SD card
 * state on AC30, and compiled signatures against the drive. Only then does it connect if needed
 * and download the source. A failed check shows an error and returns, and any exception is
 * reported as a message rather than rethrown.
 */
using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using System.Runtime.InteropServices;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core.Online;
using Seldelio.AP.Common;
using _3S.CoDeSys.Core.SourceDownload;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload;
using Seldelio.AP.Inverter.AC30Common.plugin.Model.Commands;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys
{
    /// <summary>
    /// Takes the place of the standard source download command for devices of this plugin; others
    /// run the original command.
    /// </summary>
    [TypeGuid("{407F2FC1-39A2-48B9-B149-D5A7BE3B7247}")]
    public class SourceDownloadCommandOverride : CommandOverrideBase, ICustomizedStandardCommand
    {
        /// <summary>
        /// The GUID of the standard command being replaced, returned by OriginalCommandGuid.
        /// </summary>
        private static readonly Guid GUID_SOURCEDOWNLOAD_COMMAND = new Guid("{9904594C-7A74-4da7-9EFB-1918CAD98B3F}");

        public void ExecuteBatch(string[] arguments, _3S.CoDeSys.Core.Commands.ICommand originalCommand)
        {
            // Records whether this method opened the connection. The flag is passed on to
            // DownloadToSelectedDevice.
            bool loginDoneHere = false;
            IDriveNetwork4 driveNetwork = null;
            IDeviceObject selectedSeldelioDevice = null;
            IOnlineDevice onlineDevice = null;
            SourceDownloadEx sourceDownloadEx = null;
            Guid appObjectGuid = Guid.Empty;

            try
            {

                // When the selected application is not for this device family, the original
                // command runs unchanged.
                bool result = SelectedApplicationIsForSeldelioDevice(out selectedSeldelioDevice, out appObjectGuid);
                // If the application is for this device family but no device object came back,
                // neither branch runs and nothing happens.
                if (!result)
                {
                    originalCommand.ExecuteBatch(arguments);
                }
                else if (selectedSeldelioDevice != null)
                {
                    driveNetwork = Common.GetDriveNetwork(selectedSeldelioDevice);
                    if (driveNetwork == null)
                    {
                        // This and every later early return happen before any connection is
                        // opened, so there is nothing to undo.
                        SystemInstances.Engine.MessageService.Error("No Drive Network");
                        return;
                    }

                    // A drive that does not implement IInverterDrive10 is treated the same as no
                    // selection.
                    IInverterDrive10 drive = driveNetwork.SelectedDrive as IInverterDrive10;
                    if (drive == null)
                    {
                        SystemInstances.Engine.MessageService.Error("No Drive Selected");
                        return;
                    }

                    // Device id "1629 0001" must go with an AC30 drive, and any other id with a
                    // non-AC30 drive.
                    if ((drive.DriveTypeEnum == InverterType.AC30) &&
                        (selectedSeldelioDevice.DeviceIdentification.Id != "1629 0001"))
                    {
                        SystemInstances.Engine.MessageService.Error("Selected Target system 'AC30D' is different from the connected device 'AC30'");
                        return;
                    }
                    if ((drive.DriveTypeEnum != InverterType.AC30) && (selectedSeldelioDevice.DeviceIdentification.Id == "1629 0001"))
                    {
                        SystemInstances.Engine.MessageService.Error("Selected Target system 'AC30' is different from the connected device 'AC30D'");
                        return;
                    }

                    // The string is the feature key that Common.FirmwareSupportsFeature checks
                    // against the firmware version.
                    if (!Common.FirmwareSupportsFeature(drive.FirmwareVersion, "sourceuploaddownload"))
                    {
                        SystemInstances.Engine.MessageService.Error("Drive FW does not support Source download");
                        return;
                    }
                    // Only AC30 drives need the SD card ready flag set.
                    if (drive.DriveTypeEnum == InverterType.AC30 && !drive.SDCardReady)
                    {
                        SystemInstances.Engine.MessageService.Error("AC30 Drive SD Card Not Ready");
                        return;
                    }

                    // Compares the drive's signatures with the compiled ones, so the application
                    // must have been downloaded first.
                    if (MatchingProjectAndDriveApplication(appObjectGuid, drive) == false)
                    {
                        SystemInstances.Engine.MessageService.Error("Project application does not match Drive application : Login and download first.");
                        return;
                    }
                    // SourceDownloadEx is created only after every check has passed.
                    sourceDownloadEx = new SourceDownloadEx(drive, selectedSeldelioDevice, appObjectGuid);
                    // The as cast yields null when the device does not implement IOnlineDevice2.
                    // The exception that follows on the next line then ends in the catch below.
                    onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(selectedSeldelioDevice.MetaObject.ObjectGuid) as IOnlineDevice2;

                    //if device is not already logged in 
                    if (!onlineDevice.IsConnected)
                    {
                        loginDoneHere = true;
                        onlineDevice.Connect();
                    }
                    //onlyTheSelectedApplication : true -  Application Level Upload
                    sourceDownloadEx.DownloadToSelectedDevice((IOnlineDevice2)onlineDevice, true, loginDoneHere);
                }
            }
            catch (System.Exception e)
            {
                // Only the message is shown, so a batch caller sees no failure signal.
                SystemInstances.Engine.MessageService.Error(e.Message);
            }
            finally
            {
                // These lines only drop references. A connection opened above stays as
                // DownloadToSelectedDevice left it.
                driveNetwork = null;
                selectedSeldelioDevice = null;
                onlineDevice = null;
                sourceDownloadEx = null;
            }
        }

        public Guid OriginalCommandGuid
        {
            get { return GUID_SOURCEDOWNLOAD_COMMAND; }
        }

        /// <summary>
        /// Returns false when the compiled IDs cannot be read, as well as on any mismatch.
        /// </summary>
        bool MatchingProjectAndDriveApplication(Guid appObjectGuid, IInverterDrive9 drive)
        {
            try
            {
                Guid compiledCodeSignature;
                Guid compiledDataSignature;

                // Throws when no compiled IDs are available, and the catch turns that into false.
                // Both the code and data GUIDs must match, so a matching code signature with a
                // changed data signature still returns false.
                SystemInstances.LanguageModelMgr.GetCompiledIds(appObjectGuid, out compiledCodeSignature, out compiledDataSignature);
                bool isCodeSignatureGuid = drive.CodeSignatureGuid.Equals(compiledCodeSignature);
                bool isDataSignatureGuid = drive.DataSignatureGuid.Equals(compiledDataSignature);
                if (isCodeSignatureGuid && isDataSignatureGuid)
                    return true;
            }
            catch { }
            return false;
        }
    }
}
