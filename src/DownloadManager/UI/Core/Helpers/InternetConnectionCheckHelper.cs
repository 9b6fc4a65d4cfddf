using System.Net.NetworkInformation;

namespace DownloadManager.UI.Core.Helpers
{
    public static class InternetConnectionCheckHelper
    {
        public static bool IsConnectedToInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
