/*
 * Maps the application's certificate usage flags onto X.509 key usage bits, OR-ing in the bits for
 * each matching usage so that a value with several flags set yields their union.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public static class CertificateUsageExtension
    {
        public static X509KeyUsageFlags ToKeyUsageFlags(this CertificateUsage usageFlags)
        {
            var resultUsageFlags = X509KeyUsageFlags.None;

            if (usageFlags.HasFlag(CertificateUsage.P7X)
                || usageFlags.HasFlag(CertificateUsage.SSL))
            {
                resultUsageFlags |= X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment;
            }

            // SSL matches both checks, so SSL alone yields DataEncipherment, KeyEncipherment and
            // DigitalSignature. A value with none of P7X, SSL or ADT set returns None.
            if (usageFlags.HasFlag(CertificateUsage.ADT)
                || usageFlags.HasFlag(CertificateUsage.SSL))
            {
                resultUsageFlags |= X509KeyUsageFlags.DigitalSignature;
            }

            return resultUsageFlags;
        }
    }
}
