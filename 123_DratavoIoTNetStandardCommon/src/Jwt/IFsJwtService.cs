/*
 * Token producer and consumer are each initialised from an X509 certificate. The resolver's
 * signature matches the IssuerSigningKeyResolver delegate of TokenValidationParameters, and
 * GenerateJwtToken takes no arguments.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.IoT.NetStandardCommon.Jwt
{
    public interface IFsJwtService
    {
        void InitializeTokenProducer(X509Certificate2 certificate);
        void InitializeTokenConsumer(X509Certificate2 certificate);
        IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters);
        string GenerateJwtToken();
    }
}
