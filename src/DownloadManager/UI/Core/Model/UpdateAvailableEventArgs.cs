using System;
using System.Diagnostics.CodeAnalysis;

namespace DownloadManager.UI.Core.Model
{

    /// <summary>
    /// The update available event args.
    /// </summary>
    [SuppressMessage(
        "StyleCop.CSharp.NamingRules",
        "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName",
        Justification = "Reviewed. Suppression is OK here.")]
    public class UpdateAvailableEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the release date.
        /// </summary>
        public DateTime? ReleaseDate { get; set; }

        /// <summary>
        /// Gets or sets the release note.
        /// </summary>
        public string ReleaseNote { get; set; }

        /// <summary>
        /// Gets or sets the version numer.
        /// </summary>
        public string VersionNumer { get; set; }
    }
}
