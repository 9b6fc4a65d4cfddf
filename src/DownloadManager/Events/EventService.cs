using System.Configuration;
using DownloadManagerLibrary;

namespace DownloadManager.Events
{
    /// <summary>
    /// Sends the companion's analytics events to the domain named by AnalyticsDomain in App.config.
    /// </summary>
    public class EventService
    {
        private static readonly EventService instance = new EventService();

        public static EventService Instance
        {
            get { return instance; }
        }

        private static string Domain
        {
            get { return ConfigurationManager.AppSettings["AnalyticsDomain"]; }
        }

        public void DownloadCompleteEvent(int downloadCount, string partnerName, string source, string url)
        {
            Utils.FireGoogleAnalyticsEvent(Domain, "Download", "Complete", string.Format("count={0};partner={1};source={2};url={3}", downloadCount, partnerName, source, url));
        }

        public void DailyPingEvent(string eventType, int totalDownloads, bool runOnStartup, bool securitySetting, string partnerName)
        {
            Utils.FireGoogleAnalyticsEvent(Domain, "Ping", eventType, string.Format("downloads={0};startup={1};security={2};partner={3}", totalDownloads, runOnStartup, securitySetting, partnerName));
        }
    }
}
