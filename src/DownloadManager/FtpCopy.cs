using System;
using System.Security.Principal;
using System.Security.AccessControl;

namespace DownloadManager
{    
    /// <summary>
    /// Fetches a source over FTP by normalising its address and copying through a temporary file.
    /// </summary>
    class FtpCopy : DownloadBase
    {
        public FtpCopy() : base()
        {
            this.m_iSecurity = new TorritixSecurityManager.UnSecure();
        }

        public FtpCopy(TorritixSecurityManager.ISecurity iSecure) : base()
        {
            this.m_iSecurity = iSecure;
        }

        protected override Token CopyHelper(Token token, bool bAsync)
        {		  
		    return this.ProcessTempFile(true, token, GetFormattedUrl(token.SourcePath));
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

        protected override string GetFormattedUrl(string strSourceFile)
        {
            if (!strSourceFile.StartsWith("ftp://", StringComparison.CurrentCultureIgnoreCase))
            {
                strSourceFile = "ftp://" + strSourceFile;
            }

            strSourceFile = strSourceFile.Replace('\\', '/');

            return strSourceFile;
        }
    }
}
