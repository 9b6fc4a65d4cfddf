namespace TorritixSecurityManager
{
    /// <summary>
    /// Checks a downloaded file before the downloader places it at its destination.
    /// </summary>
    public interface ISecurity
    {
        bool Verify(string file);
    }
}
