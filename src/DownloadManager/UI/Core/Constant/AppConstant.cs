using System;
using System.IO;
using System.Reflection;
using DownloadManager.UI.Core.Helpers;

namespace DownloadManager.UI.Core.Constant
{
    /// <summary>
    /// The companion's names, switches, folders and files.
    /// </summary>
    public static class AppConstant
    {
        public const string UniqueSingleInstanceAppName = "Calmevik.DownloadCompanion";

        // Command line switches; the ones that carry a value take it after '='.
        public const string LaunchUrl = "--url";
        public const string Launch = "--launch";
        public const string MinimizeCmd = "--minimize";
        public const string Portable = "--portable";
        public const string SkipConsent = "--skipconsent";
        public const string PixelCommand = "--pixel";
        public const string PartnerName = "--partner";
        public const string InstallCmd = "--install";
        public const string InstallCmdDefault = "/install";
        public const string AfterinstallCmd = "--afterinstall";
        public const string AfterinstallCmdDefault = "/afterinstall";
        public const string StartMenuCommand = "--startmenu";

        public static readonly string RoamingAppDataFolderParent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Calmevik");
        public static readonly string RoamingAppDataFolder = Path.Combine(RoamingAppDataFolderParent, "Download Companion");
        public static readonly string AppCommonDataFolderParent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Calmevik");
        public static readonly string AppCommonDataFolder = Path.Combine(AppCommonDataFolderParent, "Download Companion");

        /// <summary>
        /// The company folder (named after the program's namespace, as AssemblyCompany is empty)
        /// where .NET keeps the DownloadManager.exe_... user.config folders.
        /// </summary>
        public static readonly string LocalAppDataFolderParent = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DownloadManager");

        /// <summary>The JSON list of download items that RecoverDownloadService keeps.</summary>
        public static readonly string DownloadItemFilePath = Path.Combine(RoamingAppDataFolder, "downloads.json");

        // The installer's option files, beside the program.
        public static readonly string PartnerOptionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "partner.json");
        public static readonly string UpdateServerOptionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updateserver.json");
        public static readonly string StatisticsOptionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "statistics.json");

        public static readonly TimeSpan AfterStartupUpdateDelay = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan SoftwareUpdateInterval = TimeSpan.FromHours(72);

        public static string GetPathToIcon()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes", PartnerHelper.determinePartner(), "icon.ico");
        }

        public static string GetPathToExe()
        {
            return Assembly.GetExecutingAssembly().Location;
        }
    }
}
