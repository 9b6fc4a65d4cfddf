/*
 * Carries the state of one download between the caller, Downloader and the protocol class. Paths
 * and policy go in, and Result, Message and BytesDownloaded come out. Downloader rewrites
 * DestinationPath from a directory to the full file path before copying. Asynchronous requests get
 * a TokenId that keys the running download in Downloader's table. The caller and the event
 * handlers receive this same instance, so its fields change while a download runs.
 */
using System;

namespace DownloadManager
{
    /// <summary>
    /// Class encapsulating all the information associated with a single download operation
    /// </summary>
    public class Token
    {
        #region Data Members
        private string m_strMessage;
        private Result m_enumResult;
        private string m_strSourcePath;
        private string m_strDestinationPath;
        private ProtocolPolicy m_objProtocolPolicy;
        private object m_objUserState;
        /// <summary>
        /// Left null by both constructors. Only Downloader's asynchronous path assigns it, so
        /// synchronous tokens have no id.
        /// </summary>
        private string m_strTokenId;
        private long m_bytesDownloaded;
        #endregion

        #region Constructors
        public Token()
        {
            this.m_strMessage = "";
            // A default token starts as Queued with a default ProtocolPolicy listing every
            // Protocol value.
            this.m_enumResult = Result.Queued;
            this.m_strDestinationPath = "";
            this.m_strSourcePath = "";
            this.m_objProtocolPolicy = new ProtocolPolicy();
            this.m_objUserState = null;
            this.m_bytesDownloaded = 0;
        }

        /// <summary>
        /// BytesDownloaded starts at 0, the field default. protocolPolicy is stored as given, even
        /// null; Downloader's asynchronous path substitutes a default policy before calling this.
        /// </summary>
        public Token(string strMessage, Result result, string strSourceFile, string strDestinationFile, 
                        ProtocolPolicy protocolPolicy, object userState)
        {
            this.m_strMessage = strMessage;
            this.m_enumResult = result;
            this.m_strSourcePath = strSourceFile;
            this.m_strDestinationPath = strDestinationFile;
            this.m_objUserState = userState;
            this.m_objProtocolPolicy = protocolPolicy;
        }


        #endregion

        #region Public Properties
        public string Message
        {
            get
            {
                return m_strMessage;
            }
            set
            {
                this.m_strMessage = value;
            }
        }

        public Result Result
        {
            get
            {
                return this.m_enumResult;
            }
            set
            {
                this.m_enumResult = value;
            }
        }

        public string SourcePath
        {
            get
            {
                return this.m_strSourcePath;
            }
            set
            {
                this.m_strSourcePath = value;
            }
        }

        public string DestinationPath
        {
            get
            {
                return this.m_strDestinationPath;
            }
            set
            {
                this.m_strDestinationPath = value;
            }
        }

        public ProtocolPolicy ProtocolPolicy
        {
            get
            {
                return this.m_objProtocolPolicy;
            }
            set
            {
                this.m_objProtocolPolicy = value;
            }
        }

        public object UserToken
        {
            get
            {
                return this.m_objUserState;
            }
            set
            {
                this.m_objUserState = value;
            }
        }

        public string TokenId
        {
            get
            {
                return this.m_strTokenId;
            }
            set
            {
                this.m_strTokenId = value;
            }
        }

        public long BytesDownloaded
        {
            get
            {
                return this.m_bytesDownloaded;
            }
            // Only code in this assembly can set it. DownloadBase writes it at the start and end
            // of each transfer attempt.
            internal set
            {
                this.m_bytesDownloaded = value;
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Returns a new GUID in its default 36-character hyphenated form, so ids from separate
        /// calls do not collide in practice.
        /// </summary>
        public static string GetUniqueId()
        {
            return Guid.NewGuid().ToString();
        }
        #endregion
    }
}
