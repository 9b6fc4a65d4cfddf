/*
 * Answers local HTTP requests that carry a url. It checks the url, queues the main window to show
 * it with launch enabled, and returns a status string built by ResponseObject. The reply goes out
 * before the UI acts, because the window work is only posted to the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DownloadManager.UI.Core.Helpers;
using System.ServiceModel;
using DownloadManager.UI.Core.WcfLocalhostService.ResponseHepers;
using DownloadManager.UI.Core.Constant;
using static DownloadManager.UI.Core.WcfLocalhostService.ResponseHepers.ResponseObject;

namespace DownloadManager.UI.WcfLocalhostService
{
    /// <summary>
    /// One service object handles every request, and calls may run at the same time. The class
    /// keeps no per-request fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LocalyHostedService :ILocalyHostedService
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LocalyHostedService));

        /// <summary>
        /// Entry service menthod.
        /// Wcf calls will comes here.
        /// </summary>
        /// <param name="urlHash"></param>
        /// <returns></returns>
        public string CheckMurls(string urlHash)
        {
            return TriggerDownload(urlHash);
        }

        


 

        /// <summary>
        /// An empty or invalid url returns "Failed" and the UI is never touched. Otherwise the
        /// window call is queued and "Request Accepted" is returned, which means queued, not that a
        /// download started. Any exception along the way returns "Failed".
        /// </summary>
        private string TriggerDownload(string urlHash)
        {

            string JSResponse;
            
            try
            {
                if (string.IsNullOrEmpty(urlHash) || !UrlHelper.IsValidUrl((urlHash)))
                {
                    JSResponse = ResponseObject.GetValue("TriggerDownload", "Failed", null, new List<string> { urlHash });
                  

                    return JSResponse;
                }

                if (!string.IsNullOrEmpty(urlHash))
                {
                    // Service calls do not run on the UI thread, so the window is reached through
                    // the dispatcher. BeginInvoke returns at once, and ApplicationIdle runs the
                    // action only after higher-priority UI work.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                    {
                        // If startup has not yet set Instance or the main window, the request is
                        // dropped silently, even though the caller was told it was accepted.
                        if ((App.Instance != null) && (App.Instance.MainWindow != null))
                        {
                            ((MainWindow)App.Instance.MainWindow).ShowWindow(urlHash, true, "Extension"); ;
                        }
                    }));
                    JSResponse = ResponseObject.GetValue("TriggerDownload", "Request Accepted", null, new List<string> { urlHash });
         
                    return JSResponse;
                }
            
            }
            catch 
            {
                log.Error("It wont work Alex");

                JSResponse = ResponseObject.GetValue("TriggerDownload", "Failed", null, new List<string> { urlHash });
      
                return JSResponse;
            }

            JSResponse = ResponseObject.GetValue("TriggerDownload", "Request Accepted", null, new List<string> { urlHash });
            
            return JSResponse;
            }
    }

    internal class StateMessage
    {
        public System.ServiceModel.Channels.Message Message;
    }


}
