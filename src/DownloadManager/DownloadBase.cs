/*
 * Copies one file from a web URL or a file path into a randomly named temporary file, checks its
 * signature, and only then copies it to the token's destination. ProcessTempFile drives the
 * sequence. DownloadFile streams the source through CopyStreamToStream in fixed-size chunks, and
 * CheckSecurity fetches a companion ".sign" file for some extensions and asks the ISecurity
 * instance to verify. The finally block then removes the temporary files. A WebClient created for
 * a web source is handed back by reference, so the signature fetch takes the same route.
 */
using System;
using System.Net;
using System.IO;
using TorritixSecurityManager;
using Utilities.PDK;

namespace DownloadManager
{
    abstract internal class DownloadBase
    {
        // Constants
        const long MAX_DOWNLOAD_LENGTH = 5368709120L;

        // Private Members
        protected bool m_bCancel;
        /// <summary>
        /// Not assigned in this class. CheckSecurity calls Verify on it for every downloaded file,
        /// so it must be set before any copy runs.
        /// </summary>
        protected ISecurity m_iSecurity;
        /// <summary>
        /// Running total for this instance, increased by every chunk and never reset between files.
        /// Downloader sums it across active downloads, whereas token.BytesDownloaded holds the
        /// count for one attempt only.
        /// </summary>
        protected long totalBytesDownloaded;
        /// <summary>
        /// Set to the source's file name as DownloadFile starts, before the source is opened, so it
        /// names the file even when opening fails.
        /// </summary>
        protected string currentFileName;

        abstract protected Token CopyHelper(Token token, bool bAsync);
        public DownloadBase()
        {
            totalBytesDownloaded = 0;
        }

        abstract protected string GetFormattedUrl(string strUrl);
        /// <summary>
        /// Downloader calls Copy for synchronous requests, and calls CopyAsync after registering
        /// this instance under the token's TokenId.
        /// </summary>
        abstract public Token Copy(Token token);
        abstract public Token CopyAsync(Token token);

