using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Properties;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using log4net;

namespace DownloadManager.UI.Core.Services
{
    /// <summary>
    /// The installer service.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1121:UseBuiltInTypeAlias",
        Justification = "Reviewed. Suppression is OK here.")]
    public class InstallerService
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(InstallerService));

        #region Properties

        /// <summary>
        /// The file name of the shortcut; CreateShortcut overwrites a link with this name.
        /// </summary>
        private static string executableLnk { get => "Calmevik Download Companion.lnk"; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The perform install task.
        /// </summary>
        public static void PerformInstallTask()
        {
            try
            {
                // Any exception from these steps is logged and the remaining steps are skipped;
                // CreateShortcut handles its own errors.
                CreateShortcut();

                // Settings are upgraded before RunOnStartUp saves RunOnStartup, so the upgrade does
                // not bring back the previous version's value.
                UpgradeApplication();
                RunOnStartUp(true);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// This method is used to create shortcut on desktop for all users.
        /// </summary>
        public static void CreateShortcut()
        {
            var startPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            startPath = $@"{startPath}\Microsoft\Windows\Start Menu\Programs\Calmevik\Download Companion";
            // Version 5 on Win32NT is taken as XP, which uses a fixed all-users Start Menu path
            // instead of ProgramData.
            if (IsWindowXP())
                startPath = @"C:\Documents and Settings\All Users\Start Menu\Programs\Calmevik\Download Companion";

            try
            {
                // CreateDirectory also creates any missing parent folders, so the Calmevik level
                // does not need to exist first.
                if (!Directory.Exists(startPath))
                {
                    Directory.CreateDirectory(startPath);
                }

                string shortcutLocation = Path.Combine(startPath, executableLnk);
                WshShell shell = new WshShellClass();
                var link = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

                link.Arguments = AppConstant.StartMenuCommand;
                link.Description = "Calmevik Download Companion";

                link.IconLocation = AppConstant.GetPathToIcon();
                link.TargetPath = AppConstant.GetPathToExe();

                link.Save();
            }

            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The run on start up.
        /// </summary>
        /// <param name="command">
        /// The command.
        /// </param>
        /// <param name="appName">
        /// The app name.
        /// </param>
        public static void RunOnStartUp(bool command, string appName = "Calmevik Download Companion")
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {
                if (key != null)
                {
                    if (command)
                    {
                        log.InfoFormat("Setting RunOnStartUp");
                        // The command is the quoted executable path joined with one space to the
                        // minimize flag, so a path with spaces is read as one.
                        key.SetValue(
                            appName,
                            string.Join(" ", "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\DownloadManager.exe" + "\"", AppConstant.MinimizeCmd));
                    }
                    else
                    {
                        // DeleteValue throws if the value is missing, so it is checked first.
                        if (key.GetValue(appName) != null)
                        {
                            key.DeleteValue(appName);
                        }
                    }

                    // Saved only when the Run key opened; otherwise the setting keeps its old
                    // value.
                    Settings.Default.RunOnStartup = command;
                    Settings.Default.Save();
                }
            }
        }
        
        /// <summary>
        /// The is window xp.
        /// </summary>
        /// <returns>
        /// The is window xp.
        /// </returns>
        [SuppressMessage(
            "StyleCop.CSharp.ReadabilityRules",
            "SA1126:PrefixCallsCorrectly",
            Justification = "Reviewed. Suppression is OK here.")]
        public static bool IsWindowXP()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5;
        }

        /// <summary>
        /// Upgrade's application settings.
        /// </summary>
        public static void UpgradeApplication()
        {
            log.Info("Upgrading user settings...");
            if (Settings.Default.UpgradeRequired)
            {
                // Upgrade copies settings from the previous version; the flag stays cleared
                // afterwards, so this runs once after each version change.
                Settings.Default.Upgrade();
                Settings.Default.UpgradeRequired = false;
                Settings.Default.Save();
                log.Info("user settings upgraded...");
            }
            else
            {
                log.Info("Nothing to update...");
            }
        }
        #endregion
    }
}
