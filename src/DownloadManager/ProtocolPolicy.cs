using System;
using System.Collections.Generic;

namespace DownloadManager
{
    /// <summary>
    /// This allows to define the following properties
    /// Protocol - The download protocol in which the file must be downloaded | HTTP/HTTPS/FTP
    /// RetryCount - The number of times to try one protocol. Default value is 7
    /// Delay - The time delay in seconds between the download operations. Default value is 11 seconds
    /// </summary>
    public class ProtocolPolicy
    {
        #region Private Members
        private List<Protocol> m_lstProtocols;
        private int m_iRetryCount;
        private int m_iDelay;
        #endregion

        #region Constructors
        public ProtocolPolicy()
        {
            m_lstProtocols = new List<Protocol>();
            // The default policy lists every Protocol value in declaration order, which is also
            // the order in which they are tried.
            foreach (Protocol protocol in Enum.GetValues(typeof(Protocol)))
            {
                m_lstProtocols.Add(protocol);
            }
            m_iRetryCount = Defaults.DEFAULT_RETRY_COUNT;
            // The delay is stored in milliseconds, but the Delay property reads and writes whole
            // seconds. For example, the default of 11 is stored as 11000 and read back as 11.
            m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }
        /// <summary>
        /// This constructor keeps the retry count exactly as given. A value of zero or less means
        /// the retry loops never run and the token is returned unchanged.
        /// </summary>
        public ProtocolPolicy(Protocol protocol, int iRetrycount)
        {
            m_lstProtocols = new List<Protocol>();
            m_lstProtocols.Add(protocol);
            m_iRetryCount = iRetrycount;
            m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }

        public ProtocolPolicy(Protocol[] arrProtocols,int iRetrycount)
        {
            m_lstProtocols = new List<Protocol>();
            if (arrProtocols != null)
            {
                foreach (Protocol item in arrProtocols)
                {
                    m_lstProtocols.Add(item);
                }
            }
            else
            {
                foreach (Protocol protocol in Enum.GetValues(typeof(Protocol)))
                {
                    m_lstProtocols.Add(protocol);
                }
            }
            // A retry count of zero or less falls back to the default of 7 here only.
            if (iRetrycount > 0)
                m_iRetryCount = iRetrycount;
            else
                m_iRetryCount = Defaults.DEFAULT_RETRY_COUNT;
            m_iDelay = Defaults.DEFAULT_RETRY_DELAY * 1000;
        }


        #endregion

        #region Public Properties
        /// <summary>
        /// The list of protocols enabled in the current policy.
        /// </summary>
        public Protocol[] Protocols
        {
            get {
                // The getter returns a copy, so changing the returned array does not change the
                // policy.
                Protocol[] arrTemp = new Protocol[m_lstProtocols.Count];
                m_lstProtocols.CopyTo(arrTemp);
                return arrTemp;
                }
            set {
                // Null is ignored, while an empty array clears the list and leaves no protocol to
                // try.
                if (value != null)
                {
                    m_lstProtocols.Clear();
                    Protocol[] arrProtocols = value;
                    if (arrProtocols.Length > 0)
                    {
                        foreach (Protocol item in arrProtocols)
                        {
                            m_lstProtocols.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The number of retries for the same protocol.
        /// </summary>
        public int RetryCount
        {
            get { return m_iRetryCount; }
            set { m_iRetryCount = value; }
        }

        /// <summary>
        /// Wait for this one seconds before retrying the same process
        /// </summary>
        public int Delay
        {
            get { return m_iDelay/1000; }
            // Setting Delay to 2 stores 2000 ms, and the retry loops sleep Delay * 1000, that is
            // 2000 ms.
            set { m_iDelay = value * 1000; }
        }
        
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds a protocol to the policy
        /// </summary>
        /// <param name="protocol">The Protocol to be added</param>
        public void AddProtocol(Protocol protocol)
        {
            this.m_lstProtocols.Add(protocol);
        }

        /// <summary>
        /// Inserts a protocol at a specified index
        /// </summary>
        /// <param name="index">The index where the protocol has to be added</param>
        /// <param name="protocol">The Protocol to be added</param>
        public void InsertProtocol(int index, Protocol protocol)
        {
            // Indexes out of range are ignored without any error; Count itself is accepted and
            // appends at the end.
            if (index >= 0 && index <= m_lstProtocols.Count)
                this.m_lstProtocols.Insert(index, protocol);
        }

        /// <summary>
        /// Removes a protocol at a specified index
        /// </summary>
        /// <param name="index">The index where the protocol exists</param>
        public void RemoveProtocol(int index)
        {
            if (index >= 0 && index < m_lstProtocols.Count)
                this.m_lstProtocols.RemoveAt(index);
        }
        /// <summary>
        /// Removes a specified protocol
        /// </summary>
        /// <param name="protocol">The protocol to be removed</param>
        public void RemoveProtocol(Protocol protocol)
        {
            this.m_lstProtocols.Remove(protocol);
        }

        /// <summary>
        /// Clears the policy completely 
        /// </summary>
        public void ClearPolicy()
        {
            this.m_lstProtocols.Clear();
        }
        #endregion

    }
}
