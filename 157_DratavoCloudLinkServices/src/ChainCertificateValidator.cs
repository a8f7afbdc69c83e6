using System.ServiceModel.Security;

namespace Dratavo.CloudLink.Services
{
    #region Usings

    using System;
    using System.IdentityModel.Selectors;
    using System.IdentityModel.Tokens;
    using System.Security.Cryptography.X509Certificates;

    #endregion

    /// <summary>
    ///     The custom X509CertificateValidator to verify the client certificate.
    ///     Note that ServiceAuthorizationBehavior has a method ValidateCertificateLocal, but it would generate
    ///     additional warnings in event log.
    /// </summary>
    internal class ChainCertificateValidator : X509CertificateValidator
    {
        #region Overrides of X509CertificateValidator

        /// <summary>
        /// Accepts a client certificate only when an X.509 chain can be built for it. Revocation is
        /// never consulted here, which matches the NoCheck mode set on the host.
        /// </summary>
        public override void Validate(X509Certificate2 certificate)
        {
            // WCF passes the presented certificate, so null is rejected outright.
            if (certificate == null)
                throw new ArgumentNullException(nameof(certificate));

            // Apart from revocation the default chain policy applies, so the certificate must
            // chain to a root trusted on this machine.
            var chain = new X509Chain {ChainPolicy = {RevocationMode = X509RevocationMode.NoCheck}};
            var isChainValid = chain.Build(certificate);

            // Any chain failure surfaces as a token validation error, which WCF reports as
            // rejected credentials.
            if (!isChainValid)
                throw new SecurityTokenValidationException("Chain validation failed for client certificate");
        }

        #endregion
    }
}
