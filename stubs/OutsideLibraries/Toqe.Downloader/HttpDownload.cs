// Stand-in for the Toqe.Downloader library's HTTP download: a small working replacement that
// fetches an http(s) address into a file, continues a partial file with a Range request, and
// fetches the rest in parallel parts when asked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Toqe.Downloader.Business.Contract;
using Toqe.Downloader.Business.Contract.Events;
using Toqe.Downloader.Business.Contract.Exceptions;

namespace Toqe.Downloader.Business.Download
{
    public class HttpDownload : IDownload
    {
        private const int BufferSize = 16 * 1024;

        private readonly Uri url;
        private readonly string filePath;
        private readonly int parts;
        private readonly List<HttpWebRequest> requests = new List<HttpWebRequest>();
        private bool acceptsRanges;
        private bool checkedFile;
        private volatile bool stopping;
        private Thread worker;

        public HttpDownload(Uri url, string filePath, int parts)
        {
            this.url = url;
            this.filePath = filePath;
            this.parts = Math.Max(1, parts);
        }

        public event Action<DownloadStartedEventArgs> DownloadStarted;

        public event Action<DownloadEventArgs> DownloadCompleted;

        public event Action<DownloadDataReceivedEventArgs> DataReceived;

        /// <summary>The whole file's size, -1 while unknown.</summary>
        public long FileSize { get; private set; } = -1;

        /// <summary>
        /// Asks the server for the file's first byte range: a 206 answer tells that ranges work and
        /// gives the size. Throws DownloadCheckNotSuccessfulException when the server refuses it.
        /// </summary>
        public void CheckFile()
        {
            if (this.url.Scheme != Uri.UriSchemeHttp && this.url.Scheme != Uri.UriSchemeHttps)
            {
                throw new DownloadCheckNotSuccessfulException("Only http and https addresses can be downloaded: " + this.url);
            }

            try
            {
                HttpWebRequest request = this.CreateRequest();
                request.AddRange(0L);
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    this.acceptsRanges = response.StatusCode == HttpStatusCode.PartialContent;
                    string range = response.Headers[HttpResponseHeader.ContentRange];
                    this.FileSize = this.acceptsRanges && range != null && long.TryParse(range.Substring(range.IndexOf('/') + 1), out long size)
                        ? size
                        : (this.acceptsRanges ? -1 : response.ContentLength);
                }

                this.checkedFile = true;
            }
            catch (WebException ex)
            {
                throw new DownloadCheckNotSuccessfulException("The server refused " + this.url + ": " + ex.Message, ex);
            }
        }

        public void Start()
        {
            this.stopping = false;
            this.worker = new Thread(this.Run) { IsBackground = true };
            this.worker.Start();
        }

        /// <summary>Stops the transfer and waits until the file holds only what was written in order.</summary>
        public void Stop()
        {
            this.stopping = true;
            lock (this.requests)
            {
                this.requests.ForEach(r => r.Abort());
            }

            if (this.worker != null && this.worker != Thread.CurrentThread)
            {
                this.worker.Join();
            }
        }

        private HttpWebRequest CreateRequest()
        {
            var request = (HttpWebRequest)WebRequest.Create(this.url);
            request.AllowAutoRedirect = true;

            // Every part of every download to one host runs at once, past the default two connections.
            request.ServicePoint.ConnectionLimit = int.MaxValue;
            return request;
        }

        private void Run()
        {
            try
            {
                this.Transfer();
            }
            catch (Exception)
            {
                // A failed transfer ends without completion; what was written in order stays.
            }
        }

        private void Transfer()
        {
            if (!this.checkedFile)
            {
                this.CheckFile();
            }

            long done = File.Exists(this.filePath) ? new FileInfo(this.filePath).Length : 0;
            if (!this.acceptsRanges || (this.FileSize >= 0 && done > this.FileSize))
            {
                // The server can't continue the file: it is fetched again from its start.
                File.Delete(this.filePath);
                done = 0;
            }

            this.DownloadStarted?.Invoke(new DownloadStartedEventArgs { Download = this, FileSize = this.FileSize, AlreadyDownloadedSize = done });

            // The rest is cut into parts; the first one appends to the file, the others go to
            // part files that are added after it in order.
            long rest = this.FileSize - done;
            int count = this.acceptsRanges && rest > 0 ? (int)Math.Min(this.parts, rest) : 1;
            var starts = new long[count];
            var lengths = new long[count];
            var written = new long[count];
            var threads = new Thread[count];
            for (int i = 0; i < count; i++)
            {
                starts[i] = done + (rest * i / count);
                lengths[i] = this.FileSize < 0 ? -1 : done + (rest * (i + 1) / count) - starts[i];
                int part = i;
                threads[i] = new Thread(() => written[part] = this.FetchPart(part, starts[part], lengths[part])) { IsBackground = true };
                threads[i].Start();
            }

            Array.ForEach(threads, t => t.Join());

            bool inOrder = lengths[0] < 0 ? written[0] >= 0 : written[0] == lengths[0];
            using (var file = new FileStream(this.filePath, FileMode.Append, FileAccess.Write))
            {
                for (int i = 1; i < count; i++)
                {
                    string partPath = this.PartPath(i);
                    if (inOrder && written[i] > 0)
                    {
                        using (var partFile = File.OpenRead(partPath))
                        {
                            partFile.CopyTo(file);
                        }
                    }

                    inOrder = inOrder && written[i] == lengths[i];

                    File.Delete(partPath);
                }
            }

            if (inOrder && !this.stopping)
            {
                this.DownloadCompleted?.Invoke(new DownloadEventArgs { Download = this });
            }
        }

        /// <summary>
        /// Writes one range into its file; returns the bytes written, or -1 for a whole stream of
        /// unknown length that broke off.
        /// </summary>
        private long FetchPart(int part, long start, long length)
        {
            long written = 0;
            if (length == 0)
            {
                return 0;
            }

            HttpWebRequest request = this.CreateRequest();
            if (this.acceptsRanges && length > 0)
            {
                request.AddRange(start, start + length - 1);
            }
            else if (start > 0)
            {
                request.AddRange(start);
            }

            lock (this.requests)
            {
                this.requests.Add(request);
            }

            try
            {
                using (var response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (var file = new FileStream(part == 0 ? this.filePath : this.PartPath(part), part == 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[BufferSize];
                    int read;
                    while (!this.stopping && (length < 0 || written < length)
                           && (read = stream.Read(buffer, 0, (int)(length < 0 ? buffer.Length : Math.Min(buffer.Length, length - written)))) > 0)
                    {
                        file.Write(buffer, 0, read);
                        file.Flush();
                        written += read;
                        this.DataReceived?.Invoke(new DownloadDataReceivedEventArgs { Download = this, Count = read });
                    }
                }
            }
            catch (Exception) when (this.stopping || length >= 0)
            {
                // A stopped or broken range keeps what it wrote.
            }
            catch (Exception)
            {
                return -1;
            }

            return this.stopping && length < 0 ? -1 : written;
        }

        private string PartPath(int part)
        {
            return this.filePath + ".part" + part;
        }
    }
}
