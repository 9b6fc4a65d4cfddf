/*
 * Carries a status value with an optional message and numeric code as an IStatus. The internal
 * constructor sets all three, defaulting to an empty message and code 0, and nothing in the class
 * changes them afterwards.
 */
using System;

using Torritix.ClientSystemUpdate.Logging;

namespace Torritix.DownloadManager
{
    internal class DownloadStatus : Interfaces.Applications.Objects.IStatus
    {
        internal DownloadStatus(Interfaces.Applications.Objects.eStatus status, String message="", int code=0)
        {
            this.Status = status;
            this.Message = message;
            this.Code = code;
        }

        #region IStatus Members

        public Interfaces.Applications.Objects.eStatus Status
        {
            get; 
            private set;
        }

        public string Message
        {
            get;
            private set;
        }

        public int Code
        {
            get;
            private set;
        }
        #endregion
    }
}
