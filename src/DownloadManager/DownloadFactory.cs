/*
 * Maps a Protocol value to the matching DownloadBase subclass, passing the same security object to
 * each: FTP and HTTP get network copiers, and SMB gets the local file copier.
 */
using System.Security.Principal;
using System.Security.AccessControl;


namespace DownloadManager
{    
    class DownloadFactory
    {
        public static DownloadBase Create(Protocol protocol, TorritixSecurityManager.ISecurity iSecurity)
        {
            switch(protocol)
            {
                case Protocol.FTP:
                    return new FtpCopy(iSecurity);                    
                case Protocol.HTTP:
                    return new HttpCopy(iSecurity);
                case Protocol.SMB:
                    return new FileCopy(iSecurity);                    
            }            
            // Reached only for a value outside the three cases, so the caller receives null.
            return null;
        }
    }
}
