/*
 * Bootstraps the download manager process and its single WPF application. Main sets up logging and
 * reads the command-line switches into static flags and saved settings. Unless the app runs
 * portable, it then upgrades and runs post-install steps. It opens a local HTTP endpoint and
 * starts the UI only in the first instance, while later launches hand their arguments to
 * SignalExternalCommandLineArgs on the running one. Each App object starts a one-shot five-second
 * timer for first-run or daily-report work, and in portable mode its finalizer removes the app's
 * data folders.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using DownloadManager.UI.Core;
using DownloadManager.UI.Core.BusinessLogic;
using System.ServiceModel;
using System.ServiceModel.Description;
using DownloadManager.UI.WcfLocalhostService;
using System.IO;
using System.Timers;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using DownloadManager.UI.Core.Helpers;
using DownloadManager.UI.Core.Services;
using DownloadManager.UI.Core.Constant;
using System.Reflection;

namespace DownloadManager.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, Resources.ISingleInstanceApp
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(App));

        /// <summary>
        /// Holds every argument, with the executable path as element zero. Main fills it before
        /// ProcessCommandLineArgs and PerformInstallStartup read it.
        /// </summary>
        private static List<string> commandLineArgs;
        private static App instance;
        private string directory;
        private static CmdLineArgs cmdArgs;

        /// <summary>
        /// One-shot timer that delays the post-start work until five seconds after the App is
        /// constructed.
        /// </summary>
        private System.Timers.Timer engineStartTimer;
        
        public static List<string> CommandLineArgs { get => commandLineArgs; set => commandLineArgs = value; }
        public static string CurrentDirectory { get => AppDomain.CurrentDomain.BaseDirectory; }
        public static App Instance { get => instance; set => instance = value; }
        public string Directory { get => directory; set => directory = value; }
        public static string FileDownloadUrl { get; private set; }
        public static bool LaunchDownload { get; private set; }
        /// <summary>
        /// Dereferences Instance, so it throws NullReferenceException until AppStartup has set
        /// Instance.
        /// </summary>
        public static MainWindow MainWin { get => (MainWindow)Instance.MainWindow; }
        public static DailyServices DailyServiceInstance { get; private set; }
        public static UpdaterService UpdaterInstance { get; private set; }
        /// <summary>
        /// Set only by an exact match on the portable switch. When true, upgrade, run-at-startup
        /// and install tasks are skipped, the close button exits instead of minimizing, and the
        /// finalizer deletes the data folders.
        /// </summary>
        public static bool IsPortbleApp { get; private set; }



 
        /// <summary>
        /// Win32 imports used by BringToFront to find a top-level window by its title and bring it
        /// forward.
        /// </summary>
        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("USER32.DLL", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [STAThreadAttribute()]
        public static void Main()
        {

            // Any exception during startup is only logged, so the process ends quietly instead of
            // crashing.
            try { 
            log4net.Config.XmlConfigurator.Configure();
            commandLineArgs=Environment.GetCommandLineArgs().ToList();
            cmdArgs = new CmdLineArgs(Environment.GetCommandLineArgs());
            // Must run before the IsPortbleApp checks below, because it is the only place that
            // sets the flag.
            ProcessCommandLineArgs();

            // Stored in static properties so the timer handler and MainWindow can reach these
            // services through App.
            DailyServiceInstance = DailyServices.Instance;
            UpdaterInstance = UpdaterService.Instance;
            if (!IsPortbleApp)
                {
                InstallerService.UpgradeApplication();
                }
               
            // Runs before the single-instance check, so a second launch also tries to bind the
            // port. That clash is caught and logged inside OpenWcfHost.
            OpenWcfHost();
            EnableRunAtStartup();

            PerformInstallStartup();

                // Only the process that owns the instance name builds and runs the App. Any other
                // process skips to the end of Main and exits.
                if (UI.Resources.SingleInstance<App>.InitializeAsFirstInstance(AppConstant.UniqueSingleInstanceAppName, true))
                {
                App app = new App();

                    app.InitializeComponent();
                    app.Run();

                    // Allow single instance code to perform cleanup operations
                    UI.Resources.SingleInstance<App>.Cleanup();
                    Trace.Flush();
                }
            }

            catch(Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// When the App object is finalized in portable mode, the app's data folders are removed.
        /// </summary>
        ~App()
        {
            if (IsPortbleApp==true)
            {
                deleteRemnantsForPortable();
            }
        }

        /// <summary>
        /// For each location, it empties the folder, then deletes the folder and its parent only if
        /// they are now empty. Parents that still hold other content are kept. Under local app
        /// data, only the child folders selected by determineUserConfigFolders are removed.
        /// </summary>
        private static void deleteRemnantsForPortable()
        {
            if (System.IO.Directory.Exists(AppConstant.RoamingAppDataFolder))
            {
                deleteFolderRecursively(AppConstant.RoamingAppDataFolder);
                deleteIfEmpty(AppConstant.RoamingAppDataFolder);
            }
            
            if(System.IO.Directory.Exists(AppConstant.RoamingAppDataFolderParent))
            {
                deleteIfEmpty(AppConstant.RoamingAppDataFolderParent);
            }

            if (System.IO.Directory.Exists(AppConstant.AppCommonDataFolder))
            {
                deleteFolderRecursively(AppConstant.AppCommonDataFolder);
                deleteIfEmpty(AppConstant.AppCommonDataFolder);
            }

            if (System.IO.Directory.Exists(AppConstant.AppCommonDataFolderParent))
            {
                deleteIfEmpty(AppConstant.AppCommonDataFolderParent);
            }

            if (System.IO.Directory.Exists(AppConstant.LocalAppDataFolderParent))
            {
                List<string> userConfigDirs = determineUserConfigFolders();

                userConfigDirs.ForEach(dir =>
                {
                    deleteFolderRecursively(dir);
                    deleteIfEmpty(dir);
                });
            }
            if (System.IO.Directory.Exists(AppConstant.LocalAppDataFolderParent))
            {
                deleteIfEmpty(AppConstant.LocalAppDataFolderParent);
            }
        }

        /// <summary>
        /// Empties the folder but leaves the folder itself: files are deleted one by one and
        /// subfolders recursively. The first failure is logged and ends the remaining deletions.
        /// </summary>
        private static void deleteFolderRecursively(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo dir in di.GetDirectories())
                {
                    dir.Delete(true);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }

        private static void deleteIfEmpty(string path)
        {
            // Deletes the folder only when it holds zero files and zero subfolders. A folder with
            // anything left in it stays.
            if (System.IO.Directory.Exists(path) && System.IO.Directory.GetFiles(path).Length < 1 && System.IO.Directory.GetDirectories(path).Length < 1)
            {
                System.IO.Directory.Delete(path);
            }
        }

        private static List<string> determineUserConfigFolders()
        {
            // Tested against the full path returned by GetDirectories, so a match anywhere in the
            // path, parent included, selects the folder.
            Regex reg = new Regex(@"^.*DownloadManager.*");

            List<string> dirs = System.IO.Directory.GetDirectories(AppConstant.LocalAppDataFolderParent)
                            .Where(path => reg.IsMatch(path))
                            .ToList();

            return dirs;
        }

        private static void PerformInstallStartup()
        {

            if (!IsPortbleApp)
            {
                // Either after-install switch triggers the install task, and each must equal a
                // whole argument exactly.
                if (CommandLineArgs.Contains(AppConstant.AfterinstallCmd)
                    || CommandLineArgs.Contains(AppConstant.AfterinstallCmdDefault))

                {
                    InstallerService.PerformInstallTask();
                }
            }
        }

        private static void EnableRunAtStartup()
        {
            if (!IsPortbleApp)
            {
                // Set to true on every non-portable start, which overrides any value saved
                // earlier.
                DownloadManager.UI.Properties.Settings.Default.RunOnStartup = true;
            }
        }

        public App()
        {
            // 5 seconds becomes 5000 ms. With AutoReset false, Elapsed fires once, on a
            // thread-pool thread rather than the UI thread.
            engineStartTimer = new System.Timers.Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
            engineStartTimer.AutoReset = false;
            engineStartTimer.Elapsed += EngineStartTimer_Elapsed;
            engineStartTimer.Start();
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {

            try
            {
                string cmd = args.SingleOrDefault(a => a.Contains("--url"));
                if (!string.IsNullOrEmpty(cmd))
                {
                    // If there is no '=', IndexOf returns -1 and Substring(0, Length) keeps the
                    // whole argument.
                    cmd = cmd.Substring(cmd.IndexOf("=") + 1, cmd.Length - cmd.IndexOf("=") - 1);
                }

                bool launchflag = args.Any(a => a.Contains("--launch"));

                if (App.Instance != null && App.Instance.MainWindow != null)
                {

                    ((MainWindow)App.Instance.MainWindow).ShowWindow(cmd, launchflag, "Bundle");

                }
            }
            catch (Exception)
            {

            }

            return true;
        }

        /// <summary>
        /// The partner theme is merged after the generic one, so its keys take precedence. Instance
        /// is assigned here, so App.Instance stays null until this handler runs.
        /// </summary>
        public void AppStartup(object sender, StartupEventArgs e)
        {
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri("Themes/Generic.xaml", UriKind.Relative)) as ResourceDictionary);
            Application.Current.Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri($"Themes/{PartnerHelper.determinePartner()}/Custom.xaml", UriKind.Relative)) as ResourceDictionary);

            this.StartupUri = new Uri("MainWindow.xaml", UriKind.RelativeOrAbsolute);
            App.Instance = this;
            this.Directory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }

        public static bool StartMinimized { get; set; }

        /// <summary>
        /// On first run, it raises the first-run event and saves FirstRun as false, so that work
        /// happens only once. Otherwise it sends the daily report on a background thread, which
        /// does not keep the process alive at exit.
        /// </summary>
        private void EngineStartTimer_Elapsed(Object sender, EventArgs e)
        {
 
            try
            {
                    log.Info("Controller redirection completed...");

                    if (UI.Properties.Settings.Default.FirstRun)
                    {
                        DailyServiceInstance.FirstRunEvent();

                        UI.Properties.Settings.Default.FirstRun = false;
                        UI.Properties.Settings.Default.Save();
                    }
                    else
                    {
                        Thread ObjThread = new Thread(new ThreadStart(DailyServiceInstance.SendDailyReportOnNewThread));

                        ObjThread.IsBackground = true;
      
                        ObjThread.Start();  
                    
                    }     
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }


        }
        
        public static string PixelUrl { get; set; }
        /// <summary>
        /// Scans every argument, including the executable path. Contains checks match substrings,
        /// while == checks need the exact switch. If several arguments match, the last one wins,
        /// and several switches save their effect to user settings at once.
        /// </summary>
        private static void ProcessCommandLineArgs()
        {
            foreach (string cmd in CommandLineArgs)
            {
                if (cmd.Contains(AppConstant.LaunchUrl))
                {
                    FileDownloadUrl = GetCmdValue(cmd);
                }
                if (cmd.Contains(AppConstant.MinimizeCmd))
                {
                    StartMinimized = true;
                }
                if (cmd == AppConstant.Launch)
                {
                    LaunchDownload = true;
                    UI.Properties.Settings.Default.AutoLaunchDownloads = true;
                    UI.Properties.Settings.Default.Save();
                }

                if(cmd == AppConstant.Portable)
                {
                    IsPortbleApp = true;
                }

                if(cmd== AppConstant.SkipConsent)
                {
                    UI.Properties.Settings.Default.SkipDownloadConsent = true;
                    UI.Properties.Settings.Default.Save();
                }

                if(cmd.Contains(AppConstant.PixelCommand))
                {
                    PixelUrl = GetCmdValue(cmd);

                    // The pixel flag is saved only when the text after '=' is non-empty.
                    if (!String.IsNullOrEmpty(PixelUrl))
                    {
                        UI.Properties.Settings.Default.IsRequiredToSendPixel = true;
                        UI.Properties.Settings.Default.Save();
                    }
                }

                if(cmd.Contains(AppConstant.PartnerName))
                {
                    UI.Properties.Settings.Default.PartnerName = GetCmdValue(cmd);
                    UI.Properties.Settings.Default.Save();
                }

                if (cmd == AppConstant.InstallCmd || cmd== AppConstant.InstallCmdDefault)
                {
                    log.Info("Setting up user's home page and default browser as selected in the installer...");
                }

            }
        }

        /// <summary>
        /// Returns the text after the first '=', so "name=a=b" gives "a=b". With no '=', the whole
        /// command comes back.
        /// </summary>
        private static string GetCmdValue(string command)
        {
            return command.Substring(command.IndexOf("=") + 1, command.Length - command.IndexOf("=") - 1);
        }

        /// <summary>
        /// Looks for a top-level window with exactly this title. If none exists, it shows the main
        /// window with an empty url and no launch. Otherwise it activates the window it found.
        /// </summary>
        public static void BringToFront(string title)
        {
            IntPtr hWnd = FindWindow(null, title);

            if (hWnd == IntPtr.Zero)
            {
                if (App.Instance != null && App.Instance.MainWindow != null)
                {
                    ((MainWindow)App.Instance.MainWindow).ShowWindow("", false, "default");
                }
            }
            else
            {
                SetForegroundWindow(hWnd);
            }
        }

        /// <summary>
        /// Self-hosts ILocalyHostedService over WebHttpBinding at the base address on localhost
        /// port 9009, and every endpoint gets BehaviorAttribute. The host is not stored anywhere,
        /// and failures are only logged, so the UI still starts without it.
        /// </summary>
        private static void OpenWcfHost()
        {
            try
            {
                Uri serviceUri = new Uri("http://localhost:9009/downloadmanager");
                ServiceHost host = new ServiceHost(typeof(LocalyHostedService), serviceUri);
                var binding = new WebHttpBinding();

                host.AddServiceEndpoint(typeof(ILocalyHostedService), binding, String.Empty).Behaviors.Add(new WebHttpBehavior());

                foreach (var se in host.Description.Endpoints)
                {
                    se.Behaviors.Add(new BehaviorAttribute());
                }

                host.Open();
            }
            catch (System.ServiceModel.AddressAlreadyInUseException ex)
            {
                // The address is already bound by another process, such as an earlier instance of
                // this app.
                log.Error("Url already existed in the list. So not adding it again", ex);
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Failed to OpenWcfHost: {0}",ex));
            }
        }
    }
}
