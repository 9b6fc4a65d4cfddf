/*
 * Describes one download request and collects its outcome. The caller fills the source, the
 * destination and optionally the expected size and MD5 hash, and the download code writes the
 * result, failure code, message and byte count back into the same object. The byte counter uses
 * Interlocked, so progress can be read from another thread while a copy runs.
 */
using System;
using System.Threading;

namespace Torritix.DownloadManager
{
    public class Token
    {
        long _bytesDownloaded;

        public Token()
        {
            this.Message = string.Empty;
            this.Result = DownloadManager.Result.Queued;
            this.DestinationPath = string.Empty;
            this.SourcePath = string.Empty;
            this.BytesSize = 0;
            this.TokenId = GetUniqueId();
            this.FailureCode = DownloadManager.FailureCode.NoError;
            this.MD5Hash = string.Empty;
        }

        public String Message { get; set; }

        public Result Result { get; set; }

        public int FailureCode { get; set; }

        public string SourcePath { get; set; }

        public string DestinationPath { get; set; }

        public string TokenId { get; set; }

        public long BytesSize { get; set; }

        public long BytesDownloaded
        {
            get
            {
                return Interlocked.Read(ref _bytesDownloaded);
            }
        }

        internal void AddBytesDownloaded(long bytes)
        {
            Interlocked.Add(ref _bytesDownloaded, bytes);
        }

        internal void ResetBytesDownloaded()
        {
            _bytesDownloaded = 0L;
        }

        public string MD5Hash { get; set; }

        public static String GetUniqueId()
        {
            // Produces a new GUID as 32 hex digits with the hyphens removed.
            return Guid.NewGuid().ToString().Replace("-", string.Empty);
        }
    }

    
}
