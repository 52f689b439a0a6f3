/*
 * Reports installs and uninstalls to a server, sending one request per product. A per-user
 * identifier is kept as the default value of a key under HKCU\Software whose name comes from a
 * resource string, and it is created on first use. Each request carries that identifier, the OS
 * platform and version, the Visual Studio versions found in the registry, and the product name and
 * version. These are joined as key=value pairs separated by semicolons and encoded as Base64 of
 * ASCII.
 */
using System;
using QuasaRo.Global;
using QuasaRo.Check;
using QuasaRo.Containers;
using QuasaRo.Models;
using Microsoft.Win32;

using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
namespace QuasaRo.MiscOps
{
    internal static class ServerOps
    {
        internal static void SendInfo(List<ProductDetail> instldprds, bool install = true)
        {
            SendInfoToServer(install, instldprds);
        }
        private static string CheckWebInstlReg()
        {
            string keyname = "Software\\" + SafeOps.GetDictionaryValues("DemoInstallerReg");
            using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey(keyname, false))
            {
                // Reads the key's default (unnamed) value; a key without one gets a new identifier.
                object guid = rkey?.GetValue("");
                return guid != null ? guid.ToString() : CreateUserC1Reg(SafeOps.GetDictionaryValues("DemoInstallerReg"));
            }
        }
        private static string CreateUserC1Reg(string keyval)
        {
            // Software is opened writable so the subkey can be created. The created key is
            // disposed at once and then reopened by path to write a new GUID as its default value.
            using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software", true))
            using (software.CreateSubKey(keyval))
            using (RegistryKey rkey = Registry.CurrentUser.OpenSubKey("Software\\" + keyval, true))
            {
                var guid = Guid.NewGuid().ToString();
                rkey.SetValue("", guid);
                return guid;
            }
        }

        internal static void SendInfoToServer(bool install, List<ProductDetail> instldprds)
        {
            string guid = CheckWebInstlReg();
            string data = "guid=" + guid;
            var os = Environment.OSVersion;
            string osinfo = os.Platform.ToString() + "," + os.VersionString;
            string vsver = "";
            // When Misc.CheckIf64 returns true, the 32-bit view under Wow6432Node is read instead.
            string vsKeyPath = @"SOFTWARE" + (Misc.CheckIf64() ? @"\Wow6432Node" : "") + @"\Microsoft\VisualStudio\";
            foreach (string key in "7.0,7.1,8.0,9.0,10.0,11.0,12.0,13.0".Split(','))
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(vsKeyPath + key))
                {
                    if (rk != null)
                    {
                        // A version counts only if its key has an InstallDir value; for example,
                        // keys 9.0 and 12.0 with InstallDir give "vs=9.0,12.0", and none gives
                        // "vs=".
                        if (rk.GetValue("InstallDir") != null)
                            vsver += (vsver.Length > 0 ? "," : "") + key;
                    }
                }
            }

            data += ";os=" + osinfo + ";vs=" + vsver;
            foreach (ProductDetail prd in instldprds)
            {
                string instlprd = prd.Name;
                string instlprdver = prd.Version;
                string instlfl = "";
                bool donly = false;
                string mydata = "";
                if (install)
                {
                    mydata = data + ";ins=install;pn=" + instlprd + ";pv=" + instlprdver + ";fn=" + instlfl + ";donly=" + (donly ? "true" : "false");
                    // Encoding.ASCII turns any non-ASCII character in a product name or version
                    // into '?' before the Base64 step.
                    mydata = Convert.ToBase64String(Encoding.ASCII.GetBytes(mydata));
                }
                else
                {
                    mydata = data + ";ins=uninstall;pn=" + instlprd + ";pv=" + instlprdver + ";fn=" + instlfl + ";donly=" + (donly ? "true" : "false");
                    mydata = Convert.ToBase64String(Encoding.ASCII.GetBytes(mydata));
                }

                // An empty product list sends no request, although the identifier key may already
                // have been created above.
                WebClientEx.SendRequest(SafeOps.GetDictionaryValues("ServerUpdateLink"), new[] { "installdata=" + mydata });

            }
        }
    }
}
