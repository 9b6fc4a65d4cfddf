/*
 * Singleton that checks an update web service for a newer build and can hand a local installer its
 * update arguments. A System.Timers timer fires first after the startup delay and then at the
 * longer update interval. Each tick moves to the WPF dispatcher at idle priority, where a
 * persisted last-check timestamp and an internet check decide whether CheckForUpdates runs.
 * CheckIsUpdateAvailable fills DownloadURL, LatestVersion and UpdateAvailableInfo. CheckForUpdates
 * passes these to event subscribers, and ApplyUpdates reads LatestVersion when it builds the
 * installer command line. DoUpdate shuts the application down once an installer is marked
 * launched.
 */
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Helpers;
using Melraria.AppCore.Services;
using log4net;
using log4net.Repository;
using log4net.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Forms.VisualStyles;
using System.Windows.Threading;
using DownloadManager.UI.Core.Model;
using System.Timers;
using DownloadManager.UI.Core.WcfLocalhostService;
using DownloadManager.UI.DCAssistantService;
using DownloadManager.UI.Properties;
using DownloadManager.UI.UpdateComponents;

namespace DownloadManager.UI.Core.Services
{
    public class UpdaterService
    {
        //static fields
        private static readonly ILog log = LogManager.GetLogger(typeof(UpdaterService));
        /// <summary>
        /// Created lazily by Instance under a double-checked lock on _sync. Construction starts the
        /// timer, so the first access to Instance begins the update schedule.
        /// </summary>
        private static UpdaterService _instance = null;
        private static object _sync = new object();

        // update service
        private static readonly string FAQURL = "Frequently Asked Questions.url";
        private static readonly string linkUrl = "http://support.example/faq";

        private static readonly string InstallerFileName = "DownloadManagerInstaller.exe";
        /// <summary>
        /// ApplyUpdates looks for this file in the executing assembly's folder, and does nothing
        /// when it is absent.
        /// </summary>
        private static readonly string NanoInstallerFileName = "DownloadManagerInstaller.exe";

        private List<string> commandLineArgs;

        /// <summary>
        /// Elapsed runs on a thread-pool thread, which is why CheckForUpdatesOnUiThread marshals
        /// the work onto the WPF dispatcher.
        /// </summary>
        private Timer _checkForSoftwareUpdateTimer;

        /// <summary>
        /// Set only through PerformUpdateStart.
        /// </summary>
        public bool _isPreProd { get; private set; }

        public List<string> CommandLineArgs
        {
            get { return commandLineArgs; }
            set { commandLineArgs = value; }
        }

        /// <summary>
        /// Raised by CheckForUpdates only when a newer version and a non-empty DownloadURL were
        /// found. It receives the shared UpdateAvailableInfo instance.
        /// </summary>
        public event EventHandler<UpdateAvailableEventArgs> CheckForUpdatesUpdateAvailable;

        //Updater properties
        public string DownloadURL { get; set; }

        public bool IsInstallerLaunched { get; set; }

        public string LatestVersion { get; set; }

        public string TempInstallerLocation { get; set; }

        /// <summary>
        /// Created once in the constructor and then changed in place by CheckIsUpdateAvailable, so
        /// handlers that keep a reference see the values of later checks.
        /// </summary>
        public UpdateAvailableEventArgs UpdateAvailableInfo { get; set; }

        //Updateservice constructor, starts timer to check for updates after the startup delay
        public UpdaterService()
        {
            log.Info("Instantiating updaterservices.");
            _checkForSoftwareUpdateTimer = new Timer(AppConstant.AfterStartupUpdateDelay.TotalMilliseconds);
            _checkForSoftwareUpdateTimer.Elapsed += CheckForUpdatesTimer_Elapsed;
            _checkForSoftwareUpdateTimer.Start();
            UpdateAvailableInfo = new UpdateAvailableEventArgs();
        }

