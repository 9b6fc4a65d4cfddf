using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Timers;
using DownloadManager.Events;
using DownloadManager.UI.Properties;
using log4net;
using Timer = System.Timers.Timer;



namespace DownloadManager.UI.Core.Services
{
    /// <summary>
    /// The daily services.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.ReadabilityRules",
        "SA1132:DoNotCombineFields",
        Justification = "Reviewed. Suppression is OK here.")]
    public class DailyServices
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DailyServices"/> class.
        /// </summary>
        public DailyServices()
        {
            // The first tick comes 24 hours after construction; nothing is sent at startup unless
            // FirstRunEvent is called.
            this.sendDailyDataReportTimer = new Timer(TimeSpan.FromHours(24).TotalMilliseconds);
            this.SendDailyDataReportTimer.AutoReset = true;
            this.SendDailyDataReportTimer.Elapsed += this.SendDailyDataReportTimer_Elapsed;
            this.SendDailyDataReportTimer.Start();
        }

        #endregion

        #region Public Properties

        private Timer sendDailyDataReportTimer;
        private static DailyServices _instance;

        public Timer SendDailyDataReportTimer
        {
            get { return this.sendDailyDataReportTimer; }

            set { this.sendDailyDataReportTimer = value; }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        public static DailyServices Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Double-checked creation, so only one timer is ever made, even if several
                    // threads read Instance at once.
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new DailyServices();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the run on startup.
        /// </summary>
        public int TotalDownload
        {
            get { return Settings.Default.DownloadCount; }
        }

        /// <summary>
        /// Gets the run on startup.
        /// </summary>
        public bool RunOnStartup
        {
            get { return Settings.Default.RunOnStartup; }
        }

        /// <summary>
        /// Gets the security setting.
        /// </summary>
        public bool SecuritySetting
        {
            get { return Settings.Default.SecuritySetting; }
        }

        /// <summary>
        /// Gets the partner name.
        /// </summary>
        public string PartnerName
        {
            get { return Settings.Default.PartnerName; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The "Send Daily Data Report" timer elapsed.       
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        internal void SendDailyDataReportTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Work runs on a separate thread so the 30 s delay and the network call do not hold
            // the timer thread.
            var onNewThread = new Thread(this.SendDailyReportOnNewThread);
            onNewThread.Start();
        }

        /// <summary>
        /// Sends the daily report on new thread.
        /// </summary>
        internal void SendDailyReportOnNewThread()
        {
            try
            {
                this.SendDailyEvent();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }
        }
        
        /// <summary>
        /// The send daily event.
        /// </summary>
        private void SendDailyEvent()
        {
            try
            {
                // Waits 30 s before the check.
                Thread.Sleep(30000);

                // NOTE: This event would send the daily report
                if (IsReportNeedsToBeSent())
                {
                    log.Info("Sending daily data report...");

                    // No user related info to be sent (That includes IP addresses)
                    EventService.Instance.DailyPingEvent(DailyPingEventType, this.TotalDownload, this.RunOnStartup, this.SecuritySetting, this.PartnerName);

                    log.Info("Daily report has been sent successfully...");

                    // Save last report event time
                    DateTime currentTime = DateTime.UtcNow;
                    // Stores UTC ticks as a TimeSpan, so IsReportNeedsToBeSent can rebuild the
                    // instant with new DateTime(Ticks).
                    var timeSpan = new TimeSpan(currentTime.Ticks);
                    // The heartbeat is saved only after a successful send; a failed send is
                    // retried on the next tick.
                    Settings.Default.AppHeartbeat = timeSpan;
                    Settings.Default.Save();
                }
                else
                {
                    log.Info("Not eligible to send event");
                }
            }
            catch (Exception ex)
            {
                log.Error("Failed to create the daily run report", ex);
            }
        }

        /// <summary>
        /// Registered the first run event.
        /// </summary>
        internal void FirstRunEvent()
        {
            EventService.Instance.DailyPingEvent(FirstRunEventType, this.TotalDownload, this.RunOnStartup, this.SecuritySetting, this.PartnerName);
            SaveUserSettings();
        }

        private static void SaveUserSettings()
        {
            log.Info("Saving for the AppHeartbeat first time...");
            DateTime currentTime = DateTime.Now;
            // This TimeSpan holds day of month and time of day, not an absolute instant; rebuilt
            // as a DateTime it falls within the first month of year 1, so the next check sends.
            var timeSpan = new TimeSpan(currentTime.Day, currentTime.Hour, currentTime.Minute, currentTime.Second);
            Settings.Default.AppHeartbeat = timeSpan;
            Settings.Default.Save();
        }

        /// <summary>
        /// Determines whether report needs to be sent.
        /// </summary>
        /// <returns>
        /// The is report needs to be sent.
        /// </returns>
        private static bool IsReportNeedsToBeSent()
        {
            bool result = false;

            try
            {
                var previousSentTime = Settings.Default.AppHeartbeat;
                DateTime currentTime = DateTime.UtcNow;
                var dateTime = new DateTime(previousSentTime.Ticks);
                // Sends when the stored UTC date differs from today's UTC date, so at most once
                // per calendar day, given one tick every 24 h.
                result = dateTime.Date != currentTime.Date;

                log.Info("IsReportNeedsToBeSent: send report result: " + result);
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
            }

            return result;
        }

        #endregion

        private static readonly ILog log = LogManager.GetLogger(typeof(DailyServices));

        private static object _sync = new object();

        private static readonly string FirstRunEventType = "FirstRun";

        private static readonly string DailyPingEventType = "Daily";
    }
}
