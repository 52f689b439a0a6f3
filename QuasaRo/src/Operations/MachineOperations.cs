/*
 * Gathers facts about the local machine. These are the processor architecture from the registry,
 * the Windows version, standard folder paths, free disk space, physical memory, a Windows 10 test
 * and which .NET Framework versions are present. Some folder helpers read values stored in
 * GlobalProperties, namely the machine type and the resolved paths that GetDecodedBase hands back,
 * so those must be filled before the dependent methods are called. The .NET checks repeat the
 * registry scans of FrameWorkVersions but report "Installed" or an empty string instead of a bool.
 * Every member is static and none keeps state of its own.
 */
using QuasaRo.Enums;
using QuasaRo.Global;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;
using System;
using System.IO;
using System.Management;

namespace QuasaRo.Operations
{
    public class MachineOperations
    {




        #region Machine Properties Methods

        public static MachineTypeEnum CheckIf64()
        {
            MachineTypeEnum result = MachineTypeEnum.Default;
            using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0", false))
            {
                // Any identifier of processor 0 lacking the substring "x86" counts as 64-bit, so
                // once the key is read, Default is never returned.
                if ((registryKey.GetValue("Identifier")).ToString().Contains("x86"))
                {
                    result = MachineTypeEnum.WinX32;
                }
                else
                {
                    result = MachineTypeEnum.WinX64;
                }
            }
            return result;
        }

        public static string GetWindowsVersion()
        {
            Version os = Environment.OSVersion.Version;
            // Only major and minor are kept: a version of 6.1.7601 gives "6.1", the form
            // GetC1ShortCutMenuPath compares against.
            return os.Major.ToString() + "." + os.Minor.ToString();
        }


        public static string GetCommonFilesPath()
        {
            // This is built on GetPgmFiles, so with a 64-bit machine type it is the Common Files
            // folder under the x86 program files path.
            return Path.Combine(GetPgmFiles(), "Common Files");
        }

        public static string GetPgmFiles()
        {
            // The result depends on GlobalProperties.MachineType being set first. While it is
            // still Default, the ProgramFiles branch is used; on 64-bit the x86 folder is used.
            if (GlobalProperties.MachineType == MachineTypeEnum.WinX64)
            {
                return (Environment.GetEnvironmentVariable("ProgramFiles(x86)"));
            }
            else
            {
                return (Environment.GetEnvironmentVariable("ProgramFiles"));
            }
        }


        public static string GetProgramDataPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }


        public static string GetMyDocumentPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public static string GetWinDirPath()
        {
            return (Environment.GetEnvironmentVariable("windir"));
        }

        public static string GetTempDirLocation()
        {
            return (Environment.GetEnvironmentVariable("temp"));
        }


        /// <summary>
        /// Get the Specified folder location of Windows
        /// </summary>
        /// <returns></returns>
        public static string GetSysFolder()
        {
            // Like GetPgmFiles, this depends on GlobalProperties.MachineType having been set
            // beforehand; on 64-bit the 32-bit system libraries live in SysWOW64.
            if (GlobalProperties.MachineType == MachineTypeEnum.WinX64)
                return Path.Combine(GetWinDirPath(), "SysWOW64");

            return Path.Combine(GetWinDirPath(), "System32");
        }

