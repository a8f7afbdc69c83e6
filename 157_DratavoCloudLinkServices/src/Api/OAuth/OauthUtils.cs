/*
 * Builds RSA-SHA256 signing credentials for JWTs from a certificate's private key. A key that is
 * not an RSACryptoServiceProvider raises ArgumentException.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Tokens;

namespace Dratavo.CloudLink.Services.Api.OAuth
{
    internal static class OauthUtils
    {
        /// <summary>
        /// ExportParameters(true) includes the private key parameters, which signing requires.
        /// </summary>
        public static SigningCredentials GetSigningCredentials(X509Certificate2 certificate) => certificate.PrivateKey is System.Security.Cryptography.RSACryptoServiceProvider ?
            new SigningCredentials(new RsaSecurityKey(((System.Security.Cryptography.RSACryptoServiceProvider)certificate.PrivateKey).ExportParameters(true)), SecurityAlgorithms.RsaSha256Signature) : throw new ArgumentException(nameof(certificate));
    }
}
