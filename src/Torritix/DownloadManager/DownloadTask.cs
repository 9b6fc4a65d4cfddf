/*
 * Downloads one file described by a Token, trying each transport of a protocol policy in order and
 * repeating the round up to the policy's retry count. Download decides after each attempt whether
 * to stop, drop a protocol or retry. TryDownload resolves the destination and the expected size.
 * ProcessDownload streams the source into a temporary file through CopyStreamToStream, checks
 * size, MD5 and the security verifier, then copies the file to the destination. One Token is
 * mutated and passed back up through every level, and a single cancel flag is polled between
 * steps. Proxy supplies the shared proxy for FTP and HTTP requests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using Interfaces.Applications.Objects;
using TorritixSecurityManager;
using Utilities.PDK;
using Utilities;
using Torritix.ClientSystemUpdate.Logging;

namespace Torritix.DownloadManager
{
    public class DownloadTask
    {
        #region Fields (4) 

        /// <summary>
        /// Set by Cancel and polled by Download, ProcessDownload and CopyStreamToStream between
        /// steps. Download clears it on entry, so a Cancel made before Download starts has no
        /// effect on that call.
        /// </summary>
        bool _isCancelRequested;
        /// <summary>
        /// Supplies the ordered Protocols list, the RetryCount and the Delay slept after each
        /// unsuccessful attempt.
        /// </summary>
        IProtocolPolicy _protocolPolicy;
        /// <summary>
        /// Verifier run on the temporary file; a false result makes the attempt a FatalError with
        /// DownloadFileSignatureInvalid.
        /// </summary>
        ISecurity _security;
        Logger _logger = new Logger();

        #endregion Fields 

        #region Constructors (4) 

        /// <summary>
        /// Every constructor goes through Init. When no policy is given it is taken from
        /// ProtocolPolicy.Setting, and when no verifier is given an UnSecure instance is used.
        /// </summary>
        public DownloadTask()
        {
            Init(ProtocolPolicy.Setting, new UnSecure());
        }

        public DownloadTask(ISecurity iSecurity)
        {
            Init(ProtocolPolicy.Setting, iSecurity);
        }

        public DownloadTask(IProtocolPolicy protocolPolicy)
        {
            Init(protocolPolicy, new UnSecure());
        }

        public DownloadTask(IProtocolPolicy protocolPolicy, ISecurity iSecurity)
        {
            Init(protocolPolicy, iSecurity);
        }

        #endregion Constructors 

        #region Methods (11) 

        // Public Methods (4) 

        /// <summary>
        /// Finalizes an instance of the DownloadTask class.
        /// </summary>
        /// <remarks>Destructor will attempt to stop the download thread if not already closed</remarks>
        ~DownloadTask()
        {
            // Only sets the cancel flag; it closes no streams or files itself.
            this.Cancel();
        }

        /// <summary>
        /// Attempts to cancel the download task
        /// </summary>
        public void Cancel()
        {
            // Cancellation is cooperative. The flag is checked only at fixed points: at the start
            // of each round, after each retry delay, before each read chunk, and before and after
            // the copy to the destination. A read or verification already in progress therefore
            // finishes first.
            _isCancelRequested = true;
        }

        /// <summary>
        /// Attempts a download according to the defined credentials and protocols
        /// </summary>
        /// <param name="token">Token associated with the resource executing the download</param>
        /// <returns>Updated token with result information</returns>
        public Token Download(Token token)
        {
            #region Check Input

            // Null or empty paths, and paths the helper flags as back references, are rejected
            // before any result state on the token changes.
            if (string.IsNullOrEmpty(token.SourcePath))
            {
                throw new ArgumentNullException("Source Path");
            }

            if (string.IsNullOrEmpty(token.DestinationPath))
            {
                throw new ArgumentNullException("Destination Path");
            }

            if (FileIOOperations.ContainsInvalidRelativePath(token.SourcePath))
            {
                throw new ArgumentException("Token source path contains back references");
            }

            if (FileIOOperations.ContainsInvalidRelativePath(token.DestinationPath))
            {
                throw new ArgumentException("Token destination path contains back references");
            }

            #endregion Check Input

            // Reset here so that a cancel left over from a previous call does not abort this one.
            // failedProtocols collects the protocols excluded for the rest of this call.
            _isCancelRequested = false;
            LogEntry logEntry = null;
            var message = string.Empty;
            var failedProtocols = new List<Protocol>();
            // Seeded with every policy protocol so the final summary names each of them, even ones
            // never attempted, which show empty text after the colon. A protocol listed twice in
            // the policy makes Add throw.
            var messages = new Dictionary<Protocol, string>();
            foreach (var protocol in _protocolPolicy.Protocols)
            {
                messages.Add(protocol, string.Empty);
            }

            //Log the download attempt
            logEntry = new LogEntry();
            logEntry.Level = LogLevel.Verbose;
            logEntry.Message = "Starting Download Execution";
            logEntry.Data.Add("Token", token.TokenId);
            logEntry.Data.Add("File", token.SourcePath);
            _logger.WriteToLog(logEntry);

            // Rounds run with retry from 1 to RetryCount, and within a round each protocol not yet
            // marked failed is tried once, in policy order. With a RetryCount of 0 or less no
            // attempt is made: the token comes back still Started, with a message listing every
            // protocol with empty text.
            token.Result = Result.Started;
            token.FailureCode = FailureCode.NoError;

            //Try downloading no more that the number of times defined in the retry count
            for (int retry = 1; retry <= _protocolPolicy.RetryCount; retry++)
            {
                //Cancelation Check
                if (_isCancelRequested)
                {
                    // A cancel seen at the start of a round returns without another attempt. The
                    // message is a fixed text instead of the per-protocol summary.
                    token.Message = "Download Canceled";
                    token.Result = Result.Cancelled;
                    token.FailureCode = FailureCode.NoError;

                    logEntry = new LogEntry();
                    logEntry.Level = LogLevel.Debug;
                    logEntry.Message = "Download Execution Complete";
                    logEntry.Data.Add("Token", token.TokenId);
                    logEntry.Data.Add("File", token.SourcePath);
                    logEntry.Data.Add("Result", token.Result.ToString());
                    logEntry.Data.Add("Message", token.Message);
                    logEntry.Data.Add("BytesDownloaded", token.BytesDownloaded.ToString());
                    _logger.WriteToLog(logEntry);

                    return token;
                }

                //Try all specified protocols in order
                foreach (var protocol in _protocolPolicy.Protocols)
                {
                    // Protocols that returned Failure are skipped in later rounds; protocols that
                    // returned Error stay eligible.
                    if (!failedProtocols.Contains(protocol))
                    {
                        //Log the download attempt
                        logEntry = new LogEntry();
                        logEntry.Level = LogLevel.Debug;
                        logEntry.Message = "New Download Attempt";
                        logEntry.Data.Add("Token", token.TokenId);
                        logEntry.Data.Add("File", token.SourcePath);
                        logEntry.Data.Add("Protocol", protocol.ToString());
                        logEntry.Data.Add("Attempt", retry.ToString());
                        _logger.WriteToLog(logEntry);

                        //Attempt a download with the defined protocol
                        token = TryDownload(token, protocol);

                        //Return the result on success/bad success
                        if ((token.Result == Result.Success) ||
                            (token.Result == Result.Cancelled) ||
                            (token.Result == Result.FatalError))
                        {
                            //Log the completion (on failure execution falls through this loop)
                            logEntry = new LogEntry();
                            // Success, Cancelled and FatalError end the whole call at once,
                            // without the retry delay. Error and Failure fall through to be
                            // recorded, and are then retried or excluded.
                            logEntry.Level = LogLevel.Debug;
                            logEntry.Message = "Download Execution Complete";
                            logEntry.Data.Add("Token", token.TokenId);
                            logEntry.Data.Add("File", token.SourcePath);
                            logEntry.Data.Add("Protocol", protocol.ToString());
                            logEntry.Data.Add("Attempt", retry.ToString());
                            logEntry.Data.Add("Result", token.Result.ToString());
                            logEntry.Data.Add("Message", token.Message);
                            logEntry.Data.Add("Code", token.FailureCode.ToString());
                            logEntry.Data.Add("BytesDownloaded", token.BytesDownloaded.ToString());
                            _logger.WriteToLog(logEntry);

                            //Update the message to indicate all protocol/method information and all messages
                            message = token.Message;

                            // For FatalError the per-protocol summary replaces the message, with
                            // this protocol's text stored first so it is included. Success and
                            // Cancelled keep TryDownload's own message.
                            if (token.Result == Result.FatalError)
                            {
                                //Remove the fatal error reporting protocol from the protocol failure messages
                                //as all other protocols failure messages preceeded the fatal error message
                                messages[protocol] = token.Message;
                                message = string.Empty;
                                foreach (var item in messages)
                                {
                                    message = message + String.Format("{0}: {1}", item.Key, item.Value.TrimEnd(new[] { '\r', '\n', ' ', '\t' })) + Environment.NewLine;
                                }

                            }

                            token.Message = message;
                            return token;
                        }

                        //Download implementation reported a non-communication\download related issue with the protocol
                        //remove from retires
                        if (token.Result == Result.Failure)
                        {
                            // Failure is what TryDownload reports for a missing source, a bad
                            // path, denied access or an unsupported request, so the protocol is
                            // dropped for the remaining rounds.
                            failedProtocols.Add(protocol);
                            messages[protocol] = token.Message;
                        }

                        //Log the download attempt
                        logEntry = new LogEntry();
                        logEntry.Level = LogLevel.Debug;
                        logEntry.Message = "Download Attempt Result";
                        logEntry.Data.Add("Token", token.TokenId);
                        logEntry.Data.Add("File", token.SourcePath);
                        logEntry.Data.Add("Protocol", protocol.ToString());
                        logEntry.Data.Add("Attempt", retry.ToString());
                        logEntry.Data.Add("Result", token.Result.ToString());
                        logEntry.Data.Add("Message", token.Message);
                        logEntry.Data.Add("Code", token.FailureCode.ToString());
                        logEntry.Data.Add("BytesDownloaded", token.BytesDownloaded.ToString());
                        _logger.WriteToLog(logEntry);

                        //Report failure results and continue
                        messages[protocol] = token.Message;
                        // The delay follows every Error or Failure attempt, including the final
                        // attempt of the final round, before moving to the next protocol or round.
                        Thread.Sleep(_protocolPolicy.Delay);

                        //Cancelation Check
                        if (_isCancelRequested)
                        {
                            // A cancel raised during the delay is honoured here, before the next
                            // protocol is tried, instead of waiting for the next round.
                            token.Message = "Download Cancelled";
                            token.Result = Result.Cancelled;
                            token.FailureCode = FailureCode.NoError;

                            logEntry = new LogEntry();
                            logEntry.Level = LogLevel.Debug;
                            logEntry.Message = "Download Execution Complete";
                            logEntry.Data.Add("Token", token.TokenId);
                            logEntry.Data.Add("File", token.SourcePath);
                            logEntry.Data.Add("Result", token.Result.ToString());
                            logEntry.Data.Add("Message", token.Message);
                            logEntry.Data.Add("BytesDownloaded", token.BytesDownloaded.ToString());
                            _logger.WriteToLog(logEntry);

                            return token;
                        }
                    }
                }
            }

            //Log the completion
            logEntry = new LogEntry();
            // Reached when no attempt produced a terminal result. Result and FailureCode remain
            // those of the last attempt made, which is Error or Failure.
            logEntry.Level = LogLevel.Debug;
            logEntry.Message = "Download Execution Complete";
            logEntry.Data.Add("Token", token.TokenId);
            logEntry.Data.Add("File", token.SourcePath);
            logEntry.Data.Add("Result", token.Result.ToString());
            logEntry.Data.Add("Message", token.Message);
            logEntry.Data.Add("Code", token.FailureCode.ToString());
            logEntry.Data.Add("BytesDownloaded", token.BytesDownloaded.ToString());
            _logger.WriteToLog(logEntry);

            //Update the message to indicate all protocol/method information and all messages
            message = string.Empty;
            foreach (var item in messages)
            {
                // One line per protocol, in the form "Protocol: text", with trailing spaces, tabs
                // and line breaks trimmed. Example: with policy [Http, Ftp] and RetryCount 2,
                // where Ftp returns Failure in round 1 and Http returns Error in both rounds,
                // round 2 tries only Http. The message then holds the last Http text and the Ftp
                // text, each on its own line.
                message = message + String.Format("{0}: {1}", item.Key, item.Value.TrimEnd(new[] { '\r', '\n', ' ', '\t' })) + Environment.NewLine;
            }

            token.Message = message;
            return token;
        }

        /// <summary>
        /// Returns the file size of a given resource
        /// </summary>
        /// <param name="sourceFile">File/path to query</param>
        /// <returns>File size, or 0 when it cannot be determined</returns>
        public long TryGetSize(string sourceFile)
        {
            LogEntry logEntry;

            // Returns 0 without querying when the helper flags a back reference. This is the same
            // value returned when every protocol fails, so the result alone does not tell the two
            // cases apart.
            if (FileIOOperations.ContainsInvalidRelativePath(sourceFile))
            {
                logEntry = new LogEntry();
                logEntry.Level = LogLevel.Verbose;
                logEntry.Message = "Invalid file path specification";
                logEntry.Data.Add("File", sourceFile);
                _logger.WriteToLog(logEntry);
                return 0;
            }

            // The first protocol whose query does not throw decides the result, even if it reports
            // a length of 0. Exceptions are logged with the file and protocol, and the next
            // protocol is tried.
            foreach (var protocol in _protocolPolicy.Protocols)
            {
                try
                {
                    var size = QueryByteSize(sourceFile, protocol);
                    return size;
                }
                catch (Exception ex)
                {
                    ex.Data.Add("File", sourceFile);
                    ex.Data.Add("Protocol", protocol.ToString());
                    _logger.WriteToLog(ex);
                    continue;
                }
            }

            return 0;
        }

        // Private Methods (7) 

        /// <summary>
        /// Stores the protocol policy and security verifier used by this task
        /// </summary>
        /// <param name="protocolPolicy">Protocols, retry count and delay to use</param>
        /// <param name="iSecurity">Verifier applied to downloaded files</param>
        private void Init(IProtocolPolicy protocolPolicy, ISecurity iSecurity)
        {
            _protocolPolicy = protocolPolicy;
            _isCancelRequested = false;
            _security = iSecurity;
        }

        /// <summary>
        /// Handles the loop underneath the Download Method
        /// </summary>
        /// <param name="token">Token object to encapsulat information regarding execution</param>
        /// <param name="protocol">Protocol to use when attempting download</param>
        /// <returns>Updated token with result information</returns>
        private Token TryDownload(Token token, Protocol protocol)
        {
            // Each attempt starts from NoError, whatever code an earlier attempt left behind.
            token.FailureCode = FailureCode.NoError;
            #region Ensure destination exists

            try
            {
                var sourceFilename = token.SourcePath;
                var destinationPath = String.Empty;
                var destinationPresent = false;
                var fileName = String.Empty;
                var destinationFolder = String.Empty;

                //take Source path and extract file name from it 
                fileName = Path.GetFileName(token.SourcePath);
                // If the destination already ends in the source's file name, it is taken as the
                // full target file path; otherwise it is treated as a folder and the source file
                // name is appended. Example: source \\srv\share\a.zip with destination C:\dl gives
                // C:\dl\a.zip, while a destination of C:\dl\a.zip stays as it is.
                if (Path.GetFileName(token.DestinationPath) == fileName)
                {
                    destinationPresent = true;
                }

                if (destinationPresent)
                {
                    //take sourceName as Destination path name
                    destinationPath = token.DestinationPath;

                    destinationFolder = Path.GetDirectoryName(token.DestinationPath);
                }
                else
                {
                    //take source filename and add to destination path 
                    destinationPath = Path.Combine(token.DestinationPath, fileName);
                    destinationFolder = token.DestinationPath;
                }

                // The resolved path is written back to the token. On later attempts its file name
                // already matches, so the name is not appended a second time.
                token.DestinationPath = destinationPath;



                var destinationDir = new DirectoryInfo(destinationFolder);
                // Create also builds any missing parent folders of the destination folder.
                if (!destinationDir.Exists)
                {
                    destinationDir.Create();
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                _logger.WriteToLog(ex);
                // Local folder problems are FatalError, which makes Download stop at once. The
                // folder is the same for every protocol, so trying the others would not help.
                token.Result = Result.FatalError;
                token.Message = "Access is denied while creating the destination folder";
                token.FailureCode = FailureCode.LocalAccessDenied;
                return token;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Token", token.TokenId);
                _logger.WriteToLog(ex);
                token.Result = Result.FatalError;
                token.Message = ex.Message;
                token.FailureCode = FailureCode.UnknownError;
                return token;
            }

            #endregion Ensure destination exists

            #region Download the file

            try
            {
                //query the source file size
                if (token.BytesSize <= 0)
                {
                    // A size supplied by the caller, or found by an earlier attempt, is kept. Only
                    // a value of 0 or less triggers a query with the current protocol, and any
                    // exception it throws is handled by the catches below.
                    token.BytesSize = QueryByteSize(token.SourcePath, protocol);
                }

                return ProcessDownload(token, protocol);
            }
            catch (FileNotFoundException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                // A missing source file or folder, denied access, bad arguments and unsupported
                // paths map to Failure, so Download drops this protocol. FileNotFoundException
                // also covers the file-name check on responses in OpenSourceStream and
                // QueryByteSize.
                token.Result = Result.Failure;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (DirectoryNotFoundException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                token.Result = Result.Failure;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (UnauthorizedAccessException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                token.Result = Result.Failure;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (WebException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                // WebException, the remaining IOExceptions and any other exception map to Error,
                // which Download retries in later rounds.
                token.Result = Result.Error;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (ArgumentException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                // This catch also takes subclasses of ArgumentException, such as
                // ArgumentNullException.
                token.Result = Result.Failure;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (NotSupportedException ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                token.Result = Result.Failure;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (IOException ex)
            {
                // IOException is caught after its subclasses FileNotFoundException and
                // DirectoryNotFoundException, so only other I/O errors reach this retryable Error
                // branch.
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                token.Result = Result.Error;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Token", token.TokenId);
                ex.Data.Add("File", GetProtocolPath(token.SourcePath, protocol));
                ex.Data.Add("Protocol", protocol.ToString());
                _logger.WriteToLog(ex);
                token.Result = Result.Error;
                token.FailureCode = FailureCode.UnknownError;
                token.Message = ex.Message;
                return token;
            }

            #endregion Download the file
        }

        /// <summary>
        /// Processes the actual copying and checking of downloaded files
        /// </summary>
        /// <param name="token">Token object to encapsulat information regarding execution</param>
        /// <param name="protocol">Protocol to use when attempting download</param>
        /// <returns>Updated token with result information</returns>
        private Token ProcessDownload(Token token, Protocol protocol)
        {
            //Unique temp path
            var tempFile = Path.Combine(TemporaryDirectory.BaseTempDirectory, Path.ChangeExtension(Path.GetRandomFileName(), ".tmp"));

            // The temporary file gets a random name under BaseTempDirectory, so each attempt
            // writes a fresh file. The destination is touched only after every check has passed.
            try
            {
                // The counter is reset for each attempt, so BytesDownloaded reflects only the
                // current attempt and bytes from a partial earlier attempt cannot inflate the size
                // comparison.
                token.ResetBytesDownloaded();
                bool downloadSucess = false;

                LogEntry logEntry = new LogEntry();
                logEntry.Level = LogLevel.Verbose;
                logEntry.Message = "Opening Process Streams";
                logEntry.Data.Add("Token", token.TokenId);
                logEntry.Data.Add("Source", GetProtocolPath(token.SourcePath, protocol));
                logEntry.Data.Add("Destination", tempFile);
                _logger.WriteToLog(logEntry);

                //Create Source stream
                using (var readStream = OpenSourceStream(token, protocol))
                {
                    //Create destination file stream
                    using (var writeStream = new FileStream(tempFile, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        logEntry = new LogEntry();
                        logEntry.Level = LogLevel.Verbose;
                        logEntry.Message = "Opened Streams Successful";
                        logEntry.Data.Add("Token", token.TokenId);
                        _logger.WriteToLog(logEntry);

                        // A null source stream, from a protocol that OpenSourceStream has no case
                        // for, is accepted by the using block and reported by CopyStreamToStream
                        // as an Error.
                        downloadSucess = CopyStreamToStream(readStream, writeStream, token);
                    }
                }

                //Verify the downloaded file size
                if (token.FailureCode == FailureCode.DownloadFileSizeMismatch)
                {
                    // A size mismatch is accepted only if the token carries an MD5 hash and the
                    // temporary file matches it. With no hash, or a non-matching one, the attempt
                    // becomes FatalError, which ends Download without trying other protocols.
                    // Other false returns from the copy (size limit, cancel, null stream) keep
                    // their own code and skip both this check and the copy.
                    if (token.MD5Hash.Length > 0 && Md5Hash.Verify(token.MD5Hash, tempFile))
                    {
                        downloadSucess = true;
                    }
                    else
                    {
                        token.Message = String.Format("MD5 checksum verification failed for {0} ", GetProtocolPath(token.SourcePath, protocol));
                        token.Result = Result.FatalError;
                        token.FailureCode = FailureCode.DownloadFileMD5Mismatch;
                    }
                }

                if (downloadSucess)
                {
                    //Verify the signature on the component
                    if (!_security.Verify(tempFile))
                    {
                        // Security verification runs on the temporary file before the copy, so a
                        // file that fails it never reaches the destination.
                        token.Message = String.Format("Security verification failed for {0} ", GetProtocolPath(token.SourcePath, protocol));
                        token.Result = Result.FatalError;
                        token.FailureCode = FailureCode.DownloadFileSignatureInvalid;
                    }
                    else
                    {
                        // This is the last cancel check before the destination is overwritten;
                        // past it, the copy goes ahead.
                        if (_isCancelRequested)
                        {
                            token.Message = "Download Cancelled";
                            token.Result = Result.Cancelled;
                            token.FailureCode = FailureCode.NoError;
                            return token;
                        }

                        // Overwrites any existing destination file of the same name, then clears
                        // the read-only attribute on the copy.
                        File.Copy(tempFile, token.DestinationPath, true);

                        // Clear the read-only attribute on the copied file
                        File.SetAttributes(token.DestinationPath,File.GetAttributes(token.DestinationPath) & ~FileAttributes.ReadOnly);

                        token.Message = String.Format("{0} was successfully downloaded to {1}", GetProtocolPath(token.SourcePath, protocol), token.DestinationPath);
                        token.Result = Result.Success;
                        token.FailureCode = FailureCode.NoError;
                    }
                }

                //Cancelation Check
                if (_isCancelRequested)
                {
                    // A cancel that arrives during verification or the copy still turns the result
                    // into Cancelled, even though the destination may already hold the new file.
                    token.Message = "Download Cancelled";
                    token.Result = Result.Cancelled;
                    token.FailureCode = FailureCode.NoError;
                }

                return token;


            }
            finally
            {
                //Clean us the downloaded files
                try
                {
                    // Runs on every exit, including exceptions passed up to TryDownload.
                    // Attributes are set to Normal first so that a read-only temporary file can
                    // still be deleted.
                    if (Directory.Exists(Path.GetDirectoryName(tempFile)))
                    {
                        if (File.Exists(tempFile))
                        {
                            File.SetAttributes(tempFile, FileAttributes.Normal);
                            File.Delete(tempFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cleanup errors are only logged, so they never replace the attempt's result
                    // or an exception already propagating.
                    ex.Data.Add("Token", token.TokenId);
                    ex.Data.Add("TempFile", tempFile);
                    _logger.WriteToLog(ex);
                }
            }
        }

        /// <summary>
        /// Handles the data transfering between source and destination streams
        /// </summary>
        /// <param name="readStream">Source stream</param>
        /// <param name="writeStream">Destination stream</param>
        /// <param name="token">Token object to encapsulate information regarding execution</param>
        /// <returns>true/false success</returns>
        private bool CopyStreamToStream(Stream readStream, Stream writeStream, Token token)
        {
            // 1024 * 16 = 16384 bytes per read with the current CHUNK_SIZE.
            int bufferSize = 1024 * Defaults.CHUNK_SIZE; //Default to 16k chunks
            byte[] buffer = null;
            int bytesRead = 0;
            long downloadSize = 0;

            do
            {
                //Check the max allowed size
                if (downloadSize > Defaults.MAX_DOWNLOAD_SIZE)
                {
                    // The limit is checked before each read against the bytes already written, so
                    // the copy stops on the first check after the total passes MAX_DOWNLOAD_SIZE,
                    // at most one chunk over. The Error result leaves the protocol eligible in
                    // later rounds.
                    token.Message = "Download exceeded max allowed file size";
                    token.Result = Result.Error;
                    token.FailureCode = FailureCode.MaxDownloadSizeExceeded;
                    return false;
                }

                //Cancelation Check
                if (_isCancelRequested)
                {
                    // A cancel during the copy leaves a partial temporary file, which
                    // ProcessDownload's finally block deletes.
                    token.Message = "Download Cancelled";
                    token.Result = Result.Cancelled;
                    token.FailureCode = FailureCode.NoError;
                    return false;
                }

                //Ensure the stream is good
                if (readStream == null)
                {
                    // Catches the null stream that OpenSourceStream returns for a protocol it has
                    // no case for.
                    token.Message = "Read stream bad or closed";
                    token.Result = Result.Error;
                    token.FailureCode = FailureCode.UnknownError;
                    return false;
                }

                //Copy Source to Destination
                buffer = new byte[bufferSize];
                // Read may return fewer bytes than requested. Only bytesRead bytes are written and
                // counted, and a return of 0 ends the loop as end of stream.
                bytesRead = readStream.Read(buffer, 0, bufferSize);
                if (bytesRead > 0)
                {
                    writeStream.Write(buffer, 0, bytesRead);
                    downloadSize += bytesRead;
                    token.AddBytesDownloaded(bytesRead);
                }

            } while (bytesRead > 0);

            //Verify the downloaded file size
            if (token.BytesDownloaded == token.BytesSize)
            {
                // Success needs the byte count to equal BytesSize exactly. Any reported size that
                // differs from the bytes actually read gives DownloadFileSizeMismatch, which
                // ProcessDownload accepts only through a matching MD5 hash.
                token.Message = "Success";
                token.Result = Result.Success;
                token.FailureCode = FailureCode.NoError;
                return true;
            }
            else
            {
                token.Message = "Download and expected file size mismatch";
                token.Result = Result.Error;
                token.FailureCode = FailureCode.DownloadFileSizeMismatch;
                return false;
            }
        }

        /// <summary>
        /// Attempts to open a given resource location returning a readable stream from that location
        /// </summary>
        /// <param name="token">Token object to encapsulat information regarding execution</param>
        /// <param name="protocol">The protocol to use when attempting to open the source stream</param>
        /// <returns>Stream</returns>
        private Stream OpenSourceStream(Token token, Protocol protocol)
        {
            Stream result = null;
            var path = GetProtocolPath(token.SourcePath, protocol);

            switch (protocol)
            {
                case Protocol.Filesystem:
                    {
                        // Opened read-only. A missing file or folder throws FileNotFoundException
                        // or DirectoryNotFoundException, which TryDownload maps to Failure.
                        result = new FileStream(path, FileMode.Open, FileAccess.Read);
                        break;
                    }
                case Protocol.Ftp:
                    {
                        FtpWebRequest Request = null;
                        FtpWebResponse enumResponse = null;

                        try
                        {
                            Request = (FtpWebRequest)(WebRequest.Create(path));
                            // Both timeouts are in milliseconds: 60 * 1000 = 60000.
                            // ReadWriteTimeout bounds reads on the response stream, and Timeout
                            // bounds obtaining the response.
                            Request.ReadWriteTimeout = Defaults.DOWNLOAD_READ_TIMEOUT_SEC * 1000; // msec
                            Request.Timeout = Defaults.DOWNLOAD_REQUEST_TIMEOUT_SEC * 1000;  // msec
                            Request.Proxy = DownloadManager.Proxy.WebProxy;
                            enumResponse = (FtpWebResponse)(Request.GetResponse());
                            var requestFileName = Path.GetFileName(Request.RequestUri.AbsolutePath);
                            var responseFileName = Path.GetFileName(enumResponse.ResponseUri.AbsolutePath);
                            // Compares only the final file names of the requested and answering
                            // URIs, case-sensitively. A response for a different file name is
                            // raised as FileNotFoundException, which TryDownload maps to Failure.
                            if (string.Compare(requestFileName, responseFileName) != 0)
                            {
                                throw new FileNotFoundException("The response recieved does not match the requested uri");
                            }

                            result = enumResponse.GetResponseStream();
                        }
                        catch
                        {
                            // The response is closed only on failure. On success its stream is
                            // returned and disposed by the using block in ProcessDownload.
                            if (null != enumResponse)
                                enumResponse.Close();
                            throw;
                        }

                        break;
                    }
                case Protocol.Http:
                    {
                        HttpWebRequest enumRequest = null;
                        HttpWebResponse enumResponse = null;

                        try
                        {
                            enumRequest = (HttpWebRequest)(WebRequest.Create(path));
                            enumRequest.ReadWriteTimeout = Defaults.DOWNLOAD_READ_TIMEOUT_SEC * 1000;  // msec
                            enumRequest.Timeout = Defaults.DOWNLOAD_REQUEST_TIMEOUT_SEC * 1000;  // msec
                            enumRequest.Proxy = DownloadManager.Proxy.WebProxy;

                            enumResponse = (HttpWebResponse)(enumRequest.GetResponse());
                            var requestFileName = Path.GetFileName(enumRequest.RequestUri.AbsolutePath);
                            var responseFileName = Path.GetFileName(enumResponse.ResponseUri.AbsolutePath);
                            // Same file-name check as the FTP branch; for HTTP the response URI
                            // reflects any redirect that was followed.
                            if (string.Compare(requestFileName, responseFileName) != 0)
                            {
                                throw new FileNotFoundException("The response recieved does not match the requested uri");
                            }

                            result = enumResponse.GetResponseStream();
                        }
                        catch
                        {
                            if (null != enumResponse)
                                enumResponse.Close();
                            throw;
                        }

                        break;
                    }
                default:
                    // Any other protocol yields null, which CopyStreamToStream reports as an
                    // Error.
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns a protocol specific path taken from an input path and a protocol
        /// </summary>
        /// <param name="path">UNC formated path containing file name</param>
        /// <param name="protocol">The protocol to use when attempting to open the source stream</param>
        /// <returns>Protocol specific path</returns>
        /// <remarks>Typically UNC pathing is the default style applied before processing,
        /// but when extending to support multiple transport mechanisms in DMs it is
        /// important to be able to create path references pointing to the resources</remarks>
        private string GetProtocolPath(string path, Protocol protocol)
        {
            // Surrounding whitespace is removed for every protocol; a protocol without a case
            // below is otherwise returned unchanged.
            path = path.Trim();

            switch (protocol)
            {
                case Protocol.Ftp:
                    {
                        path = path.Replace('\\', '/');
                        if (!path.StartsWith("ftp://", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (path.StartsWith("//", StringComparison.CurrentCultureIgnoreCase))
                                path = "ftp:" + path;
                            else
                                path = "ftp://" + path;
                        }
                        break;
                    }
                case Protocol.Http:
                    {
                        path = path.Replace('\\', '/');
                        if (!path.StartsWith("http://", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (path.StartsWith("//", StringComparison.CurrentCultureIgnoreCase))
                                path = "http:" + path;
                            else
                                path = "http://" + path;
                        }
                        break;
                    }
                case Protocol.Filesystem:
                    {
                        // Forward slashes become backslashes, so //srv/share/a.zip becomes the UNC
                        // path \\srv\share\a.zip.
                        path = path.Replace('/', '\\');
                        break;
                    }
            }

            return path;
        }

        /// <summary>
        /// Returns the file size of the file specified by protocol/path
        /// </summary>
        /// <param name="path">UNC formated path containing file name</param>
        /// <param name="protocol">The protocol to use when querying the size</param>
        /// <returns>File size</returns>
        /// <remarks>Typically UNC pathing is the default style applied before processing,
        /// but when extending to support multiple transport mechanisms in DMs it is
        /// important to be able to create path references pointing to the resources</remarks>
        private long QueryByteSize(string path, Protocol protocol)
        {
            var result = 0L;
            var newPath = GetProtocolPath(path, protocol);

            switch (protocol)
            {
                case Protocol.Ftp:
                    {

                        WebRequest sizeRequest = WebRequest.Create(newPath);
                        // SIZE is the FTP file-size query that FtpWebRequest sends, and the
                        // reply's size is exposed as ContentLength.
                        sizeRequest.Method = "SIZE";
                        sizeRequest.Timeout = Defaults.DOWNLOAD_REQUEST_TIMEOUT_SEC * 1000; // msec
                        sizeRequest.Proxy = DownloadManager.Proxy.WebProxy;

                        var sizeResponse = sizeRequest.GetResponse();
                        sizeResponse.Close();
                        result = sizeResponse.ContentLength;
                        break;
                    }
                case Protocol.Http:
                    {
                        WebRequest sizeRequest = WebRequest.Create(newPath);
                        // HEAD returns headers only, so no body is transferred and the size comes
                        // from Content-Length. When that header is missing, ContentLength is -1,
                        // which TryDownload treats as unknown and queries again on the next
                        // attempt.
                        sizeRequest.Method = "HEAD";
                        sizeRequest.Timeout = Defaults.DOWNLOAD_REQUEST_TIMEOUT_SEC * 1000;  // msec
                        sizeRequest.Proxy = DownloadManager.Proxy.WebProxy;

                        var sizeResponse = sizeRequest.GetResponse();
                        try
                        {
                            var requestFileName = Path.GetFileName(sizeRequest.RequestUri.AbsolutePath);
                            var responseFileName = Path.GetFileName(sizeResponse.ResponseUri.AbsolutePath);
                            // Same file-name check as OpenSourceStream, so a HEAD response for
                            // another file name surfaces as FileNotFoundException.
                            if (string.Compare(requestFileName, responseFileName) != 0)
                            {
                                throw new FileNotFoundException("The response recieved does not match the requested uri");
                            }

                            result = sizeResponse.ContentLength;
                            sizeResponse.Close();
                        }
                        catch
                        {
                            if (null != sizeResponse)
                                sizeResponse.Close();
                            throw;
                        }
                        break;
                    }
                case Protocol.Filesystem:
                    {
                        // FileInfo.Length throws FileNotFoundException for a missing file.
                        // TryGetSize then moves on to the next protocol, and TryDownload marks the
                        // attempt as Failure.
                        var objFileInfo = new FileInfo(newPath);
                        result = objFileInfo.Length;
                        break;
                    }
            }

            // Protocols without a case return 0.
            return result;
        }

        #endregion Methods 
    }

    /// <summary>
    /// Delegate for attaching a handler to the Download Status
    /// </summary>
    public delegate void DownloadStateChangedDelegate(Token token);

    /// <summary>
    /// Delegate for attaching a handler to the Download Compete
    /// </summary>
    public delegate void DownloadFileCompletedDelegate(Token token);

    /// <summary>
    /// Provides the default HttpWebProxy that gets the proxy server from IE and uses default credentials (if any)
    /// </summary>
    public sealed class Proxy
    {
        /// <summary>
        /// Shared default proxy settings
        /// </summary>
        static IWebProxy __webProxy;

        #region Properties (1) 

        /// <summary>
        /// Fetches the system default proxy on first use and reuses it for every later FTP and HTTP
        /// request, attaching the current user's default credentials. If no default proxy exists,
        /// the field stays null, so each get asks again and returns null.
        /// </summary>
        public static IWebProxy WebProxy
        {
            get
            {
                try
                {
                    if (__webProxy == null)
                    {
                        __webProxy = WebRequest.DefaultWebProxy;
                        if (__webProxy != null)
                            __webProxy.Credentials = CredentialCache.DefaultCredentials;
                    }
                    else
                    {
                        return __webProxy;
                    }
                    return __webProxy;
                }
                catch (System.Configuration.ConfigurationException)
                {
                    // A configuration problem while reading the proxy is rethrown as a
                    // ConfigurationException with a fixed privileges message.
                    throw new System.Configuration.ConfigurationException(
                        "You don’t have sufficient privileges to access internet either directly or through a proxy server.");
                }
            }
            set
            {
                // Replaces the shared proxy for all later requests; setting it to null makes the
                // next get fetch the system default again.
                __webProxy = value;
            }
        }

        #endregion Properties 

    }
}
