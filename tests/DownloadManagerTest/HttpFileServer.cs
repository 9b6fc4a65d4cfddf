using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DownloadManagerTest
{
    /// <summary>
    /// Serves byte arrays on 127.0.0.1 at a free port; honours "Range: bytes=N-"; 404 for unknown paths.
    /// </summary>
    public sealed class HttpFileServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> m_files = new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>();

        public HttpFileServer()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_listener.Prefixes.Add(BaseUrl);
            m_listener.Start();
            // As a background thread it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
        /// <summary>When set, each answer waits on it after its first StallAfter bytes.</summary>
        public ManualResetEvent Gate { get; set; }
        public int StallAfter { get; set; }
        public string LastRange { get; private set; }
        public System.Collections.Concurrent.ConcurrentQueue<string> Requests { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public string Add(string path, byte[] content)
        {
            m_files[path] = content;
            return BaseUrl + path;
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, which ends the loop.
                try { context = m_listener.GetContext(); } catch { return; }
                // Each answer runs on its own pool thread, so one held by Gate does not block
                // other requests.
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                var response = context.Response;
                // Recorded before the lookup, so requests that get 404 are counted too.
                Requests.Enqueue(context.Request.RawUrl);
                if (!m_files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out byte[] content))
                {
                    response.StatusCode = 404;
                    response.Close();
                    return;
                }
                long start = 0;
                string range = context.Request.Headers["Range"];
                LastRange = range;
                if (range != null && range.StartsWith("bytes="))
                {
                    string[] bounds = range.Substring(6).Split('-');
                    start = long.Parse(bounds[0]);
                    // With no end given, the range runs to the last byte. Example: "bytes=4-" on
                    // 10 bytes gives "bytes 4-9/10" and 6 bytes.
                    long end = bounds[1].Length > 0 ? long.Parse(bounds[1]) : content.Length - 1;
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + content.Length);
                    content = SubArray(content, start, end - start + 1);
                }
                response.ContentLength64 = content.Length;
                // With StallAfter 0, nothing is sent before the wait.
                int first = Math.Min(StallAfter, content.Length);
                response.OutputStream.Write(content, 0, first);
                // Flushed so the client has the first bytes while the answer waits on Gate.
                response.OutputStream.Flush();
                Gate?.WaitOne();
                response.OutputStream.Write(content, first, content.Length - first);
                response.Close();
            }
            catch (Exception) { }
        }

        private static byte[] SubArray(byte[] content, long start, long length)
        {
            byte[] part = new byte[length];
            Array.Copy(content, start, part, 0, length);
            return part;
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }

    public static class TempFolder
    {
        public static string Create()
        {
            // A new folder on every call, so tests do not share files.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "dmtest-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
