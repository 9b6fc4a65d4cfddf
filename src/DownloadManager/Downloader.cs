using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorritixSecurityManager;
using Utilities.PDK;

namespace DownloadManager
{
    /// <summary>
    /// Invokes the protocol specific download routines
    /// </summary>
    public class Downloader
    {
        #region Private Members
        private int m_iMaxConnections;
        private List<Thread> m_lstThreads;
        private ProtocolPolicy m_objProtocolPolicy;
        private bool m_bCancel;
        private Queue<Token> m_queueTokens;
        private ThreadCount m_threadCount;
        private ISecurity m_iSecurity;
        private Dictionary<string, DownloadBase> m_hashDownloads;

        #endregion

        #region Constructors
        public Downloader()
        {
            Init(new ProtocolPolicy(), new UnSecure());
        }

        public Downloader(ISecurity iSecurity)
        {
            Init(new ProtocolPolicy(), iSecurity);
        }
        public Downloader(ProtocolPolicy protocolPolicy)
        {
            Init(protocolPolicy, new UnSecure());
        }
        public Downloader(ProtocolPolicy protocolPolicy,ISecurity iSecure)
        {
            Init(protocolPolicy, iSecure);
        }
        #endregion

        private void Init(ProtocolPolicy protocolPolicy, ISecurity iSecure)
        {
            this.m_objProtocolPolicy = protocolPolicy;
            this.m_bCancel = false;
            this.m_queueTokens = new Queue<Token>();
            this.m_iSecurity = iSecure;
            this.m_threadCount = new ThreadCount();
            this.m_iMaxConnections = Defaults.DEFAULT_MAX_CONNECTIONS; 
            this.m_hashDownloads = new Dictionary<string, DownloadBase>();
            this.m_lstThreads = new List<Thread>();
            this.totalBytesDownloaded = 0;
        }

        ~Downloader()
        {
            // Cancel all running downloads
            Cancel();
        }

        /// <summary>
        /// The token is queued first and a worker is started only while the count is below
        /// MaxConnections. Otherwise a running worker picks the token up when it takes the next
        /// item from the queue.
        /// </summary>
        private void EnqueueToken(Token token)
        {
            ThreadStart thrStart = null;
            Thread thrDownload = null;
            //Enqueue the token to be serviced
            lock (this.m_queueTokens) 
            {
                this.m_queueTokens.Enqueue(token);
                Utilities.Logger.WriteLine("[Downloader - File Queued - " + token.SourcePath + " ]");
            }
            lock (this.m_threadCount)
            {
                // With MaxConnections at 4 and four workers running, a fifth request only waits in
                // the queue.
                if (m_threadCount.Count < m_iMaxConnections)
                {
                    m_threadCount.Count++;
                    thrStart = new ThreadStart(WorkerThread);
                    thrDownload = new Thread(thrStart);
                    // Workers are STA background threads, so they never keep the process alive on
                    // exit.
                    thrDownload.SetApartmentState(ApartmentState.STA);
                    thrDownload.IsBackground = true;
                    m_lstThreads.Add(thrDownload);
                    thrDownload.Start();
                }
            }
        }

        /// <summary>
        /// A worker keeps taking tokens until the queue is empty, then exits and frees its slot in
        /// the count.
        /// </summary>
        private void WorkerThread()
        {
            Token token = null;
            while (true)
            {
                // Cancel raises this flag and clears it again before returning, so the check only
                // catches workers that test it during that window.
                if (m_bCancel)
                    return;
                //lock the queue so that no other thread dequeues the token
                lock (this.m_queueTokens)
                {
                    if (m_queueTokens.Count > 0)
                    {
                        token = this.m_queueTokens.Dequeue();
                    }
                    else
                    {
                        // The slot is freed before the queue is unlocked, so a token queued after
                        // this check finds the count lowered and starts a new worker.
                        lock (this.m_threadCount)
                            m_threadCount.Count--;
                        return;
                    }
                }
                this.DownloadFileAsyncHelper(token);
            }
        }

