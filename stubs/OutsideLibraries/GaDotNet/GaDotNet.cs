// Stand-in for the GaDotNet analytics client. An analytics service is not rebuilt: each event the
// program hands over is recorded as one line (domain, category, action and label, separated by
// tabs) in the text file GoogleTracking.LogFile, GaDotNet-events.txt in the user's temp folder.
using System;
using System.IO;
using GaDotNet.Common.Data;

namespace GaDotNet.Common.Data
{
    public class GoogleEvent
    {
        public GoogleEvent(string domainName, string category, string action, string label)
        {
            this.DomainName = domainName;
            this.Category = category;
            this.Action = action;
            this.Label = label;
        }

        public string DomainName { get; }

        public string Category { get; }

        public string Action { get; }

        public string Label { get; }
    }

    public class TrackingRequest
    {
        public GoogleEvent TrackingEvent { get; set; }
    }
}

namespace GaDotNet.Common.Helpers
{
    public class RequestFactory
    {
        public TrackingRequest BuildRequest(GoogleEvent googleEvent)
        {
            return new TrackingRequest { TrackingEvent = googleEvent };
        }
    }
}

namespace GaDotNet.Common
{
    public static class GoogleTracking
    {
        private static readonly object Sync = new object();

        public static string LogFile => Path.Combine(Path.GetTempPath(), "GaDotNet-events.txt");

        public static void FireTrackingEvent(TrackingRequest request)
        {
            GoogleEvent e = request.TrackingEvent;
            lock (Sync)
            {
                File.AppendAllText(LogFile, string.Join("\t", e.DomainName, e.Category, e.Action, e.Label) + Environment.NewLine);
            }
        }
    }
}
