/*
 * JWT contract over X509 certificates, with separate producer and consumer setup;
 * IssuerSigningKeyResolver matches the IdentityModel resolver delegate shape, so
 * TokenValidationParameters can use it.
 */
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.Connect.Common.Jwt;

public interface IFsJwtService
{
    void InitializeTokenProducer(X509Certificate2 certificate);
    void InitializeTokenConsumer(X509Certificate2 certificate);

    IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken,
        string kid,
        TokenValidationParameters validationParameters);
    string GenerateJwtToken();
}
