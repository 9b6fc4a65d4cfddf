using System;
using System.IO;
using System.Linq;
using System.Threading;
using DownloadManager.UI.Core.Helpers;
using DownloadManager.UI.Core.Model.DownloadItems;
using DownloadManager.UI.Core.Services;
using DownloadManager.UI.Properties;
using Toqe.Downloader.Business.Contract.Exceptions;
using Xunit;

namespace DownloadManagerTest
{
    public class CompanionDownloadTests
    {
        /// <summary>
        /// The bytes are i * 7 kept to one byte, so they vary: byte 40 is 280 - 256 = 24. A block
        /// written twice or in the wrong place changes the file.
        /// </summary>
        private static byte[] Content(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about 10 s, then asserts once more so that a timeout
        /// fails the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }

            Assert.True(condition());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PerformDownload_FillsTheItemToCompletion(bool accelerator)
        {
            // Settings.Default is shared by every test, so the accelerator flag is put back at the
            // end of this one.
            Settings.Default.DownloadAccelerator = accelerator;
            Settings.Default.Cores = 4;
            using (var server = new HttpFileServer { Gate = new ManualResetEvent(false), StallAfter = 1000 })
            {
                byte[] content = Content(300000);
                string url = server.Add("movie.mp3", content);
                string path = Path.Combine(TempFolder.Create(), "movie.mp3");
                // One signal per item, so the wait passes only when both downloads have completed.
                var completed = new CountdownEvent(2);

                var item = new ResumableDownloadItem(url, path, DownloaderService.PerformDownload(url, path));
                item.CurrentDownloadCompleted += (sender, args) => completed.Signal();
                // With the gate closed, the test waits for 5 requests with the accelerator (4
                // Cores) and 2 without before adding the second file.
                WaitFor(() => item.Status == DownloadStatus.Running && server.Requests.Count == (accelerator ? 5 : 2));

                // A second file from the same host is accepted and runs while the first one's parts are held.
                string secondUrl = server.Add("second.zip", content);
                string secondPath = Path.Combine(TempFolder.Create(), "second.zip");
                var second = new ResumableDownloadItem(secondUrl, secondPath, DownloaderService.PerformDownload(secondUrl, secondPath));
                second.CurrentDownloadCompleted += (sender, args) => completed.Signal();
                // The gate opens only after the second item exists, so both transfers from the one
                // host overlap.
                server.Gate.Set();

                Assert.True(completed.Wait(20000));
                Assert.Equal(DownloadStatus.Completed, item.Status);
                Assert.Equal(content, File.ReadAllBytes(path));
                Assert.Equal(content, File.ReadAllBytes(secondPath));
                // Any part file is gone once the item completes.
                Assert.False(File.Exists(path + ".part1"));
            }

            Settings.Default.DownloadAccelerator = false;
        }

        [Fact]
        public void Resume_ContinuesThePausedFile()
        {
            using (var server = new HttpFileServer { Gate = new ManualResetEvent(false), StallAfter = 5000 })
            {
                byte[] content = Content(20000);
                string url = server.Add("setup.exe", content);
                string path = Path.Combine(TempFolder.Create(), "setup.exe");
                var completed = new ManualResetEvent(false);
                var item = new ResumableDownloadItem(url, path, DownloaderService.PerformDownload(url, path));
                item.CurrentDownloadCompleted += (sender, args) => completed.Set();
                // The pause waits for exactly 5000 bytes, the StallAfter value, so the resumed
                // request must ask for bytes from 5000 on.
                WaitFor(() => File.Exists(path) && new FileInfo(path).Length == 5000);

                item.Pause();
                Assert.Equal(DownloadStatus.Paused, item.Status);
                // The gate opens before Resume so the resumed request is not held.
                server.Gate.Set();
                item.Resume(DownloaderService.PerformDownload(url, path));

                Assert.True(completed.WaitOne(20000));
                Assert.StartsWith("bytes=5000-", server.LastRange);
                Assert.Equal(content, File.ReadAllBytes(path));
            }
        }

        [Fact]
        public void NonResumableDownloadItem_CompletesOnceAndNotAfterAFailedRequest()
        {
            using (var server = new HttpFileServer { Gate = new ManualResetEvent(false), StallAfter = 1000 })
            {
                byte[] content = Content(20000);
                string path = Path.Combine(TempFolder.Create(), "tool.exe");
                int completions = 0;
                var item = new NonResumableDownloadItem(server.Add("tool.exe", content), path);
                item.CurrentDownloadCompleted += (sender, args) => Interlocked.Increment(ref completions);
                // The second item asks for a name the server never added, so its request fails.
                var failed = new NonResumableDownloadItem(server.BaseUrl + "missing.exe", path + ".missing");
                server.Gate.Set();

                // The two requests are the tool and the missing file. The wait ends only after
                // both were asked for and one completion was seen.
                WaitFor(() => completions > 0 && server.Requests.Count == 2);
                // The sleep gives a second, unwanted completion time to arrive before the count is
                // checked.
                Thread.Sleep(500);
                Assert.Equal(1, completions);
                Assert.Equal(content, File.ReadAllBytes(path));
                Assert.NotEqual(DownloadStatus.Completed, failed.Status);
            }
        }

        [Fact]
        public void PerformDownload_RefusesAMalformedOrMissingAddress()
        {
            using (var server = new HttpFileServer())
            {
                string path = Path.Combine(TempFolder.Create(), "file.zip");

                // Both refusals are thrown from PerformDownload itself, not reported later.
                Assert.Throws<UriFormatException>(() => DownloaderService.PerformDownload("not an address", path));
                Assert.Throws<DownloadCheckNotSuccessfulException>(() => DownloaderService.PerformDownload(server.BaseUrl + "missing.zip", path));
            }
        }
    }
}
