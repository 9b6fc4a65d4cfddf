/*
 * Downloads one URL into a file as consecutive byte-range segments and reports progress after each
 * one. DownLoad creates a SegmentDownloader, whose constructor makes the first request that gives
 * the length and range support. Calculate splits that length into Segment ranges sized by
 * PartBreaker, and the segments are then fetched strictly in order. StopDownload and RetryDownload
 * set a stop flag here and the matching flag on the live downloader. DownLoad checks its flag
 * between segments and the downloader checks its own between buffer writes.
 */
using Torritix.Services.SupportAssist.ApplicationSettings;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.CommonUtilities;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using Transfer;

namespace Torritix.Services.SupportAssist.DownloadManager
{
    public class DownloadManager : IDownloadManager
    {
        /// <summary>
        /// Ranges built by Calculate for the current run; replaced on every DownLoad call.
        /// </summary>
        List<Segment> lSegmentsInfo;

        /// <summary>
        /// Downloader for the current run, reached through this field by StopDownload and
        /// RetryDownload and disposed by DownLoad.
        /// </summary>
        SegmentDownloader objClientHttpDownloader;

        /// <summary>
        /// Cursor used only while Calculate builds segments.
        /// </summary>
        int startPosition;
        int endPosition;
        public delegate void Notify(int percentage, int ContentLength, string extensionDownloaded);
        /// <summary>
        /// Static, so handlers receive progress from every instance; the arguments are the
        /// rounded-up percentage, the total length in bytes and the output file path.
        /// </summary>
        public static event Notify OnProgress;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DownloadManager));
        /// <summary>
        /// Static, so one lock is shared by all instances even though each guards its own flag.
        /// </summary>
        private static readonly object lockObject = new object();
        private bool _stopDownload;
        private bool IsStopRequested
        {
            get
            {
                lock(lockObject)
                {
                    return _stopDownload;
                }
            }
            set
            {
                lock (lockObject)
                {
                    _stopDownload = value;
                }
            }
        }

        private IAppSettings _appSettings;

        [Dependency]
        public IAppSettings AppSettings { get { return _appSettings; } set { _appSettings = value; } }

        /// <summary>
        /// Returns Success when every segment completes, RequestCanceled if a stop is seen between
        /// segments, or the first failing segment's State. It returns UnknownError when anything
        /// throws, including the initial request in the SegmentDownloader constructor.
        /// </summary>
        public WebExceptionStatus DownLoad(string url, string outputFile)
        {
            if (AppSettings.EnvironmentType != EEnvironmentType.Prod)
                ServicePointManagerValidationFunction();
            WebExceptionStatus status = WebExceptionStatus.Success;
            try
            {

                Log.Info("Download started for: " + url);
                objClientHttpDownloader = new SegmentDownloader(url, outputFile);
                Calculate();

                int Count = 1;
                // Example: 4 segments give 25 per segment, so progress reports 25, 50, 75 and 100;
                // with 3 segments Math.Ceiling turns 33.33 into 34, then 67 and 100.
                var percentageCalculator = ((double)100 / Convert.ToDouble(lSegmentsInfo.Count));
                foreach (Segment currentSegment in lSegmentsInfo)
                {
                    Log.Debug("Segment :: " + Convert.ToString(Count));
                    // Checked only between segments; a stop during a segment is handled inside the
                    // downloader and comes back as a RequestCanceled State.
                    if (IsStopRequested)
                    {
                        Log.Info("Download stopped by user");
                        status = WebExceptionStatus.RequestCanceled;
                        return WebExceptionStatus.RequestCanceled;
                    }
                    objClientHttpDownloader.DownloadSegment(currentSegment);
                    // Later segments are not attempted, and bytes already written stay in the
                    // output file.
                    if (currentSegment.State != WebExceptionStatus.Success)
                    {
                        
                        status = currentSegment.State;
                        return status;
                    }
                    if(OnProgress!=null)
                    OnProgress((int)Math.Ceiling(Count * percentageCalculator), objClientHttpDownloader.ContentLength,outputFile);
                    Count = Count + 1;
                }
            }
            catch (Exception ex)
            {
                // Only the log text differs; every exception ends as UnknownError.
                if (ex is WebException)
                {

                    HttpWebResponse webResponse = (HttpWebResponse)(ex as WebException).Response;

                    if (webResponse == null)
                    {
                        Log.Error("Error occured while downloading the subscriber file" + ex.Message);
                    }
                    else if (webResponse.StatusCode == HttpStatusCode.NotFound)
                    {
                        Log.Error("The " + url + " does not exist on the TORRITIX server.");
                    }
                    else
                    {
                        Log.Error("Error occured while downloading the subscriber file" + ex.Message);
                    }
                }
                else
                {
                    Log.Error("Error occured while downloading the subscriber file" + ex.Message);
                }

                status = WebExceptionStatus.UnknownError;
            }
            finally
            {
                // Also runs on the early returns, closing the initial response and the output
                // file.
                if (objClientHttpDownloader != null)
                {
                    objClientHttpDownloader.Dispose();
                }
            }
            return status;
        }

        public void StopDownload()
        {
            IsStopRequested = true;
            if (objClientHttpDownloader != null)
                objClientHttpDownloader.IsStopped = true;
        }

        /// <summary>
        /// Clears both flags so that a later DownLoad call can run; it does not resume anything by
        /// itself.
        /// </summary>
        public void RetryDownload()
        {
                IsStopRequested = false;
                if (objClientHttpDownloader != null)
                    objClientHttpDownloader.IsStopped = false;
        }

        /// <summary>
        /// Example: 20,000,000 bytes gives a break length of 5,242,880, 3 full parts and a
        /// remainder of 4,271,360, so the ranges are 0-5242879, 5242880-10485759, 10485760-15728639
        /// and 15728640-19999999.
        /// </summary>
        private void Calculate()
        {
            Log.Debug("ContentLength :: " + objClientHttpDownloader.ContentLength + WebHeaderValue.Bytes);
            Log.Debug("Calculate");
            Int32 BreakLength = PartBreaker(objClientHttpDownloader.ContentLength);
            Int32 parts = objClientHttpDownloader.ContentLength / BreakLength;
            Int32 reminder = objClientHttpDownloader.ContentLength % BreakLength;

            startPosition = 0;
            endPosition = BreakLength - 1;
            lSegmentsInfo = new List<Segment>();
            // Without range support the whole body becomes a single segment starting at 0.
            if (!objClientHttpDownloader.SupportsRanges)
            {
                Log.Debug("AcceptRanges = false");
                parts = 1;
                reminder = 0;
                endPosition = objClientHttpDownloader.ContentLength;
            }
            for (Int64 i = 0; i < parts; i++)
            {
                Segment objSegmentInfo = new Segment();
                objSegmentInfo.StartPosition = startPosition;
                objSegmentInfo.EndPosition = endPosition;
                lSegmentsInfo.Add(objSegmentInfo);
                startPosition = endPosition + 1;
                endPosition = endPosition + BreakLength;
            }
            if (reminder > 0)
            {

                Segment objSegmentInfo = new Segment();
                objSegmentInfo.StartPosition = startPosition;
                objSegmentInfo.EndPosition = startPosition + reminder - 1;
                lSegmentsInfo.Add(objSegmentInfo);
            }

            Log.Debug("Segment list length :: " + Convert.ToString(lSegmentsInfo.Count));
        }

        /// <summary>
        /// Only called outside Prod; it sets the process-wide callback, which applies to later
        /// requests in the process.
        /// </summary>
        private static void ServicePointManagerValidationFunction()
        {
            // The same check as each segment request, set once rather than added on every call
            ServicePointManager.ServerCertificateValidationCallback = (se, cert, chain, sslerror) => CertificateUtility.ValidateCertificate(cert, sslerror, ApplicationConstants.SAP);
        }
        /// <summary>
        /// Picks 10 MiB parts for bodies of at least 50 MiB, 5 MiB parts from 15 MiB, and otherwise
        /// 3 MiB.
        /// </summary>
        private Int32 PartBreaker(Int32 contentLength)
        {
            Int32 size = 3145728;
            if (contentLength >= 52428800)
                size = 10485760;
            else if (contentLength >= 15728640)
                size = 5242880;
            else
                size = 3145728;

            Log.Debug("Divider calculating: " + size + " ==> Size of individual chunks");
            return size;
        }
    }
}
