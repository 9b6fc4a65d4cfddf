// Stand-in for the assistant service (IDCAssistantService) that runs tasks for the companion with
// administrator rights: here it runs them as the user that started the host.
using System;
using System.Diagnostics;
using System.IO;
using DownloadManager.UI.DCAssistantService;

namespace ServerHost
{
    public class AssistantService : IDCAssistantService
    {
        /// <summary>Runs a command line through the system's shell and returns what it printed.</summary>
        public string RunasAdmin(string code)
        {
            bool windows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var startInfo = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh", (windows ? "/c " : "-c ") + code)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>Runs the program with its arguments and returns its exit code.</summary>
        public int RunProcess(string fullPath, string args)
        {
            using (Process process = Process.Start(new ProcessStartInfo(fullPath, args) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Copies the named files from the source folder into the destination folder.</summary>
        public bool CopyFiles(string[] files, string src, string dest)
        {
            try
            {
                Directory.CreateDirectory(dest);
                foreach (string file in files)
                {
                    File.Copy(Path.Combine(src, file), Path.Combine(dest, file), true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
