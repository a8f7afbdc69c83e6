/*
 * Certificate-based JWT contract covering producer and consumer setup, token generation, and a key
 * resolver shaped for TokenValidationParameters.IssuerSigningKeyResolver.
 */
using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Jwt;

public interface IFsJwtService
{
	void InitializeTokenProducer(X509Certificate2 certificate);
	void InitializeTokenConsumer(X509Certificate2 certificate);
	IEnumerable<SecurityKey> IssuerSigningKeyResolver(string token, SecurityToken securityToken, string kid, TokenValidationParameters validationParameters);
	string GenerateJwtToken();
}
