/*
 * Holds one inclusive byte range of the download, its response stream, its outcome status and its
 * count of timeout retries.
 */
using System.IO;
using System.Net;

namespace Torritix.Services.SupportAssist.DownloadManager
{
    public class Segment
    {
        public int StartPosition { get; set; }
        public int EndPosition { get; set; }
        public Stream SegmentStream { get; set; }
        public WebExceptionStatus State { get; set; }
        public int Retry { get; set; }
        public string Message { get; set; }
    }
}
