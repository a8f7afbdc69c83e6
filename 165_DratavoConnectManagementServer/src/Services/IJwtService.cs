/*
 * Declares the contract for issuing and reading JSON Web Tokens. It covers creating tokens from a
 * user or a claim set, reading them back into user or generic data, and access to the signing
 * certificate.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.HealthCheck;
using OAuthHelpers = Dratavo.Connect.ManagementServer.Services.OAuthHelpers;

namespace Dratavo.Connect.ManagementServer.Services;
public interface IJwtService
{
    Task InitializeAsync();
    void SetSigningCertificate(X509Certificate2 cert);
    string CreateJwt(OAuthHelpers.TokenUser tokenUser, string? subjectName = null);
    /// <summary>
    /// Takes an arbitrary claim set with an optional expiry. The encrypt flag pairs with the
    /// decrypt flag of ReadGenericJwtAsync.
    /// </summary>
    string CreateJwt(IDictionary<string, object> claims, string subjectName, DateTime? expires, bool encrypt);
    Task<OAuthHelpers.TokenUser> ReadJwtAsync(string jwt);
    Task<JwtTokenData> ReadGenericJwtAsync(string jwt, bool decrypt);
    byte[] GetSigningPublicCertBytes();
    CertificateData GetSigningCertData();
}
