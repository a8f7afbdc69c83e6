/*
 * Hosts EJBCA authority managers behind Guid identifiers handed back to callers. Creation hashes
 * an EST configuration to an int key, maps that key to the configuration's UniqueCharacteristic in
 * ConnectionMap, and caches the factory-built manager in MemoryCache under the Guid's string form.
 * Later requests pass that Guid as request.Id, and GetManager resolves it from the cache. Both
 * stores are static and shared by every instance. Cached managers expire on a sliding interval,
 * after which lookups fail until creation runs again. Several interface members throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using Dratavo.CertificateManagement;
using Dratavo.CertificateManagement.Model;
using Dratavo.CloudLink.Abstractions.CertificateManagement;
using Dratavo.CloudLink.Abstractions.Exceptions;
using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Responses;
using Dratavo.DirectoryServices;
using System.Security.Cryptography.X509Certificates;
using Abstraction = Dratavo.CloudLink.Abstractions.Abstractions;
using Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests;
using Dratavo.CloudLink.Abstractions;
using CreateEjbCaEstCertificationAuthorityManagerRequest = Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.Requests.CreateEjbCaEstCertificationAuthorityManagerRequest;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    public class RemoteEjbcaManagerServie : IRemoteEjbcaManagerService, IRemoteAdcsManager
    {
        /// <summary>
        /// Keyed by the Guid string of each manager; entries carry the sliding expiry set at
        /// creation.
        /// </summary>
        private static readonly MemoryCache ManagerCache = new MemoryCache("EJbCaManagerCache");

        /// <summary>
        /// Maps a configuration hash to its Guid. Entries are never removed, so a key can outlive
        /// its cache entry; NotInCache detects that case.
        /// </summary>
        private static readonly IDictionary<int, Guid> ConnectionMap =
            new Dictionary<int, Guid>();

        private readonly ILdapTimeoutSettings _ldapTimeoutSettings;

        private readonly ICertificationAuthorityManagerFactory _managerFactory;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RemoteEjbcaManagerServie(ILdapTimeoutSettings ldapTimeoutSettings,
            ICertificationAuthorityManagerFactory certificationAuthorityManagerFactory)
        {
            _ldapTimeoutSettings = ldapTimeoutSettings;
            _managerFactory = certificationAuthorityManagerFactory;
        }

        public Guid CreateEjbcaCertificationAuthorityManager(
            CreateEjbCaEstCertificationAuthorityManagerRequest request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // Locking the shared map makes the lookup, manager creation and both inserts one step,
            // so concurrent requests with the same configuration do not interleave.
            lock (ConnectionMap)
            {
                var key = GetKey(request.Configuration);

                // The order matters: NotInCache indexes ConnectionMap[key] and would throw
                // KeyNotFoundException for an unknown key. The short-circuit OR only calls it once
                // the key is known.
                if (IsNotKnownOrWasChanged(key) || NotInCache(key))
                {
                    var host = GetHostNameFromUrl(request.Configuration.ServiceUrl.OriginalString);

                    // The identifier comes from the configuration itself, so recreating a manager
                    // after expiry returns the same Guid to the caller.
                    var id = request.Configuration.UniqueCharacteristic;

                    var certificates = new Dictionary<string, X509Certificate2>();

                    if (request.Configuration.Certificate != null)
                    {
                        // The certificate bytes are loaded without a password and handed to the
                        // factory under the "user" key.
                        certificates.Add("user", new X509Certificate2(request.Configuration.Certificate.ToEntity(null)));
                    }

                    var manager = _managerFactory.CreateManager(
                        new CertificationAuthority
                        {
                            Name = request.Configuration.Alias,
                            CertificationAuthorityType = CertificationAuthorityType.EJBCA,
                            EstConfiguration = request.Configuration.ToEntity()
                        },
                        certificates);

                    // Reached only for a new key or an expired manager; in the expired case this
                    // rewrites the same mapping.
                    ConnectionMap[key] = id;

                    ManagerCache.Set(id.ToString(), manager, new CacheItemPolicy
                    {
                        SlidingExpiration = _ldapTimeoutSettings.CacheExpiryTimeInHrs
                    });
                }

                // Returns the Guid, whether it was just stored or already present with a live
                // manager.
                return ConnectionMap[key];
            }
        }

        public List<CertificateResponse> GetCACertificates(RoutableRequest request)
        {
            // Throws MissingConfigurationException when the id was never created or its manager
            // has expired.
            var manager = GetManager(request.Id);

            var selectCACertificates = manager.GetCACertificates();

            var caCertificates = new List<CertificateResponse>();

            // A null result from the manager becomes an empty list rather than an error.
            if (selectCACertificates is not null)
            {
                foreach (var certificate in selectCACertificates)
                {
                    // Each authority certificate is returned in full as DER-encoded bytes.
                    caCertificates.Add(new CertificateResponse
                    {
                        Content = certificate.Export(X509ContentType.Cert)
                    });
                }
            }

            return caCertificates;
        }

        public CertificateResponse GetCertificate(GetCertificateRequest request)
        {
            if (request is null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            var manager = GetManager(request.Id);

            return new CertificateResponse
            {
                Content = manager
                    .GetCertificate(request.CertificateTemplate.ToEntity(), request.SubjectParameters)
                    .ToContract(request.Id.ToString())
            };
        }

        public VoidResponse RevokeCertificate(RevokeCertificateRequest request) =>
            throw new NotSupportedException(nameof(RevokeCertificate));

        /// <summary>
        /// Any failure, including an unknown or expired id, is reported as false rather than
        /// thrown.
        /// </summary>
        public bool TestConnection(RoutableRequest request)
        {
            try
            {
                var manager = GetManager(request.Id);

                return manager.TestConnection();
            }
            catch (Exception)
            {
                // Ignored in case of error returning default value.
            }

            return false;
        }

        public bool TestConnection(Abstraction.LegacyContracts.CertificateManagement.Requests.TestConnectionServiceRequest request) =>
            throw new NotSupportedException(nameof(TestConnection));

        public StringValueResponse GetScepPasswordChallenge(RoutableRequest request) =>
            throw new NotSupportedException(nameof(GetScepPasswordChallenge));

        public StringValueResponse GetScepFingerprint(RoutableRequest request) =>
            throw new NotSupportedException(nameof(GetScepFingerprint));

        public CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request) =>
            throw new NotSupportedException(nameof(GetCertificateChainUsingCsr));

        public CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request) =>
           throw new NotSupportedException(nameof(GetCertificateChainUsingBinaryCsr));

        private string GetHostNameFromUrl(string address)
        {
            var uri = new Uri(address);
            return uri.Host;
        }

        private bool NotInCache(int key)
        {
            // Precondition: key must already be in ConnectionMap; the caller guarantees this
            // through the short-circuit check.
            return ManagerCache[ConnectionMap[key].ToString()] is null;
        }

        /// <summary>
        /// Combines user name, password, certificate and URL into one int with the
        /// multiply-by-397-then-XOR pattern. A null user name or password contributes 1; for
        /// example, a null user name and password start the chain as (1 * 397) ^ 1 = 396. Two
        /// configurations that differ in any of these fields yield different keys unless the hashes
        /// collide.
        /// </summary>
        private int GetKey(Dratavo.CloudLink.Abstractions.LegacyContracts.CertificateManagement.EstConfiguration configuration)
        {
            try
            {
                var username = configuration.UserName;
                var password = configuration.Password;
                // ToEntity returns null for absent or empty bytes, and the certificate term below
                // is then skipped entirely.
                var certificate = configuration.Certificate.ToEntity(null);
                var uri = configuration.ServiceUrl;

                unchecked
                {
                    var hashCode = configuration.UserName != null ? configuration.UserName.GetHashCode() : 1;
                    hashCode = (hashCode * 397) ^ (configuration.Password != null ? configuration.Password.GetHashCode() : 1);

                    if (certificate != null)
                    {
                        // X509Certificate hashing is derived from the certificate's content, so
                        // the same certificate bytes give the same term across calls.
                        hashCode = (hashCode * 397) ^ (configuration.Certificate != null ? new X509Certificate2(certificate).GetHashCode() : 1);
                    }

                    // A null ServiceUrl throws here; the catch below still lets the exception
                    // reach the caller.
                    hashCode = (hashCode * 397) ^ uri.OriginalString.GetHashCode();
                    return hashCode;
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown unchanged, so creation
                // fails with the original error.
                Console.Write(ex);
                throw;
            }
        }

        private bool IsNotKnownOrWasChanged(int key)
        {
            // Only presence is checked. A changed configuration hashes to a different key, so it
            // also shows up as unknown.
            return !ConnectionMap.ContainsKey(key);
        }

        private ICertificationAuthorityManager GetManager(Guid id)
        {
            // The pattern fails both when no entry exists and when the entry is not a manager;
            // either way, an error naming the missing configuration is thrown.
            if (ManagerCache[id.ToString()] is not ICertificationAuthorityManager manager)
            {
                throw new MissingConfigurationException("EJBCA authority manager details not found. Invalid Context Identifier",
                                                        ("ConfigurationRequired", ExceptionCodes.ConfigurationRequired));
            }

            return manager;
        }
    }
}
