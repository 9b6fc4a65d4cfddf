using System.Net;
using System.Configuration;

namespace DownloadManager
{
    /// <summary>
    /// Proxy support for the download operations in Downloader
    /// </summary>
    public sealed class Proxy 
    {
        // Private member declaration
        private static IWebProxy m_webProxy;

        /// <summary>
        /// Returns the web proxy. If none is set, the system default proxy (WebRequest.DefaultWebProxy)
        /// is used with the default network credentials.
        /// Please Note : Since we are using WebRequest.DefaultWebProxy, web.config will override the options defined programatically.
        /// </summary>
        public static IWebProxy WebProxy
        {
            // The proxy is resolved once and then cached for every later download; only the setter
            // replaces it.
            get
            {
                if (m_webProxy == null)
                {
                    // A ConfigurationException from reading the default proxy is rethrown with a
                    // privilege message, and every other exception reaches the caller unchanged.
                    try
                    {
                        // Retrieve Http Proxy Information
                        m_webProxy = WebRequest.DefaultWebProxy;
                        // Assign the default network credentials
                        if (m_webProxy!=null)
                            m_webProxy.Credentials = CredentialCache.DefaultCredentials;

                        return m_webProxy;
                    }
                    catch(ConfigurationException)
                    {
                        // Catch only the configuration exception. Others will be bubbled up to the main caller
                        throw new ConfigurationException("You don’t have sufficient privileges to access internet either directly or through a proxy server.");
                    }
                }
                else
                {
                    // A proxy set through the setter is returned as given, without default
                    // credentials being attached.
                    return m_webProxy;
                }
            }
            set
            {
                m_webProxy = value;
            }
        }
    }
}
