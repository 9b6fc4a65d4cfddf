/*
 * Holds shared download limits and timings. The download code reads CHUNK_SIZE as kilobytes per
 * read buffer (16 gives 16384 bytes), MAX_DOWNLOAD_SIZE in bytes, and the two timeouts in seconds,
 * multiplying them by 1000.
 */
using System;
using Utilities.PDK;
using TorritixSecurityManager;


namespace Torritix.DownloadManager
{
    /// <summary>
    /// Default download settings
    /// </summary>
    public class Defaults
    {
        public static int DEFAULT_MAX_CONNECTIONS = Environment.ProcessorCount;
        public static int CHUNK_SIZE = 16;
        public static int DEFAULT_RETRY_COUNT = 5;
        public static int DEFAULT_RETRY_DELAY_SEC = 13;
        public static Int64 MAX_DOWNLOAD_SIZE = 5368709120; // 5GB = 5*1024*1024*1024
        public static int DOWNLOAD_READ_TIMEOUT_SEC = 60;
        public static int DOWNLOAD_REQUEST_TIMEOUT_SEC = 60;
    }
}
