// Stand-in for the update server's ComponentsService: answers GetComponentsInfoByProduct with the
// components the data file lists for the product asked for, newest first.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DownloadManager.UI.UpdateComponents;
using Newtonsoft.Json.Linq;

namespace ServerHost
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class ComponentsService : ComponentsServiceSoap
    {
        private readonly string componentsFile;

        public ComponentsService(string componentsFile)
        {
            this.componentsFile = componentsFile;
        }

        /// <summary>The file is read on every request, so an edit is served at once.</summary>
        public ComponentsInfoResponse GetComponentsInfoByProduct(string product, ComponentsInfoRequest request)
        {
            var productEntry = JObject.Parse(File.ReadAllText(this.componentsFile))[product ?? string.Empty];
            if (productEntry == null)
            {
                return new ComponentsInfoResponse { Components = new ComponentInfo[0] };
            }

            return new ComponentsInfoResponse
            {
                ReleaseDateUtc = (DateTime?)productEntry["releaseDateUtc"],
                Components = productEntry["components"]
                    .Select(c => new ComponentInfo { Version = (string)c["version"], Notes = (string)c["notes"], DownloadUrl = (string)c["downloadUrl"] })
                    .OrderByDescending(c => new Version(c.Version))
                    .ToArray()
            };
        }
    }
}
