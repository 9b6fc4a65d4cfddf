// Stand-in host for the two servers the download companion calls, which can't be had here: the
// update server (ComponentsService, SOAP), answering from components.json beside it, and the
// assistant service (IDCAssistantService), which runs what it is asked to on this machine. Both
// listen where the companion's App.config points: http://localhost:8731/ComponentsService and
// http://localhost:8732/DCAssistantService.
//   mono ServerHost.exe [host, default http://localhost] [components file]
using System;
using System.IO;
using System.ServiceModel;
using DownloadManager.UI.DCAssistantService;
using DownloadManager.UI.UpdateComponents;

namespace ServerHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost[] hosts = Open(
                args.Length > 0 ? args[0] : "http://localhost",
                args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "components.json"));
            Console.WriteLine("Serving the update server and the assistant service; Enter stops.");
            Console.ReadLine();
            Array.ForEach(hosts, h => h.Close());
        }

        /// <summary>Opens both services on the given host (scheme and name, no port).</summary>
        public static ServiceHost[] Open(string host, string componentsFile)
        {
            var components = new ServiceHost(new ComponentsService(componentsFile), new Uri(host + ":8731/ComponentsService"));
            components.AddServiceEndpoint(typeof(ComponentsServiceSoap), new BasicHttpBinding(), string.Empty);
            var assistant = new ServiceHost(typeof(AssistantService), new Uri(host + ":8732/DCAssistantService"));
            assistant.AddServiceEndpoint(typeof(IDCAssistantService), new BasicHttpBinding(), string.Empty);
            components.Open();
            assistant.Open();
            return new[] { components, assistant };
        }
    }
}
