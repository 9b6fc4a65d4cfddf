using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;

namespace DownloadManager.BackGroundWorker {
    /// <summary>
    /// Background Worker de FTP
    /// </summary>
    public class BackgroundworkerFTP : BackgroundworkerBase {

        /// <summary>
        /// Constructeur.
        /// </summary>
        public BackgroundworkerFTP() {

        }

        /// <summary>
        /// Méthode du Background Worker dans laquelle il y a le protocle de vérification de l'existance du fichier et de téléchargement du même fichier.
        /// </summary>
        public override void backgroundWorker_DoWork(DoWorkEventArgs e) {
            //Détecter si le serveur ne contient pas null.
            if (!string.IsNullOrEmpty(ServeurChoisit) && ServeurChoisit.Trim().Length != 0) {
                // Order matters: the size comes first because the resume check compares against
                // TailleFichierServeur, then the resume decision, then the location, which may
                // move the partial file.
                try {
                    //Calculer la taille du fichier à télécharger
                    long tailleFichierATelecharger = GetTailleFichierATelecharger(ServeurChoisit);

                    //Voir si on veut reprendre le téléchargement ou pas
                    bool boolReprendre = VerificationRepriseDeTelechargement();

                    //Obtenir l'emplacement de sauvegarde s'il n'y a pas d'erreur avec le disque protocole.
                    string path = GetEmplacementSauvegarde(boolReprendre, tailleFichierATelecharger);

                    // An empty path means the user refused to pick a folder with enough room.
                    if (string.IsNullOrEmpty(path)) {
                        e.Cancel = true;
                        ErreurTelechargement = true;
                        return;
                    }

                    // Each failed attempt restarts from the current local file length. While
                    // suspended or stopped, the state is polled every 100 ms, then 2 s pass before
                    // the retry; cancellation ends the wait and the next attempt returns at once.
                    Util.EtatCourant = Etat.TelechargementCommence;

                    //Commencer le Téléchargement du fichier itérativement tant que la tâche n'est pas terminée.
                    while (!TelechargerFichier(ServeurChoisit, path)) {
                        if (CancellationPending) {
                            e.Cancel = true;
                            return;
                        }

                        if (Util.EtatCourant == Etat.TelechargementSuspendu || Util.EtatCourant == Etat.TelechargementArrete) {
                            while (Util.EtatCourant == Etat.TelechargementSuspendu || Util.EtatCourant == Etat.TelechargementArrete) {
                                Thread.Sleep(100);

                                if (CancellationPending)
                                    break;
                            }

                            Thread.Sleep(2000);
                        }
                    }

                    ErreurTelechargement = false;
                } catch (WebException we) {
                    e.Cancel = true;

                    // Connection-level failures mean no network. Other statuses cancel with no
                    // message and leave ErreurTelechargement unchanged.
                    if (we.Status == WebExceptionStatus.NameResolutionFailure || we.Status == WebExceptionStatus.ConnectFailure) {
                        MessageBox.Show(Util.Traduction("PasInternet"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                        ErreurTelechargement = true;
                    } else if (we.Status == WebExceptionStatus.ProtocolError) {
                        var response = we.Response as FtpWebResponse;

                        // A refused login and a missing file both show the same message.
                        if (response != null && response.StatusCode == FtpStatusCode.NotLoggedIn) {
                            MessageBox.Show(Util.Traduction("OutilDesuet"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                        } else if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable) {
                            MessageBox.Show(Util.Traduction("OutilDesuet"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                        }

                        //Ne vérifie pas FtpStatusCode.ConnectionClosed car c'est du à un cancel de l'utilisateur.
                        ErreurTelechargement = true;
                    }
                } catch (IOException ioe) {
                    // An IOException here means the target file or folder is in use.
                    e.Cancel = true;
                    MessageBox.Show(Util.Traduction("DossierUtilise"), Util.Traduction("Erreur"), MessageBoxButton.OK);
                    ErreurTelechargement = true;
                }
            } else {
                // An empty or whitespace-only server address cancels with an error.
                MessageBox.Show(Util.Traduction("OutilDesuet"), Util.Traduction("Erreur"), MessageBoxButton.OK);

                e.Cancel = true;
                ErreurTelechargement = true;
                return;
            }
        }

        /// <summary>
        /// Méthode faisant le téléchargement du fichier sur le serveur selon le protocle FTP.
        /// </summary>
        /// <param name="a_serveurChoisit">Serveur choisit auquel le fichier sera téléchargé.</param>
        /// <param name="a_cheminFichier">Chemin du fichier qui sera téléchargé.</param>
        /// <returns>Retourne true si le téléchargement s'est effectué avec sucès au complet.</returns>
        private bool TelechargerFichier(string a_serveurChoisit, string a_cheminFichier) {
            //Obtenir la variable verifiant si le fichier existe ou non.
            FileInfo fileInfo = new FileInfo(Path.Combine(DebutPathDossierCompresse, FinPathDuZip));

            //Déterminer si l'on ouvrira le fichier en écriture ou en écriture à la suite.
            FileMode fileOpenerMode;
            // Appends when a partial file exists at the current location; otherwise the folder is
            // created and the file starts empty.
            if (fileInfo.Exists) {
                fileOpenerMode = FileMode.Append;
            } else {
                string directoryPath = Path.Combine(DebutPathDossierCompresse, Configurations.NomDuDossier);
                if (!Directory.Exists(directoryPath)) {
                    Directory.CreateDirectory(directoryPath);
                }

                fileOpenerMode = FileMode.Create;
            }

            //Obtenir le Request du fichier FTP à télécharger
            FtpWebRequest ftpwebrequest = WebRequest.Create(a_serveurChoisit) as FtpWebRequest;

            //--- Tester les Ranges.
            //Si le fichier existe, on débute là où il à commencé.
            if (fileInfo.Exists) {
                // The offset must equal the bytes already written in Append mode, otherwise data
                // is duplicated or skipped.
                ftpwebrequest.ContentOffset = fileInfo.Length;
            } else {
                ftpwebrequest.ContentOffset = 0;
            }

            //Variable déterminant si le téléchargement est totalement terminé.
            bool isDownloadComplete = true;

            //--- Faire le traitement du téléchargement.
            try {
                using (FileStream fileStream = new FileStream(a_cheminFichier, fileOpenerMode, FileAccess.Write)) {
                    //Setter les variables du ClientBase
                    ftpwebrequest.Method = WebRequestMethods.Ftp.DownloadFile;

                    //FTP
                    ftpwebrequest.Credentials = new NetworkCredential(UsernameChoisit, Decrypt(PasswordChoisit));

                    // A transfer stalled for 10 s throws; this is caught below as a failed attempt
                    // and retried.
                    ftpwebrequest.ReadWriteTimeout = 10000;

                    // A file already at the server size sends no request and counts as complete.
                    if (!fileInfo.Exists || fileInfo.Length != TailleFichierServeur) {
                        using (Stream downloadStream = (ftpwebrequest.GetResponse() as FtpWebResponse).GetResponseStream()) {
                            //Déclaration de variable précèdant la boucle.
                            byte[] tampon = new byte[1024 * 1024]; //Tampon de 1Mo
                            int tailleLue;
                            long totalBiteTelecharges = fileInfo.Exists ? fileInfo.Length : 0;

                            // Stops once the running total reaches the server size.
                            do {
                                //vérifier si l'on doit annuler.
                                if (CancellationPending || Util.EtatCourant == Etat.TelechargementSuspendu || Util.EtatCourant == Etat.TelechargementArrete) {
                                    // Checked before every read, so a pause or cancel takes effect
                                    // within one 1 MB buffer; Abort closes the connection, and the
                                    // next attempt resumes from the file length.
                                    isDownloadComplete = false;

                                    //Couper le téléchargement.
                                    ftpwebrequest.Abort();
                                    break;
                                }

                                //Télécharger le fichier
                                tailleLue = downloadStream.Read(tampon, 0, tampon.Length);

                                if (tailleLue > 0) {
                                    totalBiteTelecharges += tailleLue;

                                    //Le Scribe écrit la biographie du tampon
                                    fileStream.Write(tampon, 0, tailleLue);

                                    // Uses the file length, which includes earlier attempts: 300
                                    // MB of 600 MB reports 50.
                                    ReportProgress(Convert.ToInt32(fileStream.Length * 100.0 / this.TailleFichierServeur));
                                } else {
                                    //Le serveur a fermé la connexion avant la fin : reprendre là où il s'est arrêté.
                                    isDownloadComplete = false;
                                    break;
                                }
                            } while (totalBiteTelecharges < this.TailleFichierServeur);
                        }
                    }
                }
            } catch (WebException we) when (we.Status == WebExceptionStatus.ProtocolError) {
                //Le serveur refuse le fichier : l'erreur est traitée par backgroundWorker_DoWork.
                ftpwebrequest.Abort();
                // Rethrown so the caller can show the matching message and stop retrying.
                throw;
            } catch  {
                // -1 marks a failed attempt; the caller's loop retries.
                ReportProgress(-1);
                isDownloadComplete = false;

                //Couper le téléchargement.
                ftpwebrequest.Abort();
            }

            return isDownloadComplete;
        }

        /// <summary>
        /// Méthode obtenant la taille du fichier sur le serveur selon le protocle FTP.
        /// </summary>
        /// <param name="a_serveurChoisit">Serveur choisit auquel le fichier sera téléchargé.</param>
        /// <returns>Retourne la taille du fichier sur le serveur.</returns>
        private long GetTailleFichierATelecharger(string a_serveurChoisit) {
            FtpWebRequest ftpwebrequest = WebRequest.Create(a_serveurChoisit) as FtpWebRequest;

            ftpwebrequest.Method = WebRequestMethods.Ftp.GetFileSize;
            ftpwebrequest.ReadWriteTimeout = 10000;

            ftpwebrequest.Credentials = new NetworkCredential(UsernameChoisit, Decrypt(PasswordChoisit));

            FtpWebResponse response = (ftpwebrequest.GetResponse() as FtpWebResponse);
            // Stored here so every later resume and progress check uses the same size.
            TailleFichierServeur = response.ContentLength;
            response.Close();

            return TailleFichierServeur;
        }
    }
}
