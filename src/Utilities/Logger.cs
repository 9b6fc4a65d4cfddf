using System.Diagnostics;

namespace Utilities
{
    /// <summary>
    /// Writes the downloader's log lines to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message);
        }
    }
}
