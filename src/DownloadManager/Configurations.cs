/*
 * Exposes values from the appSettings section of the program's configuration file as read-only
 * static string properties. Each private static field is filled once by its initializer, which
 * looks up one key through ConfigurationManager.AppSettings. Each public property just returns its
 * field, so every caller shares one set of values for the life of the process. Nothing here parses
 * or checks a value: numbers and flags stay strings, and a key missing from the file leaves its
 * field, and so its property, null.
 */
using System.Configuration;

namespace DownloadManager
{
    internal partial class Configurations
    {
        /// <summary>
        /// Static field initializers run once, before the first use of any static field of the
        /// class, so later edits to the configuration file are not seen. An unreadable
        /// configuration section makes that first access fail with a TypeInitializationException
        /// that wraps the configuration error.
        /// </summary>
        private static string m_NomDuDossier = ConfigurationManager.AppSettings["NomDuDossier"];
        private static string m_NomDuZip = ConfigurationManager.AppSettings["NomDuZip"];
        private static string m_NomDeExecutable = ConfigurationManager.AppSettings["NomDeExecutable"];

        /// <summary>
        /// The English entry reads the bare key "ProduitVersion", while the other nine add a
        /// two-letter suffix.
        /// </summary>
        private static string m_ProduitVersion = ConfigurationManager.AppSettings["ProduitVersion"];
        private static string m_ProduitVersionFr = ConfigurationManager.AppSettings["ProduitVersionFr"];
        private static string m_ProduitVersionEs = ConfigurationManager.AppSettings["ProduitVersionEs"];
        private static string m_ProduitVersionAl = ConfigurationManager.AppSettings["ProduitVersionAl"];
        private static string m_ProduitVersionCh = ConfigurationManager.AppSettings["ProduitVersionCh"];
        private static string m_ProduitVersionPo = ConfigurationManager.AppSettings["ProduitVersionPo"];
        private static string m_ProduitVersionIt = ConfigurationManager.AppSettings["ProduitVersionIt"];
        private static string m_ProduitVersionCo = ConfigurationManager.AppSettings["ProduitVersionCo"];
        private static string m_ProduitVersionJa = ConfigurationManager.AppSettings["ProduitVersionJa"];
        private static string m_ProduitVersionRu = ConfigurationManager.AppSettings["ProduitVersionRu"];

        /// <summary>
        /// This entry is separate from the per-language entries above and reads its own "Version"
        /// key.
        /// </summary>
        private static string m_Version = ConfigurationManager.AppSettings["Version"];

        /// <summary>
        /// Credentials come in five numbered pairs, each username and password read from keys
        /// ending in the same digit. A pair goes with the server path of the same number below.
        /// </summary>
        private static string m_FTPUsername1 = ConfigurationManager.AppSettings["FTPUsername1"];
        private static string m_FTPPassword1 = ConfigurationManager.AppSettings["FTPPassword1"];

        private static string m_FTPUsername2 = ConfigurationManager.AppSettings["FTPUsername2"];
        private static string m_FTPPassword2 = ConfigurationManager.AppSettings["FTPPassword2"];

        private static string m_FTPUsername3 = ConfigurationManager.AppSettings["FTPUsername3"];
        private static string m_FTPPassword3 = ConfigurationManager.AppSettings["FTPPassword3"];

        private static string m_FTPUsername4 = ConfigurationManager.AppSettings["FTPUsername4"];
        private static string m_FTPPassword4 = ConfigurationManager.AppSettings["FTPPassword4"];

        private static string m_FTPUsername5 = ConfigurationManager.AppSettings["FTPUsername5"];
        private static string m_FTPPassword5 = ConfigurationManager.AppSettings["FTPPassword5"];

        /// <summary>
        /// Read under the key "Nbr_FTP_Servers" and kept as text, so a caller needing a count must
        /// parse it and handle null or non-numeric values itself. Nothing ties it to the five
        /// numbered slots, so a value above five has no matching entries here.
        /// </summary>
        private static string m_NbrFTPServers = ConfigurationManager.AppSettings["Nbr_FTP_Servers"];
        private static string m_FTPServerPath1 = ConfigurationManager.AppSettings["FTPServerPath1"];
        private static string m_FTPServerPath2 = ConfigurationManager.AppSettings["FTPServerPath2"];
        private static string m_FTPServerPath3 = ConfigurationManager.AppSettings["FTPServerPath3"];
        private static string m_FTPServerPath4 = ConfigurationManager.AppSettings["FTPServerPath4"];
        private static string m_FTPServerPath5 = ConfigurationManager.AppSettings["FTPServerPath5"];

        /// <summary>
        /// There is one entry per language, and the keys end in an upper-case suffix, while the
        /// matching properties below use mixed case; for example, LogoFr returns the value of key
        /// "logoFR".
        /// </summary>
        private static string m_logoEN = ConfigurationManager.AppSettings["logoEN"];
        private static string m_logoFR = ConfigurationManager.AppSettings["logoFR"];
        private static string m_logoES = ConfigurationManager.AppSettings["logoES"];
        private static string m_logoAL = ConfigurationManager.AppSettings["logoAL"];
        private static string m_logoPO = ConfigurationManager.AppSettings["logoPO"];
        private static string m_logoCH = ConfigurationManager.AppSettings["logoCH"];
        private static string m_logoIT = ConfigurationManager.AppSettings["logoIT"];
        private static string m_logoCO = ConfigurationManager.AppSettings["logoCO"];
        private static string m_logoJA = ConfigurationManager.AppSettings["logoJA"];
        private static string m_logoRU = ConfigurationManager.AppSettings["logoRU"];

