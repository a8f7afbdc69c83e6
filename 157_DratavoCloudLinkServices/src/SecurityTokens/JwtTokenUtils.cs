using Microsoft.IdentityModel.Tokens;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.Services.SecurityTokens
{
    internal static class JwtTokenUtils
    {
        /// <summary>
        /// Gets signing credentials to use for signing JWT token.
        /// </summary>
        /// <param name="certificate">Signing certificate.</param>
        /// <returns>Instance of <see cref="SigningCredentials"/>.</returns>
        public static SigningCredentials GetSigningCredentials(X509Certificate2 certificate)
        {
            // The private key must be an RSACryptoServiceProvider; a certificate whose key comes
            // from another provider or algorithm makes this cast throw InvalidCastException.
            var rsaCryptoServiceProvider = (RSACryptoServiceProvider)certificate.PrivateKey;

            // The private parameters are exported into the key, so the certificate's key must be
            // marked exportable and the resulting credentials sign with RSA-SHA256.
            return new SigningCredentials(
                new RsaSecurityKey(rsaCryptoServiceProvider.ExportParameters(true)),
                SecurityAlgorithms.RsaSha256Signature);
        }
    }
}
