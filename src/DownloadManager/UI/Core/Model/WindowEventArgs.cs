/*
 * Event arguments with three plain settable values: a file download URL, a flag for launching
 * downloads, and a source string.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace DownloadManager.UI.Core.Model
{
    /// <summary>
    /// The when event fires.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.NamingRules",
        "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName",
        Justification = "Reviewed. Suppression is OK here.")]
    public class WindowEventArgs : EventArgs
    {
        public string FileDownloadUrl { get; set; }

        public bool LaunchDownloads { get; set; }

        public string Source { get; set; }
    }
}
