/*
 * Wraps a public integer count in a class, so it can be shared by reference.
 */
namespace DownloadManager
{
    public class ThreadCount
    {
        public int Count;

        public ThreadCount()
        {
        }
    }
}
