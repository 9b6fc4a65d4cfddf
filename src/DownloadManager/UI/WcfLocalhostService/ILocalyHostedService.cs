using System.ServiceModel;
using System.ServiceModel.Web;

namespace DownloadManager.UI.WcfLocalhostService
{
    /// <summary>
    /// The local service a browser extension calls: GET .../CheckMurls?urlHash=URL asks the window
    /// to download URL.
    /// </summary>
    [ServiceContract]
    public interface ILocalyHostedService
    {
        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Json)]
        string CheckMurls(string urlHash);
    }
}
