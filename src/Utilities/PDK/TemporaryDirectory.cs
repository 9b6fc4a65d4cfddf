using System.IO;

namespace Utilities.PDK
{
    public static class TemporaryDirectory
    {
        /// <summary>
        /// The folder the downloads are copied into before they are checked; made when first asked for.
        /// </summary>
        public static string BaseTempDirectory
        {
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DownloadManager")).FullName; }
        }
    }
}
