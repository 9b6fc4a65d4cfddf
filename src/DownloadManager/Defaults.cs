using System;

namespace DownloadManager
{
    /// <summary>
    /// default values used for all download related methods
    /// </summary>
    public class Defaults
    {
        /// <summary>
        /// number of connections running in parallel
        /// </summary>
        public static int DEFAULT_MAX_CONNECTIONS = Environment.ProcessorCount;
        /// <summary>
        /// KB size for transfer in one chunk
        /// </summary>
        public static int DEFAULT_CHUNK_SIZE = 16;
        /// <summary>
        /// default retry count
        /// </summary>
        public static int DEFAULT_RETRY_COUNT = 7;
        /// <summary>
        /// default dealy for each download attempt(seconds)
        /// </summary>
        public static int DEFAULT_RETRY_DELAY = 11;
    }
}