        public string CurrentFileName
        {
            get
            {
                return this.currentFileName;
            }
        }
        public long TotalBytesDownloaded
        {
            get
            { return this.totalBytesDownloaded; }
        }
        /// <summary>
        /// Returns true only when verification passes; on false, the token already carries the
        /// result and the temporary file is gone. A signature fetch failure gives Result.Failure,
        /// which makes Downloader skip this protocol on later attempts. A failed verification gives
        /// Result.FatalError, which ends all retries.
        /// </summary>
        private bool CheckSecurity(Token token, WebClient downloadClient, string strSourceFile, string strDestFile)
        {
            // If sign file is not there, download sign file 
            if (strSourceFile.ToLower().EndsWith(".bin") || strSourceFile.ToLower().EndsWith(".gz") || Path.GetExtension(strSourceFile) == String.Empty)
            {
                // Download signature file
                if (!DownloadSignFile(downloadClient, strSourceFile, strDestFile))
                {
                    // Signature could not be downloaded for the file
                    token.Message = string.Format("Downloader is not able to copy 'Sign File' for '{0}'", strSourceFile);
                    token.Result = Result.Failure;
                    // The attributes are reset to Normal first so that a read-only file can still
                    // be deleted.
                    File.SetAttributes(strDestFile, FileAttributes.Normal);
                    File.Delete(strDestFile);
                    return false;
                }
            }
            // Verify the files
            if (!m_iSecurity.Verify(strDestFile))
            {
                // Signature could not verified
                token.Message = string.Format("Downloader is not able to verify the signature of '{0}'", strSourceFile);
                token.Result = Result.FatalError;
                File.SetAttributes(strDestFile, FileAttributes.Normal);
                File.Delete(strDestFile);
                // The signature file is removed here because it may have been fetched above.
                // Extensions other than .bin, .gz or none never fetch one.
                if (File.Exists(strDestFile + ".sign"))
                {
                    File.SetAttributes(strDestFile + ".sign", FileAttributes.Normal);
                    File.Delete(strDestFile + ".sign");
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Issues a request and reads ContentLength from the response headers, closing the response
        /// without reading the body. HttpWebResponse reports -1 when no length header is sent, and
        /// the cast accepts only HTTP and HTTPS request types.
        /// </summary>
        private long GetLengthOfRemoteFile(string strRemoteFilePath)
        {
            long lFileSize = 0;


            HttpWebRequest req = (HttpWebRequest)
                WebRequest.Create(strRemoteFilePath);
            HttpWebResponse res = (HttpWebResponse)req.GetResponse();
            lFileSize = res.ContentLength;
            res.Close();

            return lFileSize;
        }

        /// <summary>
        /// Returns false without setting strError when the source cannot be opened, so
        /// ProcessTempFile reports a generic Result.Error. When the chunk copy fails, strError
        /// carries the reason and any partial destination file is deleted. downloadClient stays
        /// null for file-path sources.
        /// </summary>
        private bool DownloadFile(string strSourceFile, string strDestFile,bool bWebFile, ref WebClient downloadClient, Token token, ref string strError)
        {
            strError = "";
            IWebProxy webProxy = Proxy.WebProxy;
            currentFileName = Path.GetFileName(strSourceFile);
            // Declare streams
            Stream streamSource = null;
            Stream streamDestination = null;
            // Create the StreamSource
            token.BytesDownloaded = 0;
            try
            {
                if (bWebFile)
                {
                    downloadClient = new WebClient();
                    downloadClient.Proxy = webProxy;
                    streamSource = downloadClient.OpenRead(strSourceFile);
                }
                else
                {
                    streamSource = new FileStream(strSourceFile, FileMode.Open, FileAccess.Read);
                } 
            }
            catch (Exception exp)
            {
                string strLog = string.Format("Error Opening Source - {0}: {1}", strSourceFile, exp.Message);
                Utilities.Logger.WriteLine(strLog);
                return false;
            }
            try
            {
                // OpenOrCreate does not truncate an existing file, which is why the caller passes
                // a fresh random name.
                streamDestination = new FileStream(strDestFile, FileMode.OpenOrCreate, FileAccess.Write);
                // CopyStreamToStream closes both streams in its own finally block, so they are not
                // closed here on this path.
                if (!CopyStreamToStream(streamSource, streamDestination,token,Defaults.DEFAULT_CHUNK_SIZE, ref strError))
                {
                    try
                    {
                        if (File.Exists(strDestFile))
                        {
                            File.SetAttributes(strDestFile, FileAttributes.Normal);
                            File.Delete(strDestFile);
                        }
                    }
                    catch (Exception exp)
                    {
                        Utilities.Logger.WriteLine("[Cancel Exception -  " + exp.Message+" ]");
                    }
                    return false;
                }
                return true;
            }
            catch (Exception exp)
            {
                string strLog = string.Format("Transfer Error - {0}: {1}", strSourceFile, exp.Message);
                Utilities.Logger.WriteLine(strLog);
                // Reached mainly when the destination cannot be opened. Closing the source
                // releases the connection or file handle that was opened above.
                streamSource.Close();
                return false;
            }
        }

        /// <summary>
        /// Downloads the Signature file associated with the source file
        /// </summary>
        private bool DownloadSignFile(WebClient downloadClient, string strSource, string strDestination)
        {
            try
            {
                // The path is built by appending ".sign" to the source path, so "dir/a.bin"
                // becomes "dir/a.bin.sign". The local copy is named the same way next to the
                // temporary file.
                string strRemoteFile = string.Format("{0}.{1}",strSource, "sign");
                string strLocalFile = string.Format("{0}.{1}",strDestination, "sign");

                // Download the SIGN file
                if (downloadClient != null) 
                    downloadClient.DownloadFile(strRemoteFile, strLocalFile);
                else
                    File.Copy(strRemoteFile, strLocalFile);
                return true;
            }
            catch (Exception exp)
            {
                // A failure on either route is logged and reported as false rather than thrown.
                Utilities.Logger.WriteLine("[Downloader]->[DownloadSignFile]: " + exp.Message);
                return false;
            }
            
        }

        /// <summary>
        /// Copies the contents of the Source Stream to Destination Stream
        /// </summary>
        /// <param name="readStream">Source</param>
        /// <param name="writeStream">Destination</param>
        /// <param name="iChunkSize">Size in KB</param>
        private bool CopyStreamToStream(Stream readStream, Stream writeStream, Token token, int iChunkSize, ref string strError)
        {
            // With DEFAULT_CHUNK_SIZE at 16, each read asks for 16,384 bytes.
            int Length = 1024 * iChunkSize;
            byte[] InData = null;

            int bytesRead = 0;
            int totalBytesRead = 0;
            int totalBytesWritten = 0;
            long lBytrsDownloaded = 0;
            try
            {
                do
                {
                    // The check runs before each read, so a source of exactly the limit succeeds.
                    // A larger one fails on the pass after the count goes over.
                    if (lBytrsDownloaded > MAX_DOWNLOAD_LENGTH)
                    {
                        strError = "Download exceeded max allowed file size";
                        return false;
                    }
                    if (m_bCancel)
                    {
                        strError = "Download Cancelled";
                        return false;
                    }
                    // Create a new Data install without over writing old one
                    InData = new byte[Length];
                    // Read may return fewer bytes than asked before the end, and only a return of
                    // 0 ends the loop. For example, a 40,000-byte source reads 16,384, 16,384,
                    // 7,232 and then 0, for a total of 40,000.
                    bytesRead = readStream.Read(InData, 0, Length);

                    if (bytesRead > 0)
                    {
                        if (bytesRead == Length)
                        {
                            writeStream.Write(InData, 0, Length);
                            totalBytesWritten += Length;
                        }
                        else
                        {
                            writeStream.Write(InData, 0, bytesRead);
                            totalBytesWritten += bytesRead;
                        }

                        totalBytesRead += bytesRead;
                        // Advances the instance-wide total during the copy, so Downloader's
                        // TotalBytesDownloaded shows progress while the transfer runs.
                        totalBytesDownloaded += bytesRead;
                        lBytrsDownloaded += bytesRead;
                    }
                }
                while (bytesRead > 0);
                strError = "Success";
                // If the number of bytes read and written are same then we can say operation is successful
                return (totalBytesRead == totalBytesWritten);
            }
            finally
            {
                // Runs on success, cancel, size limit and exception alike, so the token always
                // records what this attempt moved. Both streams are closed here, so once this
                // method is called it owns them.
                token.BytesDownloaded = lBytrsDownloaded;
                if (readStream != null)
                    readStream.Close();
                if (writeStream != null)
                    writeStream.Close();
            }
        }
        /// <summary>
        /// The token's DestinationPath must already be a full file path; Downloader.Download builds
        /// it. The same token comes back with Result and Message set, and the temporary file and
        /// its ".sign" are removed in finally on every path.
        /// </summary>
        protected Token ProcessTempFile(bool bWebFile, Token token, string strSourceFile)
        {
            // Path.ChangeExtension swaps the random extension for ".tmp". The name is new for
            // every call, so a retry never reuses an earlier partial file.
            string strTempFile = Path.Combine(Utilities.PDK.TemporaryDirectory.BaseTempDirectory, Path.ChangeExtension(Path.GetRandomFileName(), ".tmp"));
            WebClient downloadClient = null;
            try
            {
                //If File Copy successful,then proceed with Authentication, otherwise fail
                string strError = "";
                if (!DownloadFile(strSourceFile, strTempFile, bWebFile, ref downloadClient, token, ref strError))
                {
                   // This compares exactly against the text that CopyStreamToStream sets when it
                   // sees m_bCancel.
                   if(strError == "Download Cancelled")
                   {
                       token.Result = Result.Cancelled;
                       token.Message = strError;
                   }
                   else
                   {
                      // Error, unlike Failure, leaves the protocol eligible, so Downloader tries
                      // it again on the next attempt.
                      token.Result = Result.Error;
                      token.Message = "Error Occured while copying file";
                   }
                   return token;
                }
                // On false, CheckSecurity has already set Result and Message and deleted the
                // temporary file.
                if (CheckSecurity(token, downloadClient, strSourceFile, strTempFile))
                {
                    //security checks are successful, now copy the contents of
                    //the source to the destination file location
                    if (strSourceFile.ToLower().EndsWith(".bin") || strSourceFile.ToLower().EndsWith(".gz"))
                    {
                        // Only .bin and .gz have their signature copied beside the destination. An
                        // extensionless file's signature is checked and then removed with the
                        // temporary files.
                        System.IO.File.Copy(strTempFile + ".sign", token.DestinationPath + ".sign", true);
                    }
                    // Overwrite is true, so an existing destination file is replaced.
                    System.IO.File.Copy(strTempFile, token.DestinationPath, true);
                    // Remove the ReadOnly Attribute from the destination file
                    File.SetAttributes(token.DestinationPath, File.GetAttributes(token.DestinationPath) & ~FileAttributes.ReadOnly);
                    // Write Success Return codes
                    token.Message = string.Format("File '{0}' is successfully copied to the location '{1}'", token.SourcePath, token.DestinationPath);
                    token.Result = Result.Success;
                    return token;
                }
                else
                {
                    return token;
                }
            }
            finally
            {
                //clean up temp file
                if (File.Exists(strTempFile))
                {
                    // This delete is not guarded, so an exception here escapes to the caller.
                    File.SetAttributes(strTempFile, FileAttributes.Normal);
                    File.Delete(strTempFile);
                }

                // Signature cleanup swallows IO and access errors, so it cannot disturb the token
                // being returned.
                try
                {
                    //clean up temp signature file
                    if (File.Exists(strTempFile + ".sign"))
                    {
                        File.SetAttributes(strTempFile + ".sign", FileAttributes.Normal);
                        File.Delete(strTempFile + ".sign");
                    }
                }
                catch (IOException){}
                catch (UnauthorizedAccessException){}
            }
        }
        #region abstract methods
        /// <summary>
        /// Performs the desired operation.
        /// </summary>
        abstract public void Cancel();
        #endregion
    }
}