        /// <summary>
        /// This runs one protocol attempt for a token. It resolves the final destination file,
        /// creates the folder, and maps each failure to a Result: Failure for source, argument or
        /// access problems, Error for network or I/O problems. Only an access error on the
        /// destination folder counts as FatalError.
        /// </summary>
        private Token Download(Token token, Protocol protocol, bool bAsync)
        {
            if (String.IsNullOrEmpty(token.SourcePath)) 
                throw new ArgumentNullException("Source Path");
            if (String.IsNullOrEmpty(token.DestinationPath)) 
                throw new ArgumentNullException("Destination Path");

            string strDestination = string.Empty;
            bool bReplaceDestination = false;
            string strOnlyFileName = string.Empty;
            string strDestinationDirectory = string.Empty;
            //Replace destination with source file pattern for binary files
            try
            {
                strOnlyFileName = System.IO.Path.GetFileName(token.SourcePath);
                //if the destination file name is same as that of source file, replace the file name
                if (System.IO.Path.GetFileName(token.DestinationPath) == strOnlyFileName)
                {
                    bReplaceDestination = true;
                }
                if (bReplaceDestination)
                {
                    strDestination = token.DestinationPath;
                    strDestinationDirectory = System.IO.Path.GetDirectoryName(token.DestinationPath);
                }
                else
                {
                    strDestination = System.IO.Path.Combine(token.DestinationPath, strOnlyFileName);
                    strDestinationDirectory = token.DestinationPath;
                }

                System.IO.DirectoryInfo objDestination = new System.IO.DirectoryInfo(strDestinationDirectory);

                if (!objDestination.Exists)
                    objDestination.Create();
            }
            catch (UnauthorizedAccessException exp)
            {
                Utilities.Logger.WriteLine("[Downloader] -> [Download File] -> " + exp.Message + "\r\n" + exp.StackTrace);
                token.Result = Result.FatalError;
                token.Message = "Access is denied while creating the destination folder";
                return token;
            }
            catch (Exception exp)
            {
                Utilities.Logger.WriteLine(exp.Message);
                token.Result = Result.Failure;
                token.Message = exp.Message;
                return token;
            }

            // The token keeps the resolved file path, so on a retry it ends with the file name and
            // is not combined a second time.
            token.DestinationPath = strDestination;
            DownloadBase download = DownloadFactory.Create(protocol, this.m_iSecurity);
            if (download == null)
            {
                token.Result = Result.Failure;
                token.Message = "Unknown Protoctol provided";
                return token;
            }
            try
            {
                if (bAsync)
                {
                    // The running download is registered under the token id so that
                    // CurrentFileName, TotalBytesDownloaded and the completion step can reach it.
                    lock (m_hashDownloads)
                    {
                        if (!m_hashDownloads.ContainsKey(token.TokenId))
                            m_hashDownloads.Add(token.TokenId, download);
                        else
                            m_hashDownloads[token.TokenId] = download;
                    }
                    return download.CopyAsync(token);
                }
                else
                    return download.Copy(token);
            }
            catch (System.IO.FileNotFoundException fexp)
            {
                Utilities.Logger.WriteLine("[FileNotFoundException] " + strOnlyFileName + " " + fexp.Message + Environment.NewLine + fexp.StackTrace);
                token.Result = Result.Failure;
                token.Message = fexp.Message;
                return token;
            }
            catch (UnauthorizedAccessException uaEx)
            {
                Utilities.Logger.WriteLine("[UnauthorizedAccessException] " + strOnlyFileName + " " + uaEx.Message + Environment.NewLine + uaEx.StackTrace);
                token.Result = Result.Failure;
                token.Message = uaEx.Message;
                return token;
            }
            catch (System.Net.WebException wExp)
            {
                Utilities.Logger.WriteLine("[WebException] " + strOnlyFileName + " " + wExp.Message + Environment.NewLine + wExp.StackTrace);
                token.Result = Result.Error;
                token.Message = wExp.Message;
                return token;
            }
            catch (ArgumentException argExp)
            {
                Utilities.Logger.WriteLine("[ArgumentException] " + strOnlyFileName + " " + argExp.Message + Environment.NewLine + argExp.StackTrace);
                token.Result = Result.Failure;
                token.Message = argExp.Message;
                return token;
            }
            catch (NotSupportedException NotSuppExp)
            {
                Utilities.Logger.WriteLine("[NotSupportedException] " + strOnlyFileName + " " + NotSuppExp.Message + Environment.NewLine + NotSuppExp.StackTrace);
                token.Result = Result.Failure;
                token.Message = NotSuppExp.Message;
                return token;
            }
            catch (System.IO.IOException ioExp)
            {
                Utilities.Logger.WriteLine("[IOException] " + strOnlyFileName + " " + ioExp.Message + Environment.NewLine + ioExp.StackTrace);
                token.Result = Result.Error;
                token.Message = ioExp.Message;
                return token;
            }
            catch (System.Exception exp)
            {
                Utilities.Logger.WriteLine("[Exception] " + strOnlyFileName + " " + exp.Message + Environment.NewLine + exp.StackTrace);
                token.Result = Result.Error;
                token.Message = exp.Message;
                return token;
            }
        }

