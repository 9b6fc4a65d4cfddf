namespace TorritixSecurityManager
{
    /// <summary>
    /// The default security layer: it verifies nothing and accepts every file.
    /// </summary>
    public class UnSecure : ISecurity
    {
        public bool Verify(string file)
        {
            return true;
        }
    }
}
