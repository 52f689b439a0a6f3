/*
 * Answers environment questions for the installer by reading HKEY_LOCAL_MACHINE, environment
 * variables and OS version data, and maps symbolic folder tokens to real paths. CheckIf64 comes
 * first in most lookups: on 64-bit machines it routes registry reads to Wow6432Node and folder
 * lookups to the x86 Program Files and SysWOW64. The string-returning checks yield a value such as
 * a version, a path or "Installed" when something is found and an empty string otherwise.
 * CheckConditions.Check substitutes those strings into condition text and evaluates it with
 * DataTable.Compute. GetDecodedBase also builds a VSVersions, which in turn calls CheckIf64.
 */
using QuasaRo.Global;
using QuasaRo.MiscOps;
using QuasaRo.Operations;
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;
using System.Data;

namespace QuasaRo.Check
{
    public static class Misc
    {
        /// <summary>
        /// Checks if 64-Bit or not.
        /// </summary>
        public static bool CheckIf64()
        {
            bool isOk = false;
            // Reads the identifier of the first processor entry. Any identifier without "x86"
            // counts as 64-bit, so "Intel64 Family 6" gives true and "x86 Family 6" gives false.
            using (var regkey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
            {
                if (regkey.GetValue("Identifier").ToString().Contains("x86"))
                {
                    isOk = false;
                }
                else
                {
                    isOk = true;
                }
            }
            return isOk;
        }
       
        /// <summary>
        /// Gets the Silverlight 5 SDK version
        /// </summary>
        public static string GetIfSlv5()
        {
            var is64 = CheckIf64();

            string slv5 = string.Empty;

            string registryKeyPath = string.Empty;
            if (is64)
            {
                // On 64-bit Windows the Silverlight SDK is looked up in the 32-bit registry view,
                // as in the other Wow6432Node lookups in this class.
                registryKeyPath = @"SOFTWARE\Wow6432Node";
            }
            else
            {
                registryKeyPath = @"SOFTWARE";
            }

            registryKeyPath += @"\Microsoft\Microsoft SDKs\Silverlight\v5.0";
            using (var key = Registry.LocalMachine.OpenSubKey(registryKeyPath, false))
            if (key != null)
            {
                try
                {
                    // A key without a Version value makes GetValue return null, so ToString
                    // throws; the catch turns that into an empty string, the same result as a
                    // missing key.
                    slv5 = key.GetValue("Version").ToString();
                }
                catch (Exception)
                {
                    slv5 = string.Empty;
                }
            }

            return slv5;
        }
        
        public static string CheckIfWindow81()
        { 
            var checkWin81Version = GetWindowsVersion(); //6.3
            // Returns the version text "6.3" itself, not a flag, so a condition sees either "6.3"
            // or an empty string in place of ISWIN81.
            if (checkWin81Version == "6.3")
            {
                return GetWindowsVersion();
            } 
            return string.Empty;
        }

        /// <summary>
        /// Gets the windows version.
        /// </summary>
        public static string GetWindowsVersion()
        {
           var os= Environment.OSVersion.Version;
           // Only major and minor are joined, so build and revision are dropped: version 6.1.7601
           // gives "6.1". Callers compare against these two-part strings.
           return os.Major.ToString() + "." + os.Minor.ToString();            
        }

        /// <summary>
        /// Gets the common files.
        /// </summary>
        public static string GetCommonFilesPath()
        {
            // Inherits GetPgmFiles' choice, so on 64-bit machines this is Common Files under the
            // x86 Program Files folder.
            return Path.Combine(GetPgmFiles(), "Common Files");
        }

        /// <summary>
        /// Gets the PGM files
        /// </summary>

        public static string GetPgmFiles()
        {
            // A 64-bit machine returns the ProgramFiles(x86) variable, so paths built from this
            // point at the 32-bit program folder.
            if (!CheckIf64())
            {
                return Environment.GetEnvironmentVariable("ProgramFiles");
            }
            else
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
        }

        public static string GetWin81XtensionsPath()
        {
            var xtensionsPath = string.Empty;
            // Returns the path only if the directory exists, otherwise an empty string. The
            // WinV81Extensions token in GetDecodedBase builds the same path without this check.
            var win81Path=Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs");
            if (Directory.Exists(win81Path))
            {                
                xtensionsPath = win81Path;
            }
            return xtensionsPath;
        }

        public static string GetPhn81XtensionsPath()
        {
            var xtensionsPath = string.Empty;            
            // Same existence rule as the Windows 8.1 lookup, for the Windows Phone 8.1 extension
            // SDK folder.
            var phn81Path =Path.Combine(GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs");
            if (Directory.Exists(phn81Path))
            {
                xtensionsPath = phn81Path;
            }
            return xtensionsPath;
        }

        /// <summary>
        /// Gets the program data path.
        /// </summary>
        public static string GetProgramDataPath()
        {
            // CommonApplicationData is the machine-wide data folder shared by all users.
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        /// <summary>
        /// Gets the WinDir path
        /// </summary>
        public static string GetWinDirPath()
        {
            return Environment.GetEnvironmentVariable("windir");
        }

        /// <summary>
        /// Gets sys folder
        /// </summary>
        public static string GetSysFolder()
        {
            // On 64-bit Windows the 32-bit system folder is SysWOW64, so this returns that instead
            // of System32.
            if (CheckIf64())
            {
                return Path.Combine(GetWinDirPath(), "SysWOW64");
            }
            else
            {
                return Path.Combine(GetWinDirPath(), "System32");
            }
        }

        /// <summary>
        /// Gets the help viewer2 path.
        /// </summary>
        public static string GetHelpViewer20Path()
        {
            string lAppRootFldr = string.Empty;
            // Reads AppRoot from the Help v2.0 key, in the 32-bit view on 64-bit machines. A
            // missing key or value gives an empty string, and Check substitutes that for
            // HelpViewer20.
            string lViewerKeyPath = ((CheckIf64()) ? (@"SOFTWARE\Wow6432Node\Microsoft\Help\v2.0") : (@"SOFTWARE\Microsoft\Help\v2.0"));
            using (var key = Registry.LocalMachine.OpenSubKey(lViewerKeyPath, false))
            if (key != null)
            {
                try
                {
                    lAppRootFldr = key.GetValue("AppRoot").ToString();
                }
                catch (Exception)
                {
                    lAppRootFldr = string.Empty;
                }
            }

            return lAppRootFldr;
        }

        /// <summary>
        /// Gets the help viewer10 path to use for 2008 same as 2010 help viewer
        /// </summary>
        public static string GetHelpViewer10Path()
        {
            string lAppRootFldr = string.Empty;
            // Same lookup as GetHelpViewer20Path, but under the Help v1.0 key.
            string lViewerKeyPath = ((CheckIf64()) ? (@"SOFTWARE\Wow6432Node\Microsoft\Help\v1.0") : (@"SOFTWARE\Microsoft\Help\v1.0"));
            using (var key = Registry.LocalMachine.OpenSubKey(lViewerKeyPath, false))
            if (key != null)
            {
                try
                {
                    lAppRootFldr = key.GetValue("AppRoot").ToString();
                }
                catch (Exception)
                {
                    lAppRootFldr = string.Empty;
                }
            }

            return lAppRootFldr;
        }

        /// <summary>
        /// Gets the help viewer10 local store
        /// </summary>
        public static string GetHelpViewer10LocalStorePath()
        {
            string lAppRootFldr = string.Empty;
            // Reads LocalStore instead of AppRoot from the same v1.0 key that GetHelpViewer10Path
            // uses.
            string lViewerKeyPath = ((CheckIf64()) ? (@"SOFTWARE\Wow6432Node\Microsoft\Help\v1.0") : (@"SOFTWARE\Microsoft\Help\v1.0"));
            using (var key = Registry.LocalMachine.OpenSubKey(lViewerKeyPath, false))
            if (key != null)
            {
                try
                {
                    lAppRootFldr = key.GetValue("LocalStore").ToString();
                }
                catch (Exception)
                {
                    lAppRootFldr = string.Empty;
                }
            }

            return lAppRootFldr;
        }

        /// <summary>
        /// Gets help viewer2 local store
        /// </summary>
        public static string GetHelpViewer20LocalStorePath()
        {
            string lAppRootFldr = string.Empty;
            // Reads LocalStore from the v2.0 key. Check replaces HelpViewer20LS before
            // HelpViewer20, so this value is the one that fills the longer token.
            string lViewerKeyPath = ((CheckIf64()) ? (@"SOFTWARE\Wow6432Node\Microsoft\Help\v2.0") : (@"SOFTWARE\Microsoft\Help\v2.0"));
            using (var key = Registry.LocalMachine.OpenSubKey(lViewerKeyPath, false))
            if (key != null)
            {
                try
                {
                    lAppRootFldr = key.GetValue("LocalStore").ToString();
                }
                catch (Exception)
                {
                    lAppRootFldr = string.Empty;
                }
            }

            return lAppRootFldr;
        }

        /// <summary>
        /// Gets the C1 short cut menu path.
        /// </summary>
        public static string GetC1ShortCutMenuPath()
        {
            var winVersion = GetWindowsVersion();            
            // Every branch logs which start menu layout was chosen and returns the folder named by
            // GlobalProperties.ProductName. Versions 6.3, 6.2, 6.1 and any unrecognised version
            // all get the ProgramData start menu path; only the log key differs.
            if (winVersion == "6.3" || winVersion=="6.2")
            {
                LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logStartMenu8.1"), Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName)));
                return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName);                
            }
            else if (winVersion == "5.1" || winVersion=="5.2") //winXP or win2003
            {
                // Versions 5.1 and 5.2 use the older All Users start menu under Documents and
                // Settings.
                LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logStartMenuXP"), Path.Combine(@"C:\Documents and Settings\All Users\Start Menu", GlobalProperties.ProductName)));
                return Path.Combine(@"C:\Documents and Settings\All Users\Start Menu", GlobalProperties.ProductName);                
            }
            else if (winVersion=="6.1")
            {
                LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logStartMenu7"), Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName)));
                return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName);                
            }
            else
            {
                // The unknown-version message takes the version string as its first format
                // argument and the path as its second, unlike the other branches.
                LogUpdater.UpdateLogFile(string.Format(SafeOps.GetDictionaryValues("logStartMenuUnknown"), winVersion, Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName)));
                return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", GlobalProperties.ProductName);                
            }            
        }

