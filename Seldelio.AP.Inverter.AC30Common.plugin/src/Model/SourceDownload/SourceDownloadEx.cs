using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.SourceDownload;
using _3S.CoDeSys.Core.TargetSettings;

using Seldelio.AP.Common;
using Seldelio.AP.Common.ProjectArchiveSvc;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload
{
    internal partial class SourceDownloadEx : ISourceDownload
    {
        private const string ARCHIVE_FILENAME = "Archive.prj";
        private static readonly Guid GUID_PAC_OPTIONS = new Guid("{9A035D59-E636-4a81-AF5D-B193334740A9}");

        private static readonly Guid COMPILEINFOPROJECTARCHIVE_GUID = new Guid("{b0b53f83-af78-49aa-8133-0063f476bd7c}");
        private static readonly Guid DEVICE_GUID = new Guid("{0c63867f-2b92-4c54-9f06-a94c6a675069}");
        private static readonly Guid LIB1_GUID = new Guid("{ac6d1e35-07f7-433f-83e9-cc687d41a74d}");
        private static readonly Guid LIB2_GUID = new Guid("{e179ebb1-79b1-40b1-8583-9f7105500317}");

        private IProgressCallback callback;

        private IDeviceObject activeDevice;
        private Guid appGuid;
        private IInverterDrive10 drive;

        private Seldelio.AP.Common.ISeldelioSystemInstance seldelioSystemInstance = ComponentManager.Singleton.InstanceFactory.GetSystemInstance<Seldelio.AP.Common.ISeldelioSystemInstance>();
        private Common.IAC30Common9 AC30Common
        {
            get { return seldelioSystemInstance.GetAC30Common() as Common.IAC30Common9; }
        }

        private Common.ProjectArchiveSvc.IProjectArchiveSvcFactory projectArchiveSvcFactory;

        public string DestinationDisk
        {
            // PD drives receive the archive on disk "A"; every other drive type uses "C".
            // CreateBackupFiles compares against these same letters, lowercased.
            get { return drive.DriveTypeEnum == InverterType.PD ? "A" : "C"; }
        }

        public bool UseHttpService
        {
            // Decided on every read from the drive's current firmware string. Only the major and
            // minor parts are parsed, and a string that does not parse gives false.
            get { return VerifyFileBrowserSupport(drive.FirmwareVersion); }
        }

        public SourceDownloadEx(IInverterDrive10 drive, IDeviceObject activeDevice, Guid appGuid)
        {
            this.drive = drive;
            this.activeDevice = activeDevice;
            this.appGuid = appGuid;
            this.driveData = drive;
            this.deviceObject = activeDevice;
            projectArchiveSvcFactory = AC30Common.GetProjectArchiveSvcFactory();
        }

        /// <summary>
        /// The main resolution process what must to do, which option was choosen
        /// </summary>
        /// <param name="bUserCommand">bool indicates user invokes SourceDownload via user menu command</param>
        /// <param name="bCreateBootproject">bool indicates user invokes Create Boot and Bootproject</param>
        /// <param name="bProgramDownload">bool indicates user invokes Download</param>
        public void Download(bool bUserCommand, bool bProgramDownload, bool bCreateBootproject, bool disconnectAfter)
        {
            if (activeDevice != null)
            {
                ITargetSettings settings = SystemInstances.TargetSettingsMgr.Settings.GetTargetSettingsById(activeDevice.DeviceIdentification);
                // A missing target-settings entry counts as permitted. Only an explicit false in
                // the device description blocks the source download.
                if ((settings == null) || settings.GetBoolValue("runtime_features\\source_download_allowed", true))
                {
                    IOnlineDevice2 onlineDevice = SystemInstances.OnlineMgr.GetOnlineDevice(activeDevice.MetaObject.ObjectGuid) as IOnlineDevice2;
                    // check if correct device selected
                    if (onlineDevice != null && onlineDevice.IsConnected &&
                        (ProjectOptionsHelper.GetDestinationDevice == Guid.Empty || ProjectOptionsHelper.GetDestinationDevice == activeDevice.MetaObject.ObjectGuid))
                    {
                        // The project options are checked in order and the first one that is set
                        // wins. If none of them is set, the download runs whatever the trigger.
                        if (ProjectOptionsHelper.OnlyOnDemand)
                        {
                            if (!bUserCommand)
                                return;
                        }
                        else if (ProjectOptionsHelper.ImplicitlyAtDownload)
                        {
                            if (!bProgramDownload)
                                return;
                        }
                        else if (!ProjectOptionsHelper.PromptAtDownload && ProjectOptionsHelper.ImplicitlyAtCreatingBootproject)
                        {
                            if (!bCreateBootproject)
                                return;
                        }
                        ExecuteDownload(onlineDevice, ProjectOptionsHelper.SourceDownloadContent2, ProjectOptionsHelper.SourceDownloadCompact, disconnectAfter);
                    }
                }
            }
        }

        public void DownloadFromCreatingBootproject()
        {
            Download(false, false, true, true);
        }

        public void DownloadFromProgramDownload()
        {
            Download(false, true, false, true);
        }


        public void DownloadFromUserCommand()
        {
            Download(true, false, false, true);
        }

        public void DownloadToSelectedDevice(IOnlineDevice online, bool includeCompileInfo, bool disconnectAfter)
        {
            IOnlineDevice2 onlineDevice = online as IOnlineDevice2;

            if (onlineDevice != null)
            {
                // Works on a copy, so adding the compile-info entries does not change the stored
                // project option.
                List<Guid> components = ProjectOptionsHelper.SourceDownloadContent2.ToList();

                if (includeCompileInfo)
                {
                    // Each entry is added only if it is missing, so the list never holds
                    // duplicates when the option already contains some of them.
                    if (!components.Contains(COMPILEINFOPROJECTARCHIVE_GUID))
                        components.Add(COMPILEINFOPROJECTARCHIVE_GUID);
                    if (!components.Contains(DEVICE_GUID))
                        components.Add(DEVICE_GUID);
                    if (!components.Contains(LIB1_GUID))
                        components.Add(LIB1_GUID);
                    if (!components.Contains(LIB2_GUID))
                        components.Add(LIB2_GUID);
                }

                ExecuteDownload(onlineDevice, components.ToArray(), ProjectOptionsHelper.SourceDownloadCompact, disconnectAfter);
            }
        }

        private bool VerifyFileBrowserSupport(string fwVersion)
        {
            try
            {
                string[] versionParts = fwVersion.Split('.');
                Version version = Version.Parse(versionParts[0] + "." + versionParts[1]);

                // Only the minor number is compared, so "2.12.x" gives true and "3.5.x" gives
                // false. A string with fewer than two dot-separated parts throws, and the catch
                // then returns false.
                if (version.Minor > 11)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        private void WriteStreamUsingCodesysService(IOnlineDevice2 online, FileStream archiveStream)
        {
            IFileDownload2 fileDownload = online.CreateFileDownload(archiveStream, ARCHIVE_FILENAME) as IFileDownload2;

            // The download starts before the progress operation is opened. Progress is read by
            // polling in the loop below, not through a callback.
            IAsyncResult downloadResult = fileDownload.BeginDownload(true, null, null);


            callback = SystemInstances.Engine.StartLengthyOperation();
            callback.Abortable = true;

            try
            {
                long currentProgress = 0;
                long fullWriteLength = -1;
                long lastProgress = 0L;
                bool taskStarted = false;
                TimeSpan time = DateTime.Now.TimeOfDay;
                while (!downloadResult.IsCompleted)
                {
                    DownloadProgress downloadProgress;
                    fileDownload.GetProgress(downloadResult, out downloadProgress, out currentProgress, out fullWriteLength);
                    if (!taskStarted)
                    {
                        // The total length is reported as 0 or less until the transfer has
                        // started, so the task is opened only once a positive length is seen. The
                        // length is cast to int, which assumes the archive stays under 2 GB.
                        if (fullWriteLength > 0)
                        {
                            if (drive.DriveTypeEnum == InverterType.PD)
                                callback.NextTask(drive.Name + " writing Archive.Prj to drive SD Card. ", (int)fullWriteLength, "");
                            else
                                callback.NextTask(drive.Name + " writing Archive.Prj to drive Internal Flash. ", (int)fullWriteLength, "");

                            taskStarted = true;
                        }
                    }

                    switch (downloadProgress)
                    {
                        case DownloadProgress.Init:
                            callback.TaskProgress("Initialize", 0);
                            break;

                        case DownloadProgress.Write:
                            {

                                // Uses time of day, so a run across midnight gives a negative
                                // elapsed time. A zero elapsed time gives an infinite rate, and
                                // ByteSendRateText shows that as GB/s.
                                double milliseconds = (DateTime.Now.TimeOfDay.TotalMilliseconds - time.TotalMilliseconds);
                                double rate = ((currentProgress * 1000.0) / milliseconds);
                                // TaskProgress receives the bytes sent since the last poll, not
                                // the running total. For example, readings of 4000 and then 10000
                                // report 4000 and then 6000.
                                CallBackProgress(ByteSendRateText(rate), (int)(currentProgress - lastProgress));
                                lastProgress = currentProgress;

                                break;
                            }
                        case DownloadProgress.Ready:
                            CallBackComplete(true);
                            break;
                    }

                    // Cancelling here only sets the request; the loop goes on until the async
                    // result reports completion. Once CallBackComplete has run, callback is null,
                    // so this check is skipped.
                    if (callback != null && callback.Aborting)
                    {
                        fileDownload.CancelDownload(downloadResult);
                    }

                    // DoEvents keeps the UI responsive while this polling loop runs on the UI
                    // thread.
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
                CallBackComplete(true);
            }
            catch (Exception ex)
            {
                CallBackComplete(false, ex.Message);
            }
            finally
            {
                if (archiveStream != null)
                {
                    archiveStream.Close();
                }
            }

            // EndDownload runs after the stream has been closed. It is outside the try block, so
            // anything it throws reaches the caller.
            fileDownload.EndDownload(downloadResult);
        }

        private void WriteStreamUsingHTTPService(IInverterDrive10 drive, FileStream archiveStream)
        {
            callback = SystemInstances.Engine.StartLengthyOperation();
            // An HTTP upload cannot be cancelled from the progress dialog.
            callback.Abortable = false;

            try
            {
                lBytesSent = 0;
                lPreviousBytesSent = 0;

                // The whole archive is read into memory, because the transfer service takes a byte
                // array.
                byte[] buffer = new byte[archiveStream.Length];
                archiveStream.Seek(0, SeekOrigin.Begin);
                archiveStream.Read(buffer, 0, buffer.Length);

                // The backups are rotated before the upload starts, so the archive already on the
                // drive becomes _1 before it is overwritten.
                CreateBackupFiles("/Archive{0}.prj");

                Common.ProjectArchiveSvc.IFileTransfer1 fileTransfer = projectArchiveSvcFactory.CreateFileTransfer() as Common.ProjectArchiveSvc.IFileTransfer1;

                if (drive.DriveTypeEnum == InverterType.PD)
                    callback.NextTask(drive.Name + " writing Archive.Prj to drive SD Card. ", buffer.Length, "");
                else
                    callback.NextTask(drive.Name + " writing Archive.Prj to drive Internal Flash. ", buffer.Length, "");

                // Removing each handler before adding it keeps it from being attached twice, in
                // case the factory returns the same instance for repeated downloads.
                fileTransfer.UploadCompleted -= new EventHandler<UploadCompletedEventArgs>(FileTransfer_UploadCompleted);
                fileTransfer.UploadCompleted += new EventHandler<UploadCompletedEventArgs>(FileTransfer_UploadCompleted);

                fileTransfer.UploadProgress -= new EventHandler<UploadProgressEventArgs>(FileTransfer_UploadProgress);
                fileTransfer.UploadProgress += new EventHandler<UploadProgressEventArgs>(FileTransfer_UploadProgress);

                // When port 8080 is enabled the destination disk is passed explicitly; the port-80
                // call does not take a disk.
                if (drive.Port8080Enabled)
                {
                    fileTransfer.WriteToDrive(drive.IPAddress, DestinationDisk, buffer, ARCHIVE_FILENAME);
                }
                else
                {
                    fileTransfer.WriteToDriveUsingPort80(drive.IPAddress, buffer, ARCHIVE_FILENAME);
                }

                // We have to keep the thread alive until download is complete, otherwise the download process will end (no event callback).
                while (callback != null)
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                CallBackComplete(false, ex.Message);
            }
            finally
            {
                if (archiveStream != null)
                {
                    archiveStream.Close();
                }
            }
        }

        private long lBytesSent = 0;
        private long lPreviousBytesSent = 0;

        private void FileTransfer_UploadProgress(object sender, UploadProgressEventArgs e)
        {
            lBytesSent = e.BytesSent;

            // The byte delta is divided by 1.4 before it is reported. For example, 14000 new bytes
            // advance the bar by 10000. This suggests the reported bytes exceed the archive length
            // used as the task total.
            CallBackProgress(ByteSendRateText(e.SendRate), (int)((lBytesSent - lPreviousBytesSent) / 1.4));

            lPreviousBytesSent = lBytesSent;
        }

        private void FileTransfer_UploadCompleted(object sender, UploadCompletedEventArgs e)
        {
            CallBackComplete(e.Success, e.Error);
        }

        private void CreateBackupFiles(string baseName)
        {
            try
            {
                // No rotation is done when the drive already reports an archive on the target
                // disk. The return happens inside the try, so no error is ever raised for it.
                if (DestinationDisk.ToLowerInvariant() == "a" && drive.ProjectArchivePresent)
                    return;
                else if (DestinationDisk.ToLowerInvariant() == "c" && drive.ProjectArchivePresentInternalFlash)
                    return;

                // The order matters: _2 is deleted, _1 is renamed to _2, then the current file is
                // renamed to _1. In any other order a rename could hit an existing name. Every
                // failure is swallowed, so a missing file does not stop the upload.
                IFileBrowser2 fileBrowser = projectArchiveSvcFactory.CreateFileBrowser() as IFileBrowser2;

                // Delete file version 2
                string name = string.Format(baseName, "_2");
                fileBrowser.DeleteFile(drive.IPAddress, DestinationDisk, name);

                // Copy file version 1 to version 2
                name = string.Format(baseName, "_1");
                string newName = string.Format(baseName, "_2");
                fileBrowser.RenameFileOrFolder(drive.IPAddress, DestinationDisk, name, newName);

                // Copy file version 0 to version 1
                name = string.Format(baseName, "");
                newName = string.Format(baseName, "_1");
                fileBrowser.RenameFileOrFolder(drive.IPAddress, DestinationDisk, name, newName);
            }
            catch
            {
            }
        }

        private void CallBackProgress(string message, int progress)
        {
            if (callback != null)
            {
                callback.TaskProgress(message, progress);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        private void CallBackComplete(bool success, string errorMessage = null)
        {
            if (callback != null)
            {
                callback.TaskProgress("Finish", 0);
                callback.Finish();
                // Setting callback to null ends the wait loop in the HTTP path and makes any later
                // progress or completion calls do nothing, so Finish runs only once.
                callback = null;
            }

            if (!success)
            {
                System.Windows.Forms.MessageBox.Show("FAILED to write Archive.prj to drive." + errorMessage);
            }
        }

        private string ByteSendRateText(object value)
        {
            var stByteSendRate = "0 KB/s";

            if (value != null)
            {
                double lByteSendRate = 0;
                lByteSendRate = Convert.ToDouble(value);

                // Rates above zero but below 1024 B/s show as "1 KB/s". Zero, negative or null
                // rates show as "0 KB/s". The result is padded to 15 characters so the text width
                // stays steady.
                if (lByteSendRate >= 1024.0 * 1024.0 * 1024.0)
                    stByteSendRate = string.Format("{0:##.##}", lByteSendRate / (1024.0 * 1024.0 * 1024.0)) + " GB/s";
                else if (lByteSendRate >= 1024.0 * 1024.0)
                    stByteSendRate = string.Format("{0:##.##}", lByteSendRate / (1024.0 * 1024.0)) + " MB/s";
                else if (lByteSendRate >= 1024.0)
                    stByteSendRate = string.Format("{0:##.##}", lByteSendRate / 1024.0) + " KB/s";
                else if ((lByteSendRate > 0) && (lByteSendRate < 1024.0))
                    stByteSendRate = "1 KB/s";
            }

            return stByteSendRate.PadLeft(15);
        }

        /// <summary>
        /// Returns the ID of the current compiled Code
        /// </summary>
        /// <returns></returns>
        private Guid GetOnlineAppCodeId(Guid appObjectGuid)
        {
            Guid codeId = Guid.Empty;

            try
            {
                bool bDoLogout = false;

                IOnlineApplication app = SystemInstances.OnlineMgr.GetApplication(appObjectGuid);
                // The method logs in only if needed and logs out only when it did the login
                // itself. Any failure returns Guid.Empty.
                if (!app.IsLoggedIn)
                {
                    app.Login(true);
                    bDoLogout = true;
                }
                if (app.IsLoggedIn)
                {
                    // Return ID of current compiled code
                    codeId = app.CodeId;
                    Guid dataId = app.DataId;

                    if (bDoLogout)
                        app.Logout();
                }
            }
            catch
            {
            }

            return codeId;
        }
    }
}
