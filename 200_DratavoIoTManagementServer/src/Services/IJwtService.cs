/*
 * Declares a token service that is initialized asynchronously or given a signing certificate
 * directly; callers create and read JWTs and can fetch the signing certificate's public bytes and
 * data.
 */
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.ManagementServer.Services.OAuthHelpers;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.ManagementServer.Services
{
    public interface IJwtService
    {    
        Task InitializeAsync();
        void SetSigningCertificate(X509Certificate2 cert);
        string CreateJwt(TokenUser tokenUser, string? subjectName = null);
        string CreateJwt(IDictionary<string, object> claims, string subjectName,  DateTime? expires, bool encrypt);
        Task<TokenUser?> ReadJwtAsync(string jwt);
        /// <summary>
        /// Its decrypt flag pairs with the encrypt flag of the claims overload of CreateJwt; the
        /// result may be null.
        /// </summary>
        Task<JwtTokenData?> ReadGenericJwtAsync(string jwt, bool decrypt);
        byte[] GetSigningPublicCertBytes();
        CertificateData? GetSigningCertData();
    }
}
