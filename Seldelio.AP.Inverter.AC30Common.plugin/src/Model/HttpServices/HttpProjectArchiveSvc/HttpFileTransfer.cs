using Seldelio.AP.Common.ProjectArchiveSvc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.HttpServices.HttpProjectArchiveSvc
{
    /// <summary>
    /// Transfers files to and from a drive over HTTP. Only one WebClient is held at a time, so
    /// starting a new transfer before the last one completes replaces the field, and Dispose
    /// releases only the latest client.
    /// </summary>
    public class HttpFileTransfer : IFileTransfer2, IDisposable
    {
        
        #region Fields

        private WebClient webClient;

        private string UPLOAD_FILE = "http://{0}:8080";
        private string UPLOAD_FILE_PORT80 = "http://{0}:80";
        private string DOWNLOAD_FILE = "http://{0}:8080/{1}:/{2}";
        private string DOWNLOAD_FILE_PORT80 = "http://{0}:80/{1}";

        /// <summary>
        /// One multipart part header; the blank line at its end separates the header from the raw
        /// file bytes that follow it.
        /// </summary>
        private string PACKAGE_FORMAT2 = "Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"\r\n" +
                         "Content-Type: {1}\r\n\r\n";

        /// <summary>
        /// Time of day when the current transfer started, used as the base for speed figures; it
        /// wraps at midnight.
        /// </summary>
        TimeSpan transferStartTime = new TimeSpan();

        #endregion

        #region Events

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadProgressEventArgs> DownloadProgress;
        public event EventHandler<UploadCompletedEventArgs> UploadCompleted;
        public event EventHandler<UploadProgressEventArgs> UploadProgress;

        #endregion

        #region Properties

        public Exception Error { get; private set; }

        #endregion


        #region Methods

        public void CopyFile(IPAddress ipaddress, string sourceDisk, string destinationDisk, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            // A folder of "/" means the root and adds nothing; any other value is normalised to
            // "/name/" so that joining it with the filename gives exactly one slash on each side.
            sourceFolder = sourceFolder != "/" ? "/" + sourceFolder.Trim('/') + "/" : string.Empty;
            webClient = HttpFactory.CreateWebClient();
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadDataCompleted += WebClient_DownloadDataCompleted;
            string address = string.Format(DOWNLOAD_FILE, ipaddress.ToString(), sourceDisk.ToLower(), HttpUtility.UrlEncode(sourceFolder + sourceFilename));
            transferStartTime = DateTime.Now.TimeOfDay;
            object copyDetails = new CopyObject() { IpAddress = ipaddress, DestinationDisk = destinationDisk, DestinationFolder = destinationFolder, DestinationFileName = destinationFilename };
            // The destination details travel as user state so the completion handler can forward
            // the bytes without any other shared fields.
            webClient.DownloadDataAsync(new Uri(address),copyDetails);
        }

        private void WebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            CopyObject copyDetails = e.UserState as CopyObject;
            // e.Result throws if the download failed or was cancelled, so it is read only on
            // success; a failed copy reports a failed upload and starts none.
            byte[] bytes = (e.Error == null && !e.Cancelled) ? e.Result : null;

            if (webClient != null)
            {
                webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                webClient.DownloadDataCompleted -= WebClient_DownloadDataCompleted;
                // The client must be released before WriteToDrive, because that call assigns a new
                // client to the same field.
                webClient.Dispose();
                webClient = null;
            }

            if (bytes == null)
            {
                UploadCompletedEventArgs args = new UploadCompletedEventArgs();
                args.Error = e.Error != null ? e.Error.Message : "The operation was cancelled.";
                args.Success = false;
                if (UploadCompleted != null)
                {
                    UploadCompleted(this, args);
                }
                return;
            }

            WriteToDrive(copyDetails.IpAddress, copyDetails.DestinationDisk, bytes, copyDetails.DestinationFolder + copyDetails.DestinationFileName);

        }

        internal class CopyObject
        {

            public string DestinationDisk { get; set; }
            public string DestinationFolder { get; set; }
            public string DestinationFileName { get; set; }

            public IPAddress IpAddress { get; set; }
        }

        public void WriteToDriveUsingPort80(IPAddress ipaddress, byte[] fileBytes, string filename)
        {
            string address = string.Format(UPLOAD_FILE_PORT80, ipaddress.ToString());
            DoWriteToDrive(address, "", fileBytes, filename);
        }
        public void WriteToDrive(IPAddress ipaddress, string disk, byte[] fileBytes, string filename)
        {
            string address = string.Format(UPLOAD_FILE, ipaddress.ToString());
            DoWriteToDrive(address, disk, fileBytes, filename);
        }
        /// <summary>
        /// Builds a single-part multipart/form-data body by hand: preamble, part header, file
        /// bytes, closing boundary.
        /// </summary>
        private void DoWriteToDrive(string url, string disk, byte[] fileBytes, string filename)
        {
            //Preamble and Postamble are boundary markers
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            // The leading CRLF is harmless before the first boundary and is required before later
            // ones; the closing marker adds "--" to end the body.
            byte[] preambleBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] postambleBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            filename = filename.TrimStart('/');
            // Encoding happens before the MIME lookup, so the extension is taken from the encoded
            // name.
            filename = HttpUtility.UrlEncode(filename);
            string packageType = MimeTypeLookup.GetMimeTypeFromFileName(filename);
            // When the port-80 path passes an empty disk, the name is sent without any "disk:/"
            // prefix.
            string driveFileName = string.IsNullOrEmpty(disk) ? filename : disk.ToLowerInvariant()+":/" + filename;
            

            webClient = HttpFactory.CreateWebClient();
            webClient.UploadProgressChanged += WebClient_UploadProgressChanged;
            webClient.UploadDataCompleted += WebClient_UploadDataCompleted;

            webClient.Headers.Add("Unix-Date", Common.ProjectArchiveSvc.Utils.ConvertToUnixTimestamp(DateTime.Now).ToString());
            webClient.Headers.Add("Accept-Charset", "ISO-8859-1,utf-8;q=0.7,*;q=0.7");
            webClient.Headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);

            List<byte> body = new List<byte>();

            byte[] headerbuffer = Encoding.UTF8.GetBytes(string.Format(this.PACKAGE_FORMAT2, driveFileName, packageType));

            body.AddRange(preambleBytes);
            body.AddRange(headerbuffer);
            body.AddRange(fileBytes);
            body.AddRange(postambleBytes);

            transferStartTime = DateTime.Now.TimeOfDay;

            // The order of the four parts in the body matters; the server reads the part header up
            // to its blank line and then the content up to the boundary.
            webClient.UploadDataAsync(new Uri(url), "POST", body.ToArray(),new object());
        }

        private void WebClient_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            UploadCompletedEventArgs args = new UploadCompletedEventArgs();
            if (e.Error != null)
            {
                string error = string.Empty;
                // Takes the text inside the first bold element of the server's error page as a
                // short reason; the match is greedy within a line.
                string pattern = @"(<b.*>)(.*)(<\/b>)";
                WebException ex = e.Error as WebException;
                if (ex != null)
                {
                    // A missing response (e.g. connection refused) makes ex.Response null; the
                    // empty catch then keeps only the exception message.
                    try
                    {
                        using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            error = reader.ReadToEnd();
                        }
                        var matches = Regex.Matches(error, pattern);
                        error = matches.Count > 0 ? matches[0].Groups[2].Value : string.Empty;
                    }
                    catch { }
                }
                args.Error = e.Error.Message + " " + error;
                args.Success = false;
            }
            // Subscribers are notified before the client is disposed; only the client that raised
            // this event is released, so a handler may start another transfer.
            if (UploadCompleted != null)
            {
                UploadCompleted(this, args);
            }
            WebClient client = sender as WebClient;
            if (client != null)
            {
                client.UploadProgressChanged -= WebClient_UploadProgressChanged;
                client.UploadDataCompleted -= WebClient_UploadDataCompleted;
                client.Dispose();
                if (webClient == client)
                {
                    webClient = null;
                }
            }
        }

        private void WebClient_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            if (UploadProgress != null)
            {
                var now = DateTime.Now.TimeOfDay;
                double elapsedMs = now.TotalMilliseconds - transferStartTime.TotalMilliseconds;
                // Average speed since start: 50,000 bytes after 2,000 ms gives 25,000 bytes/s. At
                // elapsedMs = 0 the result is infinity or NaN.
                double bytesPerSecond = e.BytesSent * 1000 / elapsedMs;
                
                UploadProgress(this, new UploadProgressEventArgs(e.BytesReceived, e.BytesSent, e.TotalBytesToReceive, e.TotalBytesToSend, bytesPerSecond));
            }
        }

        public void GetFromDrive(IPAddress ipaddress, string disk, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            sourceFolder = sourceFolder != "/" ? "/" + sourceFolder.Trim('/') + "/" : string.Empty;
            // Makes sure there is exactly one separator between the folder and the file name.
            destinationFolder = destinationFolder.TrimEnd('\\') + Path.DirectorySeparatorChar;
            webClient = HttpFactory.CreateWebClient();
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            string address = string.Format(DOWNLOAD_FILE, ipaddress.ToString(), disk.ToLowerInvariant(), HttpUtility.UrlEncode(sourceFolder + sourceFilename));
            transferStartTime = DateTime.Now.TimeOfDay;
            webClient.DownloadFileAsync(new Uri(address), destinationFolder + destinationFilename);
        }

        public void GetFromDriveUsingPort80(IPAddress ipaddress, string sourceFolder, string destinationFolder, string sourceFilename, string destinationFilename)
        {
            sourceFolder = sourceFolder != "/" ? "/" + sourceFolder.Trim('/') + "/" : string.Empty;
            destinationFolder = destinationFolder.TrimEnd('\\') + Path.DirectorySeparatorChar;
            webClient = HttpFactory.CreateWebClient();
            webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
            string address = string.Format(DOWNLOAD_FILE_PORT80, ipaddress.ToString(), HttpUtility.UrlEncode(sourceFolder + sourceFilename));
            transferStartTime = DateTime.Now.TimeOfDay;
            webClient.DownloadFileAsync(new Uri(address), destinationFolder + destinationFilename);
        }

        /// <summary>
        /// Shared by both download paths. Success is left at whatever the args constructor sets
        /// unless an error occurs.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            DownloadCompletedEventArgs args = new DownloadCompletedEventArgs();
            if (e.Error != null)
            {
                string error = string.Empty;
                string pattern = @"(<b.*>)(.*)(<\/b>)";
                WebException ex = e.Error as WebException;
                if (ex != null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                        {
                            error = reader.ReadToEnd();
                        }
                        var matches = Regex.Matches(error, pattern);
                        error = matches.Count > 0 ? matches[0].Groups[2].Value : string.Empty;
                    }
                    catch { }
                }
                args.Error = e.Error.Message + " " + error;
                args.Success = false;
            }
            if (DownloadCompleted != null)
            {
                DownloadCompleted(this, args);
            }
            WebClient client = sender as WebClient;
            if (client != null)
            {
                client.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                client.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
                client.Dispose();
                if (webClient == client)
                {
                    webClient = null;
                }
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (DownloadProgress != null)
            {
                var now = DateTime.Now.TimeOfDay;
                double elapsedMs = now.TotalMilliseconds - transferStartTime.TotalMilliseconds;
                double bytesPerSecond = e.BytesReceived * 1000 / elapsedMs;
                DownloadProgress(this, new DownloadProgressEventArgs(e.BytesReceived, e.TotalBytesToReceive, bytesPerSecond));
            }
        }


        #endregion

        public void Dispose()
        {
            if (webClient != null)
            {
                webClient.DownloadProgressChanged -= WebClient_DownloadProgressChanged;
                webClient.DownloadFileCompleted -= WebClient_DownloadFileCompleted;
                webClient.UploadProgressChanged -= WebClient_UploadProgressChanged;
                webClient.UploadDataCompleted -= WebClient_UploadDataCompleted;
                webClient.Dispose();
                webClient = null;
            }
        }
        
    }

    
}
