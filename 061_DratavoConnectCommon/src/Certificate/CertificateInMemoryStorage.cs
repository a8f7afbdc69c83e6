/*
 * Holds the HTTP server certificate and the root certificate used for API token validation,
 * together with their thumbprints and the root's PEM text, behind one reader-writer lock. The
 * update methods replace the values under the write lock, so a certificate and its thumbprint
 * always change together. The properties read through locker.ReadPropertyLocked, and Select reads
 * under the read lock. Select takes a connection context, ignores its other argument and hands
 * back the current server certificate. It aborts the connection while none has been set. The
 * trust-store flag is kept outside the lock.
 */
using Microsoft.AspNetCore.Connections;
using Serilog;
using Dratavo.Connect.Common.Extensions;
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Dratavo.Connect.Common.Certificate
{
    public class CertificateInMemoryStorage
    {
        public bool CertificateFromTrustStore { get; private set; }

        public X509Certificate2 HttpCertificate => locker.ReadPropertyLocked(ref httpServerCertificate);

        public X509Certificate2 HttpRootCertificate => locker.ReadPropertyLocked(ref httpRootCertificate);

        public string HttpServerCertificateThumbprint => locker.ReadPropertyLocked(ref httpServerCertificateThumbprint);

        public string HttpRootCertificateThumbprint => locker.ReadPropertyLocked(ref httpRootCertificateThumbprint);

        public string HttpRootCertificatePem => locker.ReadPropertyLocked(ref httpRootCertificatePem);

        public void UpdateCertificatesSource(bool certificateFromTrustStore)
        {
			CertificateFromTrustStore = certificateFromTrustStore;
        }

        public void UpdateHttpServerCertificate(string filePath, string password)
        {
            // Load failures, such as a wrong password or a missing file, are logged and swallowed,
            // so the previously held certificate stays in use.
            try
            {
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
                this.httpServerCertificate = httpServerCertificate;
                // The thumbprint is stored inside the same write lock as the certificate, so
                // readers never see a certificate paired with a thumbprint from a different
                // update.
                this.httpServerCertificateThumbprint = httpServerCertificate.Thumbprint;

                Log.Information("Using HTTP Server certificate {SubjectNameName}", httpServerCertificate.SubjectName.Name);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateHttpRootCertificate(X509Certificate2 httpRootCertificate)
        {          
            string updatedPem;
            locker.EnterWriteLock();
            try
            {
                this.httpRootCertificate = httpRootCertificate;
                this.httpRootCertificateThumbprint = httpRootCertificate.Thumbprint;
                // The PEM text is exported once per update, so readers of HttpRootCertificatePem
                // get a ready-made string.
                this.httpRootCertificatePem = PemHelper.ExportCert(httpRootCertificate, false).certificate;
                // The PEM is copied to a local so the log line can run after the write lock is
                // released.
                updatedPem = this.httpRootCertificatePem;
            }
            finally
            {
                locker.ExitWriteLock();
            }
            Log.Information("API token validation certificate was updated to: {S}", updatedPem ?? "?");
        }

        public X509Certificate2 Select(ConnectionContext context, string a)
        {
            locker.EnterReadLock();
            try
            {
                // With no server certificate yet, throwing ConnectionAbortedException aborts the
                // connection; the finally block still releases the read lock.
                if (httpServerCertificate == null)
                {
                    var ex = new ConnectionAbortedException("Secure connection cannot be established as server certificate is null");
                    Log.Error(ex.ToString());
                    throw ex;
                }

                return httpServerCertificate;
            }
            finally
            {
                locker.ExitReadLock();
            }
        }



        /// <summary>
        /// NoRecursion means a thread already holding this lock must not take it again, so locked
        /// sections must not call other locking members.
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private static ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

        private X509Certificate2 httpServerCertificate;
        private X509Certificate2 httpRootCertificate;
        private string httpServerCertificateThumbprint;
        private string httpRootCertificateThumbprint;
        private string httpRootCertificatePem;
    }
}
