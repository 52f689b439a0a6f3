/*
 * Checks whether a file carries a valid signature and whether the signer's certificate subject
 * contains one of a set of given substrings, and reads a program name embedded in a file's
 * signature. Ordinary files go through the Wintrust WinVerifyTrust call and then the certificate
 * read from the signed file. Files ending in .zip or .vsix are instead opened as packages and
 * checked with the package signature manager. GetCertProgramName works on its own: it queries the
 * file through crypt32, decodes the embedded signed message with SignedCms and pulls the name out
 * of a signed attribute. WINTRUST_FILE_INFO is the unmanaged layout handed to WinVerifyTrust.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.IO;
using System.IO.Packaging;

namespace QuasaRo
{
    static class AuthenticodeTools
    {
        /// <summary>
        /// WinVerifyTrust returns its status code directly rather than through the last-error
        /// value; the wrappers below treat 0 as success.
        /// </summary>
        [DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
        private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, [In, Out] byte[] vData, ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CryptMsgClose(IntPtr hCryptMsg);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CertCloseStore(IntPtr hCertStore, int dwFlags);

        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool CryptQueryObject(int dwObjectType, IntPtr pvObject, int dwExpectedContentTypeFlags, int dwExpectedFormatTypeFlags, int dwFlags, out int pdwMsgAndCertEncodingType, out int pdwContentType, out int pdwFormatType, ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext);

        /// <summary>
        /// Constants passed to CryptQueryObject and CryptMsgGetParam; the two -1 flags set every
        /// bit, so any content type and any format is accepted.
        /// </summary>
        private const int CERT_QUERY_OBJECT_FILE = 1;
        private const int CERT_QUERY_CONTENT_FLAG_ALL = -1;
        private const int CERT_QUERY_FORMAT_FLAG_ALL = -1;
        private const int CMSG_ENCODED_MESSAGE = 29;
        /// <summary>
        /// Object identifier of the signed attribute that GetCertProgramName searches for.
        /// </summary>
        private const string SPC_SP_OPUS_INFO_OBJID = "1.3.6.1.4.1.311.2.1.12";

        //--------------------------------------------------------------------------
        //  Verify the Authenticode signature of a file.
        //--------------------------------------------------------------------------
        private static uint WinVerifyTrust(string fileName)
        {
            // Action identifier handed to WinVerifyTrust; it is copied into unmanaged memory below
            // because the native call takes a pointer to it.
            Guid action = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
            uint result = 0;
            // The file info, the Guid block and the WINTRUST_DATA block all sit in using
            // statements, so they are disposed after the native call returns, whatever its result.
            // Passing Guid.Empty leaves pgKnownSubject at zero, so the file info allocates no
            // extra block.
            using (WINTRUST_FILE_INFO fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty))
            using (UnmanagedPointer guidPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
            using (UnmanagedPointer wvtDataPtr = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal))
            {
                // WINTRUST_DATA is built from fileInfo, and then both values are marshaled into
                // the HGlobal blocks; the native call reads only those unmanaged copies.
                WINTRUST_DATA wtd = new WINTRUST_DATA(fileInfo);
                IntPtr pGuid = guidPtr;
                IntPtr pWVTData = wvtDataPtr;
                System.Runtime.InteropServices.Marshal.StructureToPtr(action, pGuid, true);
                System.Runtime.InteropServices.Marshal.StructureToPtr(wtd, pWVTData, true);
                result = WinVerifyTrust(IntPtr.Zero, pGuid, pWVTData);
            }
            return result;
        }
        //--------------------------------------------------------------------------
        //  Check if file is trusted using WinVerifyTrust()
        //--------------------------------------------------------------------------
        public static bool IsTrusted(string fileName)
        {
            // Only a status of exactly 0 counts as trusted; any nonzero code gives false.
            return WinVerifyTrust(fileName) == 0;
        }
        //--------------------------------------------------------------------------
        //  Check X509Certificate has a specific subject 
        //  Check the subject match the at least one in the given list
        //--------------------------------------------------------------------------
        private static bool checkCertForSubject(System.Security.Cryptography.X509Certificates.X509Certificate x509, string[] subSubject)
        {
            bool ok = false;
            // Matching is a case-insensitive substring search over the whole subject string, so an
            // entry can hit any part of it. Example: subject "CN=Example Build, O=Example" with
            // the list {"example build"} gives true at the first entry. An empty list gives false,
            // and an empty string in the list matches any subject because IndexOf returns 0 for
            // it.
            string cert = x509.Subject;

            foreach (string subject in subSubject)
                if (cert.IndexOf(subject, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    ok = true;
                    break;
                }

            return ok;
        }
        //--------------------------------------------------------------------------
        //  Check if file is signed and has a specific subject 
        //  Check the subject match the at least one in the given list
        //--------------------------------------------------------------------------
        public static bool IsTrusted(string filename, string[] subSubject)
        {
            // The package path is chosen by file extension alone, compared in lower case, so
            // "Setup.VSIX" also takes it and never reaches WinVerifyTrust.
            if (filename.ToLower().EndsWith(".zip") || filename.ToLower().EndsWith(".vsix"))
                return ZipFileIsTrusted(filename, subSubject);
            bool subok = false;
            // The subject is checked only after WinVerifyTrust reports success; an untrusted file
            // returns false without its certificate being read.
            bool trusted = IsTrusted(filename);
            if (trusted)
            {
                subok = false;
                try
                {
                    // CreateFromSignedFile reads the signer certificate from the file; any
                    // exception from it is swallowed, which leaves the result false.
                    subok = checkCertForSubject(System.Security.Cryptography.X509Certificates.X509Certificate.CreateFromSignedFile(filename), subSubject);
                }
                catch { }
            }
            return subok;
        }
        //--------------------------------------------------------------------------
        //  Get the name of the Signing.
        //--------------------------------------------------------------------------
        public static string GetCertProgramName(string filename)
        {
            // All handles start at zero so the finally block can run whether or not
            // CryptQueryObject filled them.
            IntPtr certStore = IntPtr.Zero;
            IntPtr msgHandle = IntPtr.Zero;
            IntPtr contextHandle = IntPtr.Zero;
            IntPtr unmanagedFilename = IntPtr.Zero;
            try
            {
                // CryptQueryObject with CERT_QUERY_OBJECT_FILE takes the path as an unmanaged wide
                // string, which is freed in the finally block.
                unmanagedFilename = Marshal.StringToHGlobalUni(filename);
                int pdwMsgAndCertEncodingType;
                int pdwContentType;
                int pdwFormatType;
                if (CryptQueryObject(CERT_QUERY_OBJECT_FILE, unmanagedFilename, CERT_QUERY_CONTENT_FLAG_ALL, CERT_QUERY_FORMAT_FLAG_ALL, 0, out pdwMsgAndCertEncodingType, out pdwContentType, out pdwFormatType, ref certStore, ref msgHandle, ref contextHandle))
                {
                    if (msgHandle != IntPtr.Zero)
                    {
                        int encodedSignatureSize = 0;
                        // The first call passes a null buffer to learn the size of the encoded
                        // signed message; the second call fills a buffer of exactly that size.
                        if (CryptMsgGetParam(msgHandle, CMSG_ENCODED_MESSAGE, 0, null, ref encodedSignatureSize))
                        {
                            if (encodedSignatureSize > 0)
                            {
                                byte[] encodedSignatureBlob = new byte[encodedSignatureSize];
                                if (CryptMsgGetParam(msgHandle, CMSG_ENCODED_MESSAGE, 0, encodedSignatureBlob, ref encodedSignatureSize))
                                {
                                    // Decode Encoded Data.
                                    SignedCms decodedSignature = new SignedCms();
                                    // Decode parses the raw message; a malformed blob throws, and
                                    // the outer catch turns that into a null result.
                                    decodedSignature.Decode(encodedSignatureBlob);
                                    // Get ProgramName attribute.
                                    SignerInfoEnumerator signerInfoEnumerator = decodedSignature.SignerInfos.GetEnumerator();
                                    // Signers and their signed attributes are walked in order. The
                                    // first opus-info attribute whose bytes pass the checks below
                                    // supplies the result, and nothing after it is examined.
                                    while (signerInfoEnumerator.MoveNext())
                                    {
                                        CryptographicAttributeObjectEnumerator attributeInfoEnumerator = signerInfoEnumerator.Current.SignedAttributes.GetEnumerator();
                                        while (attributeInfoEnumerator.MoveNext())
                                        {
                                            CryptographicAttributeObject cryptographicAttributeObject = attributeInfoEnumerator.Current;
                                            if (cryptographicAttributeObject.Oid.Value == SPC_SP_OPUS_INFO_OBJID)
                                            {
                                                byte[] cryptographicAttributeObjectRawData = cryptographicAttributeObject.Values[0].RawData;
                                                // Only the first value of the attribute is read. Its
                                                // DER bytes must start with a SEQUENCE tag (0x30),
                                                // then a constructed context tag 0 (0xA0), then a
                                                // primitive context tag 0 (0x80). The one-byte
                                                // length at index 5 is the size of the string that
                                                // starts at index 6. That length must be below the
                                                // length at index 3, and it plus six must fit in the
                                                // array, so the copy stays in bounds. Example: 30 0C
                                                // A0 0A 80 08 followed by eight bytes passes, and
                                                // those eight bytes are copied. Arrays too short for
                                                // these index checks throw, and the outer catch
                                                // turns that into null.
                                                if (cryptographicAttributeObjectRawData[0] == 0x30 && cryptographicAttributeObjectRawData[1] > 6 &&
                                                    cryptographicAttributeObjectRawData[2] == 0xA0 && cryptographicAttributeObjectRawData[3] > 4 && cryptographicAttributeObjectRawData[3] < cryptographicAttributeObjectRawData[2] &&
                                                    cryptographicAttributeObjectRawData[4] == 0x80 && cryptographicAttributeObjectRawData[5] < cryptographicAttributeObjectRawData[3] && (cryptographicAttributeObjectRawData[5] + 6) <= cryptographicAttributeObjectRawData.Length)
                                                {
                                                    byte[] value = new byte[cryptographicAttributeObjectRawData[5]];
                                                    Array.Copy(cryptographicAttributeObjectRawData, 6, value, 0, cryptographicAttributeObjectRawData[5]);
                                                    // The bytes are decoded as big-endian UTF-16, so the
                                                    // eight bytes of the example become a four-character
                                                    // name.
                                                    return System.Text.Encoding.BigEndianUnicode.GetString(value);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch { } // Do not throw errors here.
            finally
            {
                // Each release call sits in its own try, so a failure in one still lets the others
                // run. They run whether the name was found, not found, or an exception was
                // swallowed.
                try { CertCloseStore(certStore, 0); } catch { }
                try { CryptMsgClose(msgHandle); } catch { }
                try { Marshal.FreeHGlobal(unmanagedFilename); } catch { }
            }
            // Reached when the query fails, when no message or matching attribute exists, or when
            // any step threw; callers get null in each of these cases.
            return null;
        }
        //--------------------------------------------------------------------------
        //  Check if a signed zip package is trusted
        //--------------------------------------------------------------------------
        public static bool ZipFileIsTrusted(string filename, string[] subSubjects)
        {
            bool Result = false;
            try
            {
                // Package.Open with FileMode.Open needs an existing file; a missing file or one
                // that is not a package throws, and the catch leaves the result false.
                using (Package package = Package.Open(filename, FileMode.Open))
                {
                    PackageDigitalSignatureManager sm = new PackageDigitalSignatureManager(package);
                    // VerifySignatures(true) stops at the first failing signature, and the whole
                    // check must succeed before any signer's subject is looked at; an unsigned
                    // package returns false.
                    if (sm.IsSigned && sm.VerifySignatures(true) == VerifyResult.Success)
                        foreach (PackageDigitalSignature pDS in sm.Signatures)
                        {
                            // The loop stops at the first signer whose certificate subject
                            // matches, so one matching signer among several is enough.
                            Result = checkCertForSubject(pDS.Signer, subSubjects);
                            if (Result) break;
                        }
                }
            }
            catch { }
            return Result;
        }
    }

    //-------------------------------------------------------------------------
    // Unamanged WinTrust structs below.


    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Unicode)]
    internal struct WINTRUST_FILE_INFO : IDisposable
    {
        //WINTRUST_FILE_INFO Structure
        //http://msdn2.microsoft.com/en-us/library/aa388230(VS.85).aspx
        public uint cbStruct;
        /// <summary>
        /// Because the struct declares CharSet.Unicode, this LPTStr field is marshaled as a
        /// wide-character path string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;

        public WINTRUST_FILE_INFO(string fileName, Guid subject)
        {
            // cbStruct holds the marshaled size of this struct, which the native API reads from
            // the caller-filled structure.
            cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            pcwszFilePath = fileName;
            // A non-empty known-subject Guid is copied to its own HGlobal block; otherwise the
            // pointer stays zero and Dispose frees nothing.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // Releases the Guid block allocated in the constructor. Since this is a value type, it
            // acts on the pgKnownSubject held by the instance Dispose is called on.
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }
    }
}
