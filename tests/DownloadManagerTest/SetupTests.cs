using DownloadManager;
using Xunit;

namespace DownloadManagerTest
{
    public class SetupTests
    {
        [Fact]
        public void Traduction_GivesTheSelectedLanguageAndFallsBackToEnglish()
        {
            try
            {
                Util.LangueSelectionnee = Langue.Deutsch;
                // Each language has its own text for a key.
                Assert.Equal("Fehler", Util.Traduction("Erreur"));
                Util.LangueSelectionnee = Langue.Japonais;
                // Japanese has no text of its own for this key, so the English text is given.
                Assert.Equal("DownloadManager 3.5", Util.Traduction("ProduitVersion"));
                // An unknown key gives an empty string, not an exception.
                Assert.Equal(string.Empty, Util.Traduction("NoSuchKey"));
            }
            finally
            {
                // The language is static, so the default is restored for the tests that follow.
                Util.LangueSelectionnee = Util.LANGUE_PAR_DEFAUT;
            }
        }

        [Fact]
        public void Configurations_ReadsItsKeysFromTheConfigFile()
        {
            // These values come from the test project's config file.
            Assert.Equal("Product", Configurations.NomDuZip);
            Assert.Equal("3", Configurations.Nbr_FTP_Servers);
            Assert.StartsWith("http://localhost", Configurations.FTPServerPath2);
            Assert.Equal("DownloadManager 3.5", Configurations.Produit_Version_En);
        }
    }
}
