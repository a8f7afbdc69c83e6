/*
 * Maps the application's certificate usage flags to X.509 key-usage bits for enrollment requests,
 * adding each group of bits at most once.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;

namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public static class CertificateUsageExtension
{
    public static X509KeyUsageFlags ToKeyUsageFlags(this CertificateUsage usageFlags)
    {
        X509KeyUsageFlags keyUsageFlags = X509KeyUsageFlags.None;
        // Both is tested on its own in each branch, so it yields DataEncipherment, KeyEncipherment
        // and DigitalSignature together.
        if (usageFlags.HasFlag(CertificateUsage.Encryption) || usageFlags.HasFlag(CertificateUsage.Both))
        {
            keyUsageFlags |= X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment;
        }
        if (usageFlags.HasFlag(CertificateUsage.Signing) || usageFlags.HasFlag(CertificateUsage.Both))
        {
            keyUsageFlags |= X509KeyUsageFlags.DigitalSignature;
        }
        return keyUsageFlags;
    }
}
