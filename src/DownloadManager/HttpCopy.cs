/*
 * Copies a file over HTTP by turning the token's source path into an http or https URL. It passes
 * that URL to the base ProcessTempFile with true as its first argument. Copy and CopyAsync both go
 * through CopyHelper, and Cancel only sets the shared cancel flag.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;


namespace DownloadManager
{    
    class HttpCopy : DownloadBase
    {
        public HttpCopy() : base()
        {
            this.m_iSecurity = new TorritixSecurityManager.UnSecure();
        }

        public HttpCopy(TorritixSecurityManager.ISecurity iSecure) : base()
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
            if (!strSourceFile.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase) && !strSourceFile.StartsWith("https://", StringComparison.CurrentCultureIgnoreCase))
            {
                strSourceFile = "http://" + strSourceFile;
            }

            strSourceFile = strSourceFile.Replace('\\', '/');

            return strSourceFile;
        }
    }
}