        /// <summary>
        /// Will decode the root value
        /// </summary>
        /// <param name="baseVal">Base value will be decoded to sys path</param>
        /// <returns>Decoded value</returns>
        public static string GetDecodedBase(string baseVal)
        {
            // Built on every call, so VS registry lookups run even when the token needs no VS
            // path.
            VSVersions lVSVersions = new VSVersions();
            // Tokens are matched exactly and case-sensitively. Any other value, including null,
            // falls through to an empty string.
            if (baseVal == "MyDocuments")
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (baseVal == "PgmFls")
            {
                return GetPgmFiles();
            }
            else if (baseVal == "C1ShortCutsMenu")
            {
                return GetC1ShortCutMenuPath();
            }
            else if (baseVal == "CmnFls")
            {
                return GetCommonFilesPath();
            }
            else if (baseVal == "WinV81Extensions")
            {
                // Unlike GetWin81XtensionsPath, no existence check is made, so the path is
                // returned even if the folder is absent.
                return Path.Combine(GetPgmFiles(), @"Microsoft SDKs\Windows\v8.1\ExtensionSDKs");                
            }
            else if (baseVal == "PhnV81Extensions")
            {
                return Path.Combine(GetPgmFiles(), @"Microsoft SDKs\WindowsPhoneApp\v8.1\ExtensionSDKs");                
            }
            else if (baseVal == "VS2K12Extensions")
            {
                // When VS 2012 is not found, ISVS2K12 is empty and Path.Combine returns just
                // "Extensions", a relative path.
                return Path.Combine(lVSVersions.ISVS2K12, @"Extensions");                
            }
            else if (baseVal == "VS2K13Extensions")
            {
                return Path.Combine(lVSVersions.ISVS2K13, @"Extensions");                
            }            
            else if (baseVal == "VS2K10Extensions")
            {
                return Path.Combine(lVSVersions.ISVS2K10, @"Extensions");                
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks if net 3.5 is installed.
        /// </summary>
        public static string CheckIfNET35Installed()
        {
            string isInstalled = string.Empty;
            // An empty machine name makes OpenRemoteBaseKey open the local machine's hive.
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                // The first subkey starting with "v3.5" whose Install value is "1" sets
                // "Installed" and stops the scan. With no match the result stays empty.
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (!versionKeyName.StartsWith("v3.5"))
                        continue;
                    // The name comes from enumerating ndpKey, so opening it finds the key. Install
                    // defaults to an empty string, which does not match "1".
                    using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                    if (versionKey.GetValue("Install", "").ToString() == "1")
                    {
                        isInstalled = "Installed";
                        break;
                    }

                }
            }

            return isInstalled;
        }

