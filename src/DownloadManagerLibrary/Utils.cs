using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Shared;
using GaDotNet.Common.Data;
using GaDotNet.Common.Helpers;
using GaDotNet.Common;

namespace DownloadManagerLibrary
{
    /// <summary>
    /// Static helpers shared by the download manager; no instance state besides the Downloads
    /// folder id.
    /// </summary>
    public static class Utils
    {
        // Constants
        [Flags]
        public enum ProcessAccessFlags : uint
        {
            /// <summary>
            /// Limited query access is enough for QueryFullProcessImageName and can be granted
            /// where full query rights are refused.
            /// </summary>
            PROCESS_QUERY_LIMITED_INFORMATION = 0x1000
        }

        /// <summary>
        /// Field order and 16-bit widths must match the native SYSTEMTIME layout that SetSystemTime
        /// reads; reordering or widening a field corrupts the date sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)] 
        public struct SystemTime 
        { 
            public short wYear; 
            public short wMonth; 
            public short wDayOfWeek; 
            public short wDay; 
            public short wHour; 
            public short wMinute; 
            public short wSecond; 
            public short wMilliseconds; 
        }; 

        // Private Variables
        static private Guid s_folderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        // External Methods
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHGetKnownFolderPath(ref Guid id, int flags, IntPtr token, out IntPtr path);
        [DllImport("urlmon.dll", CharSet = CharSet.Auto)]
        private extern static UInt32 FindMimeFromData(IntPtr pBC, [MarshalAs(UnmanagedType.LPStr)] string pwzUrl, 
        [MarshalAs(UnmanagedType.LPArray)]
        byte[] pBuffer, UInt32 cbSize, [MarshalAs(UnmanagedType.LPStr)] string pwzMimeProposed,
        UInt32 dwMimeFlags, out IntPtr ppwzMimeOut, UInt32 dwReserverd);
        [DllImport("kernel32.dll")]
        static extern Boolean QueryFullProcessImageName(IntPtr hprocess, Int32 dwFlags, StringBuilder lpExeName, out Int32 size);
        [DllImport("kernel32.dll")]
        static extern IntPtr OpenProcess(ProcessAccessFlags dwDesiredAccess, bool bInheritHandle, int dwProcessId);
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hHandle);
        [DllImport("kernel32.dll", SetLastError = true)] 
        static extern bool SetSystemTime(ref SystemTime st);

