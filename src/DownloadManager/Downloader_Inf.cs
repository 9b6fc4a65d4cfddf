/*
 * Declares the callback signatures, each taking a Token, and the protocol and result codes used by
 * the copy classes.
 */
namespace DownloadManager
{
    public delegate void DownloadFileCompletedDelegate(Token token);
    public delegate void DownloadStateChangedDelegate(Token token);

    public enum Protocol
    {
        SMB = 0,
        FTP,
        HTTP        
    }

    public enum Result
    {
        Success = 0,
        Cancelled = 1,
        FatalError=2,
        Error=3, 
        Failure = 4,
        Queued=5,
        Started=6
    }
}
