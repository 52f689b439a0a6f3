/*
 * Collects Visual Studio installation data from the registry in its constructor and exposes it as
 * string properties. Each version property holds that version's InstallDir, or an empty string
 * when the key or value is missing. The constructor fills the install directories first, then
 * derives the extensions-file paths and the highest-version suffix from them, so that order must
 * be kept. GetDecodedBase and CheckConditions.Check each create a new instance, so every use
 * re-reads the registry.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.IO;

namespace QuasaRo.Check
{
    /// <summary>
    /// Gets VS version which are installed.
    /// </summary>
    public class VSVersions
    {
        public string ISVS2K10 { get; set; }
        public string ISVS2K12 { get; set; }
        public string ISVS2K13 { get; set; }
        public string ISVS2K5 { get; set; }
        public string ISVS2K8 { get; set; }

        public string ExCnVS2K10 { get; set; }
        public string ExCnVS2K12 { get; set; }
        public string ExCnVS2K13 { get; set; }

        public string HghstVSVersion { get; set; }

        public VSVersions()
        {
            bool is64 = Misc.CheckIf64();
            string registryKeyPath = string.Empty;
            if (is64)
            {
                // On 64-bit machines the 32-bit registry view is read, matching how Misc locates
                // other tools.
                registryKeyPath = @"SOFTWARE\Wow6432Node";
            }
            else
            {
                registryKeyPath = @"SOFTWARE";
            }
            registryKeyPath += @"\Microsoft\VisualStudio";

            // Registry versions map to the property names: 10.0 to ISVS2K10, 11.0 to ISVS2K12 and
            // 12.0 to ISVS2K13.
            this.ISVS2K10 = this.GetVSVersion(registryKeyPath, "10.0");
            this.ISVS2K12 = this.GetVSVersion(registryKeyPath, "11.0");
            this.ISVS2K13 = this.GetVSVersion(registryKeyPath, "12.0");

            this.ISVS2K5 = this.GetVSVersion(registryKeyPath, "8.0");
            this.ISVS2K8 = this.GetVSVersion(registryKeyPath, "9.0");

            // These read the ISVS properties set above, so they must run after those assignments.
            this.ExCnVS2K10 = this.GetExtensionsFile("10.0");
            this.ExCnVS2K12 = this.GetExtensionsFile("11.0");
            this.ExCnVS2K13 = this.GetExtensionsFile("12.0");

            this.HghstVSVersion = this.GetHighestVsVersion();
        }

        /// <summary>
        /// Gets the VS version based on registry values.
        /// </summary>
        /// <param name="baseLocation">Registry key set.</param>
        /// <param name="vsVersion">VS Version</param>
        string GetVSVersion(string baseLocation, string vsVersion)
        {
            string path = string.Empty;
            // Opens a key such as SOFTWARE\Wow6432Node\Microsoft\VisualStudio\11.0.
            using (RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(baseLocation + "\\" + vsVersion, false))
            {
                if (key != null)
                {
                    try
                    {
                        // A key without InstallDir makes GetValue return null and ToString throw.
                        // The catch turns that into an empty string, the same as a missing key.
                        path = key.GetValue("InstallDir").ToString();
                    }
                    catch (Exception)
                    {
                        path = string.Empty;
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Gets the path - \Extensions\extensions.configurationchanged for respective VS version
        /// </summary>
        /// <param name="version">Version of VS</param>
        /// <returns>Path</returns>
        string GetExtensionsFile(string version)
        {            
            // A version other than the three known ones gives an empty base. So does a version
            // that is not installed, and Path.Combine then yields the relative path
            // Extensions\extensions.configurationchanged.
            return Path.Combine(Path.Combine(version == "10.0" ? this.ISVS2K10 : version == "11.0" ? this.ISVS2K12 : version=="12.0"? this.ISVS2K13 : string.Empty, "Extensions"), "extensions.configurationchanged");
        }

        string GetHighestVsVersion()
        {
            string highestVer = string.Empty;
            // The eight tests cover every combination of the three install paths and exclude each
            // other, so exactly one fires. The newest installed version sets the result: 2013
            // gives "-v12", else 2012 gives "-v11", else 2010 gives "-v10", and none gives an
            // empty string. For example, with only 2010 and 2013 present the result is "-v12".
            if (string.IsNullOrEmpty(this.ISVS2K10) && string.IsNullOrEmpty(this.ISVS2K12) && string.IsNullOrEmpty(this.ISVS2K13))
            {                
                highestVer = string.Empty;
            }
                
            if (string.IsNullOrEmpty(this.ISVS2K10) && string.IsNullOrEmpty(this.ISVS2K12) && !string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v12";
            }

            if (string.IsNullOrEmpty(this.ISVS2K10) && !string.IsNullOrEmpty(this.ISVS2K12) && string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v11";
            }

            if (string.IsNullOrEmpty(this.ISVS2K10) && !string.IsNullOrEmpty(this.ISVS2K12) && !string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v12";
            }
            if (!string.IsNullOrEmpty(this.ISVS2K10) && string.IsNullOrEmpty(this.ISVS2K12) && string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v10";
            }
            if (!string.IsNullOrEmpty(this.ISVS2K10) && string.IsNullOrEmpty(this.ISVS2K12) && !string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v12";
            }
            if (!string.IsNullOrEmpty(this.ISVS2K10) && !string.IsNullOrEmpty(this.ISVS2K12) && string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v11";
            }
            if (!string.IsNullOrEmpty(this.ISVS2K10) && !string.IsNullOrEmpty(this.ISVS2K12) && !string.IsNullOrEmpty(this.ISVS2K13))
            {
                highestVer = "-v12";                
            }
            return highestVer;

        }
    }
}
