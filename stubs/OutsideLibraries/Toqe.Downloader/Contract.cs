// Stand-in for the Toqe.Downloader library's contract (IDownload, its event arguments and the
// exception a refused download raises), written from the download companion's callers.
using System;
using Toqe.Downloader.Business.Contract.Events;

namespace Toqe.Downloader.Business.Contract
{
    public interface IDownload
    {
        event Action<DownloadStartedEventArgs> DownloadStarted;

        event Action<DownloadEventArgs> DownloadCompleted;

        /// <summary>Raised for each block written; the monitors count it.</summary>
        event Action<DownloadDataReceivedEventArgs> DataReceived;

        void Start();

        void Stop();
    }
}

namespace Toqe.Downloader.Business.Contract.Events
{
    public class DownloadEventArgs : EventArgs
    {
        public IDownload Download { get; set; }
    }

    public class DownloadStartedEventArgs : DownloadEventArgs
    {
        /// <summary>The whole file's size, -1 when the server sends none.</summary>
        public long FileSize { get; set; }

        /// <summary>The bytes already in the file when the download started.</summary>
        public long AlreadyDownloadedSize { get; set; }
    }

    public class DownloadDataReceivedEventArgs : DownloadEventArgs
    {
        public int Count { get; set; }
    }
}

namespace Toqe.Downloader.Business.Contract.Exceptions
{
    /// <summary>The server refused the file, or the address is not an http(s) one.</summary>
    public class DownloadCheckNotSuccessfulException : Exception
    {
        public DownloadCheckNotSuccessfulException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
