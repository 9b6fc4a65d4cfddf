using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DownloadManager;
using Xunit;

namespace DownloadManagerTest
{
    public class DownloaderTests
    {
        /// <summary>
        /// Delay = 0 keeps retries from waiting, so failing cases finish at once.
        /// </summary>
        private static Downloader Create(Protocol protocol, int retries = 1)
        {
            return new Downloader(new ProtocolPolicy(protocol, retries) { Delay = 0 });
        }

        [Fact]
        public void DownloadFile_CopiesALocalFileIntoAFolderOrOntoAFile()
        {
            string folder = TempFolder.Create();
            string source = Path.Combine(folder, "report.txt");
            File.WriteAllText(source, "local content");
            string destinationFolder = Path.Combine(folder, "out");

            // A destination with no file name gets the source's name: out/report.txt.
            Token token = Create(Protocol.SMB).DownloadFile(source, destinationFolder);
            // A destination ending in a file name is used as it stands, and its missing "copy"
            // folder is created.
            Token onFile = Create(Protocol.SMB).DownloadFile(source, Path.Combine(folder, "copy", "report.txt"));

            Assert.Equal(Result.Success, token.Result);
            Assert.Equal("local content", File.ReadAllText(Path.Combine(destinationFolder, "report.txt")));
            // "local content" is 13 ASCII bytes: 5 + 1 + 7.
            Assert.Equal(13, token.BytesDownloaded);
            Assert.Equal(Result.Success, onFile.Result);
            Assert.True(File.Exists(Path.Combine(folder, "copy", "report.txt")));
        }

        [Fact]
        public void DownloadFile_FetchesAnHttpUrl()
        {
            using (var server = new HttpFileServer())
            {
                string url = server.Add("setup.txt", Encoding.ASCII.GetBytes("served over http"));
                string folder = TempFolder.Create();

                Token token = Create(Protocol.HTTP).DownloadFile(url, folder);

                Assert.Equal(Result.Success, token.Result);
                Assert.Equal("served over http", File.ReadAllText(Path.Combine(folder, "setup.txt")));
            }
        }

        [Fact]
        public void DownloadFile_FailsAfterThePolicyWhenNoProtocolFindsTheSource()
        {
            string folder = TempFolder.Create();
            // Two protocols and three retries must all run out before the token reports Failure.
            var policy = new ProtocolPolicy(new[] { Protocol.SMB, Protocol.SMB }, 3) { Delay = 0 };

            Token token = new Downloader(policy).DownloadFile(Path.Combine(folder, "missing.txt"), folder);

            Assert.Equal(Result.Failure, token.Result);
            // The failure message names the missing source.
            Assert.Contains("missing.txt", token.Message);
        }

        [Fact]
        public void DownloadFile_RefusesAPathWithABackReference()
        {
            string folder = TempFolder.Create();

            // A ".." in either path yields no token at all, for both the sync and the async call.
            Assert.Null(Create(Protocol.SMB).DownloadFile(Path.Combine(folder, "..", "a.txt"), folder));
            Assert.Null(Create(Protocol.SMB).DownloadFileAsync("a.txt", folder + "/../b"));
        }

        [Fact]
        public void DownloadFile_NeedsASignFileBesideASignedSource()
        {
            string folder = TempFolder.Create();
            string signed = Path.Combine(folder, "package.bin");
            File.WriteAllText(signed, "payload");
            string unsigned = Path.Combine(folder, "tool");
            File.WriteAllText(unsigned, "payload");
            File.WriteAllText(signed + ".sign", "signature");
            string destination = Path.Combine(folder, "out");

            // package.bin has package.bin.sign beside it, and the sign file is copied along with
            // it.
            Token withSign = Create(Protocol.SMB).DownloadFile(signed, destination);
            // "tool" has no sign file, so it fails and nothing is left in the destination.
            Token withoutSign = Create(Protocol.SMB).DownloadFile(unsigned, destination);

            Assert.Equal(Result.Success, withSign.Result);
            Assert.True(File.Exists(Path.Combine(destination, "package.bin.sign")));
            Assert.Equal(Result.Failure, withoutSign.Result);
            Assert.False(File.Exists(Path.Combine(destination, "tool")));
        }

        /// <summary>
        /// Refuses every file, so any download reaches the signature check and stops there.
        /// </summary>
        private class Refusing : TorritixSecurityManager.ISecurity
        {
            public bool Verify(string file) => false;
        }

