using System;
using System.ComponentModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

namespace DownloadManager.BackGroundWorker {
    /// <summary>
    /// Background Worker de base
    /// </summary>
    public class BackgroundworkerBase : BackgroundWorker {

        /// <summary>
        /// Vecteur d'initialisation du décryptage
        /// </summary>
        private static readonly byte[] m_vector = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");

        /// <summary>
        /// Clef de décryptage
        /// </summary>
        private static readonly byte[] m_key = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");

        /// <summary>
        /// Propriété de setter et getter de la taille du fichier sur le serveur.
        /// </summary>
        private long m_tailleFichierServeur;
        /// <summary>
        /// Written only by subclasses after asking the server for the size; it stays 0 until then,
        /// and every resume and progress check compares against it.
        /// </summary>
        public long TailleFichierServeur {
            get { return m_tailleFichierServeur; }
            protected set {
                m_tailleFichierServeur = value;
            }
        }

        /// <summary>
        /// Propriété de setter et getter du serveur sélectionné par l'utilisateur.
        /// </summary>
        public string ServeurChoisit {
            get;
            set;
        }

        /// <summary>
        /// Propriété de setter et getter du nom d'usager du serveur sélectionné par l'utilisateur.
        /// </summary>
        public string UsernameChoisit {
            get;
            set;
        }

        /// <summary>
        /// Propriété de setter et getter du mot de passe du serveur sélectionné par l'utilisateur.
        /// </summary>
        public string PasswordChoisit {
            get;
            set;
        }

        /// <summary>
        /// Propriété de getter et setter indiquant si une erreur de téléchargement est intervenue ou non.
        /// </summary>
        public bool ErreurTelechargement {
            get;
            set;
        }

        /// <summary>
        /// Propriété de setter et getter determinant si c'est un changement d'internet.
        /// </summary>
        public bool ChangementDeConnectionInternet {
            get;
            set;
        }

        /// <summary>
        /// Variable et Getter/Setter du nouveau dossier.
        /// </summary>
        private string m_nouveauCheminDossier = Path.GetTempPath();
        /// <summary>
        /// Starts at the temp folder and is overwritten by the folder dialog's thread; a cancelled
        /// dialog leaves the previous value in place.
        /// </summary>
        public string NouveauCheminDossier {
            get { return m_nouveauCheminDossier; }
            set { m_nouveauCheminDossier = value; }
        }

        /// <summary>
        /// Variable et Getter/Setter pour l'emplacement de départ du dossier compressé.
        /// </summary>
        private string m_debutPathDossierCompresse = Path.GetTempPath();
        public string DebutPathDossierCompresse {
            get { return m_debutPathDossierCompresse; }
            set { m_debutPathDossierCompresse = value; }
        }

        /// <summary>
        /// Variable et Getter/Setter pour l'emplacement de départ du dossier décompressé.
        /// </summary>
        private string m_debutPathDossierDecompresse = Path.GetTempPath();
        public string DebutPathDossierDecompresse {
            get { return m_debutPathDossierDecompresse; }
            set { m_debutPathDossierDecompresse = value; }
        }

        /// <summary>
        /// Variable indiquant la fin du chemin d'accès du Zip.
        /// </summary>
        private string m_finPathDuZip = Path.Combine(Configurations.NomDuDossier, Configurations.NomDuZip + ".zip");
        /// <summary>
        /// Relative path that is always combined with DebutPathDossierCompresse: folder name, then
        /// the zip name with ".zip".
        /// </summary>
        public string FinPathDuZip {
            get { return m_finPathDuZip; }
        }

        /// <summary>
        /// Variable indiquant la fin du dossier décompressé.
        /// </summary>
        private string m_finPathDuDossierDecompresse = Path.Combine(Configurations.NomDuDossier, Configurations.NomDuZip);
        public string FinPathDuDossierDecompresse {
            get { return m_finPathDuDossierDecompresse; }
        }

        /// <summary>
        /// Variable indiquant la fin du dossier de l'exécutable.
        /// </summary>
        private string m_finPathDeExecutable = Path.Combine(Configurations.NomDuDossier, Configurations.NomDuZip, Configurations.NomDeExecutable + ".exe");
        public string FinPathDeExecutable {
            get { return m_finPathDeExecutable; }
        }

        /// <summary>
        /// Propriété de getter et setter du DriveInfo pour connaitre la taille restante et d'autres informations.
        /// </summary>
        public DriveInfo DriveInfos {
            get; set;
        }