        public static string GetC1ShortCutMenuPath()
        {

            string winVersion = GetWindowsVersion();


            // Only "5.1" and "5.2" take the Documents and Settings root. 6.1, 6.2, 6.3 and any
            // other string such as "10.0" end at the same ProgramData start menu path. In every
            // case the folder name is looked up by the "ShortCutFolderName" key.
            if (winVersion == "6.3" || winVersion == "6.2")
                return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", StringOperations.GetDictionaryValues("ShortCutFolderName"));
            else if (winVersion == "5.1" || winVersion == "5.2")
                return Path.Combine(@"C:\Documents and Settings\All Users\Start Menu", StringOperations.GetDictionaryValues("ShortCutFolderName"));
            else if (winVersion == "6.1")
                return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", StringOperations.GetDictionaryValues("ShortCutFolderName"));

            return Path.Combine(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs", StringOperations.GetDictionaryValues("ShortCutFolderName"));

        }


        /// <summary>
        /// Get Decoded Path From Json
        /// </summary>
        public static string GetDecodedBase(string baseVal)
        {
            // Matching is exact and case-sensitive, so an unknown token such as "pgmfls" returns
            // an empty string. The paths come from GlobalProperties rather than the getters here,
            // so they are only as current as whatever last set them.
            switch (baseVal)
            {



                case ("MyDocuments"):
                    return GlobalProperties.MyDocumentPath;
                case ("PgmFls"):
                    return GlobalProperties.ProgramFilePath;
                case ("C1ShortCutsMenu"):
                    return GlobalProperties.C1ShortCutPath;
                case ("ComnFls"):
                    return GlobalProperties.CommonFilePath;
                case ("PgmDt"):
                    return GlobalProperties.MyProgramDataPath;




                default:
                    return "";
            }




        }

        #endregion

        #region Other Operations


        /// <summary>
        /// Free Space Check
        /// </summary>
        internal static bool CheckIfSpaceAvailable(float totalinstall)
        {
            //total install in kbs
            if (MachineOperations.GetDriveFreeSize("C:") > totalinstall)
                return true;


            // This is reached when free space is equal to or below the requirement.
            // GetDriveFreeSize yields 0 when no C: drive is found, so any positive requirement
            // fails then. The requirement must be in GetDriveFreeSize's units of bytes divided by
            // 1000, e.g. 5,000,000,000 free bytes give 5,000,000.
            return false;

        }

        /// <summary>
        /// Check if Ram is available
        /// </summary>
        internal static bool CheckIfRamAvailable()
        {

            ComputerInfo computerInfo = new ComputerInfo();
            // TotalPhysicalMemory is in bytes, and dividing by 1024 * 1024 gives MiB: 2 GiB is
            // 2147483648 / 1048576 = 2048, which passes the 1842 threshold.
            double totalRam = Convert.ToDouble(computerInfo.TotalPhysicalMemory) / (1024 * 1024);
            if (totalRam >= 1842)
                return true;
            return false;


        }


        /// <summary>
        /// Get free drive size in kbs
        /// </summary>
        internal static long GetDriveFreeSize(string drv)
        {
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                // Drive names carry a trailing backslash, so a prefix test lets "C:" match "C:\";
                // the first matching drive wins.
                if (d.Name.StartsWith(drv))
                {
                    // Integer division truncates, so 1,999 free bytes count as 1.
                    return (d.AvailableFreeSpace / 1000);
                }
            }
            // No matching drive yields 0 rather than an exception.
            return 0;

        }

        internal static bool IsWindows10()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            string ProductName = (string)rk.GetValue("ProductName");
            // True only when the ProductName value begins with "Windows 10"; any other product
            // name gives false.
            return ProductName.StartsWith("Windows 10");
        }

        #endregion

        #region Version Operations


        /// <summary>
        /// Get .net 3.5 Installed or Not
        /// </summary>
        /// <returns></returns>
        public static string CheckIfNET35Installed()
        {

            // An empty string means no match; callers test for "Installed", not for a bool.
            string val = "";
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))

            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v3.5"))
                    {
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {
                            string installString = versionKey.GetValue("Install", "").ToString();
                            if (installString == "1")
                            {
                                val = "Installed";
                                // The first v3.5 key with Install set to "1" ends the scan; a
                                // missing Install value defaults to "" and does not count.
                                break;
                            }
                        }
                    }
                }
            }

            //Finally return the value
            return val;

        }

        /// <summary>
        /// Get .net 4.0_ Installed or Not
        /// </summary>
        /// <returns></returns>
        public static string CheckIfNET40Installed()
        {

            // Uses the same "v4" prefix and the Install == "1" rule on the Full or Client subkey,
            // reported as "Installed" or an empty string.
            string val = "";
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))

            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v4"))
                    {
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName + @"\Full") ?? ndpKey.OpenSubKey(versionKeyName + @"\Client"))
                        {
                            string installString = versionKey == null ? "" : versionKey.GetValue("Install", "").ToString();
                            if (installString == "1")
                            {
                                val = "Installed";
                                break;
                            }
                        }
                    }
                }
            }

            //Finally return the value
            return val;

        }

        /// <summary>
        /// Get .net 4.5 Installed or Not
        /// </summary>
        /// <returns></returns>
        public static string CheckIfNET45OrLaterInstalled()
        {

            string val = "";
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))

            {

                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v4"))
                    {
                        // Unlike CheckIfNET40Installed, this opens the version key itself and
                        // looks for a subkey named exactly "Full", reading Release instead of
                        // Install.
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {


                            string[] subkeyNames;
                            subkeyNames = versionKey.GetSubKeyNames();


                            foreach (string subkeyName in subkeyNames)
                            {
                                if (subkeyName == "Full")
                                {
                                    using (RegistryKey fullKey = versionKey.OpenSubKey(subkeyName))
                                    {
                                        if (!string.IsNullOrEmpty(fullKey.GetValue("Release", "").ToString()))
                                        {
                                            val = "Installed";
                                            // This break exits only the loop over subkeys; later
                                            // "v4" keys are still opened, but val is never
                                            // cleared, so it remains "Installed".
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

            }


            //Finally return the value
            return val;

        }


        #endregion
    }
}