        /// <summary>
        /// Both flags are stored as raw strings and returned exactly as the file holds them, so
        /// turning them into yes or no is left to the caller.
        /// </summary>
        private static string m_afficherCheckBox = ConfigurationManager.AppSettings["afficherCheckBox"];
        private static string m_afficherChoixLangue = ConfigurationManager.AppSettings["afficherChoixLangue"];
        /// <summary>
        /// Every property from here on is get-only and returns its cached field, so none of them
        /// reads the configuration file again.
        /// </summary>
        public static string NomDuDossier
        {
            get { return m_NomDuDossier; }
        }

        public static string NomDuZip
        {
            get { return m_NomDuZip; }
        }

        public static string NomDeExecutable
        {
            get { return m_NomDeExecutable; }
        }

        /// <summary>
        /// Returns the value of the unsuffixed "ProduitVersion" key, not one ending in "En".
        /// </summary>
        public static string Produit_Version_En
        {
            get { return m_ProduitVersion; }
        }

        public static string Produit_Version_Fr
        {
            get { return m_ProduitVersionFr; }
        }

        public static string Produit_Version_Es
        {
            get { return m_ProduitVersionEs; }
        }

        public static string Produit_Version_Al
        {
            get { return m_ProduitVersionAl; }
        }

        public static string Produit_Version_Ch
        {
            get { return m_ProduitVersionCh; }
        }

        public static string Produit_Version_Po
        {
            get { return m_ProduitVersionPo; }
        }

        public static string Produit_Version_It
        {
            get { return m_ProduitVersionIt; }
        }

        public static string Produit_Version_Co
        {
            get { return m_ProduitVersionCo; }
        }

        public static string Produit_Version_Ja
        {
            get { return m_ProduitVersionJa; }
        }

        public static string Produit_Version_Ru
        {
            get { return m_ProduitVersionRu; }
        }

        public static string Version
        {
            get { return m_Version; }
        }

        /// <summary>
        /// The username and password are returned exactly as stored in the configuration file; this
        /// class does not transform them.
        /// </summary>
        public static string FTPUsername1
        {
            get { return m_FTPUsername1; }
        }
        public static string FTPPassword1
        {
            get { return m_FTPPassword1; }
        }
        public static string FTPUsername2
        {
            get { return m_FTPUsername2; }
        }
        public static string FTPPassword2
        {
            get { return m_FTPPassword2; }
        }
        public static string FTPUsername3
        {
            get { return m_FTPUsername3; }
        }
        public static string FTPPassword3
        {
            get { return m_FTPPassword3; }
        }
        public static string FTPUsername4
        {
            get { return m_FTPUsername4; }
        }
        public static string FTPPassword4
        {
            get { return m_FTPPassword4; }
        }
        public static string FTPUsername5
        {
            get { return m_FTPUsername5; }
        }
        public static string FTPPassword5
        {
            get { return m_FTPPassword5; }
        }

        /// <summary>
        /// Returns text, not a number: a setting of "3" comes back as the string "3", and a missing
        /// key comes back as null.
        /// </summary>
        public static string Nbr_FTP_Servers
        {
            get { return m_NbrFTPServers; }
        }

        /// <summary>
        /// Path N pairs with FTPUsernameN and FTPPasswordN, and the class leaves combining them to
        /// the caller.
        /// </summary>
        public static string FTPServerPath1
        {
            get { return m_FTPServerPath1; }
        }

        public static string FTPServerPath2
        {
            get { return m_FTPServerPath2; }
        }

        public static string FTPServerPath3
        {
            get { return m_FTPServerPath3; }
        }

        public static string FTPServerPath4
        {
            get { return m_FTPServerPath4; }
        }

        public static string FTPServerPath5
        {
            get { return m_FTPServerPath5; }
        }

        /// <summary>
        /// The property name and the key differ in case: LogoEn returns key "logoEN".
        /// </summary>
        public static string LogoEn
        {
            get { return m_logoEN; }        
        }

        public static string LogoFr
        {
            get { return m_logoFR; }
        }

        public static string LogoEs
        {
            get { return m_logoES; }
        }

        public static string LogoAl
        {
            get { return m_logoAL; }
        }

        public static string LogoPo
        {
            get { return m_logoPO; }
        }

        public static string LogoCh
        {
            get { return m_logoCH; }
        }

        public static string LogoIt
        {
            get { return m_logoIT; }
        }

        public static string LogoCo
        {
            get { return m_logoCO; }
        }

        public static string LogoJa
        {
            get { return m_logoJA; }
        }

        public static string LogoRu
        {
            get { return m_logoRU; }
        }

        /// <summary>
        /// Returns null when the key is absent and otherwise the exact stored text, with no
        /// trimming or case change.
        /// </summary>
        public static string AfficherCheckBox
        {
            get { return m_afficherCheckBox; }
        }

        /// <summary>
        /// Behaves like AfficherCheckBox: null when its key is absent, otherwise the stored text
        /// unchanged.
        /// </summary>
        public static string AfficherChoixLangue
        {
            get { return m_afficherChoixLangue; }
        }
    }
}
