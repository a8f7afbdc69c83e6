/*
 * Supplies CloudLink agent settings: the certificates of an agent's active certificate set from
 * the database, the broker endpoint from configuration, and a signed access token. Certificates
 * are read through a fresh database context per call. Each stored value is decrypted and
 * Base64-decoded before an X509Certificate2 is built from it.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Exceptions;

namespace Dratavo.Connect.ManagementServer.Services.CloudLink;

public class CloudLinkConfigurationProvider : ICloudLinkConfigurationProvider
{
    public CloudLinkConfigurationProvider(IMsDbContextFactory dbContextFactory, IJwtService jwtService, ICloudLinkDatabaseService cloudLinkDatabaseService, IEncryptionService encryptionService)
    {
        DbContextFactory = dbContextFactory;
        JwtService = jwtService;
        CloudLinkDatabaseService = cloudLinkDatabaseService;
        EncryptionService = encryptionService;
    }
    private IMsDbContextFactory DbContextFactory { get; }
    private IJwtService JwtService { get; }
    private ICloudLinkDatabaseService CloudLinkDatabaseService { get; }
    private IEncryptionService EncryptionService { get; }

    /// <summary>
    /// Resolves the agent record by its CLA id, then loads that record's active set by database id.
    /// A missing active set ends in InvalidOperationException.
    /// </summary>
    public CloudLinkAgentCertificates GetClaActiveCerts(string claId)
    {
        using var context = DbContextFactory.CreateNewApplicationDbContext();
        var claIdRecord = CloudLinkDatabaseService.GetCloudLinkAgentByClaId(context, claId);
        var activeCertificateSet = CloudLinkDatabaseService.GetActiveCertificateSet(context, claIdRecord.Id);
        if (activeCertificateSet == null)
        {
            throw new InvalidOperationException($"CLA {claId} has no active certificate set");
        }
        // Client-side certificates sign and decrypt, while agent-side certificates encrypt toward
        // the agent and validate its signatures.
        return new CloudLinkAgentCertificates
        {
            SigningCertificate = DecryptCertificate(activeCertificateSet.ClientSigningCert),
            EncryptionCertificate = DecryptCertificate(activeCertificateSet.AgentEncryptionCert),
            SignatureValidationCertificate = DecryptCertificate(activeCertificateSet.AgentSigningCert),
            DecryptionCertificate = DecryptCertificate(activeCertificateSet.ClientEncryptionCert)
        };
    }

    /// <summary>
    /// The same configured broker address is returned for every claId.
    /// </summary>
    public BrokerEndpointDetails GetBrokerDetails(string claId)
    {
        return new BrokerEndpointDetails(new Uri(MSParameterInfo.CloudLinkBrokerAddr));
    }

    public async Task<AuthorizationTokenResponse> GetAuthorizationTokenAsync(string claId)
    {
        // The token carries the CLA id as ClientId and is marked valid. The configured OAuth
        // access-token lifetime setting is passed to TokenUser.
        var tokenUser = new TokenUser(0, true, MSParameterInfo.OauthAccessTokenLifetimeSeconds){
            ClientId = claId,
            IsValid = true
        };
        return new AuthorizationTokenResponse
        {
            AccessToken = JwtService.CreateJwt(tokenUser, null),
            StatusCode = System.Net.HttpStatusCode.OK
        };
    }

    private X509Certificate2 DecryptCertificate(string encryptedBase64)
    {
        // Decryption yields Base64 text, which is decoded to the raw certificate bytes. Text that
        // is not valid Base64 makes Convert throw FormatException.
        return new X509Certificate2(Convert.FromBase64String(EncryptionService.Decrypt(encryptedBase64)));
    }
}
