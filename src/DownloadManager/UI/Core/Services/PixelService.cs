/*
 * Sends a GET request to a tracking URL, making at most two attempts, and reports the outcome only
 * through the log. A 200 response ends the loop. A null HTTP response also ends it, without a
 * retry. An exception or any other status leads to a second pass.
 */
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Model;
using Melraria.AppCore.Services;
using log4net;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Proxies;

namespace DownloadManager.UI.Core.Services
{
    public class PixelService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PixelService));

        private const int MAX_TRY_COUNT = 2;

        public static void SendPixelTracking(string pixelURL)
        {
            int tryCount = 0;

            // The post-increment compares the old value, so the body runs with tryCount 1 and then
            // 2, and the third check (2 < 2) ends the loop.
            while(tryCount++ < MAX_TRY_COUNT)
            {
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    HttpStatusCode result = 0;
                    var request = WebRequest.Create(pixelURL);
                    request.Method = "GET";
                    request.Headers["Cache-Control"] = "no-cache";
                    request.Headers["ContentType"] = "application/x-www-form-urlencoded";

                    // GetResponse throws WebException for error statuses, so those failures go to
                    // the catch below. Only non-error statuses other than 200, such as 204, reach
                    // the status-code failure log.
                    using (var httpWebResponse = request.GetResponse() as HttpWebResponse)
                    {
                        // A response that is not an HttpWebResponse gives null here, and the
                        // method returns at once without a second attempt.
                        if (httpWebResponse != null)
                        {
                            result = httpWebResponse.StatusCode;
                            httpWebResponse.Close();
                        }
                        else
                        {
                            log.Info($"Pixel Tracking sent: {pixelURL}, response is null");
                            return;
                        }
                    }

                    if (result == HttpStatusCode.OK)
                    {
                        log.Info($"Pixel Tracking sent: {pixelURL}, Status code: {result}");
                        break;
                    }

                    // The first failure is logged as Info and the second as Error, so only a
                    // failure that uses up both attempts counts as an error.
                    if (tryCount == 1)
                    {
                        log.Info($"Send Pixel Tracking failed: {pixelURL}, Status code: {result}");
                    }
                    else
                    {
                        log.Error($"Send Pixel Tracking failed: {pixelURL}, Status code: {result}");
                    }
                }
                catch (Exception e)
                {
                    if (tryCount == 1)
                    {
                        log.Info($"Send Pixel Tracking failed: {pixelURL}, Error message: {e.Message}");
                    }
                    else
                    {
                        log.Error($"Send Pixel Tracking failed: {pixelURL}, Error message: {e.Message}");
                    }
                }

                pixelURL = pixelURL.Replace("https", "http");
            }
        }
    }
}
