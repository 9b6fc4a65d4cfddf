using System;

namespace DownloadManager.UI.Core.Helpers
{
    public static class ConversionHelper
    {
        /// <summary>Bytes to megabytes, to two decimals.</summary>
        public static double ToMegaBytes(double bytes)
        {
            return Math.Round(bytes / (1024 * 1024), 2);
        }

        /// <summary>Bytes to kilobytes, to two decimals.</summary>
        public static double ToKiloBytes(double bytes)
        {
            return Math.Round(bytes / 1024, 2);
        }
    }
}
