/*
 * Holds campaign and partner names, mapped to the JSON keys "campaign" and "partner".
 */
using Newtonsoft.Json;

namespace DownloadManager.UI.Core.Model
{
    public class PartnerInfo
    {
        [JsonProperty("campaign")]
        public string Campaign { get; set; }

        [JsonProperty("partner")]
        public string Partner { get; set; }
    }
}
