using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;



namespace DownloadManager.UI.Core.Services
{
    /// <summary>
    /// The application service.
    /// </summary>
    public class ApplicationService
    {

        #region Public Methods and Operators

        /// <summary>
        /// The get current version.
        /// </summary>
        /// <param name="assembly">
        /// The assembly.
        /// </param>
        /// <returns>
        /// The get current version.
        /// </returns>
        public static Version GetCurrentVersion(Assembly assembly)
        {
            Version result = null;
            try
            {
                // FileVersion can be null or in a format Version rejects; the result is then null,
                // so callers must handle null.
                var fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);

                string versionText = fileVersionInfo.FileVersion;

                result = new Version(versionText);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }

            return result;
        }

        /// <summary>
        /// The get user machine unique id.
        /// </summary>
        /// <returns>
        /// The System.String.
        /// </returns>
        public static string GetUserMachineUniqueID()
        {
            var key = string.Empty;
            // This is read from HKLM without write access; if the key is missing, the result is
            // the empty string.
            const string SUBKEY = @"SOFTWARE\Calmevik\Download Companion";
            using (var masterKey = Registry.LocalMachine.OpenSubKey(SUBKEY))
            {
                // opening subkey
                if (masterKey != null)
                {
                    // If the value is missing, GetValue returns the empty default.
                    key = masterKey.GetValue(@"MachineID", string.Empty).ToString();
                }
            }

            return key;
        }

        #endregion
    }
}
