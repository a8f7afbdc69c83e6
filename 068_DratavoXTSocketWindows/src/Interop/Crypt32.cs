using Dratavo.XTSocket.Windows.Interop.SafeHandles;
using System;
using System.Runtime.InteropServices;

namespace Dratavo.XTSocket.Windows.Interop
{
    /// <summary>
    /// crypt32.dll calls that read the Authenticode signature embedded in a file.
    /// </summary>
    internal static class Crypt32
    {
        internal const int CERT_QUERY_OBJECT_FILE = 1;
        /// <summary>
        /// These values are fixed by the Win32 API: 1 &lt;&lt; 10 is 1024 and 1 &lt;&lt; 1 is 2.
        /// </summary>
        internal const int CERT_QUERY_CONTENT_FLAG_PKCS7_SIGNED_EMBED = 1 << 10;
        internal const int CERT_QUERY_FORMAT_FLAG_BINARY = 1 << 1;
        internal const int CMSG_ENCODED_MESSAGE = 29;

        /// <summary>
        /// The store and message handles come back as safe handles so callers can release them with
        /// using.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        internal static extern bool CryptQueryObject(int dwObjectType, string pvObject, int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags, int dwFlags, out int pdwMsgAndCertEncodingType, out int pdwContentType,
            out int pdwFormatType, out SafeCertStoreHandle phCertStore, out SafeCryptMsgHandle phMsg, IntPtr ppvContext);

        /// <summary>
        /// Called with a null pvData to get the size in pcbData, then again with a buffer of that
        /// size.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        internal static extern bool CryptMsgGetParam(SafeCryptMsgHandle hCryptMsg, int dwParamType, int dwIndex,
            byte[] pvData, ref int pcbData);
    }
}
