/*
 * Answers whether .NET Framework 3.5 or a 4.x release is present by reading the LocalMachine
 * registry under the NDP setup key. The public check combines three private scans. Each scan opens
 * the hive afresh, walks the version subkeys by name prefix and stops looking once a match sets
 * its result. The 3.5 and 4.x Install scans require an Install value of "1", while the 4.5 scan
 * accepts any non-empty Release value under a Full subkey. No state is shared between the scans,
 * so their order only affects which one decides the answer.
 */
using Microsoft.Win32;
using System;

namespace QuasaRo.Operations
{
    public class FrameWorkVersions
    {
        /// <summary>
        /// .net45, .net40, .net35 Check
        /// </summary>
        /// <returns></returns>
        public static bool IsNet35orAboveInstalled()
        {
            // Short-circuiting stops evaluation at the first check that finds a version, in the
            // order 3.5, then 4.x Install, then 4.x Release; false comes back only when all three
            // scans find nothing.
            if ((!IsNET35Installed()) && (!IsNET40Installed()) && (!IsNET45OrLaterInstalled()))
            {
                return false;
            }
            return true;
        }

        #region Native Version Checks

        private static bool IsNET35Installed()
        {
            bool result = false;
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // The prefix test lets through "v3.5" and any key name that begins with it;
                    // keys for other versions are ignored.
                    if (versionKeyName.StartsWith("v3.5"))
                    {
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {
                            // Install is read with a default of "", so a version key lacking the
                            // value compares unequal to "1" and is passed over.
                            string installString = versionKey.GetValue("Install", "").ToString();
                            if (installString == "1")
                            {
                                result = true;
                                // One matching key is enough, so the scan ends here with result
                                // already true.
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private static bool IsNET40Installed()
        {
            bool result = false;
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {
                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    // The "v4" prefix matches both "v4" and "v4.0" style key names, so either form
                    // can supply the result.
                    if (versionKeyName.StartsWith("v4") )
                    {
                        // 4.x keeps its Install value in the Full or the Client subkey; a key with
                        // neither counts as not installed.
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName + @"\Full") ?? ndpKey.OpenSubKey(versionKeyName + @"\Client"))
                        {
                            // When neither Full nor Client exists, versionKey is null and the
                            // empty string stands in, so that version key is skipped rather than
                            // read.
                            string installString = versionKey == null ? "" : versionKey.GetValue("Install", "").ToString();
                            if (installString == "1")
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        private static bool IsNET45OrLaterInstalled()
        {
            bool result = false;
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ""))
            using (RegistryKey ndpKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\"))
            {

                foreach (string versionKeyName in ndpKey.GetSubKeyNames())
                {
                    if (versionKeyName.StartsWith("v4") )
                    {
                        using (RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName))
                        {


                            string[] subkeyNames;
                            subkeyNames = versionKey.GetSubKeyNames();


                            // The result becomes true only for a "v4" key that has a "Full" subkey
                            // with a non-empty Release value. A missing Release reads as "" and is
                            // skipped.
                            foreach (string subkeyName in subkeyNames)
                            {
                                // The name test is exact, so only a "Full" subkey is considered; a
                                // "Client" subkey alone never sets the result here, unlike the
                                // Install check above.
                                if (subkeyName == "Full")
                                {
                                    using (RegistryKey fullKey = versionKey.OpenSubKey(subkeyName))
                                    {
                                        if (!string.IsNullOrEmpty(fullKey.GetValue("Release", "").ToString()))
                                        {
                                            result = true;
                                            // This break leaves only the loop over subkeys; the
                                            // outer loop still visits the remaining "v4" keys, but
                                            // result is never reset, so it stays true.
                                            break;
                                        }
                                    }

                                }
                            }
                        }
                    }
                }

            }

            return result;
        } 

        #endregion
    }
}
