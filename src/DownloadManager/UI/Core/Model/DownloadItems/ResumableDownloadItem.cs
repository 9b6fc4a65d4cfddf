/*
 * Wraps a library download in a download list item. AttachDownload attaches fresh speed and
 * progress monitors, subscribes to the download's started and completed events, and starts a
 * polling thread. Once a second, the thread copies size, progress, speed and remaining time into
 * the display properties. Pause and Stop detach the monitors and events, which also ends the
 * polling loop, then stop the download and save the item through RecoverDownloadService.Update.
 * Resume attaches the given download again without starting it, sets the status, and only then
 * starts it. Completion is raised to listeners only from the download's own completed event.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Toqe.Downloader.Business.Contract.Events;
using DownloadManager.UI.Core.Helpers;
using Newtonsoft.Json;
using Toqe.Downloader.Business.Observer;
using Toqe.Downloader.Business.Contract;

// <summary>
//   The resumable download item.
// </summary>
namespace DownloadManager.UI.Core.Model.DownloadItems
{
    /// <summary>
    /// The resumable download item.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1118:ParameterMustNotSpanMultipleLines",
        Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1116:SplitParametersMustStartOnLineAfterDeclaration",
        Justification = "Reviewed. Suppression is OK here.")]
    public class ResumableDownloadItem : DownloadItem
    {

        #region Private Fields

        /// <summary>
        /// Held for the whole polling loop, so only one monitoring thread runs the loop at a time;
        /// a thread started by a later attach waits until the earlier loop exits.
        /// </summary>
        private readonly object LockObj = new object();

        /// <summary>
        /// Polling continues while this is true; DettachDownload and DownloadCompleted clear it,
        /// and Resume sets it again before attaching.
        /// </summary>
        private bool _isMonitoring = true;

        /// <summary>
        /// The _download.
        /// </summary>
        private IDownload _download;

        /// <summary>
        /// The _progress monitor.
        /// </summary>
        private DownloadProgressMonitor _progressMonitor;

        /// <summary>
        /// The _speed monitor.
        /// </summary>
        private DownloadSpeedMonitor _speedMonitor;

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="ResumableDownloadItem"/> class.
        /// </summary>
        public ResumableDownloadItem()
        {
            // Leaves no download attached, so Resume must attach one before Pause or Stop, which
            // call into _download.
            this.Status = DownloadStatus.Awaiting;
        }

        /// <summary>
        /// The resumable download item.
        /// </summary>
        /// <param name="url">
        /// The url.
        /// </param>
        /// <param name="filePath">
        /// The file path.
        /// </param>
        /// <param name="download">
        /// The download.
        /// </param>
        public ResumableDownloadItem(string url, string filePath, IDownload download)
        {
            this.Url = url;
            this.FilePath = filePath;
            this.Status = DownloadStatus.Awaiting;
            this._isMonitoring = true;

            // An existing file at FilePath gives a first size in MB; with no file the size is 0
            // and shown as "???" until the monitor reports the real total.
            this.SizeInMegaBytes = ConversionHelper.ToMegaBytes(
                File.Exists(
                    this.FilePath) ? new FileInfo(this.FilePath).Length : 0);
            this.Size = this.SizeInMegaBytes > 0 ? $"{this.SizeInMegaBytes} MB" : "???";
            this.Speed = "Requesting...";
            this.DownloadedSize = "0.0 MB";
            this.RemainingTime = "???";
            this.RemainingTimeProgress = 0;
            this.Added = DateTime.Now.ToShortDateString();
            this.IsSelected = false;
            // Attaches and starts the download at once, which also starts the polling thread.
            this.AttachDownload(download);
        }

        #endregion

        /// <summary>
        /// Two items match when both Url and FilePath are equal; a null argument throws
        /// NullReferenceException.
        /// </summary>
        public bool Equals(ResumableDownloadItem item)
        {
            return this.Url == item.Url && this.FilePath == item.FilePath;
        }

        #region Public Methods and Operators

        /// <summary>
        /// Detaching first stops the polling loop and unsubscribes the handlers before the download
        /// is stopped. Update then replaces the matching saved entry, if there is one, with this
        /// paused item.
        /// </summary>
        public override void Pause()
        {
            this.DettachDownload();
            this._download.Stop();
            this.Status = DownloadStatus.Paused;
            this.Speed = DownloadStatusDescription.GetDescription(DownloadStatus.Paused);
            RecoverDownloadService.Update(this);
        }

        /// <summary>
        /// Attaching without auto-start lets the status be chosen before Start is called at the
        /// end.
        /// </summary>
        public override void Resume(IDownload download)
        {
            this._isMonitoring = true;
            this.AttachDownload(download, false);

            // Uses the size and progress left from the last poll; 100 means the file was already
            // complete, so it is marked Completed and its size is taken from disk.
            if (this.GetProgressCount() == 100)
            {
                this.Status = DownloadStatus.Completed;
                if (File.Exists(this.FilePath))
                {
                    this.Size = $"{ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length)} MB";
                }
            }
            else
            {
                this.Status = DownloadStatus.Awaiting;
                this.Speed = "Resuming...";
            }

            // Start is called in both branches, including for an item already marked Completed.
            this._download.Start();
            RecoverDownloadService.Update(this);
        }

        public override void Stop()
        {
            this.DettachDownload();
            this._download.Stop();
            this.Status = DownloadStatus.Stopped;
            this.Speed = "0 KB/s";
            RecoverDownloadService.Update(this);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call creates new monitors and a new polling thread; the 128 is passed to the speed
        /// monitor unchanged.
        /// </summary>
        private void AttachDownload(IDownload download, bool autoStartDownload = true)
        {
            this._speedMonitor = new DownloadSpeedMonitor(128);
            this._speedMonitor.Attach(download);

            this._progressMonitor = new DownloadProgressMonitor();
            this._progressMonitor.Attach(download);

            this._download = download;
            this._download.DownloadCompleted += this.DownloadCompleted;
            this._download.DownloadStarted += this.DownloadStarted;
            if (autoStartDownload)
            {
                this._download.Start();
            }

            var thread = new Thread(this.StartMonitoring);
            thread.Start();
        }

        /// <summary>
        /// Clearing the flag lets the polling loop exit at its next check, up to one second later
        /// because of the sleep.
        /// </summary>
        private void DettachDownload()
        {
            this._isMonitoring = false;

            // The attached monitors are detached from the download before fresh ones replace them.
            this._speedMonitor.DetachAll();
            // The replacements are not attached to any download; AttachDownload creates its own
            // before the next use.
            this._speedMonitor = new DownloadSpeedMonitor(128);

            this._progressMonitor.DetachAll();
            this._progressMonitor = new DownloadProgressMonitor();

            // Without unsubscribing, a later AttachDownload on the same download would add the
            // handlers a second time, and each event would run twice.
            this._download.DownloadCompleted -= this.DownloadCompleted;
            this._download.DownloadStarted -= this.DownloadStarted;
        }

        /// <summary>
        /// The download completed.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        private void DownloadCompleted(DownloadEventArgs args)
        {
            // Stops polling and detaches before notifying, so later events from this download no
            // longer reach this item.
            this._isMonitoring = false;
            this.Status = DownloadStatus.Completed;
            this.Speed = "-";
            this.RemainingTimeProgress = 100;
            this.DettachDownload();

            // Invoking there events
            if (this.CurrentDownloadCompleted != null)
            {
                this.CurrentDownloadCompleted(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The download started.
        /// </summary>
        /// <param name="args">
        /// The args.
        /// </param>
        private void DownloadStarted(DownloadStartedEventArgs args)
        {
            // Sets Running when the library reports that the download has started.
            this.Status = DownloadStatus.Running;
        }

        /// <summary>
        /// The get progress count.
        /// </summary>
        /// <returns>
        /// The get progress count.
        /// </returns>
        private int GetProgressCount()
        {
            // An unknown size gives 0 percent instead of dividing by zero.
            if (this.SizeInMegaBytes == 0)
            {
                return 0;
            }

            // Gives a percentage, rounded by Convert.ToInt32; equal downloaded and total sizes
            // give 100, which Resume tests for.
            return
                Convert.ToInt32(this.DownloadedSizeInMegaBytes / this.SizeInMegaBytes * 100);
        }

        /// <summary>
        /// Example: 30 MB left at 512 KB/s gives 30 × 1024 / 512 = 60 seconds, divided by 60 = 1
        /// minute. A zero speed or nothing left returns 0.
        /// </summary>
        private double GetRemainingTime()
        {
            if ((this.SpeedInMegaBytesPerSecond == 0)
                || (this.SizeInMegaBytes - this.DownloadedSizeInMegaBytes) == 0)
            {
                return 0;
            }

            // The speed holds KB/s, so the remaining megabytes are turned into kilobytes and the
            // seconds into minutes.
            return (this.SizeInMegaBytes - this.DownloadedSizeInMegaBytes) * 1024 / this.SpeedInMegaBytesPerSecond / 60;
        }

        [SuppressMessage(
            "StyleCop.CSharp.ReadabilityRules",
            "SA1130:UseLambdaSyntax",
            Justification = "Reviewed. Suppression is OK here.")]
        private void StartMonitoring()
        {
            // Set before taking the lock, so a thread still waiting for an earlier loop already
            // shows Running.
            this.Status = DownloadStatus.Running;

            lock (this.LockObj)
            {
                while (this._isMonitoring)
                {
                    // The total is read on every pass, because the monitor may learn it only after
                    // the response arrives.
                    this.SizeInMegaBytes =
                        ConversionHelper.ToMegaBytes(this._progressMonitor.GetTotalFilesizeInBytes(this._download));

                    // The on-disk file length is preferred; the monitor's byte count is used only
                    // while no file exists.
                    this.DownloadedSizeInMegaBytes =
                        File.Exists(this.FilePath) ? ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length) : ConversionHelper.ToMegaBytes(this._progressMonitor.GetCurrentProgressInBytes(this._download));
                    // ToKiloBytes turns the rate into KB/s, yet the field name says MB;
                    // GetRemainingTime converts the megabytes to match.
                    this.SpeedInMegaBytesPerSecond =
                        ConversionHelper.ToKiloBytes(this._speedMonitor.GetCurrentBytesPerSecond());

                    // Completion needs a known, non-zero size. Breaking ends polling without
                    // raising completion, which comes from the download's own event.
                    if (this.DownloadedSizeInMegaBytes >= this.SizeInMegaBytes && this.SizeInMegaBytes > 0)
                    {
                        this.Status = DownloadStatus.Completed;

                        if (File.Exists(this.FilePath))
                        {
                            this.Size =
                                $"{ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length)} MB";
                        }

                        break;
                    }

                    // The display strings are refreshed only while the download is incomplete; the
                    // completed branch above sets just Size.
                    this.Size = $"{this.SizeInMegaBytes} MB";
                    // While below the total, or while the total is unknown, the megabyte count is
                    // shown; otherwise the Completed description is shown, followed by " MB".
                    this.DownloadedSize = $@"{(this.DownloadedSizeInMegaBytes < this.SizeInMegaBytes || this.SizeInMegaBytes <= 0 ? this.DownloadedSizeInMegaBytes.ToString(System.Threading.Thread.CurrentThread.CurrentCulture) : DownloadStatusDescription.GetDescription(DownloadStatus.Completed))} MB";
                    this.Speed = $"{this.SpeedInMegaBytesPerSecond} KB/s";
                    this.RemainingTime = $"{this.GetRemainingTime()} Min";
                    this.RemainingTimeProgress = this.GetProgressCount();

                    // Polls once a second while holding the lock.
                    Thread.Sleep(1000);
                }
            }

            try
            {
                // Aborting thread.
                Thread.CurrentThread.Abort();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        #endregion
    }
}
