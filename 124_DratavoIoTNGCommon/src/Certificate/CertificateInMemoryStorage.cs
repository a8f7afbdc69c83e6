/*
 * Keeps the current HTTPS server certificate and the root certificate used for API token
 * validation in memory, behind one reader-writer lock shared by every getter and updater. Each
 * update replaces a certificate together with its cached thumbprint (and, for the root, its PEM
 * text), and all of those writes happen under a single write lock. Select hands the server
 * certificate to a TLS handshake and throws when none is loaded yet. GetServerCertificateData
 * summarises the server certificate as CertificateData.
 */
using System;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;
using Microsoft.AspNetCore.Connections;
using Dratavo.IoT.NetStandardCommon;
using Dratavo.IoT.NetStandardCommon.Certificate;
using Dratavo.IoT.NetStandardCommon.HealthCheck;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public class CertificateInMemoryStorage
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// NoRecursion means no locked member may call another locked member; such a call would
        /// throw LockRecursionException.
        /// </summary>
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private X509Certificate2 httpServerCertificate;
        private X509Certificate2 httpRootCertificate;
        private string httpServerCertificateThumbprint;
        private string httpRootCertificateThumbprint;
        private string httpRootCertificatePem;

        /// <summary>
        /// Set and read without the lock; it is a flag telling whether the certificates came from
        /// the trust store.
        /// </summary>
        public bool CertificateFromTrustStore { get; private set; }

        /// <summary>
        /// Each getter holds the read lock only for the field read; the returned certificate object
        /// is the stored instance itself.
        /// </summary>
        public X509Certificate2 HttpCertificate       
        {
            get
            {
                locker.EnterReadLock();
                
                try
                {
                    return httpServerCertificate;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
        }

        public X509Certificate2 HttpRootCertificate
        {
            get
            {
                locker.EnterReadLock();

                try
                {
                    return httpRootCertificate;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
        }

        public string HttpServerCertificateThumbprint
        {
            get
            {
                locker.EnterReadLock();
                
                try
                {
                    return httpServerCertificateThumbprint;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
        }

        public string HttpRootCertificateThumbprint
        {
            get
            {
                locker.EnterReadLock();

                try
                {
                    return httpRootCertificateThumbprint;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
        }

        public string HttpRootCertificatePem
        {
            get
            {
                locker.EnterReadLock();

                try
                {
                    return httpRootCertificatePem;
                }
                finally
                {
                    locker.ExitReadLock();
                }
            }
        }

        public void UpdateCertificatesSource(bool certificateFromTrustStore)
        {
            CertificateFromTrustStore = certificateFromTrustStore;
        }

        /// <summary>
        /// Loads the certificate file with its password and installs it; any load failure is logged
        /// and swallowed, so the previous server certificate stays in place.
        /// </summary>
        public void UpdateHttpServerCertificate(string filePath, string password)
        {
            try
            {
                // Complete initialization of the certificate
                var httpCert = new X509Certificate2(filePath, password);

                UpdateHttpServerCertificate(httpCert);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when updating HTTP server certificate from file path {filePath}", ex);
            }
        }

        /// <summary>
        /// The thumbprint is read once here and cached with the certificate under the same write
        /// lock.
        /// </summary>
        public void UpdateHttpServerCertificate(X509Certificate2 httpServerCertificate)
        {
            locker.EnterWriteLock();
            try
            {
                this.httpServerCertificate = httpServerCertificate;
                httpServerCertificateThumbprint = httpServerCertificate.Thumbprint;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        public void UpdateHttpRootCertificate(X509Certificate2 httpRootCertificate)
        {
            // Holds the PEM outside the lock so it can be logged after the write lock is released.
            string updatedPem;

            locker.EnterWriteLock();
            try
            {
                this.httpRootCertificate = httpRootCertificate;
                httpRootCertificateThumbprint = httpRootCertificate.Thumbprint;
                // PemHelper.ExportCert returns a pair; only its first item, the PEM text, is kept.
                var (pem, _) = PemHelper.ExportCert(httpRootCertificate);
                httpRootCertificatePem = pem;
                updatedPem = pem;
            }
            finally
            {
                locker.ExitWriteLock();
            }

            Log.Info($"API token validation certificate was updated to: {updatedPem ?? "?"}");
        }

        /// <summary>
        /// Runs under the read lock on each handshake; when no server certificate has been set it
        /// logs and throws ConnectionAbortedException, so callers get an exception instead of a
        /// null certificate.
        /// </summary>
        public X509Certificate2 Select(ConnectionContext context, string a)
        {
            Log.Debug($"retrieving HTTPS server certificate on handshake");

            locker.EnterReadLock();
            try
            {
                if (httpServerCertificate == null)
                {
                    var e = new ConnectionAbortedException("Secure connection cannot be established as server certificate is null");
                    Log.Error(e.ToString());
                    throw e;
                }

                return httpServerCertificate;
                
            }
            finally
            {
                locker.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns null with a warning while no server certificate is loaded; otherwise builds
        /// CertificateData from its thumbprint and NotAfter expiry, typed as a message-token HTTPS
        /// certificate, with componentConnectedFrom passed as the last argument.
        /// </summary>
        public CertificateData GetServerCertificateData(ComponentType componentConnectedFrom = ComponentType.Unknown)
        {

            locker.EnterReadLock();
            try
            {
                if(httpServerCertificate == null)
                {
                    Log.Warn("Unable to get server certificate data: Server certificate is null");
                    return null;
                }

                return new CertificateData(httpServerCertificate.Thumbprint, ComponentType.Unknown, httpServerCertificate.NotAfter, CertificateType.MessageToken, 
                    Protocol.HTTPS, componentConnectedFrom);

            }
            finally
            {
                locker.ExitReadLock();
            }

        }

    }

 
}
