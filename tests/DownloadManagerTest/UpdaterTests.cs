using System;
using System.IO;
using System.ServiceModel;
using DownloadManager.UI.Core.Services;
using Xunit;

namespace DownloadManagerTest
{
    /// <summary>
    /// The update check and the update through the stand-in update server and assistant service,
    /// opened on 127.0.0.1.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly string componentsFile = Path.Combine(TempFolder.Create(), "components.json");
        private readonly ServiceHost[] hosts;

        public UpdaterTests()
        {
            // Fresh hosts on loopback for each test; Dispose closes them so the next test can open
            // them again.
            this.hosts = ServerHost.Program.Open("http://127.0.0.1", this.componentsFile);
        }

        public void Dispose()
        {
            Array.ForEach(this.hosts, h => h.Close());
        }

        private void Serve(string newest, bool withOld = true)
        {
            // The components file is read on every check, so rewriting it changes the next answer.
            // withOld puts an older entry before the newest one.
            File.WriteAllText(this.componentsFile, "{ \"hms\": { \"releaseDateUtc\": \"2026-11-30T00:00:00Z\", \"components\": ["
                + (withOld ? "{ \"version\": \"3.0.0.0\", \"notes\": \"old\", \"downloadUrl\": \"http://127.0.0.1/old.exe\" }," : "")
                + "{ \"version\": \"" + newest + "\", \"notes\": \"new\", \"downloadUrl\": \"http://127.0.0.1/new.exe\" } ] } }");
        }

        [Fact]
        public void CheckIsUpdateAvailable_ComparesTheServersNewestVersion()
        {
            var updater = new UpdaterService();
            Serve("3.6.0.0");
            bool newer = updater.CheckIsUpdateAvailable();
            // Saved now because the file is rewritten below.
            string url = updater.DownloadURL;
            string version = updater.LatestVersion;
            Serve("3.6.0.0", withOld: false);
            // The newest version must be found even when it is the only entry.
            bool onlyOne = updater.CheckIsUpdateAvailable();
            Serve("3.5.0.0");

            Assert.True(newer);
            Assert.True(onlyOne);
            Assert.Equal("http://127.0.0.1/new.exe", url);
            Assert.Equal("3.6.0.0", version);
            Assert.Equal(new DateTime(2026, 11, 30), updater.UpdateAvailableInfo.ReleaseDate.Value.Date);
            Assert.False(updater.CheckIsUpdateAvailable());
        }

        [Fact]
        public void ApplyUpdates_HasTheAssistantRunTheInstaller()
        {
            string folder = Path.GetDirectoryName(typeof(UpdaterService).Assembly.Location);
            string installer = Path.Combine(folder, "DownloadManagerInstaller.exe");
            string arguments = Path.Combine(folder, "installer-arguments.txt");
            // Removed first so an arguments file left by an earlier run cannot satisfy the
            // assertion.
            File.Delete(arguments);
            // A shell script stands in for the installer and writes the arguments it receives to a
            // file.
            File.WriteAllText(installer, "#!/bin/sh\necho \"$@\" > '" + arguments + "'\n");
            // Without the execute bit, the script cannot be started.
            System.Diagnostics.Process.Start("chmod", "+x " + installer).WaitForExit();
            var updater = new UpdaterService { LatestVersion = "3.6.0.0" };

            try
            {
                updater.ApplyUpdates(true);
            }
            finally
            {
                File.Delete(installer);
            }

            // The version passed to the installer is the LatestVersion set above.
            Assert.Equal("--update --silent --win --partner=default --version=3.6.0.0", File.ReadAllText(arguments).Trim());
            Assert.True(updater.IsInstallerLaunched);
        }
    }
}
