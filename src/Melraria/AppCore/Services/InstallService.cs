/*
 * Reads installer settings JSON files into PartnerInfo, StaticticsInfo or UpdateServerInfo,
 * choosing by the requested type. PartnerInfo is cached in a static field after it is first read,
 * and later calls return it without touching the file. StaticticsInfo is stored in a field but
 * re-read on each call, and UpdateServerInfo is never kept. GetInstallId reads the statistics file
 * and returns its InstallID, or an empty string when nothing was read.
 */
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Model;
using Melraria.AppCore.Services;
using log4net;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Security.Cryptography;

namespace Melraria.AppCore.Services
{
    public class InstallService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InstallService));
        private static object partnerInfo = null;
        private static object statisticsInfo = null;
        private static object _lock = new object();
        /// <summary>
        /// Returns null when the file is missing or the type is not one of the three handled,
        /// although in that case the file is still read. Read and parse exceptions are logged and
        /// then rethrown to the caller.
        /// </summary>
        public static object GetInstallerSettings(Type targetedType, string filePath)
        {
            log.Info(string.Format("reading file:  fileName: {0}", filePath));
            object instance = null;
            try
            {
                // The cache check ignores filePath, so once PartnerInfo is cached, a call with any
                // other path gets the same object. If the file held JSON null, nothing usable is
                // cached and the next call reads the file again.
                if (targetedType == typeof(PartnerInfo) && partnerInfo != null)
                {
                    return partnerInfo;
                }

                if (File.Exists(filePath))
                {
                    var data = File.ReadAllText(filePath);
                    if (targetedType == typeof(PartnerInfo))
                    {
                        lock (_lock)
                        {
                            instance = JsonConvert.DeserializeObject<PartnerInfo>(data);
                            partnerInfo = instance;
                        }
                    }
                    else if (targetedType == typeof(StaticticsInfo))
                    {
                        lock (_lock)
                        {
                            instance = JsonConvert.DeserializeObject<StaticticsInfo>(data);
                            statisticsInfo = instance;
                        }
                    }
                    else if (targetedType == typeof(UpdateServerInfo))
                    {
                        lock (_lock)
                        {
                            instance = JsonConvert.DeserializeObject<UpdateServerInfo>(data);
                        }
                    }
                }
                else
                {
                    log.Error(string.Format("Could not find file. {0} does not exist!...", filePath));
                }
            }
            catch (Exception ex)
            {
                log.Error("Error occurred while trying to read the settings provided in:  " + string.Format("Start with param: fileName: {0} ", filePath) + ex);
                throw;
            }
            return instance;
        }

        public static string GetInstallId()
        {
            var installId = string.Empty;

            // Exceptions from GetInstallerSettings propagate from here. A missing file gives an
            // empty string, while a file without InstallID gives null.
            var statisticsInfo = (StaticticsInfo)GetInstallerSettings(typeof(StaticticsInfo), AppConstant.StatisticsOptionsFile);
            if (statisticsInfo != null)
            {
                installId = statisticsInfo.InstallID;
            }

            return installId;
        }

    }
}
