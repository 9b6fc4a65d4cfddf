/*
 * Splits a command-line string into arguments using the Windows shell parser. It then copies each
 * native UTF-16 argument into a managed string array and releases the native block afterwards.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;

namespace DownloadManager.UI.Resources
{
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        public delegate IntPtr MessageHandler(WM uMsg, IntPtr wParam, IntPtr lParam, out bool handled);

        /// <summary>
        /// The shell function returns one allocated block. The block holds an array of pointers and
        /// the strings they point to.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = false, EntryPoint = "CommandLineToArgvW")]
        private static extern IntPtr _CommandLineToArgvW(
            [MarshalAs(UnmanagedType.LPWStr)] string cmdLine, out int numArgs);

        [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "LocalFree")]
        private static extern IntPtr _LocalFree(IntPtr hMem);

        public static string[] CommandLineToArgvW(string cmdLine)
        {
            var argv = IntPtr.Zero;
            try
            {
                var numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                if (argv == IntPtr.Zero)
                    throw new Win32Exception();

                var result = new string[numArgs];
                for (var i = 0; i < numArgs; i++)
                {
                    // Element i sits i pointer-widths into the array. On a 64-bit process, element
                    // 2 is read at byte offset 16.
                    var p = Marshal.ReadIntPtr(argv, i*Marshal.SizeOf(typeof (IntPtr)));
                    result[i] = Marshal.PtrToStringUni(p);
                }

                return result;
            }
            finally
            {
                // The block is released in finally, so it is freed on both the return path and the
                // exception path. One LocalFree releases the pointer array and its strings
                // together.
                _LocalFree(argv);
            }
        }
    }
}
