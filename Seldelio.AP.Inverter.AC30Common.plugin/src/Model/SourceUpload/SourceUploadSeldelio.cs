/*
 * Copies a project archive from a drive over HTTP into a temporary file, then lets the user choose
 * which archive contents to extract into a project. Upload first calls UploadUsingHTTPService,
 * which writes the temporary file and reports failure through an out flag. Only if that call
 * succeeded does Upload reopen the same path twice: once to read the archive's description and
 * once to extract the chosen items. GetCreateDirForTemporaryFiles supplies the folder for that
 * file. A second routine can fill the same file through the CoDeSys online device's file upload
 * instead. NotifyHandler answers every extraction prompt automatically.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows.Forms;

using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.ProjectArchive;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceUpload
{
    /// <summary>
    /// Uploads a whole project or parts of it from a device.
    /// </summary>
    public class SourceUploadSeldelio
    {
        /// <summary>
        /// Name of the file requested from the device by the online-device upload routine.
        /// </summary>
        private const string SOURCE_UPLOAD_FILE = "Archive.prj";
        /// <summary>
        /// Local file name that both upload routines write to and that Upload reopens;
        /// FileMode.Create replaces any earlier copy.
        /// </summary>
        private const string SOURCE_UPLOAD_FILE_ARCHIVE = "ArchiveUpload.prj";
        private static readonly Guid GUID_FILEOPENCOMMAND = new Guid("{9D09E965-6254-46fd-9C21-B27FD2E97B52}");
        private static readonly Guid GUID_SELECTDEVICESERVICE = new Guid("{110AA1D5-DB85-45c6-845C-7D275A03876F}");
        string driveIpAddress;
        /// <summary>
        /// The {0} placeholder is replaced by driveIpAddress when the request is built.
        /// </summary>
        string requestURL = "http://{0}/archive.js";

        /// <summary>
        /// The address is stored as given and only used when the request URL is formatted.
        /// </summary>
        public SourceUploadSeldelio(string driveIpAddress) : base()
        {
            this.driveIpAddress = driveIpAddress;
        }

        /// <summary>
        /// Uploads source code from a device to an archive.
        /// </summary>
        /// <param name="onlineDevice">The device.</param>
        /// <param name="destinationFile">The destination file or null.  Null keeps the destination selected in the extract dialog.</param>
        public void Upload(IOnlineDevice4 onlineDevice, string destinationFile)
        {
            string path;
            FileStream file;
            bool uploadFailedflag;
            // The stream returned here has already been closed by the helper and is replaced below
            // before use; only path and the flag matter.
            UploadUsingHTTPService(out path, out file, out uploadFailedflag);

            // On failure the helper has already shown an error, so nothing is extracted.
            if (uploadFailedflag == false)
            {
                try
                {
                    #region "extract archive file from drive"
                    file = new FileStream(path, FileMode.Open);

                    string stArchiveName;
                    string stFileHint;
                    string stDestProjFile;
                    IEnumerable<IProjectArchiveItem> listSelectedArchiveItems;
                    IDictionary<string, string> dictFolders;

                    IProjectArchiveService archiveService = ComponentManager.Singleton.CreateInstance<IProjectArchiveService>(new Guid("{F23B52AD-F5EC-4785-BC13-F1FB7F998DB5}"));

                    IEnumerable<string> listUserDefinedCategoryNames = null;
                    IEnumerable<IProjectArchiveItem> listSelectedItemsWhichCanBeSkippedQueryable = null;
                    // This first pass reads only the archive's name, skippable items, category
                    // names and hint. The stream is closed and set to null so the finally block
                    // does not close it again and the file can be reopened.
                    archiveService.LoadArchiveFile(file, out stArchiveName, out listSelectedItemsWhichCanBeSkippedQueryable, out listUserDefinedCategoryNames, out stFileHint);
                    file.Close();
                    file = null;

                    // Any result other than OK ends without extracting; on OK the dialog supplies
                    // the destination, the selected items and the folder mapping.
                    if (archiveService.SelectArchiveContentsToExtract(SystemInstances.FrameForm, stArchiveName, listSelectedItemsWhichCanBeSkippedQueryable, listUserDefinedCategoryNames, stFileHint, out stDestProjFile, out listSelectedArchiveItems, out dictFolders) == DialogResult.OK)
                    {
                        // A fresh stream is needed because the first one was closed after loading.
                        file = new FileStream(path, FileMode.Open);

                        // A non-null destinationFile overrides the destination chosen in the
                        // dialog.
                        if (destinationFile != null)
                            stDestProjFile = destinationFile;

                        // NotifyHandler answers every extraction prompt without user interaction.
                        if (archiveService.ExtractArchiveFile(file, stDestProjFile, listSelectedArchiveItems, dictFolders, new NotifyHandler()))
                        {
                            if (stDestProjFile != null && SystemInstances.Engine.CommandManager is ICommandManager2)
                            {
                            }
                        }
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    // Failures in loading, the dialog or extraction are shown with the full
                    // exception text and are not rethrown.
                    SystemInstances.Engine.MessageService.Error(ex.ToString());
                }
                finally
                {
                    // file is null here when the dialog was not confirmed, because the first
                    // stream was already closed and nulled.
                    if (file != null)
                    {
                        file.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Connects only if needed, writes the device's Archive.prj into the temporary file, and
        /// polls progress every 100 ms until the asynchronous upload completes.
        /// </summary>
        private void UploadUsingCodesysService(IOnlineDevice4 onlineDevice, out string path, out FileStream file, out bool uploadFailed)
        {
            if (!onlineDevice.IsConnected)
            {
                onlineDevice.Connect();
            }

            path = Path.Combine(GetCreateDirForTemporaryFiles(), SOURCE_UPLOAD_FILE_ARCHIVE);
            file = new FileStream(path, FileMode.Create);

            IFileUpload2 fileUpload = onlineDevice.CreateFileUpload(file, SOURCE_UPLOAD_FILE) as IFileUpload2;


            // Completion is detected by polling IsCompleted in the loop below rather than through
            // a callback.
            IAsyncResult asyncResult = fileUpload.BeginUpload(true, null, null);

            IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
            progress.Abortable = true;
            uploadFailed = false;

            try
            {
                long actSize = 0;
                long prevSize = 0;
                long fileSize = -1;

                bool initialized = false;
                while (!asyncResult.IsCompleted)
                {
                    UploadProgress uploadProgress;
                    fileUpload.GetProgress(asyncResult, out uploadProgress, out actSize, out fileSize);
                    // The progress task is sized once, as soon as the device first reports a
                    // positive total size.
                    if (!initialized && fileSize > 0)
                    {
                        progress.NextTask("Upload", (int)fileSize, "");
                        initialized = true;
                    }

                    switch (uploadProgress)
                    {
                        case UploadProgress.Initializing:
                            progress.TaskProgress("Initialize", 0);
                            break;
                        case UploadProgress.Uploading:
                            // TaskProgress receives the increase since the last poll, not the
                            // running total: if actSize goes from 1024 to 4096, the step is 3072.
                            progress.TaskProgress("", (int)(actSize - prevSize));
                            prevSize = actSize;
                            break;
                        case UploadProgress.Finished:
                            progress.TaskProgress("Finish", 0);
                            break;
                    }
                    if (progress.Aborting)
                    {
                        // Cancelling only requests the stop; the loop keeps polling until the
                        // result reports completion.
                        fileUpload.CancelUpload(asyncResult);
                    }
                    System.Threading.Thread.Sleep(100);
                }

                // EndUpload raises any transfer error, which the catch below turns into the
                // failure flag.
                fileUpload.EndUpload(asyncResult);
            }
            catch (Exception ex)
            {
                // The exception detail is dropped; only a generic message is shown.
                SystemInstances.Engine.MessageService.Error("No upload file");
                uploadFailed = true;
            }
            finally
            {
                progress.Finish();
                // The stream is closed in every case so that Upload can reopen the file.
                file.Close();
            }

            // The device is disconnected even if it was already connected before this call.
            onlineDevice.Disconnect();

        }

        /// <summary>
        /// Sends a GET request for archive.js at the drive address and copies the response body
        /// into the temporary file in 256-byte chunks, reporting progress and failure through the
        /// out flag.
        /// </summary>
        private void UploadUsingHTTPService(out string path, out FileStream file, out bool uploadFailedflag)
        {
            path = Path.Combine(GetCreateDirForTemporaryFiles(), SOURCE_UPLOAD_FILE_ARCHIVE);
            file = new FileStream(path, FileMode.Create);

            IProgressCallback progress = SystemInstances.Engine.StartLengthyOperation();
            progress.Abortable = true;
            uploadFailedflag = false;
            Stream httpResponseStream = null;
            WebResponse response = null;
            try
            {
                int totalBytesRead = 0;
                long actSize = 0;
                long prevSize = 0;
                int dataBufferLength = 256;
                int counter = 1;

                // Prepare the web page we will be asking for
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(requestURL, driveIpAddress));
                if (request != null)
                {
                    // Execute the request
                    response = request.GetResponse();
                    if (response != null)
                    {
                        // Open data stream for the URL
                        httpResponseStream = response.GetResponseStream();

                        // The progress task is sized from the response's ContentLength, cast to
                        // int.
                        progress.NextTask("Upload project from drive", (int)response.ContentLength, "");
                        byte[] dataBuffer = new byte[dataBufferLength];
                        progress.TaskProgress("Initialize", 0);
                        int readBytes;
                        do
                        {

                            // Read returns 0 at the end of the stream; that last pass writes
                            // nothing and ends the loop.
                            readBytes = httpResponseStream.Read(dataBuffer, 0, dataBuffer.Length);

                            file.Write(dataBuffer, 0, readBytes);

                            totalBytesRead = totalBytesRead + readBytes;

                            // Progress is based on the pass count times the buffer length, not on
                            // readBytes. The third pass gives 768, so each reported step is 256.
                            actSize = ((dataBufferLength) * counter);

                            progress.TaskProgress("Uploading", (int)(actSize - prevSize));
                            prevSize = actSize;
                            counter++;

                            // Lets the UI process messages, because the read loop runs
                            // synchronously on the calling thread.
                            Application.DoEvents();
                        }
                        while (readBytes > 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a WebException thrown by GetResponse for an error status,
                // is shown generically and sets the flag.
                SystemInstances.Engine.MessageService.Error("No upload file");
                uploadFailedflag = true;
            }
            finally
            {
                // Progress, the temporary file, the response stream and the response are all
                // released whether or not the download succeeded.
                progress.Finish();
                file.Close();
                if (httpResponseStream != null)
                {
                    httpResponseStream.Close();
                }
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        /// <summary>
        /// Returns the absolute path for an existing or new folder in %TEMP% for temporary files.
        /// </summary>
        /// <returns></returns>
        private string GetCreateDirForTemporaryFiles()
        {
            string strFolder = null;
            try
            {
                // Uses a folder named after the OEM product path component inside the system temp
                // folder, creating it if it does not exist.
                strFolder = Path.Combine(Path.GetTempPath(), ((IEngine3)SystemInstances.Engine).OEMCustomization.ProductPathComponent);
                if (!Directory.Exists(strFolder))
                {
                    Directory.CreateDirectory(strFolder);
                }
                return strFolder;
            }
            catch (Exception)
            {
                //Something went wrong, use backup folder. e.g. in shell
            }

            // Reached only when the temp folder cannot be determined or created.
            return Application.StartupPath; //works for DE and shell
        }



        /// <summary>
        /// Extraction callbacks that never ask the user anything.
        /// </summary>
        private class NotifyHandler : IExtractProjectArchiveNotifyHandler
        {
            private string _stStoredResultKey = Guid.NewGuid().ToString("B");

            #region IExtractProjectArchiveNotifyHandler Members

            public PromptErrorResult PromptError(string stItemOrFile, string stReason)
            {
                // An error on a single item or file is ignored, so extraction continues with the
                // rest.
                return PromptErrorResult.Ignore;
            }

            public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText)
            {
                // Existing files or items are always overwritten without asking.
                return PromptOverwriteResult.Overwrite;
            }

            #endregion
        }
    }
}
