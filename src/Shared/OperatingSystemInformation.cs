using System;
using System.Management;

namespace Shared
{
    /// <summary>
    /// The name and version of the operating system.
    /// </summary>
    public class OperatingSystemInformation
    {
        public string Name { get; private set; }

        /// <summary>Reads the system's caption, such as "Microsoft Windows XP Professional".</summary>
        public void Load()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementBaseObject os in searcher.Get())
                    {
                        this.Name = os["Caption"] as string;
                    }
                }
            }
            catch (Exception)
            {
                this.Name = Environment.OSVersion.VersionString;
            }
        }

        /// <summary>Vista (6.0) and later.</summary>
        public bool IsGreaterThanXP()
        {
            return Environment.OSVersion.Version.Major > 5;
        }
    }
}