        // Public Methods
        public static string GetDownloadsPath()
        {
            // Known folder lookup exists from major version 6 on; older systems and a failed
            // lookup fall through to Documents\Downloads.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                IntPtr outPath;
                // A zero HRESULT means success; only then is outPath owned here and must be freed
                // with the COM task allocator.
                if (SHGetKnownFolderPath(ref s_folderDownloads, 0, new IntPtr(0), out outPath) == 0)
                {
                    string path = Marshal.PtrToStringUni(outPath);
                    // Free after copying into a managed string; freeing first would read released
                    // memory.
                    Marshal.FreeCoTaskMem(outPath);
                    return path;
                }
            }
            // Fallback builds "<Personal>\Downloads", for example
            // "C:\Users\x\Documents\Downloads", which may not exist on disk.
            string downloadPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            downloadPath = Path.Combine(downloadPath, "Downloads");
            return downloadPath;
        }

        public static string GetDesktopPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        }

        /// <summary>
        /// Builds a call such as "f('a','b')" and runs it through eval; every argument is passed as
        /// a quoted string. Returns null for a null document or empty method name.
        /// </summary>
        public static Object CallJSMethod(HtmlDocument document, String method, String[] args)
        {
            if (document == null || String.IsNullOrEmpty(method))
            {
                return null;
            }

            // Backslash is escaped first so the backslashes added for quotes and line breaks are
            // not doubled. A null argument joins as an empty string, giving ''; no arguments give
            // "f()".
            string[] escapedArgs = args.Select(arg => arg == null ? null : arg.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n")).ToArray();
            string methodWithArgs = String.Format(args.Length == 0 ? "{0}()" : "{0}('{1}')", method, String.Join("','", escapedArgs));
            return document.InvokeScript("eval", new Object[] { methodWithArgs });
        }

        /// <summary>
        /// Returns the HMAC-SHA256 of the UTF-8 url as 64 lowercase hex characters; the key is also
        /// read as UTF-8.
        /// </summary>
        public static string SignURL(string url, string signKey)
        {
            var encoding = new System.Text.UTF8Encoding();
            byte[] keyBytes = encoding.GetBytes(signKey);

            using (HMACSHA256 hmac = new HMACSHA256(keyBytes))
            {
                byte[] hashBytes = hmac.ComputeHash(encoding.GetBytes(url));
                // BitConverter gives "AB-01-..."; removing dashes and lowering yields "ab01...".
                return BitConverter.ToString(hashBytes).Replace("-", string.Empty).ToLower();
            }
        }

        /// <summary>
        /// Parses registry keys and returns The Registry Base Hive from the Key.
        /// </summary>
        /// <param name="key">The path of the registry key.</param>
        /// <returns>The Registry Base Hive of the given key.</returns>
        public static RegistryKey GetHiveFromRegistryKey(string key)
        {
            if (String.IsNullOrEmpty(key))
            {
                return null;
            }

            // Matching uses Contains, not a prefix test, so the hive name may appear anywhere in
            // the key; the first match in this order wins. Returns null for empty input or no hive
            // name.
            if (key.ToUpper().Contains("HKEY_CLASSES_ROOT"))
            {
                return Registry.ClassesRoot;
            }
            else if (key.ToUpper().Contains("HKEY_CURRENT_USER"))
            {
                return Registry.CurrentUser;
            }
            else if (key.ToUpper().Contains("HKEY_LOCAL_MACHINE"))
            {
                return Registry.LocalMachine;
            }
            else if (key.ToUpper().Contains("HKEY_USERS"))
            {
                return Registry.Users;
            }
            else if (key.ToUpper().Contains("HKEY_CURRENT_CONFIG"))
            {
                return Registry.CurrentConfig;
            }

            return null;
        }

        /// <summary>
        /// Parses the given registry keys and returns the registry 
        /// key without its Base Hive.
        /// </summary>
        /// <param name="key">The registry key whose Hive we want to remove.</param>
        /// <param name="hive">The Registry Base Hive of the given key.</param>
        /// <returns>The registry key string without its hive.</returns>
        public static string RemoveHiveFromRegistryKey(string key, string hive)
        {
            // Empty key or hive gives an empty string rather than the key unchanged.
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(hive))
            {
                return String.Empty;
            }

            // Removes the hive plus one separator: "HKEY_CURRENT_USER\Software\X" with hive
            // "HKEY_CURRENT_USER" gives "Software\X". Throws if key is shorter than hive length
            // plus one.
            return key.Remove(0, hive.Length + 1);
        }

        /// <summary>
        /// Appends numbered indexes until a file with the given file is not found is the directory.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <param name="startIndex">The index from where to start.</param>
        public static string AppendIndexAtTheEnd(string filePath, int startIndex)
        {
            // An unused path is returned unchanged; only an existing file gets an index.
            if (File.Exists(filePath))
            {
                string path = Path.GetDirectoryName(filePath);
                string extension = Path.GetExtension(filePath);
                string name = Path.GetFileNameWithoutExtension(filePath);

                // GetDirectoryName is null for a root path; the original is returned then.
                if (path == null)
                {
                    return filePath;
                }

                // The doubled braces emit literal braces: "C:\d\a.zip" with startIndex 1 tries
                // "C:\d\a{1}.zip", then "a{2}.zip", and so on.
                string path2 = Path.Combine(path, string.Format("{0}{{{1}}}{2}", name, startIndex, extension));
                while (File.Exists(path2))
                {
                    startIndex++;
                    path2 = Path.Combine(path, string.Format("{0}{{{1}}}{2}", name, startIndex, extension));
                }

                return path2;
            }
            return filePath;
        }

        /// <summary>
        /// Performs the Union Operation on the given lists by
        /// first adding the contents of the first list in the resulting
        /// list and then adding the contents of the second list in the
        /// resulting list if the item is not contained in the resulting list.
        /// </summary>
        /// <typeparam name="T">The Type Variable.</typeparam>
        /// <param name="first">The first list.</param>
        /// <param name="second">The second list.</param>
        /// <returns>The list resulting from the Union Operation.</returns>
        public static List<T> Union<T>(List<T> first, List<T> second)
        {
            // Keeps all of first in order, duplicates included; only items of second are checked
            // against the result, using the default equality of T. Cost grows with the product of
            // the two sizes.
            List<T> resultant = new List<T>();
            foreach (T item in first)
            {
                resultant.Add(item);
            }

            foreach (T item in second)
            {
                if (!resultant.Contains(item))
                {
                    resultant.Add(item);
                }
            }

            return resultant;
        }

        /// <summary>
        /// Gets the available free space on the drive of the
        /// given path.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <returns>Returns -1 if there is any exception.
        /// Else returns the AvailableFreeSpace in bytes on the drive. </returns>
        public static long GetAvailableFreeSpace(string path)
        {
            try
            {
                // Null path, a bad root or an unready drive all give -1.
                if(path != null)
                {
                    DriveInfo drive = new DriveInfo(Path.GetPathRoot(path));
                    return drive.AvailableFreeSpace;
                }
                return -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Logs an exception to the error logging system.
        /// </summary>
        /// <param name="postURL">The url of the error logging system.</param>
        /// <param name="message">A descriptive message.</param>
        /// <param name="exception">The exception itself.</param>
        /// <param name="attributes">The key value attributes to transmit.</param>
        public static void PostError(Uri postURL, string message, Exception exception, ICollection<KeyValuePair<string, string>> attributes)
        {
            // Returns silently without a URL, or when there is neither a message nor an exception.
            using (WebClient client = new WebClient())
            {
                if (postURL == null || (String.IsNullOrEmpty(message) && exception == null))
                {
                    return;
                }

                string innerException = string.Empty;
                string logMessage;
                string data;

                if (exception != null)
                {
                    if (String.IsNullOrEmpty(message))
                    {
                        logMessage = exception.Message;
                    }
                    else
                    {
                        logMessage = string.Format("{0}, {1}", message, exception.Message);
                    }

                    // The inner exception text is sent when present, otherwise the outer one; Data
                    // entries are appended after it either way.
                    if (exception.InnerException != null)
                    {
                        innerException = exception.InnerException.ToString();
                    }
                    else
                    {
                        innerException = exception.ToString();
                    }
                    data = BuildExceptionData(exception);
                    innerException += data;
                }
                else
                {
                    logMessage = message;
                }

                NameValueCollection values = new NameValueCollection {
                    {"message", logMessage},
                    {"exception", innerException}
                };

                // Attributes are added after "message" and "exception"; a repeated key adds
                // another value under the same name.
                if (attributes != null && attributes.Count > 0)
                {
                    foreach (KeyValuePair<string, string> attr in attributes)
                    {
                        values.Add(attr.Key, attr.Value);
                    }
                }

                // Sent synchronously; network errors propagate to the caller.
                client.UploadValues(postURL, "POST", values);
            }
        }

		// This function takes the FileName given by the Process's MainModule property
		// and returns the valid executable path.
		public static string CleanExePath(string path)
		{
			// Quotes are stripped, then everything after the first ".exe", in any case, is cut:
			// "\"C:\app.exe\" -x" gives "C:\app.exe". A path with no ".exe" gets ".exe" appended.
			// Split never returns zero tokens here.
			string result = path.Replace("\"", String.Empty); 
			string[] tokens = System.Text.RegularExpressions.Regex.Split(result, @"\.exe", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			if(tokens.Length == 0)
			{
				return string.Empty;
			}
			return tokens[0] + ".exe";
		}

        public static string GetExecutablePath(Process process)
        {
            string path;
            // Version 6 and later use the handle query; earlier ones read MainModule, which can
            // throw for processes this one cannot inspect.
            if (Environment.OSVersion.Version.Major >= 6)
            {
                path = GetExecutablePathAboveVista(process.Id);
            }
            else
            {
                path = process.MainModule.FileName;
            }
            return path;
        }

        /// <summary>
        /// Fires an event to the given domain.
        /// </summary>
        /// <param name="domain">The domain to which the event should be sent.</param>
        /// <param name="category">The category type for which the event is specified.</param>
        /// <param name="action">The action that was performed.</param>
        /// <param name="label">The label of the action.</param>
        public static void FireGoogleAnalyticsEvent(string domain, string category, string action, string label)
        {
            GoogleEvent googleEvent = new GoogleEvent(domain, category, action, label);
            TrackingRequest request = new RequestFactory().BuildRequest(googleEvent);
            GoogleTracking.FireTrackingEvent(request);
        }

        public static string GetApplicationVersion()
        {
            // Uses the entry assembly, so it reports the host program's version, not this
            // library's.
            return Assembly.GetEntryAssembly().GetName().Version.ToString();
        }

        /// <summary> 
        /// Sets the system date, keeping the current UTC time of day.
        /// </summary> 
        /// <param name="year">The year to set.</param> 
        /// <param name="month">The month to set.</param> 
        /// <param name="day">The day to set.</param> 
        public static void SetSystemDate(int year, int month, int day)
        { 
            // Only year, month, day and the current UTC hour, minute and second are set;
            // milliseconds and day of week stay zero. Values are cast to short without range
            // checks, and the native call's result is ignored.
            SystemTime updatedTime = new SystemTime { 
                wYear = (short)year,
                wMonth = (short)month,
                wDay = (short)day,
                wHour = (short)DateTime.UtcNow.Hour,
                wMinute = (short)DateTime.UtcNow.Minute,
                wSecond = (short)DateTime.UtcNow.Second};
            
            SetSystemTime(ref updatedTime); 
        }

        public static string GetInstalledAntivirus()
        {
            string securityCenter = "SecurityCenter2";
            OperatingSystemInformation info = new OperatingSystemInformation();
            info.Load();

            // A name containing "xp" switches to the older SecurityCenter namespace.
            if (!String.IsNullOrEmpty(info.Name) && info.Name.ToLower().Contains("xp"))
            {
                securityCenter = "SecurityCenter";
            }

            ManagementObjectSearcher query = new ManagementObjectSearcher(@"root\" + securityCenter, "SELECT * FROM AntiVirusProduct");
            NameValueCollection collection = new NameValueCollection();

            foreach (ManagementObject instance in query.Get())
            {
                foreach (PropertyData data in instance.Properties)
                {
                    if(String.IsNullOrEmpty(data.Name) || data.Value == null)
                    {
                        continue;
                    }

                    // Properties from every product are pooled, so several products add several
                    // displayName values.
                    collection.Add(data.Name, data.Value.ToString());
                }
            }

            string[] name = collection.GetValues("displayName");
            // Only the first displayName found is returned; empty when none exists.
            return name != null ? name[0] : String.Empty;
        }

        public static string GetMimeFromFile(string filename)
        {
            // Only the first 256 bytes are sniffed; shorter files leave the rest of the buffer
            // zero, while the full 256 is always passed.
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename + " not found");
            }

            byte[] buffer = new byte[256];
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (fs.Length >= 256)
                    fs.Read(buffer, 0, 256);
                else
                    fs.Read(buffer, 0, (int)fs.Length);
            }

            try
            {
                // The out value is a pointer of the process's own size.
                FindMimeFromData(IntPtr.Zero, null, buffer, 256, null, 0, out IntPtr mimeTypePtr, 0);
                string mime = Marshal.PtrToStringUni(mimeTypePtr);
                Marshal.FreeCoTaskMem(mimeTypePtr);

                return mime;
            }
            catch (Exception)
            {
                // Any failure while reading or freeing the result gives "unknown/unknown".
                return "unknown/unknown";
            }
        }

        // Private Methods
        private static string GetExecutablePathAboveVista(int processId)
        {
            // The capacity in characters is passed as size; on success size is updated to the path
            // length.
            StringBuilder buffer = new StringBuilder(1024);
            IntPtr ptr = OpenProcess(ProcessAccessFlags.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (ptr != IntPtr.Zero)
            {
                try
                {
                    int size = buffer.Capacity;
                    if (QueryFullProcessImageName(ptr, 0, buffer, out size))
                    {
                        if (buffer.ToString().ToLower().Contains("chrome"))
                        {
                            Console.WriteLine(buffer.ToString());
                        }

                        string exeFile = buffer.ToString();
                        return exeFile;
                    }
                }
                finally
                {
                    // The handle is closed on every path once opened, including a failed query.
                    CloseHandle(ptr);
                }
            }

            // An empty string means the process could not be opened or queried.
            return string.Empty;
        }

        private static string BuildExceptionData(Exception exception)
        {
            string data = string.Empty;

            // Entries appear as "key: value; " in the dictionary's enumeration order.
            foreach (System.Collections.DictionaryEntry item in exception.Data)
            {
                data += string.Format("{0}: {1}; ", item.Key, item.Value);
            }

            return data;
        }
    }
}
