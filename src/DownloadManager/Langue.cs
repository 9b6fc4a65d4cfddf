namespace DownloadManager {
    /// <summary>
    /// Le type de langue du client
    /// </summary>
    public enum Langue {
        /// <summary>
        /// Values follow declaration order, so inserting a member renumbers the later ones.
        /// </summary>
        English,
        Francais,
        Espagnol,
        Deutsch,
        Italiano,
        Portuguais,
        Chinois,
        Coreen,
        Japonais,
        Russe
    }
}
