using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.NetStandard;

namespace Dratavo.CloudLinkAgent.NetCore.Setup
{
    /// <summary>
    /// Setup steps of the CloudLink agent that talk to its configured connections.
    /// </summary>
    public static class CloudLinkAgentSetup
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);

        /// <summary>
        /// Onboards a connection from the configuration JSON the management server shows for a new
        /// agent (application, client id and secret, scope, authorization and configuration
        /// endpoints): makes this agent's signing and encryption certificates and hands them to
        /// <see cref="ConfigureAgent"/>.
        /// </summary>
        public static Task<CloudLinkAgentConfigurationData> PrepareConfiguration(string configurationJson)
        {
            if (string.IsNullOrWhiteSpace(configurationJson))
            {
                throw new ArgumentException(nameof(configurationJson));
            }

            return ConfigureAgent(configurationJson,
                BuildCertificateData(X509KeyUsageFlags.DigitalSignature),
                BuildCertificateData(X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DataEncipherment));
        }

        /// <summary>
        /// Gets a token for the identity, PUTs a new agent identifier with the public agent
        /// certificates to the configuration endpoint (answer: name, broker and metadata
        /// endpoints), then GETs the client certificates from the metadata endpoint.
        /// </summary>
        private static readonly CloudLinkAgentConfigurator ConfigureAgent = async (configurationJson, signingCertificate, encryptionCertificate) =>
        {
            var identity = JsonSerializer.Deserialize<IdentityConfigurationRequest>(configurationJson, JsonOptions);
            var token = await AuthorizationTokens.CreateAuthorizationTokenRetriever(HttpClient, identity.Application)
                .RetrieveToken(new AuthorizationTokenRequest
                {
                    AuthorizationEndpoint = identity.AuthorizationEndpoint,
                    ClientId = identity.AgentClientId,
                    Secret = identity.AgentClientSecret,
                    Scope = identity.Scope
                }).ConfigureAwait(false);
            if (string.IsNullOrEmpty(token.AccessToken))
            {
                throw new UnauthorizedAccessException(identity.AuthorizationEndpoint);
            }

            var agentIdentifier = Guid.NewGuid().ToString();
            var configured = await SendAsync(HttpMethod.Put, identity.ConfigurationEndpoint, token.AccessToken, new
            {
                claIdentifier = agentIdentifier,
                signatureValidationCertificate = signingCertificate.PublicCertificateBase64,
                encryptionCertificate = encryptionCertificate.PublicCertificateBase64
            }).ConfigureAwait(false);
            var metadataEndpoint = configured.GetProperty("metadataEndpoint").GetString();
            var metadata = await SendAsync(HttpMethod.Get, metadataEndpoint, token.AccessToken, null).ConfigureAwait(false);

            var certificates = new CloudLinkAgentConfigurationCertificates
            {
                AgentSigningCertificate = signingCertificate.PrivateCertificateBase64,
                AgentSigningCertificatePassword = signingCertificate.Password,
                AgentEncryptionCertificate = encryptionCertificate.PrivateCertificateBase64,
                AgentEncryptionCertificatePassword = encryptionCertificate.Password,
                ClientSigningCertificate = metadata.GetProperty("signatureValidationCertificate").GetString(),
                ClientEncryptionCertificate = metadata.GetProperty("encryptionCertificate").GetString()
            };
            var configuration = new CloudLinkAgentConfigurationData
            {
                AgentIdentifier = configured.GetProperty("claIdentifier").GetString(),
                AgentName = configured.GetProperty("name").GetString(),
                Application = identity.Application,
                AgentClientId = identity.AgentClientId,
                AgentClientSecret = identity.AgentClientSecret,
                Scope = identity.Scope,
                AuthorizationEndpoint = identity.AuthorizationEndpoint,
                ConfigurationEndpoint = identity.ConfigurationEndpoint,
                ClientCertificatesEndpoint = metadataEndpoint,
                BrokerEndpoint = configured.GetProperty("brokerEndpoint").GetString(),
                AgentSigningCertificate = certificates.AgentSigningCertificate,
                AgentSigningCertificatePassword = certificates.AgentSigningCertificatePassword,
                AgentEncryptionCertificate = certificates.AgentEncryptionCertificate,
                AgentEncryptionCertificatePassword = certificates.AgentEncryptionCertificatePassword,
                ClientSigningCertificate = certificates.ClientSigningCertificate,
                ClientEncryptionCertificate = certificates.ClientEncryptionCertificate
            };
            configuration.Certificates.Add(metadata.GetProperty("encryptionConfigurationIdentifier").GetString(), certificates);
            return configuration;
        };

        /// <summary>
        /// Sends a bearer request and returns the "Result" of the management server's wrapped answer.
        /// </summary>
        private static async Task<JsonElement> SendAsync(HttpMethod method, string endpoint, string accessToken, object body)
        {
            using var message = new HttpRequestMessage(method, endpoint) { Content = body == null ? null : JsonContent.Create(body) };
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            using var response = await HttpClient.SendAsync(message).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return (await response.Content.ReadFromJsonAsync<JsonElement>().ConfigureAwait(false)).GetProperty("Result");
        }

        /// <summary>
        /// A new self-signed agent certificate for one key usage: private part as password-protected
        /// PFX, public part as DER, both Base64.
        /// </summary>
        private static TransportCertificateConfigurationData BuildCertificateData(X509KeyUsageFlags keyUsage)
        {
            var password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=CloudLinkAgent-" + Guid.NewGuid().ToString("N"), key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(keyUsage, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
            return new TransportCertificateConfigurationData
            {
                PrivateCertificateBase64 = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, password)),
                PublicCertificateBase64 = Convert.ToBase64String(certificate.Export(X509ContentType.Cert)),
                Password = password
            };
        }

        /// <summary>
        /// Sends each request's server details (JSON: Dns, Ip, Version) by PUT to its endpoint with
        /// its bearer token. Returns, per agent name, whether the endpoint accepted them; an
        /// unreachable endpoint counts as not accepted.
        /// </summary>
        public static async Task<Dictionary<string, bool>> UpdateServerInfo(List<CloudLinkServerInfoUpdateRequest> requests)
        {
            if (requests == null)
            {
                throw new ArgumentNullException(nameof(requests));
            }

            var results = new Dictionary<string, bool>();
            foreach (var request in requests)
            {
                using var message = new HttpRequestMessage(HttpMethod.Put, request.ServerInfoEndpoint)
                {
                    Content = JsonContent.Create(new { request.Dns, request.Ip, request.Version })
                };
                message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", request.AccessToken);
                try
                {
                    using var response = await HttpClient.SendAsync(message).ConfigureAwait(false);
                    results[request.AgentName] = response.IsSuccessStatusCode;
                }
                catch (HttpRequestException)
                {
                    results[request.AgentName] = false;
                }
            }

            return results;
        }
    }
}
