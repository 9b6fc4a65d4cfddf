using System;
using DownloadManager.UI.Core.Helpers;
using Toqe.Downloader.Business.Contract;

namespace DownloadManager.UI.Core.Model.DownloadItems
{
    public interface IDownloadItem
    {
        string Url { get; set; }

        string FilePath { get; set; }

        bool IsSelected { get; set; }

        DownloadStatus Status { get; set; }

        string Speed { get; set; }

        EventHandler CurrentDownloadCompleted { get; set; }

        void Pause();

        void Resume(IDownload download);

        void Stop();

        bool Equals(IDownloadItem item);
    }
}
