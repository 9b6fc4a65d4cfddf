/*
 * Runs a WPF window that downloads an archive, extracts it and optionally runs the installer found
 * inside. The user picks a language and one of up to three configured servers, and an HTTP
 * background worker then downloads the archive while this window shows progress and switches
 * between pause and resume through the shared Util.EtatCourant state. When the worker completes,
 * the window compares the file size with the server size, checks free disk space, and extracts the
 * archive on a second BackgroundWorker that reports progress per entry. After extraction it may
 * start the installer elevated with a language argument. The Closing handler then reveals files in
 * Explorer, asks the user to confirm abandoning a download, defers closing while extraction runs,
 * or deletes the archive and the extracted folder.
 */
#pragma warning disable CA1416

namespace DownloadManager
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using DownloadManager.BackGroundWorker;

    public partial class MainWindow : Window
    { 
        /// <summary>
        /// Tracks InstallCheck and is true by default. LancerInstallationSetupEXE reads it to
        /// decide whether to call Execute. MainWindow_Closing reads it to choose between revealing
        /// the installer in Explorer and offering to delete the files.
        /// </summary>
        private bool m_intallerApresTelechargement = true;
        /// <summary>
        /// The download worker. Every archive, extraction and installer path built in this class
        /// comes from its path properties. Its ErreurTelechargement flag is set by the download
        /// itself and also by bgw_DoWork when the user gives up on extraction.
        /// </summary>
        private BackgroundworkerBase m_backgroundWorker;
        /// <summary>
        /// The extraction worker. UnzipFile creates a new one on each call, bgw_DoWork reports
        /// progress through it, and bgw_RunWorkerCompleted sets it back to null.
        /// </summary>
        private System.ComponentModel.BackgroundWorker m_bgw;

        /// <summary>
        /// Set when the user tries to close the window during extraction. bgw_RunWorkerCompleted
        /// then skips installation and closes the window itself. On that second close,
        /// MainWindow_Closing no longer asks for confirmation or defers the close.
        /// </summary>
        private static bool m_demandeDeFermer;
        /// <summary>
        /// True from the start of UnzipFile until bgw_RunWorkerCompleted. MainWindow_Closing uses
        /// it to defer closing and to keep the reveal-in-Explorer branch from running during
        /// extraction.
        /// </summary>
        private static bool m_enCoursDeDezip;

        public MainWindow()
        {
            try
            {
                // Gives the default proxy the current user's network credentials so requests can
                // pass through a proxy that requires authentication. This step is skipped when no
                // default proxy is configured.
                if (WebRequest.DefaultWebProxy != null)
                {
                    WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                }

                // Named controls exist only after InitializeComponent, so this call must come
                // before every access to them below.
                InitializeComponent();
                InitializeBackgroundWorker();

                // The first title is the English product string from configuration.
                // ChangementDeLangue later replaces it with the translated "ProduitVersion" entry.
                this.Fenetre.Title = Configurations.Produit_Version_En;
                this.ChoixServer.Content = Util.Traduction("ChoixServer");
                this.server1.Content = Util.Traduction("DownloadManager_ServeurAmerique");
                this.server2.Content = Util.Traduction("DownloadManager_ServeurEurope");
                this.server3.Content = Util.Traduction("DownloadManager_ServeurAsie");
                this.BtnNext.ToolTip = Util.Traduction("DownloadManager_NextToolTip");

                // Unhandled exceptions in the app domain are appended to log.txt by ErrorHandler.
                // The handler is registered only after the controls are built, so earlier failures
                // in this constructor reach only the outer catch.
                AppDomain.CurrentDomain.UnhandledException += this.ErrorHandler;

                // A missing or unparsable count leaves nb_serveurs at 0, which falls to the
                // default case and keeps all three server buttons visible. For example, "2" hides
                // only server3 and "1" hides server2 and server3.
                int.TryParse(Configurations.Nbr_FTP_Servers, out int nb_serveurs);
                switch (nb_serveurs)
                {
                    case 1:
                        this.server2.Visibility = System.Windows.Visibility.Collapsed;
                        this.server3.Visibility = System.Windows.Visibility.Collapsed;

                        break;
                    case 2:
                        this.server3.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }

                // Must run after the translated texts above are set, because it may change the
                // selection and hide the combo.
                InitialiserComboBoxChoixLangue();

                // Any failure while loading the icon or logo is swallowed, so a missing resource
                // or a bad base64 string leaves the default icon and no logo instead of aborting
                // startup.
                try
                {
                    this.Fenetre.Icon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/as-download-icon.ico", UriKind.Relative)).Stream);

                    BitmapImage logo = new();

                    // The logo is stored as base64 text in the translation table under "Logo", so
                    // each language entry can carry its own image bytes.
                    using (MemoryStream imageStream = new(Convert.FromBase64String(Util.Traduction("Logo"))))
                    {
                        logo.BeginInit();
                        logo.StreamSource = imageStream;
                        // OnLoad makes EndInit read the whole stream, which lets the MemoryStream
                        // be disposed when the using block ends. Freeze then makes the bitmap
                        // immutable.
                        logo.CacheOption = BitmapCacheOption.OnLoad;

                        logo.EndInit();
                        logo.Freeze();
                    }

                    this.Fenetre.AS_logo.Source = logo;
                }
                catch
                {
                    // ignored
                }
            }
            catch (Exception exception)
            {
                // Any other startup failure shows the full exception text. The window is still
                // created with whatever was initialised before the failure.
                System.Windows.MessageBox.Show(exception.ToString(), "problem", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Fills the combo, selects the language of the UI culture, then hides the combo if
        /// configuration asks for it. The selection is made before the combo is hidden, so
        /// LangueAffichage still returns the culture's language when the combo is not shown.
        /// </summary>
        private void InitialiserComboBoxChoixLangue()
        {
            AjouterChoixLangue();
            InitialiserLangueSelectionnee();

            if (DoitMasquerOptionLangue())
            {
                MasquerOptionLangue();
            }
        }

        private void AjouterChoixLangue()
        {
            // Enum.GetValues returns members in ascending order of their values.
            // InitialiserLangueSelectionnee and LangueSelectionnee cast directly between
            // SelectedIndex and Langue, so item i must correspond to the Langue whose value is i.
            foreach (Langue langue in Enum.GetValues(typeof (Langue)))
            {
                string affichage = AffichageLangue(langue);

                this.choixDeLangue.Items.Add(affichage);
            }
        }

        private void InitialiserLangueSelectionnee()
        {
            // For example, a UI culture of fr-CA has the two-letter name "fr" and gives
            // Langue.Francais. A language with no case, such as "nl", falls back to
            // Util.LANGUE_PAR_DEFAUT.
            Langue defaut = LangueDeCultureInfo(System.Globalization.CultureInfo.CurrentUICulture, Util.LANGUE_PAR_DEFAUT);

            // The enum value is used directly as the index, which matches the order in which
            // AjouterChoixLangue inserted the items.
            this.choixDeLangue.SelectedIndex = (int)defaut;
        }

        private bool DoitMasquerOptionLangue()
        {
            // Returns true only when the setting parses as false. An empty, missing or non-boolean
            // value leaves the combo visible.
            return bool.TryParse(Configurations.AfficherChoixLangue, out var afficherLangue) && !afficherLangue;
        }

        private void MasquerOptionLangue()
        {
            this.choixDeLangue.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Each name is written in its own language and script, independent of the current
        /// translation. A Langue value with no case throws, so a new enum member needs a case here
        /// and in CodeLangueIsoDeuxLettres.
        /// </summary>
        private static string AffichageLangue(Langue a_langue)
        {
            switch (a_langue)
            {
                case Langue.English:
                    return "English";
                case Langue.Francais:
                    return "Français";
                case Langue.Espagnol:
                    return "Español";
                case Langue.Deutsch:
                    return "Deutsch";
                case Langue.Italiano:
                    return "Italiano";
                case Langue.Portuguais:
                    return "Português";
                case Langue.Chinois:
                    return "中文";
                case Langue.Coreen:
                    return "한국어";
                case Langue.Japonais:
                    return "日本語";
                case Langue.Russe:
                    return "Pусский";
                default:
                    throw new ArgumentException($"Langue {a_langue} non-supportée.");
            }
        }

        /// <summary>
        /// Maps the culture's two-letter ISO 639 code to a Langue. Regional variants share the
        /// code, so zh-TW and zh-CN both give Chinois. Any other code returns a_defaut.
        /// </summary>
        private static Langue LangueDeCultureInfo(System.Globalization.CultureInfo a_infoCulture, Langue a_defaut)
        {
            switch (a_infoCulture.TwoLetterISOLanguageName)
            {
                case "zh":
                    return Langue.Chinois;
                case "de":
                    return Langue.Deutsch;
                case "fr":
                    return Langue.Francais;
                case "es":
                    return Langue.Espagnol;
                case "it":
                    return Langue.Italiano;
                case "pt":
                    return Langue.Portuguais;
                case "ko":
                    return Langue.Coreen;
                case "ja":
                    return Langue.Japonais;
                case "ru":
                    return Langue.Russe;
                case "en":
                    return Langue.English;
                default:
                    return a_defaut;
            }
        }

        /// <summary>
        /// Wires the HTTP download worker to this window's progress and completion handlers. Pause
        /// and resume in this class change Util.EtatCourant; CancelAsync is not called anywhere in
        /// this class.
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            this.m_backgroundWorker = new BackgroundworkerHTTP();
            this.m_backgroundWorker.RunWorkerCompleted += this.backgroundWorker_RunWorkerCompleted;
            this.m_backgroundWorker.ProgressChanged += this.backgroundWorker_ProgressChanged;
            this.m_backgroundWorker.WorkerReportsProgress = true;
            this.m_backgroundWorker.WorkerSupportsCancellation = true;
        }

        private void backgroundWorker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // The worker raises this flag when internet connectivity changes. All texts are
            // refreshed through ChangementDeLangue, and the flag is cleared so the refresh happens
            // once per change.
            if (this.m_backgroundWorker.ChangementDeConnectionInternet)
            {
                ChangementDeLangue();
                this.m_backgroundWorker.ChangementDeConnectionInternet = false;
            }
            // When the shared state shows that the download has started and the button is still
            // disabled, this block enables the pause look, for example after a resume.
            if (!this.cancelButton.IsEnabled && Util.EtatCourant == Etat.TelechargementCommence)
            {
                this.cancelButton.IsEnabled = true;
                this.cancelButton.ToolTip = Util.Traduction("Arreter");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            }

            // A report of -1 updates only the buttons and texts and leaves the bar at its last
            // value.
            if (e.ProgressPercentage != -1)
            {
                this.progressBar.Value = e.ProgressPercentage;
            }
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A failed download returns the window to the server-selection screen. This path
            // returns before the Dispose at the end.
            if (this.m_backgroundWorker.ErreurTelechargement)
            {
                RetourChoixServeur();
                return;
            }
            // A cancelled run puts the state in TelechargementSuspendu, and ChangementDeLangue
            // then shows the resume icon and tooltip.
            if (e.Cancelled)
            {
                Util.EtatCourant = Etat.TelechargementSuspendu;
                ChangementDeLangue();
            }
            else
            {
                this.cancelButton.IsEnabled = false;
                this.cancelButton.ToolTip = Util.Traduction("Arreter");
                this.cancelButton.Visibility = System.Windows.Visibility.Hidden;
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.progressBar.IsIndeterminate = true;
                Util.EtatCourant = Etat.TelechargementTermine;
                ChangementDeLangue();
                // The archive must exist, and its length in bytes must equal TailleFichierServeur.
                // For example, a 10 000 000-byte server file with only 9 999 000 bytes on disk
                // shows the incomplete-download message and closes the window.
                string zipPath = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);
                if (!File.Exists(zipPath) || new FileInfo(zipPath).Length != this.m_backgroundWorker.TailleFichierServeur)
                {
                    MessageBox.Show(Util.Traduction("TelechargementIncomplet"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                    this.Close();
                }
                else
                {
                    // Must run before UnzipFile, because this check can change
                    // DebutPathDossierDecompresse, and UnzipFile reads that property to build the
                    // destination.
                    VerificationEspaceDecompression();

                    try
                    {
                        // UnzipFile only sets up and starts the extraction worker. Exceptions
                        // caught here come from that setup; errors during extraction are handled
                        // inside bgw_DoWork.
                        UnzipFile();
                    }
                    catch
                    {
                        MessageBox.Show(Util.Traduction("DecompressionIncomplete"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                        this.Close();
                        return;
                    }
                }
            }

            // Reached after a cancelled run and after a completed run, including the
            // incomplete-download path. The two early returns above skip it.
            this.m_backgroundWorker.Dispose();
        }

        /// <summary>
        /// Restores the server-selection screen. Server buttons are shown according to
        /// Nbr_FTP_Servers, where 0 or an unparsable value shows all three. The language combo is
        /// shown only when AfficherChoixLangue parses as true; otherwise it stays as server1_Click
        /// left it. The progress widgets are hidden and the bar is reset to 0.
        /// </summary>
        private void RetourChoixServeur()
        {
            Util.EtatCourant = Etat.ApplicationDemarree;
            int.TryParse(Configurations.Nbr_FTP_Servers, out int nb_serveurs);
            switch (nb_serveurs)
            {
                case 1:
                    this.server1.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 2:
                    this.server1.Visibility = System.Windows.Visibility.Visible;
                    this.server2.Visibility = System.Windows.Visibility.Visible;
                    break;
                case 3:
                default:
                    this.server1.Visibility = System.Windows.Visibility.Visible;
                    this.server2.Visibility = System.Windows.Visibility.Visible;
                    this.server3.Visibility = System.Windows.Visibility.Visible;
                    break;
            }

            if (bool.TryParse(Configurations.AfficherChoixLangue, out var choixLangue))
            {
                if (choixLangue)
                {
                    this.choixDeLangue.Visibility = System.Windows.Visibility.Visible;
                }
            }

            this.BtnServeurs.Visibility = System.Windows.Visibility.Visible;
            this.BtnNext.Visibility = System.Windows.Visibility.Visible;
            this.ChoixServer.Visibility = System.Windows.Visibility.Visible;
            this.progressBar.Visibility = System.Windows.Visibility.Hidden;
            this.progressBar.Value = 0;
            this.cancelButton.Visibility = System.Windows.Visibility.Hidden;
            this.labelDescription.Visibility = System.Windows.Visibility.Hidden;
            this.InstallCheck.Visibility = System.Windows.Visibility.Hidden;
        }

        private Langue? LangueSelectionnee()
        {
            // SelectedIndex is -1 when nothing is selected. Any other index is cast straight to
            // Langue, which relies on the item order set by AjouterChoixLangue.
            int index = this.choixDeLangue.SelectedIndex;

            if (index < 0)
            {
                return null;
            }

            return (Langue)index;
        }

        private Langue LangueAffichage()
        {
            // Falls back to Util.LANGUE_PAR_DEFAUT when the combo has no selection.
            Langue? selectionnee = LangueSelectionnee();

            if (!selectionnee.HasValue)
            {
                return Util.LANGUE_PAR_DEFAUT;
            }

            return selectionnee.GetValueOrDefault();
        }

        private void Execute()
        {
            // Runs only after bgw_RunWorkerCompleted has set DecompressionTerminee. In every other
            // state it returns without closing the window.
            if (Util.EtatCourant != Etat.DecompressionTerminee)
            {
                return;
            }

            try
            {
                Process process = new();
                string installer = Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDeExecutable);
                // Searches the whole extraction folder recursively for NomDeExecutable + ".exe".
                // The first match replaces the default path built from FinPathDeExecutable; with
                // no match, the default path is kept.
                string[] fileList = Directory.GetFiles(Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDuDossierDecompresse), Configurations.NomDeExecutable + ".exe", SearchOption.AllDirectories);

                if (fileList.Length > 0)
                {
                    installer = fileList[0];
                }

                // Makes the installer's folder the process working directory before launch.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(installer));
                // The installer receives the display language as "-lang xx". For example, Japonais
                // gives "-lang ja".
                var langCode = CodeLangueIsoDeuxLettres(LangueAffichage());
               
                if (File.Exists(installer))
                {
                    try
                    {                       
                        process.StartInfo.Arguments = "-lang " + langCode;
                        process.StartInfo.FileName = installer;
                        // The "runas" verb asks the shell to start the installer elevated. A
                        // Win32Exception from Start is swallowed, so the code still continues to
                        // the completion text and closes the window.
                        process.StartInfo.Verb = "runas";
                        process.Start();
                        process.EnableRaisingEvents = true;
                        // Blocks the calling thread until the installer exits.
                        // LancerInstallationSetupEXE hides the window before calling this method.
                        process.WaitForExit();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {

                    }
                }
                else
                {
                    // When no installer file exists, an error is shown and the state is still
                    // marked as finished, so the closing logic treats the run as done.
                    MessageBox.Show(Util.Traduction("ManqueExe"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                    Util.EtatCourant = Etat.InstallationTerminee;
                }

                this.progressBar.IsIndeterminate = false;
                this.progressBar.Value = this.progressBar.Maximum;
                this.labelDescription.Content = Util.Traduction("InstallationTerminee");

                // Shows the hidden window again with a full bar and the completion text. The
                // finally block then closes the window whatever happened above.
                this.Show();
                this.Focus();
                Util.EtatCourant = Etat.InstallationTerminee;
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// Inverse of LangueDeCultureInfo for the supported languages. It throws for a Langue value
        /// with no case.
        /// </summary>
        private static string CodeLangueIsoDeuxLettres(Langue a_langue)
        {
            switch (a_langue)
            {
                case Langue.Chinois:
                    return "zh";
                case Langue.Italiano:
                    return "it";
                case Langue.Espagnol:
                    return "es";
                case Langue.Francais:
                    return "fr";
                case Langue.English:
                    return "en";
                case Langue.Deutsch:
                    return "de";
                case Langue.Portuguais:
                    return "pt";
                case Langue.Coreen:
                    return "ko";
                case Langue.Japonais:
                    return "ja";
                case Langue.Russe:
                    return "ru";
                default:
                    throw new ArgumentException($"Langue {a_langue} non-supportée.");
            }
        }
        
        /// <summary>
        /// Builds both paths from the download worker and passes them to a new BackgroundWorker as
        /// an array: [0] is the archive and [1] is the destination. m_enCoursDeDezip is raised
        /// before the start, so a close attempt during extraction is deferred.
        /// </summary>
        private void UnzipFile()
        {
            string zipPath = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);
            string destinationPath = Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDuDossierDecompresse);

            m_enCoursDeDezip = true;
            this.m_bgw = new System.ComponentModel.BackgroundWorker();

            this.m_bgw.WorkerReportsProgress = true;
            this.m_bgw.DoWork += this.bgw_DoWork;
            this.m_bgw.ProgressChanged += this.bgw_ProgressChanged;
            this.m_bgw.RunWorkerCompleted += this.bgw_RunWorkerCompleted;

            this.m_bgw.RunWorkerAsync(new string[] { zipPath, destinationPath });
        }

        /// <summary>
        /// Runs whether extraction succeeded or the user gave up. e.Result holds the archive path
        /// only on success, so an empty result shows the incomplete-decompression message. A
        /// pending close request or a download error skips both the message and installation. Every
        /// path ends by closing the window.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.m_bgw = null;
            m_enCoursDeDezip = false;
            // Must be set before LancerInstallationSetupEXE, because Execute returns immediately
            // in any other state.
            Util.EtatCourant = Etat.DecompressionTerminee;
            if (!m_demandeDeFermer && !this.m_backgroundWorker.ErreurTelechargement)
            {
                if (string.IsNullOrEmpty(e.Result as string))
                {
                    MessageBox.Show(Util.Traduction("DecompressionIncomplete"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                }
                else
                {
                    this.LancerInstallationSetupEXE((string)e.Result);
                }
            }

            this.Close();
        }

        private void LancerInstallationSetupEXE(string a_chemin)
        {
            // The window is hidden while the installer runs, and Execute shows it again
            // afterwards.
            this.Hide();
            if (this.m_intallerApresTelechargement)
            {
                this.Execute();
                while (Util.EtatCourant != Etat.InstallationTerminee) { }
            }
        }

        private void bgw_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Only values from 1 to 100 update the bar. A report of 0 is ignored, so the bar stays
            // indeterminate (as backgroundWorker_RunWorkerCompleted left it) until the first
            // non-zero value arrives.
            if (e.ProgressPercentage > 0 && e.ProgressPercentage <= 100)
            {
                this.progressBar.IsIndeterminate = false;
                this.progressBar.Value = e.ProgressPercentage;
            }
        }

        private void bgw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Retry loop. Each pass recreates the destination folder and extracts every entry.
            // When an exception occurs, the user is asked whether to retry: Yes runs another pass,
            // and any other answer marks the download as failed and ends the loop. Invalid
            // arguments leave the loop with no result.
            bool fini = false;
            do
            {
                try
                {
                    if (!(e.Argument is string[] args) || args.Length != 2)
                    {
                        break;
                    }

                    if (Directory.Exists(args[1]))
                    {
                        // The folder is deleted first so that a retry starts from an empty folder
                        // rather than a half-extracted one.
                        Directory.Delete(args[1], true);
                    }

                    Directory.CreateDirectory(args[1]);

                    using (var archive = ZipFile.OpenRead(args[0]))
                    {
                        for (int i = 0; i < archive.Entries.Count; ++i)
                        {
                            var entry = archive.Entries[i];

                            // GetFullPath resolves ".." segments, so the prefix test below
                            // compares the real target with the destination root.
                            string destinationPath = Path.GetFullPath(Path.Combine(args[1], entry.FullName));

                            // A name that ends with a separator gives an empty file name and is
                            // treated as a folder. Such an entry that carries data throws, which
                            // leads to the retry prompt.
                            if (Path.GetFileName(destinationPath).Length == 0)
                            {
                                // Directory entry
                                if (entry.Length != 0)
                                {
                                    throw new IOException("Directory entry with data.");
                                }
                                Directory.CreateDirectory(destinationPath);
                            }
                            else if (destinationPath.StartsWith(args[1], StringComparison.Ordinal))
                            {
                                // Creates any parent folders that have no entry of their own.
                                // ExtractToFile then overwrites any existing file.
                                Directory.CreateDirectory(Path.GetDirectoryName(destinationPath));
                                entry.ExtractToFile(destinationPath, true);
                            }

                            // The percentage is computed before the entry counts as done, and
                            // integer division rounds down. For example, 4 entries report 0, 25,
                            // 50 and 75, so the last report is below 100.
                            this.m_bgw.ReportProgress(100 * i / archive.Entries.Count);
                        }
                    }
                    // A non-empty result tells bgw_RunWorkerCompleted that extraction succeeded.
                    e.Result = args[0];
                    fini = true;
                }
                catch
                {
                    // Any answer other than Yes stops retrying. Yes leaves fini false, so the loop
                    // deletes the folder and starts over.
                    if (MessageBoxResult.Yes != MessageBox.Show(Util.Traduction("DecompressionTryAgain"), Util.Traduction("Erreur"), MessageBoxButton.YesNo))
                    {
                        // Setting this flag makes bgw_RunWorkerCompleted skip installation and
                        // makes MainWindow_Closing skip both the Explorer branch and the deletion
                        // prompt.
                        this.m_backgroundWorker.ErreurTelechargement = true;
                        string zipPath = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);
                        if (File.Exists(zipPath))
                        {
                            // Opens Explorer with the archive selected. If the archive is missing,
                            // a message is shown instead.
                            Process.Start("explorer.exe", "/select, " + zipPath);
                        }
                        else
                        {
                            MessageBox.Show(Util.Traduction("ZipTelechargerIntrouvable"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                        }

                        fini = true;
                    }
                }
            } while (!fini);
        }

        /// <summary>
        /// Refreshes every translatable text for the current language and state. It is called after
        /// a language change, a connectivity change, a pause and completion. The button icons are
        /// set first (resume look for Suspendu, pause look otherwise). labelDescription then takes
        /// the text of the first matching state, and "EnAttente" covers all other states, such as
        /// ApplicationDemarree.
        /// </summary>
        private void ChangementDeLangue()
        {
            this.Fenetre.Title = Util.Traduction("ProduitVersion");
            // The logo is decoded again because the language entry can hold a different image.
            // OnLoad lets the stream be disposed once EndInit returns.
            using (MemoryStream imageStream = new (Convert.FromBase64String(Util.Traduction("Logo"))))
            {
                BitmapImage logo = new ();
                logo.BeginInit();
                logo.StreamSource = imageStream;
                logo.CacheOption = BitmapCacheOption.OnLoad;

                logo.EndInit();
                logo.Freeze();

                this.Fenetre.AS_logo.Source = logo;
            }

            this.ChoixServer.Content = Util.Traduction("ChoixServer");
            this.server1.Content = Util.Traduction("DownloadManager_ServeurAmerique");
            this.server2.Content = Util.Traduction("DownloadManager_ServeurEurope");
            this.server3.Content = Util.Traduction("DownloadManager_ServeurAsie");
            this.BtnNext.ToolTip = Util.Traduction("DownloadManager_NextToolTip");
            if (Util.EtatCourant == Etat.TelechargementSuspendu)
            {
                this.cancelButton.ToolTip = Util.Traduction("Reprendre");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.cancelButton.ToolTip = Util.Traduction("Arreter");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            }
            this.InstallCheck.Content = Util.Traduction("Installer");

            // InstallationTerminee and TelechargementTermine return early, so none of the later
            // state branches change the buttons for them.
            if (Util.EtatCourant == Etat.InstallationTerminee)
            {
                this.labelDescription.Content = Util.Traduction("InstallationTerminee");
                return;
            }

            if (Util.EtatCourant == Etat.TelechargementTermine)
            {
                this.labelDescription.Content = Util.Traduction("Decompresser");
                return;
            }

            // Besides setting the text, this branch re-enables the button, because a refresh can
            // arrive while the button is still disabled.
            if (Util.EtatCourant == Etat.TelechargementCommence)
            {
                this.labelDescription.Content = Util.Traduction("Telechargement");
                this.cancelButton.IsEnabled = true;
                this.cancelButton.ToolTip = Util.Traduction("Arreter");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            if (Util.EtatCourant == Etat.TelechargementSuspendu)
            {
                this.labelDescription.Content = Util.Traduction("Interrompu");
                return;
            }

            // Arrete is reached when there is no connection. It uses the same text as Suspendu but
            // also forces the resume look, which the first block gave only to Suspendu.
            if (Util.EtatCourant == Etat.TelechargementArrete)
            {
                this.labelDescription.Content = Util.Traduction("Interrompu");
                this.cancelButton.ToolTip = Util.Traduction("Reprendre");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Visible;
                return;
            }

            this.labelDescription.Content = Util.Traduction("EnAttente");
        }

        private void VerificationEspaceDecompression()
        {
            // Requires at least twice TailleFichierServeur of free space on the extraction drive.
            // For example, a 300 MB archive needs 600 MB free. While space is short, Yes lets the
            // user choose another folder and any other answer continues anyway. A path that cannot
            // be mapped to a drive, or a drive that is not ready, skips the check.
            bool invalide = false;
            try
            {
                // Any exception while building DriveInfo marks the location as invalid, which
                // skips the loop below entirely.
                this.m_backgroundWorker.DriveInfos = new DriveInfo(this.m_backgroundWorker.DebutPathDossierDecompresse);
            }
            catch
            {
                invalide = true;
            }
            while (!invalide && this.m_backgroundWorker.DriveInfos.IsReady && this.m_backgroundWorker.DriveInfos.AvailableFreeSpace < this.m_backgroundWorker.TailleFichierServeur * 2)
            {
                if (MessageBox.Show(Util.Traduction("RisquePasEspace"), Util.Traduction("Attention"), MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                {
                    break;
                }

                MessageBoxResult msgBoxResult = MessageBoxResult.No;
                // Opens the folder picker, adopts the chosen folder and builds DriveInfo for it
                // again. If that throws ArgumentException, the user is asked whether to go on: No
                // reopens the picker, while Yes leaves with invalide set, which also ends the
                // outer loop. A cancelled picker leaves NouveauCheminDossier unchanged, so the
                // previously chosen folder, if any, is used again.
                while (msgBoxResult == MessageBoxResult.No)
                {
                    this.FolderBrowserDialogOpener();
                    if (!string.IsNullOrEmpty(this.m_backgroundWorker.NouveauCheminDossier))
                    {
                        this.m_backgroundWorker.DebutPathDossierDecompresse = this.m_backgroundWorker.NouveauCheminDossier;
                    }

                    try
                    {
                        this.m_backgroundWorker.DriveInfos = new DriveInfo(this.m_backgroundWorker.DebutPathDossierDecompresse);
                        msgBoxResult = MessageBoxResult.Yes;
                        invalide = false;
                    }
                    catch (ArgumentException)
                    {
                        invalide = true;
                        msgBoxResult = MessageBox.Show(Util.Traduction("DisqueReseau"), Util.Traduction("Attention"), MessageBoxButton.YesNo);
                    }
                }
            }
        }

        private void FolderBrowserDialogOpener()
        {
            // The WinForms folder dialog runs on a dedicated thread set to STA. Join blocks the
            // caller until the dialog closes, so NouveauCheminDossier is already set when this
            // method returns.
            Thread thread = new (() =>
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowser = new();
                folderBrowser.ShowNewFolderButton = true;

                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A trailing backslash is appended so the chosen folder is stored in the same
                    // form used for DebutPathDossierDecompresse.
                    this.m_backgroundWorker.NouveauCheminDossier = folderBrowser.SelectedPath + @"\";
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            thread.Join(); 
        }

        /// <summary>
        /// Starts the download worker with whatever server settings are already stored on it, and
        /// switches the button to the pause look.
        /// </summary>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            this.cancelButton.IsEnabled = true;
            this.cancelButton.ToolTip = Util.Traduction("Arreter");
            this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
            this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.m_backgroundWorker.RunWorkerAsync();
            this.labelDescription.Content = Util.Traduction("Telechargement");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Arrete means no connection. The click only keeps the resume look and shows the
            // no-internet message, without changing state.
            if (Util.EtatCourant == Etat.TelechargementArrete)
            {
                this.cancelButton.ToolTip = Util.Traduction("Reprendre");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Visible;
                MessageBox.Show(Util.Traduction("PasInternet"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                return;
            }

            // Pause and resume change only Util.EtatCourant and the button look. Any state other
            // than TelechargementCommence, including Suspendu, switches to TelechargementCommence.
            if (Util.EtatCourant == Etat.TelechargementCommence)
            {
                Util.EtatCourant = Etat.TelechargementSuspendu;
                this.labelDescription.Content = Util.Traduction("Interrompu");
                this.cancelButton.ToolTip = Util.Traduction("Reprendre");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                Util.EtatCourant = Etat.TelechargementCommence;
                this.labelDescription.Content = Util.Traduction("Telechargement");
                this.cancelButton.ToolTip = Util.Traduction("Arreter");
                this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
                this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void ChoixDeLangue_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The new selection is stored in Util before ChangementDeLangue refreshes the texts.
            Util.LangueSelectionnee = LangueAffichage();
            ChangementDeLangue();
        }

        /// <summary>
        /// These handlers keep m_intallerApresTelechargement in step with the checkbox.
        /// </summary>
        private void InstallCheck_Checked(object sender, RoutedEventArgs e)
        {
            this.m_intallerApresTelechargement = true;
        }

        private void InstallCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            this.m_intallerApresTelechargement = false;
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Close without any prompt when installation was turned off, no error occurred,
            // extraction is not running, and the download has finished. The >= comparison depends
            // on the declaration order of Etat, so every later state also qualifies. In that case
            // Explorer reveals the installer, or the archive if no installer is found.
            if (!this.m_intallerApresTelechargement 
                && !this.m_backgroundWorker.ErreurTelechargement 
                && !m_enCoursDeDezip
                && Util.EtatCourant >= Etat.TelechargementTermine)
            {
                string installer = Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDeExecutable);
                string[] fileList;

                // Search failures, such as a missing extraction folder, are ignored, so the
                // default installer path is checked instead.
                try
                {
                    fileList = Directory.GetFiles(Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDuDossierDecompresse), Configurations.NomDeExecutable + ".exe", SearchOption.AllDirectories);
                    if (fileList.Length > 0)
                    {
                        installer = fileList[0];
                    }
                }
                catch
                {
                    // Ignore
                }

                if (File.Exists(installer))
                {
                    Process.Start("explorer.exe", "/select, " + installer);
                }
                else
                {
                    string pathZip = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);

                    // When the checkbox is hidden by configuration (value 0), the archive is
                    // revealed without showing the missing-installer message.
                    if (int.TryParse(Configurations.AfficherCheckBox, out int afficherCheckbox) && afficherCheckbox == 0)
                    {
                        Process.Start("explorer.exe", "/select, " + pathZip);

                        return;
                    }

                    if (MessageBox.Show(Util.Traduction("ManqueExe"), Util.Traduction("Erreur"), MessageBoxButton.OK) == MessageBoxResult.OK)
                    {
                        Process.Start("explorer.exe", "/select, " + pathZip);
                    }
                }

                return;
            }

            // While a download is started, suspended or stopped, the user must confirm abandoning
            // it. Cancel keeps the window open, and OK marks the download as stopped. This prompt
            // is skipped once a deferred close is pending.
            if (!m_demandeDeFermer && (Util.EtatCourant == Etat.TelechargementCommence || Util.EtatCourant == Etat.TelechargementSuspendu || Util.EtatCourant == Etat.TelechargementArrete))
            {
                MessageBoxResult result = MessageBox.Show(Util.Traduction("AnnulerTelechargement"), "Confirmation", MessageBoxButton.OKCancel);

                if (result != MessageBoxResult.OK)
                {
                    e.Cancel = true;
                }
                else
                {
                    Util.EtatCourant = Etat.TelechargementArrete;
                }
            }

            // The first close attempt during extraction is cancelled and the window disabled.
            // bgw_RunWorkerCompleted closes the window later with m_demandeDeFermer set, which
            // skips this branch and the confirmation above.
            if (!m_demandeDeFermer && m_enCoursDeDezip)
            {
                m_demandeDeFermer = true;
                e.Cancel = true;
                IsEnabled = false;
                return;
            }

            // No deletion prompt appears if no download was started, if the download failed, or if
            // the close was already cancelled above.
            if (!e.Cancel && Util.EtatCourant != Etat.ApplicationDemarree && !this.m_backgroundWorker.ErreurTelechargement)
            {
                MessageBoxResult result = MessageBox.Show(Util.Traduction("ConfirmeDelete"), Util.Traduction("Attention"), MessageBoxButton.YesNo);

                // Any answer other than Yes keeps the files, reveals the archive in Explorer and
                // lets the window close.
                if (result != MessageBoxResult.Yes)
                {
                    string pathZip = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);
                    Process.Start("explorer.exe", "/select, " + pathZip);
                    return;
                }
              
                // Deletion failures, such as a file still in use, are ignored, and the window
                // still closes.
                try
                {
                    string pathZip = Path.Combine(this.m_backgroundWorker.DebutPathDossierCompresse, this.m_backgroundWorker.FinPathDuZip);
                    if (File.Exists(pathZip))
                    {
                        File.Delete(pathZip);
                    }

                    string pahtExtractFolder = Path.Combine(this.m_backgroundWorker.DebutPathDossierDecompresse, this.m_backgroundWorker.FinPathDuDossierDecompresse);
                    if (Directory.Exists(pahtExtractFolder))
                    {
                        Directory.Delete(pahtExtractFolder, true);
                    }
                       
                }
                catch
                {
                    // Ignore
                }
            }
        }

        private void server1_Click(object sender, RoutedEventArgs e)
        {
            // The server is taken from BtnServeurs.SelectedIndex rather than fixed to the first
            // server. An index outside 0 to 2 leaves the worker's previous server settings. The
            // method then switches to the progress screen, including hiding the language combo,
            // and starts the download.
            switch (this.BtnServeurs.SelectedIndex)
            {
                case 0:
                    this.m_backgroundWorker.ServeurChoisit = Configurations.FTPServerPath1;
                    this.m_backgroundWorker.UsernameChoisit = Configurations.FTPUsername1;
                    this.m_backgroundWorker.PasswordChoisit = Configurations.FTPPassword1;
                    break;
                case 1:
                    this.m_backgroundWorker.ServeurChoisit = Configurations.FTPServerPath2;
                    this.m_backgroundWorker.UsernameChoisit = Configurations.FTPUsername2;
                    this.m_backgroundWorker.PasswordChoisit = Configurations.FTPPassword2;
                    break;
                case 2:
                    this.m_backgroundWorker.ServeurChoisit = Configurations.FTPServerPath3;
                    this.m_backgroundWorker.UsernameChoisit = Configurations.FTPUsername3;
                    this.m_backgroundWorker.PasswordChoisit = Configurations.FTPPassword3;
                    break;
            }
            this.server1.Visibility = System.Windows.Visibility.Collapsed;
            this.server2.Visibility = System.Windows.Visibility.Collapsed;
            this.server3.Visibility = System.Windows.Visibility.Collapsed;

            this.BtnServeurs.Visibility = System.Windows.Visibility.Collapsed;
            this.BtnNext.Visibility = System.Windows.Visibility.Collapsed;
            this.choixDeLangue.Visibility = System.Windows.Visibility.Collapsed;
            this.ChoixServer.Visibility = System.Windows.Visibility.Collapsed;
            this.progressBar.Visibility = System.Windows.Visibility.Visible;
            this.cancelButton.Visibility = System.Windows.Visibility.Visible;
            this.labelDescription.Visibility = System.Windows.Visibility.Visible;
            // The value 0 hides the install box and unchecks it. Any other or unparsable value
            // shows it.
            if (int.TryParse(Configurations.AfficherCheckBox, out int afficherCheckbox) && afficherCheckbox == 0)
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Collapsed;
                this.InstallCheck.IsChecked = false;
            }
            else
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Visible;
            }
            this.m_backgroundWorker.RunWorkerAsync();
            this.labelDescription.Content = Util.Traduction("Telechargement");
        }

        private void server2_Click(object sender, RoutedEventArgs e)
        {
            // Uses the second configured server directly, then shows the progress screen with the
            // pause look and starts the download.
            this.m_backgroundWorker.ServeurChoisit = Configurations.FTPServerPath2;
            this.m_backgroundWorker.UsernameChoisit = Configurations.FTPUsername2;
            this.m_backgroundWorker.PasswordChoisit = Configurations.FTPPassword2;
            this.server1.Visibility = System.Windows.Visibility.Collapsed;
            this.server2.Visibility = System.Windows.Visibility.Collapsed;
            this.server3.Visibility = System.Windows.Visibility.Collapsed;
            this.ChoixServer.Visibility = System.Windows.Visibility.Collapsed;
            this.progressBar.Visibility = System.Windows.Visibility.Visible;
            this.cancelButton.Visibility = System.Windows.Visibility.Visible;
            this.labelDescription.Visibility = System.Windows.Visibility.Visible;
            if (int.TryParse(Configurations.AfficherCheckBox, out int afficherCheckbox) && afficherCheckbox == 0)
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Collapsed;
                this.InstallCheck.IsChecked = false;
            }
            else
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Visible;
            }
            this.cancelButton.IsEnabled = true;
            this.cancelButton.ToolTip = Util.Traduction("Arreter");
            this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
            this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.m_backgroundWorker.RunWorkerAsync();
            this.labelDescription.Content = Util.Traduction("Telechargement");
        }

        private void server3_Click(object sender, RoutedEventArgs e)
        {
            // Same as server2_Click, but with the third configured server's settings.
            this.m_backgroundWorker.ServeurChoisit = Configurations.FTPServerPath3;
            this.m_backgroundWorker.UsernameChoisit = Configurations.FTPUsername3;
            this.m_backgroundWorker.PasswordChoisit = Configurations.FTPPassword3;
            this.server1.Visibility = System.Windows.Visibility.Collapsed;
            this.server2.Visibility = System.Windows.Visibility.Collapsed;
            this.server3.Visibility = System.Windows.Visibility.Collapsed;
            this.ChoixServer.Visibility = System.Windows.Visibility.Collapsed;
            this.progressBar.Visibility = System.Windows.Visibility.Visible;
            this.cancelButton.Visibility = System.Windows.Visibility.Visible;
            this.labelDescription.Visibility = System.Windows.Visibility.Visible;
            if (int.TryParse(Configurations.AfficherCheckBox, out int afficherCheckbox) && afficherCheckbox == 0)
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Collapsed;
                this.InstallCheck.IsChecked = false;
            }
            else
            {
                this.InstallCheck.Visibility = System.Windows.Visibility.Visible;
            }
            this.cancelButton.IsEnabled = true;
            this.cancelButton.ToolTip = Util.Traduction("Arreter");
            this.CancelButtonIcon.Visibility = System.Windows.Visibility.Visible;
            this.PlayButtonIcon.Visibility = System.Windows.Visibility.Collapsed;
            this.m_backgroundWorker.RunWorkerAsync();
            this.labelDescription.Content = Util.Traduction("Telechargement");
        }

        private void ErrorHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // Writes next to the executing assembly. Each exception text is appended to the same
            // log.txt.
            string logPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "log.txt");
            try
            {
                // A failure to write the log is ignored, so the handler itself never throws.
                File.AppendAllText(logPath, e.ExceptionObject.ToString());
            }
            catch
            { 
                // ignored
            }
        }
    }
}
