// Stand-in for the Windows Script Host shortcut objects (IWshRuntimeLibrary COM interop). The
// Windows shell is not rebuilt: Save writes the shortcut's fields, one a line, to its .lnk path.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        object CreateShortcut(string pathLink);
    }

    public interface IWshShortcut
    {
        string Arguments { get; set; }

        string Description { get; set; }

        string IconLocation { get; set; }

        string TargetPath { get; set; }

        void Save();
    }

    public class WshShellClass : WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            private readonly string path;

            public WshShortcut(string path)
            {
                this.path = path;
            }

            public string Arguments { get; set; }

            public string Description { get; set; }

            public string IconLocation { get; set; }

            public string TargetPath { get; set; }

            public void Save()
            {
                File.WriteAllLines(this.path, new[] { this.TargetPath, this.Arguments, this.Description, this.IconLocation });
            }
        }
    }
}
