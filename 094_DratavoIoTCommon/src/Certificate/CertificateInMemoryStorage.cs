/*
 * Holds the HTTP server certificate and the root certificate used for API token validation,
 * together with their thumbprints and the root's PEM text. All of these sit behind one
 * ReaderWriterLockSlim, so updates and reads from connection handling do not interleave. Update
 * methods take the write lock and replace a certificate together with its derived values. Select
 * hands the server certificate to each incoming TLS connection and throws when none is loaded,
 * while GetServerCertificateData reports it as CertificateData or null.
 */
using System;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;
using Serilog;
using System.Reflection;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;

namespace Dratavo.IoT.Common.Certificate
{
    public class CertificateInMemoryStorage
    {
        private static ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        private X509Certificate2? httpServerCertificate;
        private X509Certificate2? httpRootCertificate;
        private string? httpServerCertificateThumbprint;
        private string? httpRootCertificateThumbprint;
        private string? httpRootCertificatePem;
        /// <summary>
        /// NoRecursion means a thread holding this lock cannot enter it again, which is why
        /// UpdateHttpRootCertificate logs only after releasing the write lock.
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Set without taking the lock, unlike the certificate fields.
        /// </summary>
        public bool CertificateFromTrustStore { get; private set; }

        public X509Certificate2? HttpCertificate => locker.ReadPropertyLocked(ref httpServerCertificate);
        public X509Certificate2? HttpRootCertificate => locker.ReadPropertyLocked(ref httpRootCertificate);

        public string? HttpServerCertificateThumbprint => locker.ReadPropertyLocked(ref httpServerCertificateThumbprint);
        public string? HttpRootCertificateThumbprint => locker.ReadPropertyLocked(ref httpRootCertificateThumbprint);
        public string? HttpRootCertificatePem => locker.ReadPropertyLocked(ref httpRootCertificatePem);

        public void UpdateCertificatesSource(bool certificateFromTrustStore)
        {
            CertificateFromTrustStore = certificateFromTrustStore;
        }

        public void UpdateHttpServerCertificate(string filePath, string password)
        {
            try
            {
                // A file that cannot be loaded with this password is only logged; the stored
                // certificate stays as it was.
                var cert = new X509Certificate2(filePath, password);
                UpdateHttpServerCertificate(cert);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when updating HTTP server certificate from file path {FilePath}", filePath);
            }
        }

        public void UpdateHttpServerCertificate(X509Certificate2 httpServerCertificate)
        {
            locker.EnterWriteLock();
            try
            {
                // Certificate and thumbprint are replaced under the same write lock, so a reader
                // never sees one without the other.
                this.httpServerCertificate = httpServerCertificate;
                httpServerCertificateThumbprint = httpServerCertificate.Thumbprint;
                Log.Information("Using HTTP Server certificate {SubjectNameName}", httpServerCertificate.SubjectName.Name);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateHttpRootCertificate(X509Certificate2 httpRootCertificate)
        {
            locker.EnterWriteLock();
            try
            {
                this.httpRootCertificate = httpRootCertificate;
                httpRootCertificateThumbprint = httpRootCertificate.Thumbprint;
                // Only the PEM text from ExportCert's result is kept.
                var (pem, _) = PemHelper.ExportCert(httpRootCertificate, false);
                httpRootCertificatePem = pem;
            }
            finally
            {
                locker.ExitWriteLock();
            }
            // Logged after releasing the write lock, because HttpRootCertificatePem takes the read
            // lock, which the NoRecursion lock refuses to a thread still holding the write lock.
            Log.Information("API token validation certificate was updated to: {S}", HttpRootCertificatePem ?? "?");
        }

        /// <summary>
        /// Both arguments are ignored: every connection and server name gets the same stored
        /// certificate.
        /// </summary>
        public X509Certificate2 Select(ConnectionContext? context, string? serverName)
        {
            locker.EnterReadLock();
            try
            {
                // Without a server certificate the connection is aborted with
                // ConnectionAbortedException instead of returning null.
                if (httpServerCertificate == null)
                {
                    var exception = new ConnectionAbortedException("Secure connection cannot be established as server certificate is null");
                    Log.Error(exception.ToString());
                    throw exception;
                }
                return httpServerCertificate;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        public CertificateData? GetServerCertificateData(ComponentType componentConnectedFrom = ComponentType.Unknown)
        {
            locker.EnterReadLock();
            try
            {
                if (httpServerCertificate == null)
                {
                    Log.Warning("Unable to get server certificate data: Server certificate is null");
                    return null;
                }
                // Expiry is converted to UTC; the caller's component goes in as
                // componentConnectedFrom, while the second argument stays ComponentType.Unknown.
                return new CertificateData(
                    httpServerCertificate.Thumbprint,
                    ComponentType.Unknown,
                    httpServerCertificate.NotAfter.ToUniversalTime(),
                    CertificateType.server,
                    Protocol.Http,
                    componentConnectedFrom,
                    -1,
                    false,
                    false);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
    }
}
