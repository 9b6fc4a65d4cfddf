/*
 * Copies files reached through a file-system path, which is the SMB case in the factory. The path
 * is converted to backslashes and checked for existence, then passed to the base ProcessTempFile
 * with false as its first argument. Copy and CopyAsync both go through CopyHelper, and Cancel only
 * sets the shared cancel flag.
 */
using System;
using System.IO;

namespace DownloadManager
{
    class FileCopy: DownloadBase
    {        
        /// <summary>
        /// Uses an UnSecure security object instead of one supplied by the caller.
        /// </summary>
        public FileCopy(Downloader parent)
        {
            this.m_iSecurity = new TorritixSecurityManager.UnSecure();            
        }

        public FileCopy(TorritixSecurityManager.ISecurity iSecure)
        {
            this.m_iSecurity = iSecure;
        }

        protected override Token CopyHelper(Token token, bool bAsync)
        {                                  
            string strSourceFile = GetFormattedUrl(token.SourcePath);
            System.IO.FileInfo fi = new FileInfo(strSourceFile);
            // A missing source returns the token at once with Result.Failure and a message, and
            // ProcessTempFile is never called.
            if (!fi.Exists)
            {
                token.Message = String.Format("Downloader is not able to find the mentioned file: {0}", token.SourcePath);
                token.Result = Result.Failure;
                return token;
            }

            return this.ProcessTempFile(false, token, strSourceFile);
        }

        public override Token Copy(Token token)
        {
            return this.CopyHelper(token, false);
        }

        public override Token CopyAsync(Token token)
        {
            return this.CopyHelper(token, true);
        }

        public override void Cancel()
        {
            m_bCancel = true;
        }

        protected override string GetFormattedUrl(string strUrl)
        {
            // For example, "server/share/a.txt" becomes "server\share\a.txt".
            return strUrl.Replace('/', '\\');
        }
    }
}
