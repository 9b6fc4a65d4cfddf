namespace DownloadManager.UI.Core.Helpers
{
    public enum DownloadStatus
    {
        Awaiting,
        Running,
        Paused,
        Completed,
        Stopped
    }

    public static class DownloadStatusDescription
    {
        /// <summary>The text the list shows for a status.</summary>
        public static string GetDescription(DownloadStatus status)
        {
            switch (status)
            {
                case DownloadStatus.Awaiting:
                    return "Waiting";
                case DownloadStatus.Running:
                    return "Downloading";
                case DownloadStatus.Paused:
                    return "Paused";
                case DownloadStatus.Completed:
                    return "Completed";
                default:
                    return "Stopped";
            }
        }
    }
}
