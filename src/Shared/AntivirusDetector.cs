using System;
using System.Collections.Generic;
using System.Management;

namespace Shared
{
    /// <summary>
    /// The classes to detect the status of the antivirus in 
    /// the local machine.
    /// </summary>
    public class AntivirusDetector
    {
        /// <summary>
        /// Gets the information about the antiviruses installed in the system
        /// through the Security Center of the Operating System.
        /// </summary>
        public List<AntiVirusInfo> GetAntiVirusInformation()
        {
            // Always yields one entry, possibly blank when no product is reported.
            List<AntiVirusInfo> info = new List<AntiVirusInfo>();

            OperatingSystemInformation operatingSystemInformation = new OperatingSystemInformation();
            operatingSystemInformation.Load();

            // Picks the WMI namespace matching the OS generation; the two report enabled state
            // differently.
            if(operatingSystemInformation.IsGreaterThanXP())
            {
                // Vista and higher.
                info.Add(GetInfoFromSecurityCenter2());
            }
            else
            {
                // XP
                info.Add(GetInfoFromSecurityCenter());
            }

            return info;
        }

        private static AntiVirusInfo GetInfoFromSecurityCenter2()
        {
            // Only the first product listed is reported.
            string scope = @"\\" + Environment.MachineName + @"\root\SecurityCenter2";

            using (var wmiSearcher = new ManagementObjectSearcher(scope, "SELECT * FROM AntivirusProduct"))
            using (ManagementObjectCollection managementObjectCollection = wmiSearcher.Get())
            {
                foreach (ManagementBaseObject antivirusObject in managementObjectCollection)
                {
                    var mo = (ManagementObject) antivirusObject;
                    var productState = mo["productState"];
                    var name = mo["displayName"].ToString();
                    // productState in uppercase hex; the fourth character from the end is read as
                    // the enabled flag. For 266240 (hex "41000") that is "1", so enabled.
                    var isEnabled = (string.Format("{0:X}", productState).Substring(
                        string.Format("{0:X}", productState).Length - 4, 1) == "1");
                    var dbVersion = GetVersionByName(name);

                    return new AntiVirusInfo
                    {
                        Name = name,
                        IsEnabled = isEnabled,
                        DbVersion = dbVersion
                    };
                }
            }

            return new AntiVirusInfo();
        }

        /// <summary>
        /// Different antivirus DB versions are stored in different registry keys, each
        /// and every antivirus would have a different way to retrieve the db version.
        /// </summary>
        /// <param name="name">Name of the Antivirus</param>
        /// <returns>Version of installed antivirus db version.</returns>
        private static string GetVersionByName(string name)
        {
            // Only names containing these words get a database version; all others get empty.
            if (name.ToLower().Contains("avira"))
            {
                return GetAviraVersion();
            }
            else if (name.ToLower().Contains("eset"))
            {
                return GetEsetVersion();
            }
            return string.Empty;
        }

        private static string GetEsetVersion()
        {
            const string keyValueName = @"ScannerVersion";

            string fullPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\ESET\ESET Security\CurrentVersion\Info";

            string value = RegistryHelper.GetRegistryDataValue(fullPath, keyValueName);
            return value;
        }

        private static string GetAviraVersion()
        {
            const string keyValueName = @"VdfVersion";

            string fullPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Avira\Antivir Desktop";

            string value = RegistryHelper.GetRegistryDataValue(fullPath, keyValueName);
            return value;
        }

        private static AntiVirusInfo GetInfoFromSecurityCenter()
        {
            string scope = @"\\" + Environment.MachineName + @"\root\SecurityCenter";
            using (var wmiSearcher = new ManagementObjectSearcher(scope, "SELECT * FROM AntivirusProduct"))
            using (ManagementObjectCollection managementObjectCollection = wmiSearcher.Get())
            {
                foreach (ManagementBaseObject antivirusObject in managementObjectCollection)
                {
                    var mo = (ManagementObject) antivirusObject;
                    // The older namespace exposes enabled state directly as a boolean property.
                    bool onAccess = System.Convert.ToBoolean(mo["onAccessScanningEnabled"]);

                    return new AntiVirusInfo
                    {
                        Name = mo["displayName"].ToString(),
                        IsEnabled = onAccess
                    };
                }
            }

            return new AntiVirusInfo();
        }
    }

    /// <summary>
    /// This class defines the properties of the antivirus installed
    /// on the system.
    /// </summary>
    public class AntiVirusInfo
    {
        /// <summary>
        /// Gets or Sets the name of the antivirus.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets if the antivirus is enabled or not.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or Sets the version of the antivirus.
        /// </summary>
        public string DbVersion { get; set; }

        /// <summary>
        /// Defaults keep Name and DbVersion non-null, so callers can read them without null checks.
        /// </summary>
        public AntiVirusInfo()
        {
            Name = string.Empty;
            DbVersion = string.Empty;
            IsEnabled = false;
        }
    }
}
