using System;
using DownloadManager.UI.Properties;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Download;

namespace DownloadManager.UI.Core.Services
{
    public static class DownloaderService
    {
        /// <summary>
        /// Checks the address and returns the download of url into filePath, which continues a
        /// partial file. Throws UriFormatException for a malformed address and
        /// DownloadCheckNotSuccessfulException when the server refuses it.
        /// </summary>
        public static IDownload PerformDownload(string url, string filePath)
        {
            var uri = new Uri(url);
            var download = new HttpDownload(uri, filePath, Settings.Default.DownloadAccelerator ? Settings.Default.Cores : 1);
            download.CheckFile();
            return download;
        }

        /// <summary>Counts a requested download.</summary>
        public static void SaveDownload(string url)
        {
            Settings.Default.DownloadCount++;
            Settings.Default.Save();
        }
    }
}
