using System.Collections.Generic;

namespace DownloadManager.UI.Core.BusinessLogic
{
    /// <summary>The command line the program started with.</summary>
    public class CmdLineArgs
    {
        public CmdLineArgs(string[] args)
        {
            this.Args = new List<string>(args);
        }

        public IList<string> Args { get; }
    }
}
