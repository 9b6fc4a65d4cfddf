using System;
using System.Configuration;
using System.IO;
using DownloadManager.UI.Properties;

namespace DownloadManager.UI.Core.Helpers
{
    public static class PartnerHelper
    {
        private const string DefaultPartner = "default";

        /// <summary>The partner whose theme is shipped in Themes, else "default".</summary>
        public static string determinePartner()
        {
            string partner = Settings.Default.PartnerName;
            return !string.IsNullOrEmpty(partner)
                   && Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes", partner))
                ? partner
                : DefaultPartner;
        }

        /// <summary>The partner rule OpenFolderOnComplete of App.config: open the folder, not the file.</summary>
        public static bool openFolder()
        {
            return bool.TryParse(ConfigurationManager.AppSettings["OpenFolderOnComplete"], out bool openFolder) && openFolder;
        }
    }
}
