using System;

namespace QuasaRo
{
    /// <summary>
    /// Shared installation status messages
    /// </summary>
    static class InstallationMessages
    {
        /// <summary>
        /// These fields are static, so every page shares one copy, and values persist until the
        /// process ends.
        /// </summary>
        internal static String InstallationErrorMessage = "";
        internal static String InstallationCurrentMessage = "";
        internal static bool InstallationRunning = false;

        //Desired and actual values of disk occupied by demos
        internal static long DesiredOccupiedSpace = 0L;
        internal static long TotalOccupiedSpace = 0L;
    }

    static class InstallMessage
    {
        internal static string InstallLog = "";
    }
}
