/*
 * Detects whether .NET Framework 4.x is installed by reading the v4 Full setup key under
 * HKEY_LOCAL_MACHINE.
 */
using Microsoft.Win32;
using System;

namespace QuasaRo.Check
{

    internal static class FrameWorkVerions
    {
        /// <summary>
        /// Determines whether [is net40 installed].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is net40 installed]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsNet4x()
        {
            var registryKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";
            var key = Registry.LocalMachine.OpenSubKey(registryKey, false);
            var net4xThere = false;
            // A missing key leaves the result false. GetValue defaults both values to an empty
            // string, so a Version such as "4.5.1" passes the "4." prefix test whenever
            // InstallPath is stored as a string.
            if (key != null)
            {
                var version = key.GetValue("Version", "") as string;
                var installPath = key.GetValue("InstallPath", "") as string;
                if (version != null && (version.StartsWith("4.")) && installPath != null)
                {
                    net4xThere = true;
                }
                key.Close();
            }
            return net4xThere;
        }
    }
}