        [Fact]
        public void DownloadFile_StopsAtOnceWhenTheSignatureIsRefused()
        {
            string folder = TempFolder.Create();
            string source = Path.Combine(folder, "tool.txt");
            File.WriteAllText(source, "payload");
            var policy = new ProtocolPolicy(new[] { Protocol.SMB, Protocol.SMB }, 3) { Delay = 0 };

            // FatalError ends the download even though the policy still allows more protocols and
            // retries.
            Token token = new Downloader(policy, new Refusing()).DownloadFile(source, Path.Combine(folder, "out"));

            Assert.Equal(Result.FatalError, token.Result);
            Assert.False(File.Exists(Path.Combine(folder, "out", "tool.txt")));
        }

        [Fact]
        public void DownloadFile_RetriesAnHttpErrorUpToTheRetryCount()
        {
            using (var server = new HttpFileServer())
            {
                // With only HTTP and two retries, a 404 is asked for exactly twice and then
                // reported as Error.
                Token token = Create(Protocol.HTTP, 2).DownloadFile(server.BaseUrl + "gone.txt", TempFolder.Create());

                Assert.Equal(Result.Error, token.Result);
                Assert.Equal(2, server.Requests.Count);
            }
        }

        [Fact]
        public void DownloadFileAsync_RaisesCompletionWithTheFileInPlace()
        {
            string folder = TempFolder.Create();
            string source = Path.Combine(folder, "async.txt");
            File.WriteAllText(source, "async content");
            var downloader = Create(Protocol.SMB);
            Token completed = null;
            // Both handlers must signal, so every subscriber to FileDownloadCompleted gets called.
            var done = new CountdownEvent(2);
            downloader.FileDownloadCompleted += token => { completed = token; done.Signal(); };
            downloader.FileDownloadCompleted += token => done.Signal();

            // An empty destination throws before anything is queued.
            Assert.Throws<ArgumentNullException>(() => downloader.DownloadFileAsync(source, ""));
            // The call returns a Queued token at once; "state" must come back unchanged as
            // UserToken.
            Token queued = downloader.DownloadFileAsync(source, Path.Combine(folder, "out"), new ProtocolPolicy(Protocol.SMB, 1) { Delay = 0 }, "state");

            Assert.Equal(Result.Queued, queued.Result);
            Assert.True(done.Wait(10000));
            Assert.Equal(Result.Success, completed.Result);
            Assert.Equal("state", completed.UserToken);
            Assert.Equal("async content", File.ReadAllText(Path.Combine(folder, "out", "async.txt")));
            // "async content" is 13 bytes, the downloader's whole total.
            Assert.Equal(13, downloader.TotalBytesDownloaded);
        }

        [Fact]
        public void Cancel_DropsTheQueuedDownloads()
        {
            string folder = TempFolder.Create();
            string[] sources = new[] { "first.txt", "second.txt", "third.txt" }.Select(name => Path.Combine(folder, name)).ToArray();
            Array.ForEach(sources, source => File.WriteAllText(source, "queued"));
            string destination = Path.Combine(folder, "out");
            var downloader = Create(Protocol.SMB);
            var completed = new ConcurrentQueue<string>();
            var done = new ManualResetEvent(false);
            downloader.FileDownloadCompleted += token => { completed.Enqueue(Path.GetFileName(token.SourcePath)); done.Set(); };
            var policy = new ProtocolPolicy(Protocol.SMB, 1) { Delay = 0 };

            // With no connection free, the first two requests wait in the queue.
            downloader.MaxConnections = 0;
            downloader.DownloadFileAsync(sources[0], destination, policy, null);
            downloader.DownloadFileAsync(sources[1], destination, policy, null);
            // Cancel drops the two waiting requests, so raising MaxConnections afterwards must not
            // start them.
            downloader.Cancel();
            downloader.MaxConnections = 1;
            downloader.DownloadFileAsync(sources[2], destination, policy, null);

            Assert.True(done.WaitOne(10000));
            // Gives a dropped request time to complete by mistake before the list is checked.
            Thread.Sleep(200);
            Assert.Equal(new[] { "third.txt" }, completed.ToArray());
            Assert.False(File.Exists(Path.Combine(destination, "first.txt")));
        }
    }
}
