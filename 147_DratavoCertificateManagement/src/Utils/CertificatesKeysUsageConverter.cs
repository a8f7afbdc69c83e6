/*
 * Maps the application's CertificateUsage values to standard X.509 key-usage flags through one
 * static lookup table.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CertificateManagement.Model;

namespace Dratavo.CertificateManagement.Utils;

public class CertificatesKeysUsageConverter
{
    /// <summary>
    /// The SigningAndEncryption entry is the bitwise OR of the Signing and Encryption entries;
    /// reading an unlisted usage with the indexer throws KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<CertificateUsage, X509KeyUsageFlags> DratavoKeysToStdKeysLookup = new Dictionary<CertificateUsage, X509KeyUsageFlags>
    {
        { CertificateUsage.None, X509KeyUsageFlags.None },
        { CertificateUsage.Signing, X509KeyUsageFlags.DigitalSignature },
        {
            CertificateUsage.Encryption,
            X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment
        },
        {
            CertificateUsage.SigningAndEncryption,
            X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature
        }
    };
}
