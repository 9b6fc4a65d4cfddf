/*
 * Carries a platform string, mapped to the JSON key "platform".
 */
using Newtonsoft.Json;

namespace DownloadManager.UI.Core.Model
{
    public class UpdateServerInfo
    {
        [JsonProperty("platform")]
        public string Platform { get; set; }
    }
}