        /// <summary>
        /// Constructeur.
        /// </summary>
        public BackgroundworkerBase() {

        }

        /// <summary>
        /// Méthode de la classe de base de la background worker.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e) {
            // Subscribed only while the work runs: the static NetworkChange event holds a
            // reference to this worker, and the finally unsubscribes even when the download
            // throws, so the shared state stops being changed once the work ends.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            try {
                backgroundWorker_DoWork(e);
            } finally {
                NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            }
        }

        /// <summary>
        /// Méthode dans laquelle il faudra mettre le code du téléchargement
        /// selon le protocole utilisé.
        /// </summary>
        public virtual void backgroundWorker_DoWork(DoWorkEventArgs e) {
        }

        /// <summary>
        /// Méthode permettant de décider si l'on veut reprendre le téléchargement ou non.
        /// </summary>
        /// <returns>Vaut true si on veut reprendre le téléchargement.</returns>
        protected bool VerificationRepriseDeTelechargement() {
            // Looks under the current compressed-folder start, so after a folder change this
            // checks the new location, not the old one.
            FileInfo fileInfo = new FileInfo(Path.Combine(DebutPathDossierCompresse, FinPathDuZip));

            bool boolReprendre = false;
            if (fileInfo.Exists) {
                // A suspended download resumes without asking, and the shared state is switched
                // back to started.
                if (Util.EtatCourant == Etat.TelechargementSuspendu) {
                    boolReprendre = true;
                    Util.EtatCourant = Etat.TelechargementCommence;
                } else if (fileInfo.Length <= this.m_tailleFichierServeur) {
                    // The dialog blocks the worker thread until the user answers.
                    if (MessageBox.Show(Util.Traduction("FichierIncomplet"), Util.Traduction("Attention"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                        boolReprendre = true;
                    } else {
                        boolReprendre = false;
                    }
                } else {
                    boolReprendre = false;
                }
            } else {
                boolReprendre = false;
            }

            return boolReprendre;
        }

        /// <summary>
        /// Méthode permettant de retourner l'emplacement auquel seront sauvegardé les fichiers téléchargé (le nom du fichier est inclus).
        /// </summary>
        /// <param name="a_tryAppend">Indique si l'on est en reprise ou non.</param>
        /// <returns>Retourne l'emplacement auquel seront sauvegardé les fichiers téléchargé.</returns>
        protected string GetEmplacementSauvegarde(bool a_tryAppend, long a_tailleFichierATelecharger) {
            //Vérifier que l'espace disque restant est suffisant.
            DriveInfos = new DriveInfo(DebutPathDossierCompresse);

            // FileInfo caches its state on first access, so this object keeps describing the
            // original location even after the user picks another folder below.
            FileInfo fileInfo = new FileInfo(Path.Combine(DebutPathDossierCompresse, FinPathDuZip));

            bool isNetworkDrive = false;

            //Vérifier que l'utilisateur a bien les permissions d'accès pour écrire dans ce fichier.
            try {
                // Write probe: create, write one byte, read back and delete a scratch file.
                // CreateNew throws IOException if the file reappears between the delete and the
                // create.
                string tmpfile = Path.Combine(DebutPathDossierCompresse, "bidon");
                if (File.Exists(tmpfile)) {
                    File.Delete(tmpfile);
                }

                using (FileStream fs = new FileStream(tmpfile, FileMode.CreateNew, FileAccess.Write)) {
                    fs.WriteByte(0xff);
                }

                if (File.Exists(tmpfile)) {
                    File.ReadAllLines(tmpfile);
                    File.Delete(tmpfile);
                } else {
                    // A scratch file that vanished after being written is handled like a
                    // permission failure.
                    throw new UnauthorizedAccessException();
                }
            } catch (UnauthorizedAccessException e) {
                MessageBox.Show(Util.Traduction("ManquePermission"), Util.Traduction("Attention"), MessageBoxButton.OK);
                // Both failures send the user to pick a folder, and both start paths follow the
                // choice, so the compressed and decompressed folders stay together.
                isNetworkDrive = ChoixDuNouvelEmplacement(isNetworkDrive);
                DebutPathDossierCompresse = NouveauCheminDossier;
                DebutPathDossierDecompresse = NouveauCheminDossier;
            } catch (IOException e) {
                MessageBox.Show(Util.Traduction("ManquePermission"), Util.Traduction("Attention"), MessageBoxButton.OK);
                isNetworkDrive = ChoixDuNouvelEmplacement(isNetworkDrive);
                DebutPathDossierCompresse = NouveauCheminDossier;
                DebutPathDossierDecompresse = NouveauCheminDossier;
            }

            //Vérifier s'il n'y a pas assez de place sur ce disque.
            while (!isNetworkDrive && DriveInfos.IsReady && ((!a_tryAppend && DriveInfos.AvailableFreeSpace < a_tailleFichierATelecharger) || (a_tryAppend && fileInfo.Exists && DriveInfos.AvailableFreeSpace < a_tailleFichierATelecharger - fileInfo.Length))) {
                if (MessageBox.Show(Util.Traduction("PasAssezEspace"), Util.Traduction("Attention"), MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                    isNetworkDrive = ChoixDuNouvelEmplacement(isNetworkDrive);

                    if (a_tryAppend) {
                        //Si cet emplacement est pas assez grand mais qu'il l'a été auparavant (le fichier est plus grand ou aussi grand avant l'ajout), alors on considèrera qu'il l'est.
                        if (isNetworkDrive == true || DriveInfos.AvailableFreeSpace > a_tailleFichierATelecharger) {
                            DebutPathDossierCompresse = NouveauCheminDossier;
                            DebutPathDossierDecompresse = NouveauCheminDossier;

                            string path = Path.Combine(DebutPathDossierCompresse, FinPathDuZip);

                            FileInfo newFileInfo = new FileInfo(path);
                            if (newFileInfo.Exists) {
                                newFileInfo.Delete();
                            }

                            if (!newFileInfo.Directory.Exists) {
                                newFileInfo.Directory.Create();
                            }

                            // fileInfo still points at the old location, so the partial data is
                            // carried over and later appended to.
                            fileInfo.MoveTo(path);

                            return path;
                        }
                    }

                    // The new folder may already hold a partial file, so resumption is asked again
                    // there and a refused file is deleted; a_tryAppend takes the answer so the
                    // loop tests the right size.
                    if (!a_tryAppend) {
                        DebutPathDossierCompresse = NouveauCheminDossier;
                        DebutPathDossierDecompresse = NouveauCheminDossier;

                        bool boolReprendre = VerificationRepriseDeTelechargement();

                        FileInfo f = new FileInfo(Path.Combine(DebutPathDossierCompresse, FinPathDuZip));
                        if (f.Exists && !boolReprendre) {
                            f.Delete();
                        }

                        a_tryAppend = boolReprendre;
                    } else {
                        // The folder was not accepted, so the drive info goes back to the
                        // unchanged current folder and the loop tests it and asks again.
                        DriveInfos = new DriveInfo(DebutPathDossierCompresse);
                    }
                } else {
                    // Declining returns an empty string, which callers treat as a cancellation.
                    return string.Empty;
                }
            }

            // A fresh download must start from nothing, so a leftover partial file at the original
            // location is removed.
            if (fileInfo.Exists && !a_tryAppend) {
                fileInfo.Delete();
            }

            return Path.Combine(DebutPathDossierCompresse, FinPathDuZip); ;
        }

        /// <summary>
        /// Affiche la boite de dialogue des dosiers.
        /// </summary>
        /// <param name="a_isNetworkDrive">Booléen indiquant la nécessité de renouveller l'appel à ChoixDuNouvelEmplacement si c'est un disque réseau.</param>
        /// <returns>Booléen</returns>
        private bool ChoixDuNouvelEmplacement(bool a_isNetworkDrive) {
            // Repeats until a folder passes the write probe or the user answers Yes to the
            // network-drive warning; the result is true only when the accepted choice is a path
            // DriveInfo rejected.
            bool isNetworkDrive = a_isNetworkDrive;
            MessageBoxResult msgBoxResult = MessageBoxResult.No;

            while (msgBoxResult != MessageBoxResult.Yes) {
                FolderBrowserDialogOpener();

                try {
                    // After a cancelled dialog the previous folder is probed again.
                    if (!string.IsNullOrEmpty(NouveauCheminDossier)) {
                        DriveInfos = new DriveInfo(NouveauCheminDossier);

                        //Vérifier que l'utilisateur a bien les permissions d'accès pour écrire dans ce fichier.
                        try {
                            string tmpfile = Path.Combine(NouveauCheminDossier, "bidon");
                            if (File.Exists(tmpfile)) {
                                File.Delete(tmpfile);
                            }

                            using (FileStream fs = new FileStream(tmpfile, FileMode.CreateNew, FileAccess.Write)) {
                                fs.WriteByte(0xff);
                            }

                            if (File.Exists(tmpfile)) {
                                File.ReadAllLines(tmpfile);
                                File.Delete(tmpfile);
                            } else {
                                throw new UnauthorizedAccessException();
                            }

                            msgBoxResult = MessageBoxResult.Yes;
                            isNetworkDrive = false;
                        } catch(UnauthorizedAccessException e) {
                            MessageBox.Show(Util.Traduction("ManquePermission"), Util.Traduction("Attention"), MessageBoxButton.OK);
                        } catch(IOException e) {
                            MessageBox.Show(Util.Traduction("ManquePermission"), Util.Traduction("Attention"), MessageBoxButton.OK);
                        }
                    }
                } catch (ArgumentException e) {
                    // DriveInfo throws ArgumentException for paths without a drive letter, such as
                    // UNC shares; these are treated as network drives, where free space cannot be
                    // checked.
                    isNetworkDrive = true;
                    msgBoxResult = MessageBox.Show(Util.Traduction("DisqueReseau"), Util.Traduction("Attention"), MessageBoxButton.YesNo);
                }
            }

            return isNetworkDrive;
        }

        /// <summary>
        /// Méthode définissant le code à exécuter lors de l'appel à FolderBrowserDialog().
        /// </summary>
        private void FolderBrowserDialogOpener() {

            // FolderBrowserDialog needs an STA thread, and BackgroundWorker runs on an MTA
            // thread-pool thread, so a dedicated STA thread shows the dialog and Join blocks until
            // it closes.
            Thread staThread = new Thread(new ThreadStart(() => {
                System.Windows.Forms.FolderBrowserDialog dlgBrowser = new System.Windows.Forms.FolderBrowserDialog();
                dlgBrowser.ShowNewFolderButton = true;
                if (dlgBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    // The chosen path always ends with a separator.
                    NouveauCheminDossier = dlgBrowser.SelectedPath + @"\";
                }
            }));

            staThread.SetApartmentState(ApartmentState.STA);
            staThread.Start();
            staThread.Join();
        }

        /// <summary>
        /// Méthode décryptant un string (par AES).
        /// </summary>
        /// <param name="a_string">String qu'il faut décrypter.</param>
        /// <returns>Retourne le string décrypté.</returns>
        protected string Decrypt(string a_string) {
            // Null input and any failure (bad Base64, bad padding, wrong key) give null, so
            // callers receive a null password instead of an exception.
            if (a_string != null) {
                try {
                    // Create a new instance of the RijndaelManaged class and Decrypt the string
                    RijndaelManaged cryptoAlgorithm = new RijndaelManaged();
                    // The IV length must match the 128-bit block size.
                    cryptoAlgorithm.KeySize = 128;
                    cryptoAlgorithm.BlockSize = 128;
                    cryptoAlgorithm.Key = m_key;
                    cryptoAlgorithm.IV = m_vector;

                    byte[] encrypted = Convert.FromBase64String(a_string);

                    // TransformFinalBlock strips the default PKCS7 padding; the remaining bytes
                    // are read as UTF-8.
                    return System.Text.Encoding.UTF8.GetString(cryptoAlgorithm.CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length));
                } catch // If the Try fails, the string was tampered and/or doesn't exist/isn't valid/was encrypted to another credential.
                  {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Méthode permettant de débtter quoi faire quand l'utilisateur perd sa connection internet.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e) {
            // Runs on a system thread, not the worker thread. Changes happen only from matching
            // states, so a suspended download becomes stopped on network loss and then resumes
            // when the network returns.
            if (e.IsAvailable) {
                if (Util.EtatCourant == Etat.TelechargementArrete) {
                    ChangementDeConnectionInternet = true;
                    Util.EtatCourant = Etat.TelechargementCommence;
                }
            } else {
                if (Util.EtatCourant == Etat.TelechargementCommence || Util.EtatCourant == Etat.TelechargementSuspendu) {
                    ChangementDeConnectionInternet = true;
                    Util.EtatCourant = Etat.TelechargementArrete;
                }
            }
        }
    }
}
