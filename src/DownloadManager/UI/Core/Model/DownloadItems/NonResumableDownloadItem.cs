using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Threading;
using Toqe.Downloader.Business.Contract.Events;
using DownloadManager.UI.Core.Helpers;
using Newtonsoft.Json;
using Toqe.Downloader.Business.Contract;



namespace DownloadManager.UI.Core.Model.DownloadItems
{

    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1118:ParameterMustNotSpanMultipleLines",
        Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1116:SplitParametersMustStartOnLineAfterDeclaration",
        Justification = "Reviewed. Suppression is OK here.")]
    internal class NonResumableDownloadItem : DownloadItem
    {

        #region Private Fields


        /// <summary>
        /// Set in Initialize just before the worker starts; GetDownloadSpeed measures elapsed time
        /// from this moment, so every restart resets the speed average.
        /// </summary>
        private DateTime _downloadStartTime;

        /// <summary>
        /// Written by Pause and Stop on the UI thread and read between chunk reads on the worker,
        /// so a Stop takes effect only after the current 1024-byte read completes; Pause also
        /// aborts the request, so a read blocked on the network returns at once.
        /// </summary>
        private bool _interrupt;

        private Thread _threadExecution;

        /// <summary>
        /// The running request; Pause aborts it so a read blocked on the network returns.
        /// </summary>
        private WebRequest _webRequest;

        #endregion

        #region Ctors

        /// <summary>
        /// Builds from another item through the base constructor; unlike the JSON constructor, this
        /// does not call Initialize, so no download thread starts.
        /// </summary>
        public NonResumableDownloadItem(IDownloadItem downloadItem)
            : base(downloadItem)
        {
        }

        /// <summary>
        /// Used when the saved download list is restored; every restored item starts downloading
        /// again immediately, because Initialize starts a thread.
        /// </summary>
        [JsonConstructor]
        public NonResumableDownloadItem(string url, string filePath)
        {
            this.Url = url;
            this.FilePath = filePath;
            this.Initialize();
        }

        #endregion

        #region Public Methods and Operators

        public override void Pause()
        {
            // Pausing cannot keep partial data: Resume deletes the file and downloads again from
            // byte zero.
            this.Status = DownloadStatus.Paused;
            this._interrupt = true;
            this._webRequest?.Abort();
        }

        public override void Resume(IDownload download)
        {
            // The paused worker is let finish first, so it no longer holds or writes the file.
            this._threadExecution?.Join();
            if (File.Exists(this.FilePath))
            {
                // The server is never asked for a range, so a partial file is deleted rather than
                // appended to.
                File.Delete(this.FilePath);
            }

            this._interrupt = false;
            this.Initialize();
        }

        [SuppressMessage(
            "StyleCop.CSharp.ReadabilityRules",
            "SA1130:UseLambdaSyntax",
            Justification = "Reviewed. Suppression is OK here.")]
        public override void Stop()
        {
            this.Status = DownloadStatus.Stopped;

            this._interrupt = true;
        }

        #endregion

        #region Methods

        private void AttachDownload()
        {
            this.StartMonitoring();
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

        private void DownloadCompleted(DownloadEventArgs args)
        {
            this.Status = DownloadStatus.Completed;
            this.Speed = "-";
            this.RemainingTimeProgress = 100;

            // Invoking there events
            if (this.CurrentDownloadCompleted != null)
            {
                this.CurrentDownloadCompleted(this, args);
            }
        }

        /// <summary>
        /// The get download speed.
        /// </summary>
        /// <param name="downloadedFileSize">
        /// The downloaded file size.
        /// </param>
        /// <returns>
        /// The get download speed.
        /// </returns>
        private double GetDownloadSpeed(double downloadedFileSize)
        {
            // Average speed since the download started, not a current rate; if it is read at once,
            // TotalSeconds can be near zero and the result very large.
            var interval = DateTime.Now.Subtract(this._downloadStartTime);

            // The value is multiplied by 1024, so a size in MB gives roughly KB per second; for
            // example, 2 MB after 4 s gives 2 * 1024 / 4 = 512, shown as "512 KB/s".
            return (downloadedFileSize * 1024) / interval.TotalSeconds;
        }

        /// <summary>
        /// The get progress count.
        /// </summary>
        /// <returns>
        /// The get progress count.
        /// </returns>
        private int GetProgressCount()
        {
            // The guard avoids dividing by zero while the size is unknown, for example when the
            // server sent no Content-Length.
            if (this.SizeInMegaBytes == 0)
            {
                return 0;
            }

            return
                Convert.ToInt32(this.DownloadedSizeInMegaBytes / this.SizeInMegaBytes * 100);
        }

        /// <summary>
        /// The speed holds a KB/s figure, so the remaining megabytes are turned into kilobytes,
        /// divided by it and given in minutes.
        /// </summary>
        private double GetRemainingTime()
        {
            if ((this.SpeedInMegaBytesPerSecond == 0)
                || (this.SizeInMegaBytes - this.DownloadedSizeInMegaBytes) == 0)
            {
                return 0;
            }

            return (this.SizeInMegaBytes - this.DownloadedSizeInMegaBytes) * 1024 / this.SpeedInMegaBytesPerSecond / 60;
        }

        /// <summary>
        /// The initialize.
        /// </summary>
        private void Initialize()
        {
            this.Status = DownloadStatus.Awaiting;

            // The length of an existing file, in MB; if no file exists, the size is 0 and the
            // display shows "???".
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
            this._downloadStartTime = DateTime.Now;

            this._threadExecution = new Thread(this.AttachDownload);
            this._threadExecution.Start();
        }

        /// <summary>
        /// The start monitoring.
        /// </summary>
        private void StartMonitoring()
        {
            WebResponse response = null;
            try
            {
                if (File.Exists(this.FilePath))
                {
                    File.Delete(this.FilePath);
                }

                WebRequest webRequest = this._webRequest = WebRequest.Create(this.Url);
                ((HttpWebRequest)webRequest).AllowAutoRedirect = true;
                ((HttpWebRequest)webRequest).UserAgent =
                    "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";

                response = webRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                if (stream == null)
                {
                    return;
                }

                byte[] buffer = new byte[1024];
                // Append mode is safe here only because any existing file was deleted just above.
                using (FileStream fileStream = new FileStream(this.FilePath, FileMode.Append, FileAccess.Write))
                {
                    // Update Status to Running
                    this.Status = DownloadStatus.Running;

                    int bytesRead;
                    long totalReadBytes = 0;
                    // ContentLength is -1 when the server sends none, so SizeInMegaBytes becomes
                    // negative; the completion check and the progress bar then stay inactive until
                    // the stream ends.
                    long responseContentLength = response.ContentLength;

                    this.SizeInMegaBytes =
                        ConversionHelper.ToMegaBytes(responseContentLength);

                    do
                    {
                        // If interrupted, break downloading.
                        if (this._interrupt)
                        {
                            // Returning here skips the completion below, so Pause and Stop never
                            // raise it.
                            return;
                        }

                        bytesRead = stream.Read(buffer, 0, buffer.Length);

                        fileStream.Write(buffer, 0, bytesRead);
                        totalReadBytes = totalReadBytes + bytesRead;

                        // The on-disk length is preferred over the byte counter; both should
                        // match, since each chunk is written before it is measured.
                        this.DownloadedSizeInMegaBytes = File.Exists(
                            this.FilePath) ?
                                                            ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length) :
                                                                ConversionHelper.ToMegaBytes(totalReadBytes);
                        this.SpeedInMegaBytesPerSecond = this.GetDownloadSpeed(this.DownloadedSizeInMegaBytes);

                        // Stops once the advertised size is reached, counted in bytes since the
                        // megabytes are rounded; if the size is zero or unknown, the loop runs
                        // until Read returns 0.
                        if (totalReadBytes >= responseContentLength && responseContentLength > 0)
                        {
                            this.Status = DownloadStatus.Completed;

                            if (File.Exists(this.FilePath))
                            {
                                this.Size = string.Format(
                                    "{0:N2} MB",
                                    ConversionHelper.ToMegaBytes(new FileInfo(this.FilePath).Length));
                            }

                            break;
                        }

                        this.Size = $"{this.SizeInMegaBytes:N2} MB";

                        this.DownloadedSize =
                            $@"{(this.DownloadedSizeInMegaBytes < this.SizeInMegaBytes || this.SizeInMegaBytes <= 0 ? this.DownloadedSizeInMegaBytes.ToString(System.Threading.Thread.CurrentThread.CurrentCulture) : DownloadStatusDescription.GetDescription(DownloadStatus.Completed))} MB";

                        this.Speed = $"{this.SpeedInMegaBytesPerSecond:N0} KB/s";
                        this.RemainingTime = $"{this.GetRemainingTime()} Min";
                        this.RemainingTimeProgress = this.GetProgressCount();

                    } while (bytesRead != 0);
                    // Completion is raised only here: when the advertised size was reached, or at
                    // the end of a stream of unknown size. A stream that ends early is not complete.
                    if (this.Status == DownloadStatus.Completed || responseContentLength <= 0)
                    {
                        this.DownloadCompleted(new DownloadEventArgs { Download = null });
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            finally
            {
                // A failed request or a lost connection is not reported as completed; the
                // response, and with it the connection, is released in every case.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        #endregion
    }
}
