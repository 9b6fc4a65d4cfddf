using System.Linq;

namespace Utilities
{
    public static class FileIOOperations
    {
        /// <summary>
        /// True when the path holds a ".." back reference as one of its parts.
        /// </summary>
        public static bool ContainsInvalidRelativePath(string path)
        {
            return path != null && path.Split('/', '\\').Contains("..");
        }
    }
}
