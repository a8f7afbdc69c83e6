using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLinkAgent.NetCore.Setup;
using Dratavo.NetCore.X509;

namespace Dratavo.CloudLink.GrpcServer.Services.CertificateManagement
{
    /// <summary>
    /// Makes a new self-signed agent certificate for one key usage: the private part as a
    /// password-protected PFX, the public part as DER, both Base64.
    /// </summary>
    public static class CertificateGenerator
    {
        public static TransportCertificateConfigurationData BuildCertificateData(X509KeyUsageFlags keyUsage)
        {
            var password = Convert.ToBase64String(RandomNumberGenerator.GetBytes(24));
            using (var certificate = X509Factory.CreateDefaultBuilder("CloudLinkAgent-" + Guid.NewGuid().ToString("N"))
                       .WithNonCriticalKeyUsage(keyUsage)
                       .BuildSelfSignedRsa())
            {
                return new TransportCertificateConfigurationData
                {
                    PrivateCertificateBase64 = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, password)),
                    PublicCertificateBase64 = Convert.ToBase64String(certificate.Export(X509ContentType.Cert)),
                    Password = password
                };
            }
        }
    }
}