        /// <summary>
        /// This is the synchronous retry loop. It returns null when either path fails the relative
        /// path check.
        /// </summary>
        private Token DownloadFileHelper(string strSource, string strDestination, ProtocolPolicy policy)
        {
            if (Utilities.FileIOOperations.ContainsInvalidRelativePath(strSource) || Utilities.FileIOOperations.ContainsInvalidRelativePath(strDestination))
                return null;
            List<Protocol> lstTried = new List<Protocol>();
            Token token = new Token("Download Started", Result.Started, strSource, strDestination, policy, null);
            Utilities.Logger.WriteLine("[Downloader - File Started - " + token.SourcePath + " ]");
            //repeatedly with a delay of Delay seconds 
            for (int i = 1; i <= policy.RetryCount; i++)
            {
                //using each protocol
                foreach (Protocol protocol in policy.Protocols)
                {
                    //protocal wasn't used before
                    if (!lstTried.Contains(protocol))
                    {
                        string strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} ]", protocol, i, token.SourcePath);
                        Utilities.Logger.WriteLine(strLog);
                        token = Download(token, protocol,false);
                        // Success, Cancelled and FatalError stop all retries at once, so a failed
                        // signature check is never retried over another protocol.
                        if ((token.Result == Result.Success) || (token.Result == Result.Cancelled) || (token.Result == Result.FatalError))
                        {
                            strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} - Bytes Downloaded: {5} - Result: {3} ({4}) ]", protocol, i, token.SourcePath, token.Result, token.Message, token.BytesDownloaded);
                            Utilities.Logger.WriteLine(strLog);
                            return token;
                        }
                        if (token.Result == Result.Failure)
                        {
                            //Add the protocol to list of tries
                            lstTried.Add(protocol);
                        }
                        strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} - Bytes Downloaded: {5} - Result: {3} ({4}) ]", protocol, i, token.SourcePath, token.Result, token.Message, token.BytesDownloaded);
                        Utilities.Logger.WriteLine(strLog);
                        //Wait for Delay seconds before retrying
                        System.Threading.Thread.Sleep(policy.Delay * 1000);
                    }
                }
            }
            return token;
        }
        
        private delegate void FileDownloadCompletedDelegate(Token token);
        /// <summary>
        /// The event is fired after download operation is completed.
        /// </summary>
        public event DownloadFileCompletedDelegate FileDownloadCompleted;

        /// <summary>
        /// The event is fired when a download starts or is cancelled.
        /// </summary>
        public event DownloadStateChangedDelegate DownloadStateChangedEvent;

        /// <summary>
        /// This is the asynchronous version of the retry loop, run on a worker thread. The finally
        /// block always raises either the cancel event or the completion event, so every dequeued
        /// token reports back once.
        /// </summary>
        private void DownloadFileAsyncHelper(Token token)
        {
            ProtocolPolicy policy = token.ProtocolPolicy;
            // Specifies that the token has gone through all the protocols 
            List<Protocol> lstProtocolAttempts = new List<Protocol>();
            try
            {
                if (m_bCancel)
                {
                    token.Message = "Download Canceled";
                    token.Result = Result.Cancelled;
                    return;
                }
                Utilities.Logger.WriteLine("[Downloader - File Started - " + token.SourcePath + " ]");
                // Download Started
                if (DownloadStateChangedEvent != null)
                {
                    token.Result = Result.Started;
                    // Events are raised with BeginInvoke, so handlers run on thread pool threads
                    // and do not block the transfer. A multicast delegate cannot be called this
                    // way, so each subscriber is invoked on its own.
                    foreach (DownloadStateChangedDelegate handler in DownloadStateChangedEvent.GetInvocationList())
                        handler.BeginInvoke(token, null, null);
                }
                //repeatedly with a delay of Delay Seconds  
                for (int i = 1; i <= policy.RetryCount; i++)
                {
                    // Protocol Priority
                    foreach (Protocol protocol in policy.Protocols)
                    {
                        // If the current protocol was attempted already, the protocol should not be tried again
                        if (!lstProtocolAttempts.Contains(protocol))
                        {
                            // Log the attempted protocol
                            string strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} ]", protocol, i, token.SourcePath);
                            Utilities.Logger.WriteLine(strLog);
                            // Invoke the protocol specific download routine
                            token = Download(token, protocol,true);
                            // Download finished or FatalError, then just return from the function
                            if ((token.Result == Result.Success) || (token.Result == Result.Cancelled) || (token.Result == Result.FatalError))
                            {
                                strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} - Bytes Downloaded: {5} - Result: {3} ({4}) ]", protocol, i, token.SourcePath, token.Result, token.Message, token.BytesDownloaded);
                                Utilities.Logger.WriteLine(strLog);
                                return;
                            }

                            // The current protocol has failed. So  add the protocol to the list of attempted protocols
                            if (token.Result == Result.Failure)
                                lstProtocolAttempts.Add(protocol);
                            strLog = string.Format("[Downloader - Protocol {0} - Attempt {1} - {2} - Bytes Downloaded: {5} - Result: {3} ({4}) ]", protocol, i, token.SourcePath, token.Result, token.Message, token.BytesDownloaded);
                            Utilities.Logger.WriteLine(strLog);
                            // Wait for Delay seconds before retrying
                            System.Threading.Thread.Sleep(policy.Delay * 1000);
                        }
                    }    // End of *foreach protocol*
                }    // End of *for iteration*

            }
            finally
            {
                if (token.Result == Result.Cancelled)
                {
                    token.Message = string.Format("Download Cancelled: File '{0}'", token.SourcePath);
                    Utilities.Logger.WriteLine("[Downloader - File Cancelled - " + token.SourcePath + " ]");
                    if (DownloadStateChangedEvent != null)
                    {
                        foreach (DownloadStateChangedDelegate handler in DownloadStateChangedEvent.GetInvocationList())
                            handler.BeginInvoke(token, null, null);
                    }
                }
                else
                {
                    // For a finished token, its bytes move from the live per-download sum into the
                    // running total before the entry is removed, so TotalBytesDownloaded does not
                    // drop.
                    lock (m_hashDownloads)
                    {
                        if (m_hashDownloads.ContainsKey(token.TokenId))
                        {
                            totalFileBytesDownloaded += m_hashDownloads[token.TokenId].TotalBytesDownloaded;
                            m_hashDownloads.Remove(token.TokenId);
                        }
                    }
                    Utilities.Logger.WriteLine("[Downloader - File Completed - " + token.SourcePath+" : "+token.DestinationPath+" ]");
                    // DownloadFile Completed. So fire the DownloadFileCompleted event.
                    if (FileDownloadCompleted != null)
                    {
                        foreach (DownloadFileCompletedDelegate handler in FileDownloadCompleted.GetInvocationList())
                            handler.BeginInvoke(token, null, null);
                    }
                }
            }
        }
        #region Public Methods
        /// <summary>
        /// Copies a source file to a destination file using the default protocols and retrycount.
        /// This operation is executed synchronously.
        /// </summary>
        /// <param name="strSourceFile">Source file Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">Destination file Path.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFile(string strSourceFile, string strDestinationFile)
        {
            return DownloadFileHelper(strSourceFile, strDestinationFile, this.m_objProtocolPolicy);
        }
        /// <summary>
        /// Copies a source file to a destination file using the specified protocol and default retrycount.
        /// This operation is executed synchronously.
        /// </summary>
        /// <param name="strSourceFile">Source file Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">Destination file Path.</param>
        /// <param name="protocol">Specific protocol in which the file is copied around. The default protocols are not followed.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFile(string strSourceFile, string strDestinationFile, Protocol protocol)
        {
            ProtocolPolicy policy = new ProtocolPolicy(protocol, Defaults.DEFAULT_RETRY_COUNT);
            return DownloadFileHelper(strSourceFile, strDestinationFile, policy);
        }
        /// <summary>
        /// Asynchronously copies a source file to a destination file using the default protocol. The function returns
        /// immediately. FileDownloadCompleted event will be called when the operation is completed. 
        /// Cancel function can be called to abort the transfers. DownloadStateChangedEvent will be fired when the download starts or is cancelled.
        /// </summary>
        /// <param name="strSourceFile">Source file Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">Destination file Path.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, this.m_objProtocolPolicy, null);
        }
        /// <summary>
        /// Asynchronously copies a source file to a destination file using the default protocol. The function returns
        /// immediately. FileDownloadCompleted event will be called when the operation is completed. 
        /// Cancel function can be called to abort the transfers. DownloadStateChangedEvent will be fired when the download starts or is cancelled.
        /// </summary>
        /// <param name="strSourceFile">Source file Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">Destination file Path.</param>
        /// <param name="userToken">A Custom data attached with each download operations.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile, object userToken)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, this.m_objProtocolPolicy, userToken);
        }



        /// <summary>
        /// Asynchronously copies a source file to a destination file using the specified protocol. The function returns
        /// immediately. FileDownloadCompleted event will be called when the operation is completed. 
        /// Cancel function can be called to abort the transfers. DownloadStateChangedEvent will be fired when the download starts or is cancelled.
        /// </summary>
        /// <param name="strSourceFile">Source file Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">Destination file Path.</param>
        /// <param name="protocol">Specific protocol in which the file is copied around.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile,Protocol protocol)
        {
            return DownloadFileAsync(strSourceFile, strDestinationFile, new ProtocolPolicy(protocol, Defaults.DEFAULT_RETRY_COUNT),null);
        }
        /// <summary>
        /// The actual download routine executed by all the asynchronous public methods
        /// </summary>
        /// <param name="strSourceFile">The Source Path. Supports http, https, ftp, file protocols</param>
        /// <param name="strDestinationFile">The Destination Path.</param>
        /// <param name="protocolPolicy">ProtocolPolicy Object specifying the protocols and transfer methods in which file has to be downloaded</param>
        /// <param name="userToken">A Custom data attached with each download operations.</param>
        /// <returns>Token Object</returns>
        public Token DownloadFileAsync(string strSourceFile, string strDestinationFile, ProtocolPolicy protocolPolicy, object userToken)
        {
            // A path that fails the relative path check returns null and queues nothing.
            if (Utilities.FileIOOperations.ContainsInvalidRelativePath(strSourceFile) || Utilities.FileIOOperations.ContainsInvalidRelativePath(strDestinationFile))
                return null;
            // Empty paths are refused here, on the caller's thread, and not on a worker.
            if (String.IsNullOrEmpty(strSourceFile)) 
                throw new ArgumentNullException("Source Path");
            if (String.IsNullOrEmpty(strDestinationFile)) 
                throw new ArgumentNullException("Destination Path");
            Token token = null;
            ProtocolPolicy policy = null;
            // A null policy falls back to a new default policy with every protocol, and not to the
            // instance policy.
            if (protocolPolicy != null)
            {
                policy = protocolPolicy;
            }
            else
            {
                policy = new ProtocolPolicy();
            }
            token = new Token("File Queued", Result.Queued, strSourceFile, strDestinationFile, policy, userToken);
            token.TokenId = Token.GetUniqueId();

            this.EnqueueToken(token);
            return token;
        }
        /// <summary>
        /// Cancels all the file transfer that is currently executing including all the asynchronous download requests.
        /// </summary>
        public void Cancel()
        {
            // The queue lock is held while threads are aborted, so no worker can dequeue; the
            // download lock is not, since a worker's finally block needs it before it can abort.
            m_bCancel = true;
            lock (this.m_queueTokens)
            {
                this.KillAllDownloadThreads();
                lock (this.m_hashDownloads)
                {
                    this.m_hashDownloads.Clear();
                }
                this.m_queueTokens.Clear();
                // The count is set to zero directly because aborted workers never reach their own
                // decrement.
                this.m_threadCount.Count = 0;
            }
            // The flag is cleared again before returning, so later requests start normally.
            m_bCancel = false;
        }
        #endregion

        private void KillAllDownloadThreads()
        {
            foreach (Thread thr in m_lstThreads)
            {
                if (thr.IsAlive)
                    thr.Abort();
            }
        }

        #region Public Properties
        /// <summary>
        /// Get or sets the maximum number of simultaneous connections between remote servers and local machine
        /// </summary>
        public int MaxConnections
        {
            get { return m_iMaxConnections; }
            set { m_iMaxConnections = value; }
        }

        /// <summary>
        /// This reports the file name of the first active download, or the last name seen when none
        /// is running, and an empty string before any download.
        /// </summary>
        public string CurrentFileName
        {
            get
            {
                DownloadBase download = null;
                lock (m_hashDownloads)
                {
                    if (m_hashDownloads.Count > 0)
                    {
                        download = m_hashDownloads.Values.FirstOrDefault();
                        if (download != null)
                        {
                            this.currentFileName = download.CurrentFileName;
                        }
                    }
                }
                return this.currentFileName ?? string.Empty;
            }
        }

        public long TotalBytesDownloaded
        {
            get
            {
                // The sum covers the downloads still running; the completed total is added under
                // the same lock.
                lock (m_hashDownloads)
                {
                    this.totalBytesDownloaded = m_hashDownloads.Values.Sum(down => down.TotalBytesDownloaded);
                    return totalBytesDownloaded + totalFileBytesDownloaded;
                }
            }
        }
        private long totalBytesDownloaded;
        private long totalFileBytesDownloaded;
        private string currentFileName;
        #endregion
    }
}
