using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Dratavo.RemoteControl.Cryptography
{
#pragma warning disable 1591

    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal static class NativeMethods
    {
        // General constants

        public const int NO_ERROR = 0;
        /// <summary>
        /// The address family value written into sin_family for IPv4.
        /// </summary>
        public const int AF_INET = 2;

        // Error codes constants

        public const int ERROR_FILE_NOT_FOUND = 2;
        /// <summary>
        /// The expected result of the sizing query, not a failure.
        /// </summary>
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Returned by the set call when the hash does not lead to a usable certificate. The
        /// manager turns it into ArgumentException.
        /// </summary>
        public const int ERROR_NO_SUCH_LOGON_SESSION = 1312;

        // HTTP Server API constants

        public const int HTTP_INITIALIZE_SERVER = 1;
        /// <summary>
        /// Required for the configuration functions. HttpTerminate must get the same value that was
        /// passed to HttpInitialize.
        /// </summary>
        public const int HTTP_INITIALIZE_CONFIG = 2;

        // HTTP Server API structures

        // This structure specifies HTTP API version information. Pack needs to be 2.
        // The other version is 2.0,i.e. MajorVersion is 2, MinorVersion is 0.
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct HTTPAPI_VERSION
        {
            /// <summary>
            /// The manager requests version 1.0.
            /// </summary>
            public short HttpApiMajorVersion;
            public short HttpApiMinorVersion;
        }

        // HTTP Server API enums

        // These values specify the type of service configuration information being set or queried.
        public enum HTTP_SERVICE_CONFIG_ID
        {
            /// <summary>
            /// These values go to the API as raw integers, so the order must match the native enum.
            /// HttpServiceConfigSSLCertInfo must stay 1.
            /// </summary>
            HttpServiceConfigIPListenList,
            HttpServiceConfigSSLCertInfo,
            HttpServiceConfigUrlAclInfo,
            HttpServiceConfigMax
        }

        // These values specify the type of query to perform when
        // calling HttpQueryServiceConfiguration.
        public enum HTTP_SERVICE_CONFIG_QUERY_TYPE
        {
            /// <summary>
            /// HttpServiceConfigQueryExact must stay 0 and HttpServiceConfigQueryNext 1, to match
            /// the native enum.
            /// </summary>
            HttpServiceConfigQueryExact,
            HttpServiceConfigQueryNext,
            HttpServiceConfigQueryMax
        }

        // HTTP Server API external methods
        // These functions are platform-specific extensions to the HTTP Server API.

        // This function deletes service configuration information of the
        // specified type from the service configuration store.
        [DllImport("httpapi.dll")]
        public static extern int HttpDeleteServiceConfiguration(
           IntPtr ServiceHandle, // This parameter is reserved; its value should be NULL.
           HTTP_SERVICE_CONFIG_ID ConfigId,
           IntPtr pConfigInformation, // Passing wrapper for HTTP_SERVICE_CONFIG_SSL_SET
           int ConfigInformationLength,
           IntPtr pOverlapped); // This parameter is reserved; its value should be NULL.

        // The HttpInitialize function initializes the HTTP Server API so that an
        // application can use the other functions in the API.
        [DllImport("httpapi.dll")]
        public static extern int HttpInitialize(
            HTTPAPI_VERSION Version,
            uint Flags,
            IntPtr pReserved); // Reserved for future use; its value should be NULL.

        // The HttpQueryServiceConfiguration function queries the service configuration store
        // for service configuration information of the specified type.
        [DllImport("httpapi.dll")]
        public static extern int HttpQueryServiceConfiguration(
            IntPtr ServiceHandle, // This parameter is reserved; its value should be NULL.
            HTTP_SERVICE_CONFIG_ID ConfigId,
            IntPtr pInputConfigInfo, // Passing wrapper for HTTP_SERVICE_CONFIG_SSL_QUERY
            int InputConfigInfoLength,
            IntPtr pOutputConfigInfo, // Passing wrapper for HTTP_SERVICE_CONFIG_SSL_SET
            int OutputConfigInfoLength,
            [Optional]
            out int pReturnLength,
            IntPtr pOverlapped); // This parameter is reserved; its value should be NULL.

        // The HttpSetServiceConfiguration function inserts new service configuration
        // information or updates existing service configuration information.
        [DllImport("httpapi.dll")]
        public static extern int HttpSetServiceConfiguration(
            IntPtr ServiceHandle, // This parameter is reserved; its value should be NULL.
            HTTP_SERVICE_CONFIG_ID ConfigId,
            IntPtr pConfigInformation, // Passing wrapper for HTTP_SERVICE_CONFIG_SSL_SET
            int ConfigInformationLength,
            IntPtr pOverlapped); // This parameter is reserved; its value should be NULL.

        // The HttpTerminate function cleans up resources used by the HTTP Server API.
        [DllImport("httpapi.dll")]
        internal static extern int HttpTerminate(
            uint Flags, // The flags passed to a prior call to HttpInitialize
            IntPtr pReserved);

        // HTTP Server API structures - Http specific structures

        // The HTTP_SERVICE_CONFIG_SSL_SET structure specifies an SSL certificate to add to the kernel-mode certificate store.
        [StructLayout(LayoutKind.Sequential)]
        public struct HTTP_SERVICE_CONFIG_SSL_SET
        {
            /// <summary>
            /// The field order matches the native structure, with the key first.
            /// </summary>
            public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
            public HTTP_SERVICE_CONFIG_SSL_PARAM ParamDesc;
        }

        // The HTTP_SERVICE_CONFIG_SSL_KEY structure provides a key to look up an SSL certificate binding in the kernel-mode certificate store.
        public struct HTTP_SERVICE_CONFIG_SSL_KEY
        {
            /// <summary>
            /// The sockaddr behind this pointer belongs to the caller and must stay allocated for
            /// the whole API call.
            /// </summary>
            public IntPtr pIpPort; // SOCKADDR type
        }

        // The HTTP_SERVICE_CONFIG_SSL_PARAM structure describes an SSL certificate binding in the kernel-mode certificate store.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HTTP_SERVICE_CONFIG_SSL_PARAM
        {
            /// <summary>
            /// Field order and types must match the native structure, since its marshalled bytes go
            /// straight to the API. Fields the manager never sets go out as zero or null.
            /// </summary>
            public int SslHashLength;
            /// <summary>
            /// Points into memory owned by whoever supplied the structure. In query results that
            /// memory is the output buffer, valid only until it is freed.
            /// </summary>
            public IntPtr pSslHash; // Pointer to PBYTE buffer
            public Guid AppId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pSslCertStoreName;
            public uint DefaultCertCheckMode;
            public int DefaultRevocationFreshnessTime;
            public int DefaultRevocationUrlRetrievalTimeout; // in milliseconds
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultSslCtlIdentifier;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pDefaultSslCtlStoreName;
            public uint DefaultFlags;
        }

        // The HTTP_SERVICE_CONFIG_SSL_QUERY structure specifies SSL certificate binding
        // information to be queried from the kernel-mode certificate store.
        public struct HTTP_SERVICE_CONFIG_SSL_QUERY
        {
            public HTTP_SERVICE_CONFIG_QUERY_TYPE QueryDesc;
            public HTTP_SERVICE_CONFIG_SSL_KEY KeyDesc;
            /// <summary>
            /// dwToken is read only for HttpServiceConfigQueryNext; exact queries leave it 0.
            /// </summary>
            public int dwToken;
        }

        // The Sockaddr_in6 structure handles items in an IPv6Sockaddr structure.
        public struct Sockaddr_in6
        {
            /// <summary>
            /// 2 + 2 + 4 + 16 + 4 bytes give the 28-byte IPv6 layout.
            /// </summary>
            public short sin6_family;
            public short sin6_port;
            public int sin6_flowinfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] sin6_addr;
            public int sin6_scope_id;
        }

        // The SockAddr_in structure handles the common items in an IPv4Sockaddr structure.
        public struct Sockaddr_in
        {
            /// <summary>
            /// 2 + 2 + 4 + 8 bytes make the 16-byte IPv4 sockaddr. The port and address are stored
            /// in network byte order.
            /// </summary>
            public short sin_family;
            public short sin_port;
            public int sin_addr;
            public long sin_zero; // 8 bytes
        }
    }

#pragma warning restore 1591
}