        //Update Service
        public static UpdaterService Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new UpdaterService();
                        }
                    }
                }
                return _instance;
            }
        }

        private void CheckForUpdatesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            log.Info("Check for update 72h timer elapsed.");
            try
            {
                // Setting Interval resets the countdown. Only the first tick uses the startup
                // delay, and every later tick comes at SoftwareUpdateInterval.
                _checkForSoftwareUpdateTimer.Interval = AppConstant.SoftwareUpdateInterval.TotalMilliseconds;
                _checkForSoftwareUpdateTimer.Start();
                CheckForUpdatesOnUiThread();
            }
            catch (Exception ex)
            {
                log.Error("Failed to start timer", ex);
            }
        }

        internal void PerformUpdateStart(bool isPreProd, List<string> commandLineArgs)
        {
            _isPreProd = isPreProd;
            CommandLineArgs = commandLineArgs;
        }

        internal void CheckForUpdatesOnUiThread()
        {
            try
            {
                log.Info("Checking for update on ui thread.");
                // BeginInvoke only queues the delegate and returns. This catch covers failures
                // while queuing, such as a missing Application.Current, but not exceptions thrown
                // inside the delegate.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate ()
               {
                   // Skips the network work when the last stored check is newer than
                   // SoftwareUpdateInterval, so restarts within the interval do not trigger a
                   // check.
                   if (IsRequiredToCheckForUpdate())
                   {
                       log.Info("Checking for update.");
                       if (InternetConnectionCheckHelper.IsConnectedToInternet())
                           CheckForUpdates();
                       else
                           log.Error("Checking for update is failed due to internet connection...");
                   }
                   else
                       log.Info("No need to check for update.");
               });
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        internal bool CheckForUpdates()
        {
            bool isUpdateNewAvailable = false;
            try
            {
                if (InternetConnectionCheckHelper.IsConnectedToInternet())
                {
                    log.Info("client is connected to internet, so checking for update.");
                    // The timestamp is saved before the service call, so a check that throws still
                    // postpones the next one by a full interval. Exceptions rethrown by
                    // CheckIsUpdateAvailable are logged here, and the method returns false.
                    SetNewTimeStampValue();
                    isUpdateNewAvailable = CheckIsUpdateAvailable();

                    if (isUpdateNewAvailable && !string.IsNullOrEmpty(DownloadURL) && CheckForUpdatesUpdateAvailable != null)
                        CheckForUpdatesUpdateAvailable(this, UpdateAvailableInfo);
                }
                else
                    isUpdateNewAvailable = true; 
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            return isUpdateNewAvailable;
        }

        /// <summary>
        /// Same check as CheckForUpdates, but it never raises CheckForUpdatesUpdateAvailable.
        /// </summary>
        internal bool IsUpdateAvailable()
        {
            bool isUpdateNewAvailable = false;
            try
            {
                if (InternetConnectionCheckHelper.IsConnectedToInternet())
                {
                    SetNewTimeStampValue();
                    isUpdateNewAvailable = CheckIsUpdateAvailable();
                }
                else
                    isUpdateNewAvailable = true; // dont need to check update, bec internet conn is off
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            return isUpdateNewAvailable;
        }

        internal void DoUpdate(bool bSilent)
        {
            ApplyUpdates(bSilent);
            // ApplyUpdates resets IsInstallerLaunched to false first. A missing installer file, or
            // both launch paths failing, leaves the application running.
            if (IsInstallerLaunched)
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        public bool IsRequiredToCheckForUpdate()
        {
            bool isRequired = false;
            try
            {
                log.Info("If required to check for update?");
                TimeSpan lastTime = Properties.Settings.Default.LastCheckForUpdate;
                log.Info("Last check fpr udpate times :" + lastTime);
                // The setting holds a TimeSpan whose Ticks are DateTime ticks (see
                // SetNewTimeStampValue), so rebuilding a DateTime from them restores the stored
                // moment.
                DateTime lastTimestamp = new DateTime(lastTime.Ticks);
                log.Info("Last report time :" + lastTimestamp);
                // With a 72-hour interval, a last check 80 hours ago gives true and one 10 hours
                // ago gives false.
                isRequired = (DateTime.Now - lastTimestamp) > AppConstant.SoftwareUpdateInterval;
                log.Info("Is due to check for update :" + isRequired);
                log.Debug("SW is due for update, time span : " + (DateTime.Now - lastTimestamp > AppConstant.SoftwareUpdateInterval));
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
            return isRequired;
        }

        public void SetNewTimeStampValue()
        {
            DateTime now = DateTime.Now;
            // Wraps the local time's ticks in a TimeSpan to fit the setting's type. Save persists
            // it, so the interval gate survives restarts.
            TimeSpan span = new TimeSpan(now.Ticks);
            log.Info("Setting new update timestamp: " + span);
            Properties.Settings.Default.LastCheckForUpdate = span;
            Properties.Settings.Default.Save();
        }

        public bool CheckIsUpdateAvailable()
        {
            bool isUpdateNewAvailable = false;
            // Clearing these first means a missing or empty response leaves them empty.
            // CheckForUpdates tests DownloadURL, and ApplyUpdates tests LatestVersion.
            DownloadURL = string.Empty;
            LatestVersion = string.Empty;
            try
            {
                var partnerInfo = (PartnerInfo)InstallService.GetInstallerSettings(typeof(PartnerInfo), AppConstant.PartnerOptionsFile);
                var updateServerInfo = (UpdateServerInfo)InstallService.GetInstallerSettings(typeof(UpdateServerInfo), AppConstant.UpdateServerOptionsFile);

                // Without update-server settings no request is sent and the result stays false. A
                // missing partner file only leaves Partner and Campaign null in the request.
                if (updateServerInfo != null)
                {
                    using (var client = new ComponentsServiceSoapClient())
                    {
                        var reqObj = new ComponentsInfoRequest()
                        {
                            Campaign = partnerInfo?.Campaign,
                            Partner = partnerInfo?.Partner,
                            Platform = updateServerInfo.Platform
                        };
                        var updateInfo = client.GetComponentsInfoByProduct("hms", reqObj);
                        // Only the first returned component is considered.
                        if (updateInfo.Components.Length > 0)
                        {
                            var response = updateInfo.Components[0];

                            if (!string.IsNullOrEmpty(response.Version))
                            {
                                UpdateAvailableInfo.VersionNumer = response.Version;
                                UpdateAvailableInfo.ReleaseNote = response.Notes;
                                UpdateAvailableInfo.ReleaseDate = updateInfo.ReleaseDateUtc;
                            }

                            if (response != null)
                            {
                                Version latestVersion = new Version(response.Version);
                                Version currentVersion = ApplicationService.GetCurrentVersion(Assembly.GetExecutingAssembly());
                                isUpdateNewAvailable = currentVersion.CompareTo(latestVersion) == -1;

                                DownloadURL = response.DownloadUrl;
                                LatestVersion = response.Version;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                throw;
            }
            return isUpdateNewAvailable;
        }

        public void ApplyUpdates(bool bSilent)
        {
            IsInstallerLaunched = false;
            string folderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string fullPath = Path.Combine(folderPath, NanoInstallerFileName);
            if (File.Exists(fullPath))
            {
                log.Info("Nano isntaller file already exists");
                var updateInfo = (UpdateServerInfo)InstallService.GetInstallerSettings(typeof(UpdateServerInfo), AppConstant.UpdateServerOptionsFile);
                var sbArgs = new StringBuilder();
                // Example: Platform "x64", Partner "p1" and LatestVersion "2.0.1" give: --update
                // --silent --x64 --partner=p1 --version=2.0.1. A value containing spaces is
                // wrapped in quotes by QuoteArgument.
                sbArgs.Append("--update --silent ").Append(QuoteArgument("--" + updateInfo.Platform));

                //Append partner and campaign to the args passed to updater
                var partnerInfo = (PartnerInfo)InstallService.GetInstallerSettings(typeof(PartnerInfo), AppConstant.PartnerOptionsFile);
                if (partnerInfo != null)
                {
                    if (!string.IsNullOrEmpty(partnerInfo.Partner))
                        sbArgs.Append(' ').Append(QuoteArgument("--partner=" + partnerInfo.Partner));
                    if (!string.IsNullOrEmpty(partnerInfo.Campaign))
                        sbArgs.Append(' ').Append(QuoteArgument("--campaign=" + partnerInfo.Campaign));
                }

                if (!string.IsNullOrEmpty(LatestVersion))
                    sbArgs.Append(' ').Append(QuoteArgument("--version=" + LatestVersion));

                var args = sbArgs.ToString();
                log.InfoFormat("LaunchInstaller: {0} {1}", fullPath, args);
                try
                {
                    using (var client = new DCAssistantServiceClient())
                    {
                        // The returned code is only logged. Any return from RunProcess marks the
                        // installer launched, and only an exception leads to the Process fallback.
                        int success = client.RunProcess(fullPath, sbArgs.ToString());
                        log.InfoFormat("Running process with admin returned {0}", success);
                        IsInstallerLaunched = true;
                    }
                }
                catch (Exception ex)
                {
                    log.Error("Error while launching updater" + ex.Message + ex);
                    log.Error("Falling back to normal installer that prompts UAC.");
                    LaunchInstaller(fullPath, sbArgs.ToString());
                }
            }
        }

        /// <summary>
        /// Quotes one argument by the Windows command-line parsing rules, returning it unchanged
        /// when it is non-empty and has no whitespace or quote. Examples: an empty string becomes
        /// "", and say "hi" becomes "say \"hi\"".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value.Length > 0 && value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
                return value;
            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                // Backslashes are counted rather than copied, because their meaning depends on
                // whether a quote follows.
                if (c == '\\') { backslashes++; continue; }
                // Before a quote, each pending backslash is doubled and one more escapes the
                // quote. Before any other character, the backslashes are emitted as they are.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so the closing quote is not escaped. For example,
            // C:\my dir\ becomes "C:\my dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        public void LaunchInstaller(string path, string args = null)
        {
            try
            {
                log.Info("Launch installer -- " + path + args);
                Process updateProcess = new Process();
                updateProcess.StartInfo.FileName = path;
                if (args != null) updateProcess.StartInfo.Arguments = args;
                // UseShellExecute must be true for the "runas" verb to request elevation.
                updateProcess.StartInfo.UseShellExecute = true;
                updateProcess.StartInfo.RedirectStandardOutput = false;
                updateProcess.StartInfo.Verb = "runas";
                updateProcess.Start();
                IsInstallerLaunched = true;
            }
            catch (Exception) //dont launch installer
            {
                IsInstallerLaunched = false;
            }
        }
    }
}
