using System;
using System.Runtime.InteropServices;

namespace Dratavo.Cryptography.Signers.WinCryptHelper
{
    /// <summary>
    /// crypt32.dll calls that read the signature embedded in a signed file (Windows only).
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// CRYPT_DATA_BLOB: a byte count and a pointer to the bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// CERT_QUERY_CONTENT_FLAG_* values of CryptQueryObject (the content types expected).
        /// </summary>
        public enum CertQueryObjectType
        {
            CERT_QUERY_CONTENT_FLAG_ALL = 0x3FFE
        }

        /// <summary>
        /// CERT_QUERY_FORMAT_FLAG_* values of CryptQueryObject (binary, base64, ASN.1 hex).
        /// </summary>
        public enum CertQueryFormatFlag
        {
            CERT_QUERY_FORMAT_FLAG_ALL = 0xE
        }

        /// <summary>
        /// Parameter types of CryptMsgGetParam.
        /// </summary>
        public enum CryptMsgGetParamType
        {
            CMSG_ENCODED_MESSAGE = 29
        }

        [DllImport("crypt32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptQueryObject(int dwObjectType, IntPtr pvObject, int dwExpectedContentTypeFlags,
            int dwExpectedFormatTypeFlags, int dwFlags, out int pdwMsgAndCertEncodingType, out int pdwContentType,
            out int pdwFormatType, ref IntPtr phCertStore, ref IntPtr phMsg, ref IntPtr ppvContext);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, IntPtr pvData, ref int pcbData);

        [DllImport("crypt32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CryptMsgGetParam(IntPtr hCryptMsg, int dwParamType, int dwIndex, [Out] byte[] pvData, ref int pcbData);
    }
}
