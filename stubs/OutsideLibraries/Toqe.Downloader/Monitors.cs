// Stand-in for the Toqe.Downloader library's observers: the speed and progress monitors the
// download companion attaches to each download.
using System;
using System.Collections.Generic;
using System.Linq;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Contract.Events;

namespace Toqe.Downloader.Business.Observer
{
    public class DownloadSpeedMonitor
    {
        private readonly int maxSampleCount;
        private readonly Queue<KeyValuePair<DateTime, int>> samples = new Queue<KeyValuePair<DateTime, int>>();
        private readonly List<IDownload> downloads = new List<IDownload>();

        public DownloadSpeedMonitor(int maxSampleCount)
        {
            this.maxSampleCount = maxSampleCount;
        }

        public void Attach(IDownload download)
        {
            download.DataReceived += this.OnDataReceived;
            lock (this.samples)
            {
                this.downloads.Add(download);
            }
        }

        public void DetachAll()
        {
            lock (this.samples)
            {
                this.downloads.ForEach(d => d.DataReceived -= this.OnDataReceived);
                this.downloads.Clear();
                this.samples.Clear();
            }
        }

        /// <summary>The bytes of the kept samples over the time since the oldest of them.</summary>
        public int GetCurrentBytesPerSecond()
        {
            lock (this.samples)
            {
                if (this.samples.Count == 0)
                {
                    return 0;
                }

                double seconds = Math.Max((DateTime.Now - this.samples.Peek().Key).TotalSeconds, 0.001);
                return (int)(this.samples.Sum(s => (long)s.Value) / seconds);
            }
        }

        private void OnDataReceived(DownloadDataReceivedEventArgs args)
        {
            lock (this.samples)
            {
                this.samples.Enqueue(new KeyValuePair<DateTime, int>(DateTime.Now, args.Count));
                while (this.samples.Count > this.maxSampleCount)
                {
                    this.samples.Dequeue();
                }
            }
        }
    }

    public class DownloadProgressMonitor
    {
        /// <summary>Per download: the whole size and the bytes in the file so far.</summary>
        private readonly Dictionary<IDownload, long[]> progress = new Dictionary<IDownload, long[]>();

        public void Attach(IDownload download)
        {
            download.DownloadStarted += this.OnStarted;
            download.DataReceived += this.OnDataReceived;
            lock (this.progress)
            {
                this.progress[download] = new long[] { 0, 0 };
            }
        }

        public void DetachAll()
        {
            lock (this.progress)
            {
                foreach (IDownload download in this.progress.Keys)
                {
                    download.DownloadStarted -= this.OnStarted;
                    download.DataReceived -= this.OnDataReceived;
                }

                this.progress.Clear();
            }
        }

        public long GetTotalFilesizeInBytes(IDownload download)
        {
            return this.Read(download, 0);
        }

        public long GetCurrentProgressInBytes(IDownload download)
        {
            return this.Read(download, 1);
        }

        private long Read(IDownload download, int index)
        {
            lock (this.progress)
            {
                return download != null && this.progress.TryGetValue(download, out long[] values) ? values[index] : 0;
            }
        }

        private void OnStarted(DownloadStartedEventArgs args)
        {
            lock (this.progress)
            {
                this.progress[args.Download] = new[] { Math.Max(args.FileSize, 0), args.AlreadyDownloadedSize };
            }
        }

        private void OnDataReceived(DownloadDataReceivedEventArgs args)
        {
            lock (this.progress)
            {
                if (this.progress.TryGetValue(args.Download, out long[] values))
                {
                    values[1] += args.Count;
                }
            }
        }
    }
}
