/*
 * Manages certificate authority managers for remote callers over a service contract.
 * CreateAdcsCertificationAuthorityManager is the entry point. It hashes the incoming configuration
 * into an int key, checks the server hosts against HostAccessValidator, builds a manager through
 * the factory and returns a Guid for it. Every other operation takes that Guid as request.Id and
 * finds the manager in a static MemoryCache with a 60-minute sliding expiration. All state is
 * static, so every service instance shares the same managers, map and dependencies. A Guid
 * therefore stays usable only while its manager is still in the cache.
 */
namespace Dratavo.CloudLink.Services.CertificateManagement
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Caching;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using Contracts;
    using Contracts.CertificateManagement;
    using Contracts.CertificateManagement.Requests;
    using Contracts.CertificateManagement.Responses;
    using CertificateTemplate = Contracts.CertificateManagement.CertificateTemplate;
    using Dratavo.CertificateManagement;
    using AutoMapper;
    using CommonServiceLocator;

    /// <summary>
    /// Implements the <see cref="IRemoteAdcsManagerService"/> contract.
    /// </summary>
    public class RemoteAdcsManagerService : IRemoteAdcsManagerService, IRemoteAdcsManager
    {
        /// <summary>
        /// Length of the sliding window in minutes. Each lookup through GetManager restarts the
        /// window, so a manager that has been idle for an hour is evicted and its Guid stops
        /// working.
        /// </summary>
        public const int CacheExpirationInMinutes = 60;
        /// <summary>
        /// Holds each manager under the string form of its Guid, which is the same text callers
        /// send back as request.Id.
        /// </summary>
        private static readonly MemoryCache ManagerCache;
        private static readonly ICertificationAuthorityManagerFactory ManagerFactory;
        /// <summary>
        /// Maps a configuration key from GetKey to the Guid of its manager. The create path also
        /// locks on this map. Entries are only ever overwritten, never removed, so a key can point
        /// at a Guid whose cache entry has already expired; NotInCache detects that case.
        /// </summary>
        private static readonly IDictionary<int, Guid> ConnectionMap;
        private static readonly IHostAccessValidator HostAccessValidator;
        private static readonly ICertificatePasswordProvider CertificatePasswordProvider;

        /// <summary>
        /// Initializes static members of the <see cref="RemoteAdcsManagerService"/> class. 
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "By design")]
        static RemoteAdcsManagerService()
        {
            ManagerCache = new MemoryCache("ManagerCache");
            ConnectionMap = new Dictionary<int, Guid>();
            ManagerFactory = ServiceLocator.Current.GetInstance<ICertificationAuthorityManagerFactory>();
            HostAccessValidator = ServiceLocator.Current.GetInstance<IHostAccessValidator>();
            CertificatePasswordProvider = ServiceLocator.Current.GetInstance<ICertificatePasswordProvider>();
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificate(GetCertificateRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Throws ArgumentException when the Id is unknown or its manager has expired.
            var manager = GetManager(request.Id);
            // ToContract gets a non-empty password, since Guid.ToString() always yields 36
            // characters. The certificate is therefore always exported as PFX, protected with the
            // request Id text as its password.
            return new CertificateResponse
            {
                Content = manager.GetCertificate(request.CertificateTemplate.ToEntity(), request.SubjectParameters).ToContract(request.Id.ToString())
            };
        }

        /// <inheritdoc/>
        public void RevokeCertificate(RevokeCertificateRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            GetManager(request.Id).RevokeCertificate(request.SubjectName);
        }

        /// <inheritdoc/>
        public bool TestConnection(RoutableRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var manager = GetManager(request.Id);
            return manager.TestConnection();
        }

        /// <inheritdoc/>
        public StringValueResponse GetScepPasswordChallenge(RoutableRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var manager = GetManager(request.Id);
            return new StringValueResponse
            {
                Value = manager.GetScepPasswordChallenge()
            };
        }

        /// <inheritdoc/>
        public StringValueResponse GetScepFingerprint(RoutableRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var manager = GetManager(request.Id);
            return new StringValueResponse
            {
                Value = manager.GetScepFingerprint()
            };
        }

        /// <inheritdoc/>
        public Guid CreateAdcsCertificationAuthorityManager(CreateAdcsCertificationAuthorityManagerRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // The key test and the insert below run under one lock. Without it, two concurrent
            // requests with the same configuration could each build a manager and get different
            // Guids.
            lock (ConnectionMap)
            {
                var key = GetKey(request.Configuration);
                // The || short-circuits, so NotInCache runs only for a key the map already
                // contains; otherwise ConnectionMap[key] there would throw KeyNotFoundException. A
                // known key whose manager has expired is rebuilt under a fresh Guid.
                if (IsNotKnownOrWasChanged(key) || NotInCache(key))
                {
                    // GetHostName throws ArgumentException when no address can be derived. The
                    // SCEP service address takes priority over the ADCS addresses.
                    var hostName = GetHostName(request.Configuration);
                    if (!HostAccessValidator.IsAccessible(hostName))
                    {
                        throw new ArgumentException(string.Format("Access to specified server '{0}' was not enabled.", hostName));
                    }

                    // This check is needed because the SCEP host checked above may differ from the
                    // ADCS server. A null result skips this second check.
                    var adcsHostName = GetAdcsHostName(request.Configuration);
                    if (adcsHostName != null && !HostAccessValidator.IsAccessible(adcsHostName))
                    {
                        throw new ArgumentException(string.Format("Access to specified server '{0}' was not enabled.", adcsHostName));
                    }

                    // A new Guid is used even when rebuilding a known key. Any Guid a caller still
                    // holds for the old manager then stops resolving.
                    var id = Guid.NewGuid();
                    var manager = ManagerFactory.CreateManager(
                        new Dratavo.CertificateManagement.Model.CertificationAuthority // build a CA from the configuration
                        {
                            Name = request.Configuration.Profile,
                            CertificationAuthorityType = Dratavo.CertificateManagement.Model.CertificationAuthorityType.Adcs,
                            PkiConfiguration = request.Configuration.AdcsConfiguration.ToEntity(),
                            ScepConfiguration = request.Configuration.AdcsScepConfiguration != null ? request.Configuration.AdcsScepConfiguration.ToEntity() : null
                        },
                        new Dictionary<string, System.Security.Cryptography.X509Certificates.X509Certificate2> // store certificates for future use
                        {
                            {"root", request.Configuration.RootCertificate.ToEntity(null)},
                            {"enrollment", request.Configuration.EnrollmentAgentCertificate.ToEntity(GetCertificateEncryptionPassword())},
                            {"user", request.Configuration.UserCredentialsCertificate.ToEntity(GetCertificateEncryptionPassword())},
                        }
                    );

                    // Overwrites any stale Guid for this key, so the next identical configuration
                    // reuses the new manager.
                    ConnectionMap[key] = id; // add new identifier to cache
                    // The Guid is newly made, so MemoryCache.Add cannot collide with an existing
                    // entry.
                    ManagerCache.Add(id.ToString(), manager, new CacheItemPolicy { SlidingExpiration = TimeSpan.FromMinutes(CacheExpirationInMinutes) }); // add new instance to cache
                }

                // Returns the Guid from an earlier call with the same configuration if its manager
                // is still cached, otherwise the one just stored.
                return ConnectionMap[key];
            }
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificateChainUsingBinaryCsr(CertificateChainUsingBinaryCsrRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // Throws ArgumentException for an unknown or expired Id before the template is read.
            var manager = GetManager(request.Id);
            // The template is copied property by property rather than mapped, so only these seven
            // properties reach the manager.
            var template = new Dratavo.CertificateManagement.Model.CertificateTemplate
            {
                Name = request.Template.Name,
                CertificationAuthorityTemplateName = request.Template.CertificationAuthorityTemplateName,
                CertificateTarget = request.Template.CertificateTarget,
                SubjectTemplate = request.Template.SubjectTemplate,
                AlternativeSubjectTemplate = request.Template.AlternativeSubjectTemplate,
                CertificateUsage = request.Template.CertificateUsage,
                KeySize = request.Template.KeySize
            };
            // The result is encoded to bytes, so the response carries the raw chain rather than a
            // certificate object.
            var certificateChain = manager.GetCertificateChainUsingBinaryCsr(request.CsrData, template).Encode();
            var certificateResponse = new CertificateResponse
            {
                Content = certificateChain,
            };
            return certificateResponse;
        }

        /// <inheritdoc/>
        public CertificateResponse GetCertificateChainUsingCsr(CertificateChainUsingCsrRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            var manager = GetManager(request.Id);
            // Same property-by-property copy as in the binary CSR operation; only the manager call
            // differs.
            var template = new Dratavo.CertificateManagement.Model.CertificateTemplate
            {
                Name = request.Template.Name,
                CertificationAuthorityTemplateName = request.Template.CertificationAuthorityTemplateName,
                CertificateTarget = request.Template.CertificateTarget,
                SubjectTemplate = request.Template.SubjectTemplate,
                AlternativeSubjectTemplate = request.Template.AlternativeSubjectTemplate,
                CertificateUsage = request.Template.CertificateUsage,
                KeySize = request.Template.KeySize
            };
            var certificateChain = manager.GetCertificateChainUsingCsr(request.CsrData, template).Encode();
            var certificateResponse = new CertificateResponse
            {
                Content = certificateChain,
            };
            return certificateResponse;
        }

        /// <summary>
        /// Builds the key that decides whether an existing manager can be reused. Two
        /// configurations that give the same int share one manager.
        /// </summary>
        private static int GetKey(AdcsCertificationAuthorityManagerConfiguration configuration)
        {
            // Both configurations and the certificates are converted here, so the key depends on
            // parsed values rather than on the raw request objects. Certificates with an empty or
            // null payload become null and hash as 1.
            var adcsConfiguration = configuration.AdcsConfiguration.ToEntity();
            var scepConfiguration = configuration.AdcsScepConfiguration?.ToEntity();
            var rootCertificate = configuration.RootCertificate.ToEntity(null);
            var enrollmentAgentCertificate = configuration.EnrollmentAgentCertificate.ToEntity(GetCertificateEncryptionPassword());
            var userCredentialsCertificate = configuration.UserCredentialsCertificate.ToEntity(GetCertificateEncryptionPassword());

            // Each step multiplies the running value by 397 and XORs in the next field's hash. A
            // null or empty field contributes 1. For example, a null Profile starts the value at
            // 1, and a null root certificate then gives (1 * 397) ^ 1 = 396.
            var hashCode = configuration.Profile?.GetHashCode() ?? 1;
            // X509Certificate.GetHashCode is derived from the certificate's hash, so identical
            // certificate bytes contribute the same value across calls.
            hashCode = (hashCode * 397) ^ (rootCertificate?.GetHashCode() ?? 1);
            hashCode = (hashCode * 397) ^ (enrollmentAgentCertificate?.GetHashCode() ?? 1);

            // The password and user name are part of the key, so changing credentials yields a
            // different key and a new manager.
            if (adcsConfiguration != null)
            {
                hashCode = (hashCode * 397) ^ adcsConfiguration.AuthenticationType.GetHashCode();
                hashCode = (hashCode * 397) ^ (adcsConfiguration.EnrolmentServiceUrl == null ? 1 : adcsConfiguration.EnrolmentServiceUrl.GetHashCode());
                hashCode = (hashCode * 397) ^ (string.IsNullOrEmpty(adcsConfiguration.Password) ? 1 : adcsConfiguration.Password.GetHashCode());
                hashCode = (hashCode * 397) ^ (adcsConfiguration.PolicyServiceUrl == null ? 1 : adcsConfiguration.PolicyServiceUrl.GetHashCode());
                hashCode = (hashCode * 397) ^ adcsConfiguration.Protocol.GetHashCode();
                hashCode = (hashCode * 397) ^ (string.IsNullOrEmpty(adcsConfiguration.ServerHostName) ? 1 : adcsConfiguration.ServerHostName.GetHashCode());
                hashCode = (hashCode * 397) ^ (string.IsNullOrEmpty(adcsConfiguration.UserName) ? 1 : adcsConfiguration.UserName.GetHashCode());
            }

            // A missing SCEP configuration adds nothing here, so it gives a different key than one
            // whose SCEP fields are all empty.
            if (scepConfiguration != null)
            {
                hashCode = (hashCode * 397) ^ (scepConfiguration.ChallengeUrl == null ? 1 : scepConfiguration.ChallengeUrl.GetHashCode());
                hashCode = (hashCode * 397) ^ (string.IsNullOrEmpty(scepConfiguration.Fingerprint) ? 1 : scepConfiguration.Fingerprint.GetHashCode());
                hashCode = (hashCode * 397) ^ (scepConfiguration.ServiceUrl == null ? 1 : scepConfiguration.ServiceUrl.GetHashCode());
                hashCode = (hashCode * 397) ^ (string.IsNullOrEmpty(scepConfiguration.StaticChallenge) ? 1 : scepConfiguration.StaticChallenge.GetHashCode());
                hashCode = (hashCode * 397) ^ scepConfiguration.UseClient.GetHashCode();
                hashCode = (hashCode * 397) ^ scepConfiguration.UseStaticChallenge.GetHashCode();
            }

            // The user credentials certificate is folded in last, after the optional blocks.
            hashCode = (hashCode * 397) ^ (userCredentialsCertificate?.GetHashCode() ?? 1);
            return hashCode;
        }

        /// <summary>
        /// Assumes the key is present in ConnectionMap; the caller guarantees this through
        /// short-circuit evaluation.
        /// </summary>
        private static bool NotInCache(int key)
        {
            return ManagerCache[ConnectionMap[key].ToString()] == null;
        }

        private static bool IsNotKnownOrWasChanged(int key)
        {
            return !ConnectionMap.ContainsKey(key);
        }

        /// <summary>
        /// The as-cast makes an unknown Id, an expired entry and a non-manager value all produce
        /// the same ArgumentException. Reading through the indexer also restarts the sliding
        /// expiration.
        /// </summary>
        private static ICertificationAuthorityManager GetManager(Guid id)
        {
            var manager = ManagerCache[id.ToString()] as ICertificationAuthorityManager;
            if (manager == null)
            {
                throw new ArgumentException("Invalid context identifier.");
            }

            return manager;
        }

        /// <summary>
        /// Keeps the text before the first backslash, so "ca01\IssuingCA" gives "ca01". A name with
        /// no backslash, or one that starts with it (index 0), is returned unchanged.
        /// </summary>
        private static string GetHostNameFromServerName(string serverName)
        {
            var index = serverName.IndexOf('\\');
            return index > 0 ? serverName.Substring(0, index) : serverName;
        }

        /// <summary>
        /// Requires an absolute URI; a relative or malformed address makes the Uri constructor
        /// throw UriFormatException.
        /// </summary>
        private static string GetHostNameFromUrl(string address)
        {
            return new Uri(address).Host;
        }

        /// <summary>
        /// Mirrors the last two branches of GetHostName but ignores SCEP. It returns null instead
        /// of throwing, so the caller can skip the second access check.
        /// </summary>
        private static string GetAdcsHostName(AdcsCertificationAuthorityManagerConfiguration configuration)
        {
            if (configuration.AdcsConfiguration == null)
            {
                return null;
            }

            // With HTTPS the enrolment service URL names the host. Other protocols use
            // ServerHostName, which may be in "host\instance" form.
            if (configuration.AdcsConfiguration.Protocol == AdcsProtocol.Https && !string.IsNullOrEmpty(configuration.AdcsConfiguration.EnrolmentServiceAddress))
            {
                return GetHostNameFromUrl(configuration.AdcsConfiguration.EnrolmentServiceAddress);
            }

            if (configuration.AdcsConfiguration.Protocol != AdcsProtocol.Https && !string.IsNullOrEmpty(configuration.AdcsConfiguration.ServerHostName))
            {
                return GetHostNameFromServerName(configuration.AdcsConfiguration.ServerHostName);
            }

            return null;
        }

        private static string GetHostName(AdcsCertificationAuthorityManagerConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Resolution order: the SCEP service URL, then the HTTPS enrolment URL, then the
            // server host name. If none applies, the method throws.
            if (configuration.AdcsScepConfiguration != null && !string.IsNullOrEmpty(configuration.AdcsScepConfiguration.ServiceAddress))
            {
                return GetHostNameFromUrl(configuration.AdcsScepConfiguration.ServiceAddress);
            }

            if (configuration.AdcsConfiguration.Protocol == AdcsProtocol.Https && !string.IsNullOrEmpty(configuration.AdcsConfiguration.EnrolmentServiceAddress))
            {
                return GetHostNameFromUrl(configuration.AdcsConfiguration.EnrolmentServiceAddress);
            }

            if (configuration.AdcsConfiguration.Protocol != AdcsProtocol.Https && !string.IsNullOrEmpty(configuration.AdcsConfiguration.ServerHostName))
            {
                return GetHostNameFromServerName(configuration.AdcsConfiguration.ServerHostName);
            }

            throw new ArgumentException("Unable to recover host name from configuration.", "configuration");
        }

        /// <summary>
        /// Read afresh from the provider on each call. Both GetKey and the create path use it to
        /// open the enrollment and user certificates.
        /// </summary>
        private static string GetCertificateEncryptionPassword()
        {
            return CertificatePasswordProvider.GetCertificateEncryptionPassword();
        }
    }
}
