using System;

namespace QuasaRo
{
    public class InstallerLog
    {        
    #region ctor
        /// <summary>
        /// Leaves Message null and Type at its zero value, DownlodedSuccessfully.
        /// </summary>
        public InstallerLog()
        {
        }

        public InstallerLog(string message, LogTypes type)
        {
            Message = message;
            Type = type;
        }
    #endregion

    #region public properties

        /// <summary>
        /// Message related to product
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Status related to product
        /// </summary>
        public LogTypes Type { get; set; }

        public enum LogTypes
        {
            /// <summary>
            /// Explicit numbers fix each member's integer value, so reordering the members does not
            /// change them.
            /// </summary>
            DownlodedSuccessfully = 0,
            InstalledSuccessfully = 1,
            DownloadOnly = 2,
            Error = 3
        }
    #endregion
    }
}
