/*
 * Fetches one URL as separate HTTP range requests and writes each range into a single output file
 * at that range's own offset. The constructor sends a plain request whose response supplies
 * ContentLength and the Accept-Ranges check; that response stays open until Dispose. The
 * constructor also creates or truncates the output file. DownloadSegment then issues one ranged
 * request per Segment and retries timeouts. Stream copies each body in 100 KiB buffers while
 * watching the stop flag.
 */
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DownloadManager;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Transfer
{
    class SegmentDownloader: IDisposable
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(SegmentDownloader));
        /// <summary>
        /// Static, so one lock covers the stop flag of every instance.
        /// </summary>
        private static readonly object LockObject = new object();

        FileStream _fileStream;
        string _url;
        bool _stopDownload;

        internal bool IsStopped
        {
            get
            {
                lock (LockObject)
                {
                    return _stopDownload;
                }
            }
            set
            {
                lock (LockObject) { _stopDownload = value; }
            }
        }

        internal bool SupportsRanges
        {
            get
            {
                // True only when the initial response's Accept-Ranges header equals
                // WebHeaderValue.Bytes; a missing header gives false.
                if (string.Equals(Convert.ToString(Response.Headers[WebHeaderKey.AcceptRanges]), WebHeaderValue.Bytes))
                {
                    return true;
                }
                return false;
            }
        }
        HttpWebRequest Request;
        HttpWebResponse Response;

        internal int ContentLength
        {
            get
            {
                // The long header value is narrowed here, and a length above Int32.MaxValue throws
                // OverflowException.
                return Convert.ToInt32((Response.ContentLength));
            }

        }
        internal SegmentDownloader(string url, string outputfile)
        {
            _url = url;
            Request = (HttpWebRequest)WebRequest.Create(url);
            // 300,000 ms, five minutes, for the initial request only.
            Request.Timeout = 300000;
            Request.ServerCertificateValidationCallback = (Request.ServerCertificateValidationCallback) + ((sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ApplicationConstants.SAP));
            Response = (HttpWebResponse)Request.GetResponse();
            try
            {
                _fileStream = new FileStream(outputfile, FileMode.Create);
            }
            catch
            {
                // Closes the already-open response when the file cannot be created, then rethrows
                // to the caller.
                Response.Close();
                throw;
            }
        }


        internal void DownloadSegment(Segment currentSegment)
        {
            HttpWebResponse response = null;
            try
            {
                // A segment past its third attempt keeps the State of its last failure.
                if (currentSegment.Retry > 2)
                {
                    return;
                }
                HttpWebRequest new_Request = (HttpWebRequest)WebRequest.Create(_url);
                // Caps concurrent connections to this host's service point at 5.
                new_Request.ServicePoint.ConnectionLimit = 5;
                // The range is inclusive, so StartPosition 0 and EndPosition 99 request 100 bytes.
                new_Request.AddRange(currentSegment.StartPosition, currentSegment.EndPosition);
                new_Request.ServerCertificateValidationCallback = (new_Request.ServerCertificateValidationCallback) + ((sender, certificate, chain, sslPolicyErrors) => CertificateUtility.ValidateCertificate(certificate, sslPolicyErrors, ApplicationConstants.SAP));

                response = (HttpWebResponse)new_Request.GetResponse();
                currentSegment.SegmentStream = response.GetResponseStream();
                Stream(currentSegment);
                // Stream returns early when stopped, so the segment reports RequestCanceled
                // instead of Success.
                currentSegment.State = IsStopped ? WebExceptionStatus.RequestCanceled : WebExceptionStatus.Success; response.Close();
            }
            catch (WebException webex)
            {
                if (response != null)
                    response.Close();
                Log.Error(string.Format("Web Exception while executing ClientDownloader:Download().Error Code:{0}. Details:{1}", webex.Status.ToString(), webex.Message));
                currentSegment.State = webex.Status;
                // Only timeouts are retried. Retry goes to 1, 2 and 3 across recursive calls, and
                // the call at 3 returns at once, so a segment gets at most three attempts; the log
                // caps the shown count at 2.
                if (webex.Status == WebExceptionStatus.Timeout)
                {
                    currentSegment.Retry = currentSegment.Retry + 1;
                    Log.Error
                         (string.Format("ClientDownloader.Download() is re-timed. Retry: {0}", currentSegment.Retry > 2 ? 2 : currentSegment.Retry));
                    DownloadSegment(currentSegment);

                }
            }
            catch (Exception ex)
            {
                if (response != null)
                    response.Close();
                currentSegment.State = WebExceptionStatus.UnknownError;
                Log.Error(string.Format("Error occured while executing ClientDownloader:Download(). Details:{0}", ex.Message));

            }
        }
        void Stream(Segment currentSegment)
        {
            Byte[] buffer = new Byte[1024 * 100];
            Int32 length = 0;
            // Each segment, and each retry of it, is written from its own offset in the file.
            _fileStream.Position = currentSegment.StartPosition;

            // The stop flag is checked after each read, so the chunk just read is dropped when a
            // stop is seen.
            while ((length = currentSegment.SegmentStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                if (IsStopped)
                {
                    Log.Error("Download stopped by user");
                    return;
                }
                _fileStream.Write(buffer, 0, length);
            }
        }

        /// <summary>
        /// Releases the initial response and the output file; DownLoad calls this from its finally
        /// block.
        /// </summary>
        public void Dispose()
        {
            Response.Close();
            _fileStream.Close();

        }
    }
}
