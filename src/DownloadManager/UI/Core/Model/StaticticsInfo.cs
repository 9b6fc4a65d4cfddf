/*
 * Carries an install identifier, mapped to the JSON key "install_id".
 */
using Newtonsoft.Json;

namespace DownloadManager.UI.Core.Model
{
    public class StaticticsInfo
    {
        [JsonProperty("install_id")]
        public string InstallID { get; set; }
    }
}
