/*
 * Extracts the certificates from a signed file or stream after checking its signature, using
 * CryptoAPI through P/Invoke and then SignedCms. The input is passed either by file name or as an
 * in-memory blob held in HGlobal memory. CryptQueryObject returns store, message and context
 * handles, and the encoded message is read with CryptMsgGetParam and decoded as CMS. A finally
 * block releases those handles with the matching crypt32 functions. Null is returned when input is
 * missing, a native call fails, the signature check fails, or no certificates are present.
 */
using Dratavo.CompanyHub.Pointers;
using Dratavo.Cryptography.Signers.WinCryptHelper;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CompanyHub
{
    /// <summary>
    /// Sip Utilities for dealing with Microsoft dedicated Sip library.
    /// These Sip utilities extract the certificates embedded in a signed file.
    /// </summary>
    public class SipUtils
    {
        private const int CertQueryObjectFile = 1;
        private const int CertQueryObjectBlob = 2;
        private const int CertQueryContentFlagAll = 0x3FFE;
        private const int CertQueryFormatFlagAll = 0xE;
        private const int CmsgEncodedMessageParam = 29;

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CryptMsgClose(IntPtr hCryptMsg);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCTLContext(IntPtr pCtlContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertFreeCRLContext(IntPtr pCrlContext);

        public static IList<X509Certificate2> SipValidateAndGetCertificates(System.IO.Stream fileContent, string fileName)
        {
            IList<X509Certificate2> result = null;
            // With both inputs absent, the result is null. When a stream is given, the file name
            // is ignored.
            if (fileContent == null && String.IsNullOrEmpty(fileName))
            {
                return result;
            }

            //Unmanaged Data for CryptQueryObject definition
            int dwContent, dwFormat;
            IntPtr secProvStoreHandle = IntPtr.Zero;
            IntPtr secProvMsgHandle = IntPtr.Zero;
            IntPtr secProvCertContext = IntPtr.Zero;

            //Data for defining fileProperty
            int toContent;
            HGlobalPointer fileProperty;
            HGlobalPointer pinnedToken = HGlobalPointer.Zero;
            // Without a stream, the file name is passed as a UTF-16 string. StringToHGlobalUni
            // allocates it in HGlobal memory, so the wrapper's FreeHGlobal releases it.
            if (fileContent == null)
            {
                toContent = CertQueryObjectFile;
                fileProperty = new HGlobalPointer(Marshal.StringToHGlobalUni(fileName));
            }
            else
            {
                toContent = CertQueryObjectBlob;
                // Rewinds the stream so the whole content is read no matter what was read before.
                // The stream must therefore be seekable.
                fileContent.Position = 0;
                byte[] content = new byte[fileContent.Length];
                fileContent.Read(content, 0, (int)fileContent.Length);
                // Copies the bytes into unmanaged memory so their address stays fixed while
                // CryptQueryObject reads them.
                pinnedToken = new HGlobalPointer(content.Length);
                Marshal.Copy(content, 0, (IntPtr)pinnedToken, content.Length);

                NativeMethods.BLOB blob;
                blob.pbData = (IntPtr)pinnedToken;
                blob.cbData = content.Length;

                // The BLOB struct, holding the length and the pointer, is itself marshalled into
                // HGlobal memory. pinnedToken must outlive the call, because the blob only refers
                // to it.
                fileProperty = new HGlobalPointer(Marshal.SizeOf(blob));
                Marshal.StructureToPtr(blob, (IntPtr)fileProperty, false);
            }

            // Both buffers are freed when the block exits, including on an early return. In the
            // file case pinnedToken is the shared Zero instance, and disposing it frees nothing.
            using (fileProperty)
            using (pinnedToken ?? HGlobalPointer.Zero)
            {
                //Discover if a certificate is encoded in the file
                int pdwMsgAndCertEncodingType;
                // Accepts every content type and format. When the call fails, no handles were
                // returned, so null is returned before the cleanup block is entered.
                if (!NativeMethods.CryptQueryObject(toContent, (IntPtr)fileProperty, CertQueryContentFlagAll, CertQueryFormatFlagAll, 0, out pdwMsgAndCertEncodingType, out dwContent, out dwFormat, ref secProvStoreHandle, ref secProvMsgHandle, ref secProvCertContext))
                {
                    return result;
                }

                //Manage out going pointers: released with the matching CryptoAPI calls
                try
                {
                    //Discover the size of the encoded message
                    int pcbData = 0;
                    // The first call, with a null buffer, only reports the encoded message size in
                    // pcbData. The second call fills a buffer of that size.
                    if (!NativeMethods.CryptMsgGetParam(secProvMsgHandle, CmsgEncodedMessageParam, 0, IntPtr.Zero, ref pcbData))
                    {
                        return result;
                    }

                    //Get the encoded message holding the certificates
                    byte[] pvData = new byte[pcbData];
                    if (!NativeMethods.CryptMsgGetParam(secProvMsgHandle, CmsgEncodedMessageParam, 0, pvData, ref pcbData))
                    {
                        return result;
                    }

                    SignedCms signedCms = new SignedCms();
                    signedCms.Decode(pvData);
                    try
                    {
                        // Passing true verifies only the signature, not the certificate chain. A
                        // failure returns null, and the finally block still releases the handles.
                        signedCms.CheckSignature(true);
                    }
                    catch (CryptographicException)
                    {
                        return null;
                    }

                    // result is created only when the first certificate is added, so a valid
                    // signature with no certificates still returns null.
                    foreach (X509Certificate2 certificate in signedCms.Certificates)
                    {
                        if (result == null)
                        {
                            result = new List<X509Certificate2>();
                        }
                        result.Add(certificate);
                    }
                }
                finally
                {
                    if (secProvCertContext != IntPtr.Zero)
                    {
                        // The content type reported by CryptQueryObject decides whether the
                        // context is a certificate, CTL or CRL context, and each kind needs its
                        // own free function.
                        if (dwContent == 1 || dwContent == 5) CertFreeCertificateContext(secProvCertContext);
                        else if (dwContent == 2 || dwContent == 6) CertFreeCTLContext(secProvCertContext);
                        else if (dwContent == 3 || dwContent == 7) CertFreeCRLContext(secProvCertContext);
                    }
                    if (secProvMsgHandle != IntPtr.Zero) CryptMsgClose(secProvMsgHandle);
                    if (secProvStoreHandle != IntPtr.Zero) CertCloseStore(secProvStoreHandle, 0);
                }
                return result;
            }
        }
    }
}
