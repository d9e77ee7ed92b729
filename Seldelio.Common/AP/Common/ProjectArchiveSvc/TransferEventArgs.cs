using System;

namespace Seldelio.AP.Common.ProjectArchiveSvc
{
    /// <summary>The end of a file sent to a drive: success, or the reason it failed.</summary>
    public class UploadCompletedEventArgs : EventArgs
    {
        public bool Success { get; set; } = true;

        public string Error { get; set; }
    }

    /// <summary>The end of a file fetched from a drive: success, or the reason it failed.</summary>
    public class DownloadCompletedEventArgs : EventArgs
    {
        public bool Success { get; set; } = true;

        public string Error { get; set; }
    }

    /// <summary>The bytes sent so far to a drive and the average rate in bytes per second.</summary>
    public class UploadProgressEventArgs : EventArgs
    {
        public UploadProgressEventArgs(long bytesReceived, long bytesSent, long totalBytesToReceive, long totalBytesToSend, double sendRate)
        {
            BytesReceived = bytesReceived;
            BytesSent = bytesSent;
            TotalBytesToReceive = totalBytesToReceive;
            TotalBytesToSend = totalBytesToSend;
            SendRate = sendRate;
        }

        public long BytesReceived { get; }

        public long BytesSent { get; }

        public long TotalBytesToReceive { get; }

        public long TotalBytesToSend { get; }

        public double SendRate { get; }
    }

    /// <summary>The bytes fetched so far from a drive and the average rate in bytes per second.</summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public DownloadProgressEventArgs(long bytesReceived, long totalBytesToReceive, double receiveRate)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
            ReceiveRate = receiveRate;
        }

        public long BytesReceived { get; }

        public long TotalBytesToReceive { get; }

        public double ReceiveRate { get; }
    }
}
