/*
 * Supplies a cloud link agent, identified by its id, with its certificates, broker endpoint and
 * access token. Certificates are read from the database through a context created per call, stored
 * as encrypted Base64 text, then decrypted and parsed. The broker address and token come from
 * server parameters and the JWT service.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.IoT.CloudLinkIntegration;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.Services.Database;
using Dratavo.IoT.ManagementServer.Services.Encryption;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.IoT.ManagementServer.Services.CloudLink
{
    ///<Inheritdoc/>
    public class CloudLinkConfigurationProvider(
        IMsDbContextFactory dbContextFactory,
        IJwtService jwtService,
        ICloudLinkDatabaseService cloudLinkDatabaseService,
        IEncryptionService encryptionService) : ICloudLinkConfigurationProvider
    {
        private IMsDbContextFactory DbContextFactory { get; } = dbContextFactory;
        private IJwtService JwtService { get; } = jwtService;
        private ICloudLinkDatabaseService CloudLinkDatabaseService { get; } = cloudLinkDatabaseService;
        private IEncryptionService EncryptionService { get; } = encryptionService;

        public CloudLinkAgentCertificates GetClaActiveCerts(string claId)
        {
            // Get the active certificates of the agent from the db
            using var context = DbContextFactory.CreateNewApplicationDbContext();
            var agent = CloudLinkDatabaseService.GetCloudLinkAgentByClaId(context, claId);
            // An agent without an active certificate set fails here rather than returning partial
            // certificates.
            var certificateSet = CloudLinkDatabaseService.GetActiveCertificateSet(context, agent.Id)
                ?? throw new InvalidOperationException($"CLA {claId} has no active certificate set");

            // Create and return CloudLinkAgentCertificates from db data
            return new CloudLinkAgentCertificates
            {
                SigningCertificate = DecryptCertificate(certificateSet.ClientSigningCert),
                EncryptionCertificate = DecryptCertificate(certificateSet.AgentEncryptionCert),
                SignatureValidationCertificate = DecryptCertificate(certificateSet.AgentSigningCert),
                DecryptionCertificate = DecryptCertificate(certificateSet.ClientEncryptionCert)
            };
        }

        public BrokerEndpointDetails GetBrokerDetails(string claId)
        {
            // The id is not used, so every agent gets the same broker. A malformed configured
            // address makes the Uri constructor throw.
            return new BrokerEndpointDetails(new Uri(MSParameterInfo.CloudLinkBrokerAddr));
        }

        public async Task<AuthorizationTokenResponse> GetAuthorizationTokenAsync(string claId)
        {
            // The agent id becomes the token's client id, and the lifetime comes from the
            // configured access token lifetime.
            var user = new TokenUser(0, true, MSParameterInfo.OauthAccessTokenLifetimeSeconds) { ClientId = claId, IsValid = true };

            var token = JwtService.CreateJwt(user, null);

            // The response always reports OK.
            return new AuthorizationTokenResponse { StatusCode = System.Net.HttpStatusCode.OK, AccessToken = token };

        }

        private X509Certificate2 DecryptCertificate(string encryptedBase64)
        {
            // The decrypted text must itself be Base64 of the certificate bytes, or
            // FromBase64String throws.
            var plainBase64 = EncryptionService.Decrypt(encryptedBase64);
            return new X509Certificate2(Convert.FromBase64String(plainBase64));
        }
    }
}
