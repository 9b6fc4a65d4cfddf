/*
 * Lifecycle and outcome values stored in Token.Result, starting at Queued.
 */
namespace Torritix.DownloadManager
{
    public enum Result { Success, Cancelled, FatalError, Error, Failure, Queued, Started };
}
