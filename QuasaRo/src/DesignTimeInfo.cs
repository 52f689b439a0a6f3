using System;
using System.Text;
using System.IO;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace QuasaRo
{
    public class DesignTimeInfo
    {
        public static string GetDesignTimeInfoString()
        {
            DesignTimeInfo draritec = new DesignTimeInfo();
            return draritec.GetDesignTimeInfo();
        }

        public string GetDesignTimeInfo()
        {
            StringBuilder sb = new StringBuilder();
            using (RegistryKey licenseKeys = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Licenses"))
            {
                if (licenseKeys != null)
                {
                    string[] sNames = licenseKeys.GetSubKeyNames();
                    foreach (string s in sNames)
                    {
                        using (RegistryKey rk = licenseKeys.OpenSubKey(s))
                        {
                            // Only the string value named "0" is read. A missing or empty value
                            // skips this key.
                            string cypher = rk.GetValue("0") as string;
                            if (cypher != null && cypher.Length > 0)
                            {
                                string cleartext = Decrypt(cypher);
                                // Indices up to 21 are read below, so at least 22 characters are
                                // required.
                                if (cleartext != null && cleartext.Length > 21)
                                {
                                    // Only the first tab-separated field is kept. Its length is
                                    // checked again because splitting can shorten it.
                                    cleartext = cleartext.Split('\t')[0];
                                    // chop it to a manageable string
                                    if (cleartext.Length > 21)
                                    {
                                        if (sb.Length > 0)
                                        {
                                            sb.Append(',');
                                        }
                                        // Takes 5 + 2 + 1 = 8 characters, at offsets 0, 18 and 21,
                                        // from each entry. The entries are comma-separated.
                                        sb.Append(cleartext.Substring(0, 5) + cleartext.Substring(18, 2) + cleartext.Substring(21, 1));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns null when no licence entry qualifies, never an empty string.
            if (sb.Length > 0)
            {
                return sb.ToString();
            }
            return null;
        }

        private string Decrypt(string cypher)
        {
            string cleartext = null;
            if (cypher != null)
            {
                // Values longer than 5 characters that start with "c1v01" are not decrypted and
                // yield null.
                if (cypher.Length <= 5 || false == cypher.StartsWith("c1v01"))
                {
                    // cypher has actual encryption
                    try
                    {
                        byte[] bCypher = Convert.FromBase64String(cypher);
                        using (Rijndael rj = Rijndael.Create())
                        {
                            using (ICryptoTransform ict = rj.CreateDecryptor(GetIV(), GetIV()))
                            {
                                using (MemoryStream ms = new MemoryStream(bCypher))
                                {
                                    using (CryptoStream cs = new CryptoStream(ms, ict, CryptoStreamMode.Read))
                                    {
                                        using (StreamReader sr = new StreamReader(cs))
                                        {
                                            return sr.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Bad Base64 or a failed decryption gives null, and the caller then skips
                        // that entry.
                        cleartext = null;
                    }
                }
            }
            return cleartext;
        }

        private byte[] _iv;
        private byte[] GetIV()
        {
            if (_iv == null)
            {
                // Built once and cached. The same 16-byte array is passed as both key and IV.
                _iv = Encoding.ASCII.GetBytes("YOUR-16-BYTE-KEY");
            }
            return _iv;
        }
    }
}
