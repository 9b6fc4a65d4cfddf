/*
 * Download states kept in Util.EtatCourant; the download workers poll it to pause, resume or abort
 * a transfer.
 */
namespace DownloadManager {
    /// <summary>
    /// L'état actuel du téléchargement
    /// </summary>
    public enum Etat {
        ApplicationDemarree,
        TelechargementCommence,
        TelechargementSuspendu,
        /// <summary>
        /// Set when the network drops during a download; set back to TelechargementCommence when it
        /// returns.
        /// </summary>
        TelechargementArrete,
        TelechargementTermine,
        DecompressionTerminee,
        InstallationTerminee
    }
}
