using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DownloadManager.UI.Core;
using DownloadManager.UI.Core.Constant;
using DownloadManager.UI.Core.Helpers;
using DownloadManager.UI.Core.Model;
using DownloadManager.UI.Core.Model.DownloadItems;
using DownloadManager.UI.Core.Services;
using DownloadManager.UI.Core.WcfLocalhostService.ResponseHepers;
using DownloadManager.UI.Properties;
using GaDotNet.Common;
using Melraria.AppCore.Services;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DownloadManagerTest
{
    public class CompanionServiceTests
    {
        [Fact]
        public void RecoverDownloadService_KeepsTheListInItsFile()
        {
            // The test starts with no saved file, so the list holds only this test's items.
            File.Delete(AppConstant.DownloadItemFilePath);
            var item = new ResumableDownloadItem { Url = "http://127.0.0.1/a.zip", FilePath = "/tmp/a.zip", Status = DownloadStatus.Running };
            var other = new ResumableDownloadItem { Url = "http://127.0.0.1/b.zip", FilePath = "/tmp/b.zip" };

            RecoverDownloadService.Add(item);
            RecoverDownloadService.Add(other);
            // Adding the same item again keeps one entry, which is why saved counts 2 and not 3.
            RecoverDownloadService.Add(item);
            item.Status = DownloadStatus.Paused;
            // Update replaces the stored copy, so the saved entry reads Paused.
            RecoverDownloadService.Update(item);
            List<IDownloadItem> saved = RecoverDownloadService.RecoverData;
            // saved keeps both entries after this Remove, so RecoverData hands back a new list on
            // each read.
            RecoverDownloadService.Remove(saved[1]);
            using (new FileStream(AppConstant.DownloadItemFilePath, FileMode.Open, FileAccess.Read, FileShare.Write))
            {
                // The list cannot be read while the file is held, so nothing is saved over it.
                RecoverDownloadService.Add(new ResumableDownloadItem { Url = "http://127.0.0.1/c.zip", FilePath = "/tmp/c.zip" });
            }

            Assert.Equal(2, saved.Count);
            Assert.True(saved[0].Equals(item));
            // The saved list keeps each entry's concrete type, not just the interface.
            Assert.IsType<ResumableDownloadItem>(saved[0]);
            Assert.Equal(DownloadStatus.Paused, saved[0].Status);
            Assert.True(RecoverDownloadService.RecoverData.Single().Equals(item));
        }

        [Fact]
        public void RecoverDownloadService_SkipsAMalformedEntry()
        {
            File.Delete(AppConstant.DownloadItemFilePath);
            var item = new ResumableDownloadItem { Url = "http://127.0.0.1/a.zip", FilePath = "/tmp/a.zip" };
            RecoverDownloadService.Add(item);
            string saved = File.ReadAllText(AppConstant.DownloadItemFilePath);
            // Substring(1) drops the leading '[', so "[{a}]" becomes "[{bad},{a}]". The entry
            // typed as System.String is listed first and must be skipped.
            File.WriteAllText(AppConstant.DownloadItemFilePath, "[{\"$type\":\"System.String, mscorlib\",\"Url\":\"x\"}," + saved.Substring(1));

            Assert.True(RecoverDownloadService.RecoverData.Single().Equals(item));
        }

        [Fact]
        public void DeterminePartner_FallsBackToTheDefaultTheme()
        {
            // The partner's theme is looked for as a folder under Themes beside the program.
            // Without it, "default" is used.
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Themes", "acme");
            Settings.Default.PartnerName = "acme";
            string missing = PartnerHelper.determinePartner();
            Directory.CreateDirectory(shipped);
            string found = PartnerHelper.determinePartner();
            Directory.Delete(shipped);
            // Settings.Default is shared, so the partner name is put back before asserting.
            Settings.Default.PartnerName = string.Empty;

            Assert.Equal("default", missing);
            Assert.Equal("acme", found);
        }

        [Fact]
        public void FirstRunEvent_SendsItsEventAndSavesTheHeartbeat()
        {
            // A zero heartbeat before the call lets the test see that FirstRunEvent saved a new
            // one.
            Settings.Default.AppHeartbeat = TimeSpan.Zero;
            // The log may hold lines from earlier runs, so only the one new line is counted.
            int before = File.Exists(GoogleTracking.LogFile) ? File.ReadAllLines(GoogleTracking.LogFile).Length : 0;

            DailyServices.Instance.FirstRunEvent();

            string[] events = File.ReadAllLines(GoogleTracking.LogFile);
            Assert.Equal(before + 1, events.Length);
            // Each logged event is one tab-separated line; the newest must be the Ping / FirstRun
            // event.
            Assert.StartsWith("test.example\tPing\tFirstRun\t", events.Last());
            Assert.NotEqual(TimeSpan.Zero, Settings.Default.AppHeartbeat);
        }

        [Fact]
        public void SendPixelTracking_SendsItsGet()
        {
            using (var server = new HttpFileServer())
            {
                string pixel = server.Add("pixel.gif", new byte[1]);

                PixelService.SendPixelTracking(pixel + "?id=7");

                // Exactly one request reached the server, with its query string kept.
                Assert.Equal(new[] { "/pixel.gif?id=7" }, server.Requests.ToArray());
            }
        }

        [Fact]
        public void InstallerFilesAndExtensionReplies_AreReadAsJson()
        {
            var partner = (PartnerInfo)InstallService.GetInstallerSettings(typeof(PartnerInfo), AppConstant.PartnerOptionsFile);
            var data = new Dictionary<string, string> { { "folder", @"C:\Downloads" } };
            // The reply is JSON with code, message, urls and data fields.
            JObject reply = JObject.Parse(ResponseObject.GetValue("TriggerDownload", "Request Accepted", data, new List<string> { "http://127.0.0.1/x.zip" }));

            Assert.Equal("default", partner.Partner);
            Assert.Equal("TriggerDownload", (string)reply["code"]);
            Assert.Equal("Request Accepted", (string)reply["message"]);
            Assert.Equal("http://127.0.0.1/x.zip", (string)reply["urls"][0]);
            Assert.Equal(@"C:\Downloads", (string)reply["data"]["folder"]);
        }

        [Fact]
        public void RunOnStartUp_WritesAndRemovesTheRunValue()
        {
            const string runKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
            // Creating the Run key first makes sure OpenSubKey below does not give null; the
            // handle is closed at once.
            Registry.CurrentUser.CreateSubKey(runKey).Dispose();

            InstallerService.RunOnStartUp(true, "DownloadManagerTest");
            string command = (string)Registry.CurrentUser.OpenSubKey(runKey).GetValue("DownloadManagerTest");
            bool enabled = Settings.Default.RunOnStartup;
            InstallerService.RunOnStartUp(false, "DownloadManagerTest");

            // The exe path is quoted, so spaces in it stay part of the path, and --minimize
            // follows the closing quote.
            Assert.StartsWith("\"", command);
            Assert.EndsWith("DownloadManager.exe\" --minimize", command);
            Assert.True(enabled);
            Assert.Null(Registry.CurrentUser.OpenSubKey(runKey).GetValue("DownloadManagerTest"));
            // Turning start-up off removes both the registry value and the saved setting.
            Assert.False(Settings.Default.RunOnStartup);
        }

        [Fact]
        public void CreateShortcut_SavesTheStartMenuShortcut()
        {
            string shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Microsoft", "Windows", "Start Menu", "Programs", "Calmevik", "Download Companion", "Calmevik Download Companion.lnk");
            // The old shortcut is deleted first, so the file read below holds only what this run
            // saved.
            File.Delete(shortcut);

            InstallerService.CreateShortcut();

            // With the stub shell, the shortcut file lists target, arguments, description and
            // icon, one per line and in that order.
            Assert.Equal(new[] { AppConstant.GetPathToExe(), "--startmenu", "Calmevik Download Companion", AppConstant.GetPathToIcon() }, File.ReadAllLines(shortcut));
        }
    }
}
