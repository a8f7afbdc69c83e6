/*
 * Extracts the signer certificates from a signed file, given either its path or its content as a
 * stream, by calling the native CryptoAPI through P/Invoke. UnmanagedPointerBase and
 * HGlobalPointer wrap native memory so that it is freed on dispose or by the finalizer, and
 * SipValidateAndGetCertificates uses them to build the input for the query. The method passes that
 * input to CryptQueryObject, reads the encoded message from the returned message handle, decodes
 * it with SignedCms, checks its signatures and returns the embedded certificates. Once the query
 * succeeds, ReleaseQueryHandles releases the store, message and context handles in a finally
 * block.
 */
using System.IO;

namespace Dratavo.InfoExtraction.Data.DratavoTools
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices; 
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;
    using WinCryptHelper = Dratavo.Cryptography.Signers.WinCryptHelper;
    /// <summary>
    /// Owns a single unmanaged pointer; subclasses choose how it is released by overriding Free,
    /// which the base calls at most once for each non-zero value.
    /// </summary>
    public abstract class UnmanagedPointerBase : IDisposable
    {
        protected abstract void Free(IntPtr value);

        #region Constructor/Destructor

        protected UnmanagedPointerBase(IntPtr value)
        {
            Value = value;
        }

        /// <summary>
        /// Runs for wrappers that were never disposed, so their native memory is still released.
        /// </summary>
        ~UnmanagedPointerBase()
        {
            DisposeInternal();
        }

        #endregion

        #region Properties

        public IntPtr Value { get; private set; }

        #endregion

        #region Cast operators

        /// <summary>
        /// Yields IntPtr.Zero after disposal, because the stored value is cleared once it has been
        /// freed.
        /// </summary>
        public static explicit operator IntPtr(UnmanagedPointerBase pointer)
        {
            return pointer.Value;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            DisposeInternal();

            GC.SuppressFinalize(this);
        }

        private void DisposeInternal()
        {
            // A zero value means nothing is owned or it was already freed, so repeated Dispose
            // calls, or the finalizer after Dispose, do nothing.
            if (Value == IntPtr.Zero)
            {
                return;
            }

            Free(Value);

            //After Free is called, other code in the finalization queue cannot assume that it has a pointer that is valid.
            Value = IntPtr.Zero;
        }

        #endregion
    }    

    /// <summary>
    /// Wrapper for HGLOBAL that handles freeing of memory allocated via new or GlobalAlloc API.
    /// </summary>
    public sealed class HGlobalPointer : UnmanagedPointerBase
    {
        #region Constructor/Destructor

        public HGlobalPointer(IntPtr value) : base(value)
        {
        }

        /// <summary>
        /// Allocates byteCount bytes with AllocHGlobal; the memory is not zeroed and belongs to the
        /// new instance.
        /// </summary>
        public HGlobalPointer(int byteCount) : base(Marshal.AllocHGlobal(byteCount))
        {
            var zeroOutOfMemoryCheck = Value;
        }

        private HGlobalPointer() : base(IntPtr.Zero)
        {
        }

        #endregion

        #region Static Properties

        /// <summary>
        /// Shared empty wrapper; disposing it has no effect because its value is zero.
        /// </summary>
        public static readonly HGlobalPointer Zero = new HGlobalPointer();

        #endregion

        #region Cast operators

        /// <summary>
        /// The returned wrapper takes ownership of the pointer and frees it with FreeHGlobal when
        /// disposed, so the pointer must come from an HGlobal allocation.
        /// </summary>
        public static implicit operator HGlobalPointer(IntPtr value)
        {
            return new HGlobalPointer(value);
        }
        #endregion
        /// <summary>
        /// Matches AllocHGlobal and StringToHGlobalUni, the two allocators used in this file.
        /// </summary>
        protected override sealed void Free(IntPtr value)
        {
            Marshal.FreeHGlobal(value);
        }
    }

    public class SipUtils
    {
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

        /// <summary>
        /// The content type reported by the query picks the release call for the context: 1 or 5
        /// frees a certificate context, 2 or 6 a CTL context, and 3 or 7 a CRL context. Any other
        /// type leaves the context alone. The message is closed before the store.
        /// </summary>
        private static void ReleaseQueryHandles(IntPtr hStore, IntPtr hMsg, IntPtr pvContext, long contentType)
        {
            if (pvContext != IntPtr.Zero)
            {
                if (contentType == 1 || contentType == 5) CertFreeCertificateContext(pvContext);
                else if (contentType == 2 || contentType == 6) CertFreeCTLContext(pvContext);
                else if (contentType == 3 || contentType == 7) CertFreeCRLContext(pvContext);
            }
            if (hMsg != IntPtr.Zero) CryptMsgClose(hMsg);
            if (hStore != IntPtr.Zero) CertCloseStore(hStore, 0);
        }
        /// <summary>
        /// Returns null when both inputs are missing, when the query or the message read fails, or
        /// when a signature check fails. It also returns null, not an empty list, when the message
        /// carries no certificates. A non-null stream takes precedence over the file name.
        /// </summary>
        public static IList<X509Certificate2> SipValidateAndGetCertificates(Stream fileContent, string fileName)
        {
            List<X509Certificate2> result = null;

            if (fileContent == null && string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            var hStore = IntPtr.Zero;
            var hMsg = IntPtr.Zero;
            var pvContext = IntPtr.Zero;
            HGlobalPointer pSignedData;
            // Starts as a zero wrapper so the using block below can dispose it on the file-name
            // path, where no buffer is allocated.
            var signedContent = (HGlobalPointer)IntPtr.Zero;

            int dwExpectedFormatTypes;
            var blob = new WinCryptHelper.NativeMethods.BLOB();

            // Either the file name or the content blob is queried
            if (fileContent == null)
            {
                dwExpectedFormatTypes = 1; //object type is CERT_QUERY_OBJECT_FILE, which means a file name.
                // The query expects a pointer to a UTF-16 path; StringToHGlobalUni allocates it
                // with AllocHGlobal, which HGlobalPointer frees.
                pSignedData = new HGlobalPointer(Marshal.StringToHGlobalUni(fileName));
            }
            else
            {
                dwExpectedFormatTypes = 2; //object type is CERT_QUERY_OBJECT_BLOB, which means the content is passed in memory as a blob.
                // Rewinds so the whole stream is read from its start, wherever the caller left it.
                fileContent.Position = 0;
                var fileContentData = new byte[fileContent.Length];
                fileContent.Read(fileContentData, 0, (int)fileContent.Length);
                signedContent = new HGlobalPointer(fileContentData.Length);
                Marshal.Copy(fileContentData, 0, (IntPtr)signedContent, fileContentData.Length);

                blob.cbData = fileContentData.Length;
                // The blob points into signedContent, so that buffer must stay alive until the
                // query has finished; both wrappers are disposed together after it.
                blob.pbData = (IntPtr) signedContent;

                pSignedData = new HGlobalPointer(Marshal.SizeOf(blob));
                // Passes false because the newly allocated buffer holds no earlier structure to
                // release.
                Marshal.StructureToPtr(blob, (IntPtr)pSignedData, false);
            }

            using (pSignedData)
            using (signedContent)
            {
                // Accepts every content and format type; on success it fills the store, message
                // and context handles, and contentType tells which kind of context was returned.
                if (!WinCryptHelper.NativeMethods.CryptQueryObject(
                        dwExpectedFormatTypes,
                        (IntPtr) pSignedData,
                        (int) WinCryptHelper.NativeMethods.CertQueryObjectType.CERT_QUERY_CONTENT_FLAG_ALL,
                        (int) WinCryptHelper.NativeMethods.CertQueryFormatFlag.CERT_QUERY_FORMAT_FLAG_ALL,
                        0,
                        out _,
                        out var contentType,
                        out _,
                        ref hStore,
                        ref hMsg,
                        ref pvContext))
                {
                    return null;
                }

                // These handles come from CryptoAPI and are released with the matching CryptoAPI
                // release calls.
                try
                {
                    // Get signer info to build the chain.
                    int pbSignedMessage = 0;
                    // The first call passes no buffer, so the API writes the required size into
                    // pbSignedMessage; the second call then fills a buffer of that size.
                    if (!WinCryptHelper.NativeMethods.CryptMsgGetParam(
                        hMsg,
                        (int)WinCryptHelper.NativeMethods.CryptMsgGetParamType.CMSG_ENCODED_MESSAGE,
                        0,
                        IntPtr.Zero,
                        ref pbSignedMessage))
                    {
                        return null;
                    }

                    var data = new byte[pbSignedMessage];
                    if (!WinCryptHelper.NativeMethods.CryptMsgGetParam(
                        hMsg,
                        (int)WinCryptHelper.NativeMethods.CryptMsgGetParamType.CMSG_ENCODED_MESSAGE,
                        0,
                        data,
                        ref pbSignedMessage))
                    {
                        return null;
                    }

                    // Decode the message and get certificates.

                    var signedCms = new SignedCms();
                    signedCms.Decode(data);
                    try
                    {
                        // Passing true checks the signer signatures only, without building or
                        // validating certificate chains.
                        signedCms.CheckSignature(true);
                    }
                    catch (CryptographicException)
                    {
                        return null;
                    }

                    // Certificates holds every certificate embedded in the message, not only those
                    // of the signers.
                    foreach (var cert in signedCms.Certificates)
                    {
                        result = result ?? new List<X509Certificate2>();                        
                        result.Add(cert);
                    }

                    return result;
                }
                finally
                {
                    // Runs on every exit after a successful query, including the early null
                    // returns and exceptions thrown while decoding.
                    ReleaseQueryHandles(hStore, hMsg, pvContext, contentType);
                }
            }
        }
    }
}
