/*
 * Manages cloud link agents from creation to deletion: it validates names, generates signing and
 * encryption certificate pairs, registers each agent as an OAuth API client with full agent
 * permissions, and stores the certificates encrypted through the database service. Onboarding,
 * metadata lookup and certificate rotation run through the agent's identifier, and the rotation
 * and deletion calls reach the agent through connection objects from the factory. Broker-dependent
 * operations first check the broker address, which lives in the shared static MSParameterInfo and
 * is updated in memory as soon as it is saved. Listing and lookup ping agents to fill in their
 * live status, in batches of up to five at a time.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.ManagementServer.DataStructures.CloudLink;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.CloudLink;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;

namespace Dratavo.Connect.ManagementServer.Services.CloudLink
{
    public class CloudLinkService(
        ICloudLinkDatabaseService cloudLinkDatabaseService,
        IOAuthApiService oAuthApiService,
        ISecurityDatabaseService securityDatabaseService,
        IEncryptionService encryptionService,
        IMsUrlService msUrlService,
        ICertificateUtilities certificateUtilities,
        IApplicationConfigService applicationConfigService,
        ICloudLinkConnectionFactory cloudLinkConnectionFactory
    ) : ICloudLinkService
    {
        /// <summary>
        /// Inclusive upper bound on agent name length: a 250-character name passes validation and a
        /// 251-character name is rejected.
        /// </summary>
        private const int NameMaxLength = 250;
        private const string BrokerHealthEndpoint = "/health";
        /// <summary>
        /// Batch size for the status pings when listing agents; each batch is awaited fully before
        /// the next starts.
        /// </summary>
        private const int MaxConcurrentTestConnection = 5;
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);
        private ICloudLinkDatabaseService CloudLinkDatabaseService { get; } = cloudLinkDatabaseService;
        private IOAuthApiService OAuthApiService { get; } = oAuthApiService;
        private ISecurityDatabaseService SecurityDatabaseService { get; } = securityDatabaseService;
        private IEncryptionService EncryptionService { get; } = encryptionService;
        private ICertificateUtilities CertificateUtilities { get; } = certificateUtilities;
        private IApplicationConfigService ApplicationConfigService { get; } = applicationConfigService;
        private ICloudLinkConnectionFactory CloudLinkConnectionFactory { get; } = cloudLinkConnectionFactory;
        /// <summary>
        /// Computed once at construction from the server access URL, and returned to agents during
        /// onboarding so they know where to fetch the server's public certificates.
        /// </summary>
        private string MetadataEndpoint { get; } = msUrlService.GetServerAccessUrl() + "/api/CloudLinkAgent/metadata";
        /// <summary>
        /// Shared by every agent view this service builds, so all views carry the same token and
        /// configuration endpoints derived from the server access URL.
        /// </summary>
        private readonly CloudLinkAgentConnectionInfo claConnectionInfo = new()
        {
            AuthorizationEndpoint = msUrlService.GetServerAccessUrl() + "/token",
            ConfigurationEndpoint = msUrlService.GetServerAccessUrl() + "/api/CloudLinkAgent"
        };
        /// <summary>
        /// One client for the whole service instance, reused by every broker health check.
        /// </summary>
        private readonly HttpClient brokerHttpClient = new();

        #region Connection or Metadata
        /// <summary>
        /// Order matters: the name is checked and both certificates are generated before any API
        /// client exists, so a failed check or a failed generation leaves no orphaned client
        /// behind.
        /// </summary>
        public async Task<CloudLinkAgentView> CreateCloudLinkApiClientAsync(ApplicationDbContext context, string claName)
        {
            await ValidateCloudLinkAgentNameAsync(context, claName).ConfigureAwait(false);

            string signingCert;
            string encryptionCert;
            DateTimeOffset earliestCertExpiryUtc;
            try
            {
                (X509Certificate2 signingCertX509, X509Certificate2 encryptionCertX509) = GenerateClientCertificates(claName);

                // Taken from the freshly generated pair, so the stored expiry is the sooner of the
                // two NotAfter values.
                earliestCertExpiryUtc = GetEarliestExpiryUtc(signingCertX509, encryptionCertX509);

                // Encrypt the certificates before storing them in the database.
                signingCert = EncryptionService.Encrypt(CertificateUtilities.ConvertToBase64String(signingCertX509, X509ContentType.Pfx));
                encryptionCert = EncryptionService.Encrypt(CertificateUtilities.ConvertToBase64String(encryptionCertX509, X509ContentType.Pfx));
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to generate certs for CLA");
                throw new FailedOperationException(ErrorCode.CloudLinkAgentCertGenFailed);
            }

            // The secret is kept in plain form only so it can be handed back once in the returned
            // view.
            string clientSecretPlain = Guid.NewGuid().ToString();

            var apiClientView = new ApiClientView
            {
                ClientId = Guid.NewGuid().ToString(),
                ClientSecret = clientSecretPlain,
                Description = $"Cloud Link Agent ({claName})",
                IsEnabled = true,
                Category = ApiClientCategory.GeneralPurpose
            };

            ApiClient apiClient = await OAuthApiService.AddExternalApiClientAsync(context, apiClientView, apiClientView.Category, false).ConfigureAwait(false);

            // Grants the new client every function on the agent permission type, so the agent can
            // call the agent endpoints with its own credentials.
            var permission = new List<PermissionView>
            {
                new()
                {
                    PermissionType = PermissionTypes.CloudLinkAgent,
                    Access = FunctionPermissionsHelper.All
                }
            };

            await SecurityDatabaseService.SetPermissionsForApiClientAsync(context, apiClient.Id, permission).ConfigureAwait(false);

            return new CloudLinkAgentView(await CloudLinkDatabaseService.CreateCloudLinkApiClientAsync(
                context,
                claName,
                apiClient,
                signingCert,
                encryptionCert,
                earliestCertExpiryUtc
            ).ConfigureAwait(false), claConnectionInfo, clientSecretPlain);
        }

        /// <summary>
        /// Sorting labels are rewritten by ValidateQueryParameters before the query reaches the
        /// database service, so the query object is changed in place.
        /// </summary>
        public async Task<PaginatedItems<CloudLinkAgentView>> GetCloudLinkAgentsAsync(ApplicationDbContext dbContext, ItemsPaginateOpt itemQuery)
        {
            ValidateQueryParameters(itemQuery);

            PaginatedItems<CloudLinkAgent> paginatedClas = await CloudLinkDatabaseService.GetCloudLinkAgentsAsync(dbContext, itemQuery).ConfigureAwait(false);

            // Every item's id gets an entry in the result dictionary, so the indexer lookup below
            // cannot miss.
            Dictionary<int, bool> testResults = await TestCloudLinkAgentConnectionsAsync(paginatedClas.Items);
            // The projection is lazy; the collection expression below runs it, and that is when
            // IsActive is set and each secret decrypted. A secret that fails to decrypt yields
            // whatever TryDecrypt leaves in its out value.
            IEnumerable<CloudLinkAgentView> claViews = paginatedClas.Items.Select(x =>
            {
                x.IsActive = testResults[x.Id];
                EncryptionService.TryDecrypt(x.ApiClient.ClientSecret, out string? claSecret);
                return new CloudLinkAgentView(x, claConnectionInfo, claSecret);
            });

            return new PaginatedItems<CloudLinkAgentView>
            {
                TotalCount = paginatedClas.TotalCount,
                Items = [.. claViews]
            };
        }

        /// <summary>
        /// CA templates are checked before LDAP connections, so an agent used by both reports only
        /// the template count.
        /// </summary>
        public async Task DeleteCloudLinkAgentAsync(ApplicationDbContext context, int id)
        {
            var dependencies = await CloudLinkDatabaseService.GetDependenciesAsync(context, id);
            if (dependencies.CertificateAuthorityTemplates.Count > 0)
                throw new InvalidStateException(ErrorCode.CloudLinkAgentIsInUse, $"This agent cannot be deleted because it is used in {dependencies.CertificateAuthorityTemplates.Count} CA template(s)");

            if (dependencies.LdapConfigurations.Count > 0)
                throw new InvalidStateException(ErrorCode.CloudLinkAgentIsInUse, $"This agent cannot be deleted because it is used in {dependencies.LdapConfigurations.Count} LDAP connection(s)");

            await CloudLinkDatabaseService.DeleteCloudLinkAgentAsync(context, id).ConfigureAwait(false);
        }

        public async Task<CloudLinkAgentDependencyView> GetDependenciesAsync(ApplicationDbContext context, int id)
        {
            return await CloudLinkDatabaseService.GetDependenciesAsync(context, id);
        }

        #endregion Connection or Metadata

        #region Agent Credential

        /// <summary>
        /// Pings the agent synchronously on the calling thread, unlike the batched pings used when
        /// listing.
        /// </summary>
        public async Task<CloudLinkAgentView> GetCloudLinkAgentByIdAsync(ApplicationDbContext context, int id)
        {
            CloudLinkAgent cla = await CloudLinkDatabaseService.GetCloudLinkAgentByIdAsync(context, id).ConfigureAwait(false);
            cla.IsActive = TestCloudLinkAgentConnection(cla);
            EncryptionService.TryDecrypt(cla.ApiClient.ClientSecret, out string? claSecret);
            return new CloudLinkAgentView(cla, claConnectionInfo, claSecret);
        }

        /// <summary>
        /// Both the client id and secret are replaced with fresh GUIDs; only the encrypted secret
        /// is stored, and the plain one is returned just this once.
        /// </summary>
        public async Task<CloudLinkAgentView> RenewCloudLinkAgentCredentialsAsync(ApplicationDbContext context, int id)
        {
            var newClientId = Guid.NewGuid().ToString();
            var newClientSecret = Guid.NewGuid().ToString();
            var encryptedClientSecret = EncryptionService.Encrypt(newClientSecret);

            return new CloudLinkAgentView(await CloudLinkDatabaseService.SetCloudLinkAgentApiCredentialsAsync(context, id, newClientId, encryptedClientSecret).ConfigureAwait(false), claConnectionInfo, newClientSecret);
        }

        #endregion Agent Credential

        #region Certificates

        /// <summary>
        /// An unknown client id raises a not-found error, while a known agent with no active
        /// certificate set raises an InvalidOperationException instead.
        /// </summary>
        public async Task<CloudLinkAgentMetadataResponse> GetClaMetadataAsync(ApplicationDbContext context, string clientId)
        {
            CloudLinkAgent cla = await CloudLinkDatabaseService.GetCloudLinkAgentByClientIdAsync(context, clientId).ConfigureAwait(false) ?? throw new EntityNotFoundException(ErrorCode.NotFoundCloudLinkAgent, clientId);
            CloudLinkAgentCertificate activeCert = CloudLinkDatabaseService.GetActiveCertificateSet(context, cla.Id)
                ?? throw new InvalidOperationException($"CLA {cla.Id} has no active certificate set");

            // GetPublicCertBase64 returns null when decryption or parsing fails, so either
            // certificate field may come back null rather than raising an error.
            return new CloudLinkAgentMetadataResponse
            {
                EncryptionConfigurationIdentifier = activeCert.EncryptionId,
                EncryptionCertificate = GetPublicCertBase64(activeCert.ClientEncryptionCert),
                SignatureValidationCertificate = GetPublicCertBase64(activeCert.ClientSigningCert)
            };
        }

        // This is meant to be the onboarding call
        public async Task<CloudLinkAgentConfigureResponse> ConfigureCloudLinkAgentAsync(ApplicationDbContext context, string clientId, CloudLinkAgentConfigureRequest configRequest)
        {
            // The broker address is checked first because the response hands it to the agent;
            // without it onboarding stops before anything is read or written.
            EnsureBrokerAddressIsSet();
            ValidateClaConfigRequest(configRequest, out DateTimeOffset? earliestCertExpiryUtc);

            CloudLinkAgent cla = await CloudLinkDatabaseService.GetCloudLinkAgentByClientIdAsync(context, clientId).ConfigureAwait(false) ?? throw new EntityNotFoundException(ErrorCode.NotFoundCloudLinkAgent, clientId);

            // The non-null assertion holds because ValidateClaConfigRequest returns normally only
            // after it has set the expiry. The agent's base64 certificates are encrypted as
            // received.
            await CloudLinkDatabaseService.ConfigureAgentActiveCertificatesAsync(
                context, cla,
                configRequest.ClaIdentifier,
                EncryptionService.Encrypt(configRequest.SignatureValidationCertificate),
                EncryptionService.Encrypt(configRequest.EncryptionCertificate),
                earliestCertExpiryUtc!.Value
            ).ConfigureAwait(false);

            return new CloudLinkAgentConfigureResponse
            {
                Id = cla.Id,
                Name = cla.Name,
                ClaIdentifier = configRequest.ClaIdentifier,
                BrokerEndpoint = MSParameterInfo.CloudLinkBrokerAddr,
                MetadataEndpoint = MetadataEndpoint
            };
        }

        /// <summary>
        /// Failures are logged and not rethrown, so a caller cannot tell from the task whether a
        /// new set was stored.
        /// </summary>
        public async Task RenewCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgent cla)
        {
            EnsureBrokerAddressIsSet();

            // Nothing is persisted until the exchange with the agent has succeeded, so a failed
            // exchange leaves the existing certificate set untouched.
            try
            {
                // Generate Certificates
                (X509Certificate2 signingCert, X509Certificate2 encryptionCert) = GenerateClientCertificates(cla.Name);

                // Encode
                string clientSigningCertificateBase64 = CertificateUtilities.ConvertToBase64String(signingCert, X509ContentType.Pfx);
                string clientEncryptionCertificateBase64 = CertificateUtilities.ConvertToBase64String(encryptionCert, X509ContentType.Pfx);

                // The private-key Pfx forms are what get encrypted and stored; only the public
                // forms below leave the server.
                var certs = new CloudLinkAgentCertificate
                {
                    CloudLinkAgentId = cla.Id,
                    IsActive = true,
                    EncryptionId = Guid.NewGuid().ToString(), // This isn't random in other implementations but if you give us a certificate when you ask I can't imagine any case we would want us to generate it instead
                    ClientSigningCert = EncryptionService.Encrypt(clientSigningCertificateBase64),
                    ClientEncryptionCert = EncryptionService.Encrypt(clientEncryptionCertificateBase64),
                };

                // Public-only certs to send to CLA
                string clientSigningCertificatePublicBase64 = CertificateUtilities.ConvertToBase64String(signingCert, X509ContentType.Cert);
                string clientEncryptionCertificatePublicBase64 = CertificateUtilities.ConvertToBase64String(encryptionCert, X509ContentType.Cert);

                // Exchange of Client-side Certificates
                var request = new CertificateExchangeRequest
                {
                    AgentName = cla.Name,
                    ClientEncryptionCertificatePublicBase64 = clientEncryptionCertificatePublicBase64,
                    ClientSigningCertificatePublicBase64 = clientSigningCertificatePublicBase64,
                    EncryptionConfigurationIdentifier = certs.EncryptionId
                };

                // The null-forgiving operator assumes the agent has been onboarded; a null ClaId
                // throws and is caught by the handler below.
                var crm = CloudLinkConnectionFactory.CreateCertificateRotationManager(cla.ClaId!);
                CertificateExchangeResponse response = crm.ExchangeClientCertificates(request);

                // Encrypt + Store agent certs
                certs.AgentSigningCert = EncryptionService.Encrypt(response.AgentSigningCertificatePublicBase64);
                certs.AgentEncryptionCert = EncryptionService.Encrypt(response.AgentEncryptionCertificatePublicBase64);

                // EarliestExpiryUtc (uses the freshly generated pair, not the possibly expired ones from the database!)
                DateTimeOffset p_earliestCertExpiryUTC = GetEarliestExpiryUtc(
                    signingCert,
                    encryptionCert,
                    new X509Certificate2(Convert.FromBase64String(response.AgentSigningCertificatePublicBase64)),
                    new X509Certificate2(Convert.FromBase64String(response.AgentEncryptionCertificatePublicBase64))
                );
                certs.EarliestExpiryUtc = p_earliestCertExpiryUTC;

                // Persist
                await CloudLinkDatabaseService.CreateNewAgentCertificateSetAsync(context, certs).ConfigureAwait(false);

                Log.Information("Successfully renewed CLA certificates for '{ClaName}'", cla.Name);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception when renewing CLA certificates for '{ClaName}'", cla.Name);
            }
        }

        /// <summary>
        /// The agent-side deletion runs before the local row is removed, so if the remote call
        /// throws the row stays and the error is only logged. The certificate's CloudLinkAgent
        /// navigation must be loaded, since its name and ClaId are read here and in the error
        /// handler.
        /// </summary>
        public async Task DeleteCloudLinkAgentCertificatesAsync(ApplicationDbContext context, CloudLinkAgentCertificate certs)
        {
            EnsureBrokerAddressIsSet();

            try
            {
                var request = new CloudLinkAgentCertificateDeletionRequest
                {
                    AgentName = certs.CloudLinkAgent.Name,
                    EncryptionConfigurationIdentifier = certs.EncryptionId,
                };

                var crm = CloudLinkConnectionFactory.CreateCertificateRotationManager(certs.CloudLinkAgent.ClaId!);
                crm.DeleteCloudLinkAgentCertificate(request);

                context.CloudLinkAgentCertificates.Remove(certs);
                await context.SaveChangesAsync().ConfigureAwait(false);

                Log.Information("Successfully deleted CLA certificates for '{Name}'", certs.CloudLinkAgent.Name);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception when deleting CLA certificates for '{Name}'", certs.CloudLinkAgent.Name);
            }
        }
        #endregion Certificates

        #region Broker Info/Setup
        public string GetBrokerAddress()
        {
            return MSParameterInfo.CloudLinkBrokerAddr;
        }
        /// <summary>
        /// Only absolute URIs are accepted; a relative path such as "broker" fails TryCreate and is
        /// rejected.
        /// </summary>
        public async Task SetBrokerAddressAsync(ApplicationDbContext context, string address)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out _))
                throw new InvalidArgumentException(ErrorCode.CloudLinkBrokerInvalidAddress, nameof(address));

            // Persisted before the in-memory value changes, so if the upsert throws the running
            // server keeps the previous address.
            await ApplicationConfigService.UpsertConfigAsync(context, "cloudLinkBrokerAddr", address).ConfigureAwait(false);
            MSParameterInfo.CloudLinkBrokerAddr = address; // Update the local value immediately.
        }

        /// <summary>
        /// Throws HttpRequestException for a non-success status, so a returned task means the
        /// broker answered healthy.
        /// </summary>
        public async Task CheckBrokerHealthStatusAsync(Uri brokerUri)
        {
            // Because the relative part starts with a slash, it replaces any path on the base URI,
            // so a broker URI ending in a path segment still resolves to the health endpoint at
            // the host root.
            var healthEndpointUri = new Uri(brokerUri, BrokerHealthEndpoint);
            HttpResponseMessage response = await brokerHttpClient.GetAsync(healthEndpointUri);
            response.EnsureSuccessStatusCode();
        }

        #endregion Broker Info

        #region private

        /// <summary>
        /// Duplicates are dropped first because Dictionary.Add throws on a repeated id. With 12
        /// agents the chunks hold 5, 5 and 2, each chunk's pings run in parallel on the thread
        /// pool, and the method waits for the whole chunk before starting the next.
        /// </summary>
        private async Task<Dictionary<int, bool>> TestCloudLinkAgentConnectionsAsync(IEnumerable<CloudLinkAgent> clas)
        {
            var resultDict = new Dictionary<int, bool>();

            foreach (CloudLinkAgent[] chunk in clas.DistinctBy(x => x.Id).Chunk(MaxConcurrentTestConnection))
            {
                var results = await Task.WhenAll(chunk.Select(x => Task.Run(() => (x.Id, IsActive: TestCloudLinkAgentConnection(x)))));
                foreach ((int Id, bool IsActive) in results)
                {
                    resultDict.Add(Id, IsActive);
                }
            }

            return resultDict;
        }

        /// <summary>
        /// Returns false without any network call when the agent has no ClaId yet, which is the
        /// state before onboarding.
        /// </summary>
        private bool TestCloudLinkAgentConnection(CloudLinkAgent cla)
        {
            if (string.IsNullOrWhiteSpace(cla.ClaId))
                return false;
            try
            {
                // Any non-null ping reply counts as active; exceptions are logged with their
                // message only and reported as inactive.
                return CloudLinkConnectionFactory.CreateHeartbeatService(cla.ClaId).Ping(new VoidRequest()) is not null;
            }
            catch (Exception e)
            {
                Log.Error("Failed to ping CLA {ClaName} {ClaClaId}: {ExMessage}", cla.Name, cla.ClaId, e.Message);
                return false;
            }

        }

        /// <summary>
        /// Rejects null, blank or over-length names before the database lookup, so the uniqueness
        /// query only runs on names that could be stored.
        /// </summary>
        private async Task ValidateCloudLinkAgentNameAsync(ApplicationDbContext context, string name)
        {
            if (string.IsNullOrWhiteSpace(name) || name.Length > NameMaxLength)
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentInvalidName, nameof(name));

            if (await CloudLinkDatabaseService.IsCloudLinkAgentNameInUseAsync(context, name).ConfigureAwait(false))
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentNameDuplicate, nameof(name));
        }

        /// <summary>
        /// Negative skip or take values are rejected; zero is allowed for both. An empty or null
        /// sort property leaves the query's existing sort as it is.
        /// </summary>
        private static void ValidateQueryParameters(ItemsPaginateOpt query)
        {
            if (query.Skip < 0)
                throw new InvalidArgumentException(ErrorCode.InvalidSkipParameter, nameof(query.Skip));

            if (query.Take < 0)
                throw new InvalidArgumentException(ErrorCode.InvalidTakeParameter, nameof(query.Take));

            if (string.IsNullOrEmpty(query.SortProperty))
                return;

            // Matching ignores case and surrounding whitespace, so " AgentName " becomes "name". A
            // whitespace-only value passes the empty check above, trims to an empty string and
            // lands in the default branch.
            switch (query.SortProperty.Trim().ToLower())
            {
                case "agentname": // transforms frontend label to backend property
                    query.SortProperty = "name";
                    break;
                case "agentclientid":
                    // Sorting by client id goes through the related API client, so the child
                    // suffix and the required-child flag are set together here.
                    query.SortProperty = "apiClient";
                    query.ChildPostFix = "ClientId";
                    query.IsChildRequired = true;
                    break;
                default:
                    throw new InvalidArgumentException(ErrorCode.InvalidSortProperty, nameof(query.SortProperty));
            }
        }

        /// <summary>
        /// Each certificate must both decode as base64 and parse as an X509 certificate; a null or
        /// malformed string throws and is turned into the matching argument error.
        /// </summary>
        private static void ValidateClaConfigRequest(CloudLinkAgentConfigureRequest? request, out DateTimeOffset? earliestCertExpiryUtc)
        {
            earliestCertExpiryUtc = null;

            if (request is null)
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentConfigNull, nameof(request));

            if (string.IsNullOrWhiteSpace(request.ClaIdentifier))
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentConfigInvalidId, nameof(request.ClaIdentifier));

            X509Certificate2? signingCert;
            X509Certificate2? encryptionCert;

            // Validate CLA-provided certs
            try
            {
                signingCert = new X509Certificate2(Convert.FromBase64String(request.SignatureValidationCertificate));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Invalid CLA Signing Validation Certificate");
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentConfigInvalidSignatureCert, nameof(request.SignatureValidationCertificate));
            }

            try
            {
                encryptionCert = new X509Certificate2(Convert.FromBase64String(request.EncryptionCertificate));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Invalid CLA Encryption Certificate");
                throw new InvalidArgumentException(ErrorCode.CloudLinkAgentConfigInvalidEncryptionCert, nameof(request.EncryptionCertificate));
            }

            // Reached only when both certificates parsed, so callers can treat a normal return as
            // a guarantee that the expiry has a value.
            earliestCertExpiryUtc = GetEarliestExpiryUtc(signingCert, encryptionCert);
        }

        private static void EnsureBrokerAddressIsSet()
        {
            if (string.IsNullOrWhiteSpace(MSParameterInfo.CloudLinkBrokerAddr))
            {
                Log.Error($"{nameof(MSParameterInfo.CloudLinkBrokerAddr)} is not set. This operation cannot finish without it");
                throw new FailedOperationException(ErrorCode.CloudLinkBrokerAddressNotSet);
            }
        }

        /// <summary>
        /// Both certificates share the same subject and generation arguments and differ only in
        /// their descriptive label; just the first item of each returned tuple is kept.
        /// </summary>
        private (X509Certificate2 signingCert, X509Certificate2 encryptionCert) GenerateClientCertificates(string claName)
        {
            var certificateName = new X500DistinguishedName($"CN=DRATAVO Connect CLA - {claName}, O=DRATAVO RIL, L=Waterloo, S=ON, C=CA");
            X509Certificate2 signingCertificate = CertificateUtilities
                .GenerateCACertificate(
                    certificateName,
                    $"DRATAVO Connect CLA Signing - {claName}",
                    2,
                    null,
                    true,
                    4096
                ).Item1;

            X509Certificate2 encryptionCertificate = CertificateUtilities
                .GenerateCACertificate(
                    certificateName,
                    $"DRATAVO Connect CLA Encryption - {claName}",
                    2,
                    null,
                    true,
                    4096
                ).Item1;

            // Thumbprints are logged so generated certificates can be matched against what appears
            // in storage or on the agent.
            Log.Information("Generated certs for {ClaName}: SIGNING={SigningCertThumbprint} ENCRYPTION={EncryptionCertThumbprint}",
                claName,
                signingCertificate.Thumbprint,
                encryptionCertificate.Thumbprint);
            return (signingCertificate, encryptionCertificate);
        }

        /// <summary>
        /// Expects an encrypted base64 Pfx as stored by this service; it decrypts it, then exports
        /// just the public certificate. Empty input, a failed decryption or a parse failure all log
        /// and return null.
        /// </summary>
        private string GetPublicCertBase64(string cert64)
        {
            if (String.IsNullOrEmpty(cert64) || !EncryptionService.TryDecrypt(cert64, out string? cert64Decrypted))
            {
                Log.Error("Failed to decrypt CLA certificate");
                return null!;
            }

            try
            {
                return Convert.ToBase64String(new X509Certificate2(Convert.FromBase64String(cert64Decrypted)).Export(X509ContentType.Cert));
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get public key from certificate");
                return null!;
            }
        }

        /// <summary>
        /// Converts each NotAfter to UTC and takes the minimum, so with certificates ending in 700
        /// and 730 days the 700-day value is returned with a zero offset. Min throws on an empty
        /// array, but every caller passes at least two certificates.
        /// </summary>
        private static DateTimeOffset GetEarliestExpiryUtc(params X509Certificate2[] certs)
            => new(certs.Select(x => x.NotAfter.ToUniversalTime()).Min());

        #endregion private
    }
}
