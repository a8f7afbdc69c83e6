using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Dratavo.Utilities;
using static Dratavo.RemoteControl.Cryptography.NativeMethods;

namespace Dratavo.RemoteControl.Cryptography
{
    /// <summary>
    /// Holds one HTTP Server API configuration session from construction to Dispose. The bindings
    /// it reads and writes are machine-wide, keyed by IPv4 address and port.
    /// </summary>
    public sealed class X509CertificateBindingManager : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(X509CertificateBindingManager));

        private bool disposed = false;

        public X509CertificateBindingManager()
        {
            // The configuration functions below need the API started with HTTP_INITIALIZE_CONFIG.
            // Each instance starts it once here, and Dispose stops it with the same flag.
            int result = HttpInitialize(
                new HTTPAPI_VERSION
                {
                    HttpApiMajorVersion = 1,
                    HttpApiMinorVersion = 0
                },
                HTTP_INITIALIZE_CONFIG,
                IntPtr.Zero);

            if (result != NO_ERROR)
            {
                throw new Win32Exception(result);
            }
        }

        /// <summary>
        /// Dispose(false) makes no native call. Only an explicit Dispose pairs the constructor's
        /// HttpInitialize with HttpTerminate.
        /// </summary>
        ~X509CertificateBindingManager()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                // Set before the native call, so a second Dispose never calls HttpTerminate again,
                // even if this one fails.
                disposed = true;

                int result = HttpTerminate(HTTP_INITIALIZE_CONFIG, IntPtr.Zero);

                if (result != NO_ERROR)
                {
                    // Terminate errors are logged, not thrown, so Dispose does not throw for them.
                    log.ErrorFormat("Error during termination {0}", result);
                }
            }
        }

        /// <summary>
        /// Releases the unmanaged resources used by the
        /// <see cref="X509CertificateBindingManager"/> and optionally
        /// releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the certificate bound to any IP address on the specified port.
        /// </summary>
        /// <param name="port">The TCP port.</param>
        /// <returns>The certificate.</returns>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="X509CertificateBindingManager"/> has been disposed.
        /// </exception> 
        /// <exception cref="Win32Exception">
        /// A system call failed.
        /// </exception>
        public X509Certificate2 GetBinding(int port)
        {
            return this.GetBinding(new IPAddress(0), port);
        }

        /// <summary>
        /// Gets the certificate bound to a specified IP address on the specified port.
        /// </summary>
        /// <param name="address">The IP address the certificate is bound to.</param>
        /// <param name="port">The TCP port.</param>
        /// <returns>The certificate.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="address"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="NotImplementedException">
        /// <paramref name="address"/> uses an IPv6 address, which is not implemented yet.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <paramref name="address"/> uses an unknown address family.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="X509CertificateBindingManager"/> has been disposed.
        /// </exception> 
        /// <exception cref="Win32Exception">
        /// A system call failed.
        /// </exception>
        public X509Certificate2 GetBinding(IPAddress address, int port)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // The argument checks run before the disposed check, so a null address is reported
            // even after disposal.
            this.CheckDisposed();

            // Each pointer starts at zero, so the finally block frees only what was actually
            // allocated, whichever step throws.
            IntPtr socketAddress = IntPtr.Zero;
            IntPtr input = IntPtr.Zero;
            IntPtr output = IntPtr.Zero;

            try
            {
                socketAddress = BuildSocketAddress(address, port);

                HTTP_SERVICE_CONFIG_SSL_QUERY query = new HTTP_SERVICE_CONFIG_SSL_QUERY
                {
                    QueryDesc = HTTP_SERVICE_CONFIG_QUERY_TYPE.HttpServiceConfigQueryExact,
                    KeyDesc = new HTTP_SERVICE_CONFIG_SSL_KEY
                    {
                        pIpPort = socketAddress
                    },
                    dwToken = 0
                };

                input = Marshal.AllocCoTaskMem(Marshal.SizeOf(query));
                Marshal.StructureToPtr(query, input, false);

                // This sizing call passes no output buffer. When a binding exists it fails with
                // ERROR_INSUFFICIENT_BUFFER and sets size to the bytes needed.
                // ERROR_FILE_NOT_FOUND means nothing is bound to this address and port, which is
                // reported as null.
                int result = HttpQueryServiceConfiguration(
                    IntPtr.Zero,
                    HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                    input,
                    Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_SSL_QUERY)),
                    IntPtr.Zero,
                    0,
                    out int size,
                    IntPtr.Zero);

                switch (result)
                {
                    case ERROR_FILE_NOT_FOUND:
                        return null;

                    case ERROR_INSUFFICIENT_BUFFER:
                        break;

                    default:
                        throw new Win32Exception(result);
                }

                // The second call fills a buffer of the size the first call reported; size is then
                // overwritten with the bytes written.
                output = Marshal.AllocCoTaskMem(size);

                result = HttpQueryServiceConfiguration(
                    IntPtr.Zero,
                    HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                    input,
                    Marshal.SizeOf(typeof(HTTP_SERVICE_CONFIG_SSL_QUERY)),
                    output,
                    size,
                    out size,
                    IntPtr.Zero);

                switch (result)
                {
                    case NO_ERROR:
                        break;

                    default:
                        throw new Win32Exception(result);
                }

                // pSslHash in the copied structure points into the output buffer, so the hash
                // bytes must be copied out before the finally block frees that buffer.
                HTTP_SERVICE_CONFIG_SSL_SET set = (HTTP_SERVICE_CONFIG_SSL_SET)Marshal.PtrToStructure(
                    output,
                    typeof(HTTP_SERVICE_CONFIG_SSL_SET));

                byte[] hash = new byte[set.ParamDesc.SslHashLength];
                Marshal.Copy(set.ParamDesc.pSslHash, hash, 0, hash.Length);

                // The store name comes back as native text and is mapped to the enum by
                // GetStoreName(string).
                X509Store store = new X509Store(GetStoreName(set.ParamDesc.pSslCertStoreName), StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates are still found by
                // their thumbprint. The raw hash goes through HexString.Create as the search text.
                X509Certificate2Collection certificates = store.Certificates.Find(
                    X509FindType.FindByThumbprint, HexString.Create(hash), false);
                store.Close();

                // A binding whose certificate is no longer in the named store yields null, the
                // same as no binding.
                if (certificates.Count == 0)
                {
                    return null;
                }
                else
                {
                    // With several matches, the first one is returned.
                    return certificates[0];
                }
            }
            finally
            {
                if (socketAddress != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(socketAddress);
                }

                if (input != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(input);
                }

                if (output != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(output);
                }
            }
        }

        /// <summary>
        /// Sets the binding to any IP address on the specified port.
        /// </summary>
        /// <param name="port">The TCP port.</param>
        /// <param name="certificate">The certificate.</param>
        /// <exception cref="ArgumentException">
        /// The local machine certificate store does not contain the provided certificate, or the provided
        /// certificate does not have an associated private key.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="certificate"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="X509CertificateBindingManager"/> has been disposed.
        /// </exception> 
        /// <exception cref="Win32Exception">
        /// A system call failed.
        /// </exception>
        public void SetBinding(int port, X509Certificate certificate)
        {
            this.SetBinding(new IPAddress(0), port, certificate);
        }

        /// <summary>
        /// Sets the binding to a specified IP address on the specified port.
        /// </summary>
        /// <param name="address">The IP address the certificate is bound to.</param>
        /// <param name="port">The TCP port.</param>
        /// <param name="certificate">The certificate.</param>
        /// <exception cref="ArgumentException">
        /// The local machine certificate store does not contain the provided certificate, or the provided
        /// certificate does not have an associated private key.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="certificate"/> is <c>null</c>.
        /// </exception>
        public void SetBinding(IPAddress address, int port, X509Certificate certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // Only the local machine's personal store is accepted here. The certificate found must
            // carry a private key, which the server needs for the handshake.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates.Find(
                X509FindType.FindByThumbprint, certificate.GetCertHashString(), false);
            store.Close();

            if (certificates.Count == 0)
            {
                throw new ArgumentException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "The 'Personal' store of the local machine does not contain the provided certificate.",
                        new object[0]));
            }

            if (!certificates[0].HasPrivateKey)
            {
                throw new ArgumentException("The provided certificate does not have an associated private key.");
            }

            // The caller's hash is bound. It equals the thumbprint just found in the store.
            this.SetBinding(address, port, StoreName.My, certificate.GetCertHashString());
        }

        /// <summary>
        /// Sets the binding to a specified IP address on the specified port.
        /// </summary>
        /// <param name="address">The IP address the certificate is bound to.</param>
        /// <param name="port">The TCP port.</param>
        /// <param name="storeName">The store name.</param>
        /// <param name="certificateHash">The hash of the certificate.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="address"/> is <c>null</c>, or <paramref name="certificateHash"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// The specified certificate is invalid or does not exist.
        /// </exception>
        /// <exception cref="NotImplementedException">
        /// <paramref name="address"/> uses an IPv6 address, which is not implemented yet.
        /// </exception>
        /// <exception cref="NotSupportedException">
        /// <paramref name="address"/> uses an unknown address family.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The <see cref="X509CertificateBindingManager"/> has been disposed.
        /// </exception> 
        /// <exception cref="Win32Exception">
        /// A system call failed.
        /// </exception>
        public void SetBinding(IPAddress address, int port, StoreName storeName, string certificateHash)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (certificateHash == null)
            {
                throw new ArgumentNullException(nameof(certificateHash));
            }

            this.CheckDisposed();

            IntPtr socketAddress = IntPtr.Zero;
            IntPtr input = IntPtr.Zero;
            IntPtr hash = IntPtr.Zero;

            try
            {
                // certificateHash is hex text. Its bytes go into native memory because the
                // structure holds only a pointer and a length. For example, a 40-character SHA-1
                // thumbprint gives 20 bytes and SslHashLength 20.
                byte[] hashBytes = HexString.GetBytes(certificateHash);
                hash = Marshal.AllocCoTaskMem(hashBytes.Length);
                Marshal.Copy(hashBytes, 0, hash, hashBytes.Length);

                socketAddress = BuildSocketAddress(address, port);

                // The AppId is fixed, so every binding made here carries the same application id.
                // The remaining parameter fields stay zero or null.
                HTTP_SERVICE_CONFIG_SSL_SET set = new HTTP_SERVICE_CONFIG_SSL_SET
                {
                    KeyDesc = new HTTP_SERVICE_CONFIG_SSL_KEY
                    {
                        pIpPort = socketAddress
                    },
                    ParamDesc = new HTTP_SERVICE_CONFIG_SSL_PARAM
                    {
                        AppId = Guid.Parse("{AE261FC8-A766-4D1E-9A0D-F6B37E3AE194}"),
                        pSslCertStoreName = GetStoreName(storeName),
                        pSslHash = hash,
                        SslHashLength = hashBytes.Length
                    }
                };

                // The same marshalled structure serves both the delete and the set call. For the
                // delete, only its key part identifies the binding.
                input = Marshal.AllocCoTaskMem(Marshal.SizeOf(set));
                Marshal.StructureToPtr(set, input, false);

                // A set call fails when the key already has a binding, so any binding for this
                // address and port is deleted first. ERROR_FILE_NOT_FOUND only means there was
                // none. If the set call below then fails, the address and port are left with no
                // binding at all.
                int result = HttpDeleteServiceConfiguration(
                    IntPtr.Zero,
                    HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                    input,
                    Marshal.SizeOf(set),
                    IntPtr.Zero);

                switch (result)
                {
                    case NO_ERROR:
                    case ERROR_FILE_NOT_FOUND:
                        result = HttpSetServiceConfiguration(
                            IntPtr.Zero,
                            HTTP_SERVICE_CONFIG_ID.HttpServiceConfigSSLCertInfo,
                            input,
                            Marshal.SizeOf(set),
                            IntPtr.Zero);

                        // This code reports the set call's ERROR_NO_SUCH_LOGON_SESSION as a bad
                        // certificate argument. By this point the old binding has already been
                        // deleted.
                        if (result == ERROR_NO_SUCH_LOGON_SESSION)
                        {
                            throw new ArgumentException("The specified certificate is invalid or does not exist.");
                        }

                        if (result != NO_ERROR)
                        {
                            throw new Win32Exception(result);
                        }

                        break;

                    default:
                        throw new Win32Exception(result);
                }
            }
            finally
            {
                if (socketAddress != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(socketAddress);
                }

                if (input != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(input);
                }

                if (hash != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(hash);
                }
            }
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(nameof(X509CertificateBindingManager));
            }
        }

        private static IntPtr BuildSocketAddress(IPAddress address, int port)
        {
            IntPtr socketAddress = IntPtr.Zero;

            try
            {
                if (address.AddressFamily == AddressFamily.InterNetwork)
                {
                    // The port is cut to 16 bits and stored in network order: 443 becomes bytes 01
                    // BB. 50000 becomes short -15536 with the same bits, so ports above 32767
                    // still come out right. sin_zero pads the structure to 16 bytes.
                    Sockaddr_in structure = new Sockaddr_in
                    {
                        sin_family = AF_INET,
                        sin_addr = BitConverter.ToInt32(address.GetAddressBytes(), 0),
                        sin_port = IPAddress.HostToNetworkOrder((short)port),
                        sin_zero = 0,
                    };

                    socketAddress = Marshal.AllocCoTaskMem(Marshal.SizeOf(structure));
                    Marshal.StructureToPtr(structure, socketAddress, false);
                }
                else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                {
                    // IPv6 is rejected before anything is allocated, so nothing needs freeing.
                    throw new NotImplementedException();
                }
                else
                {
                    throw new NotSupportedException("The given address family is not supported.");
                }

                return socketAddress;
            }
            catch
            {
                // Memory is freed here only when marshalling fails after allocation. On success
                // the caller owns the block and must free it with FreeCoTaskMem.
                if (socketAddress != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(socketAddress);
                }

                throw;
            }
        }

        /// <summary>
        /// Reverses GetStoreName(StoreName). null is read as the personal store. "CA" needs its own
        /// case because the enum name is CertificateAuthority. Names such as "MY" or "ROOT" parse
        /// case-insensitively, and an unknown name makes Enum.Parse throw ArgumentException.
        /// </summary>
        private static StoreName GetStoreName(string storeName)
        {
            if (storeName == null)
            {
                return StoreName.My;
            }
            else if (string.Equals(storeName, "CA", StringComparison.Ordinal))
            {
                return StoreName.CertificateAuthority;
            }
            else
            {
                return (StoreName)Enum.Parse(typeof(StoreName), storeName, true);
            }
        }

        /// <summary>
        /// Maps the enum to native store names. TrustedPublisher and TrustedPeople use their enum
        /// names as they are. Any other store, such as AddressBook or Disallowed, is rejected with
        /// NotSupportedException.
        /// </summary>
        private static string GetStoreName(StoreName storeName)
        {
            switch (storeName)
            {
                case StoreName.My:
                    return "MY";

                case StoreName.CertificateAuthority:
                    return "CA";

                case StoreName.Root:
                    return "ROOT";

                case StoreName.TrustedPublisher:
                case StoreName.TrustedPeople:
                    return storeName.ToString();

                default:
                    throw new NotSupportedException(string.Format(
                        CultureInfo.InvariantCulture,
                        "The '{0}' store is not supported.",
                        storeName));
            }
        }
    }
}