        /// <summary>
        /// Checks if net40 is installed as per registry.
        /// </summary>
        public static string CheckIfNET40Installed()
        {
            string isInstalled = string.Empty;
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {

                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // The "v4" prefix matches both "v4" and "v4.0" subkeys, so either one whose
                    // Full or Client subkey has Install equal to "1" counts.
                    if (!versionKeyName.StartsWith("v4"))
                        continue;
                    // Full is tried first, and Client only when Full is absent. Neither present
                    // gives null, which the next check skips.
                    using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName + @"\Full") ?? ndpKey.OpenSubKey(versionKeyName + @"\Client"))
                    if (versionKey != null && versionKey.GetValue("Install", "").ToString() == "1")
                    {
                        isInstalled = "Installed";
                        break;
                    }

                }
            }

            return isInstalled;
        }
       
        /// <summary>
        /// Checks if net 4.5 or later is installed and returns "Installed" if so
        /// </summary>
        public static string CheckIfNET45OrLaterInstalled()
        {
            string isInstalled = string.Empty;
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // A match needs any v4* subkey with a Full child whose Release value is
                    // non-empty. Release is compared only for presence, not value.
                    if (versionKeyName.StartsWith("v4"))
                    {
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        foreach (string subKeyName in versionKey.GetSubKeyNames())
                        {
                            if (subKeyName == "Full")
                            {
                                using (var fullKey = versionKey.OpenSubKey(subKeyName))
                                {
                                    // An absent Release value defaults to an empty string and so
                                    // does not count.
                                    var relVal = fullKey == null ? string.Empty : fullKey.GetValue("Release", "").ToString();
                                    if (!string.IsNullOrEmpty(relVal))
                                    {
                                        isInstalled = "Installed";
                                        // This break leaves only the inner loop over subkeys. The
                                        // outer loop keeps scanning, but nothing resets the
                                        // result, so it stays "Installed".
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return isInstalled;
        }
    }
}
