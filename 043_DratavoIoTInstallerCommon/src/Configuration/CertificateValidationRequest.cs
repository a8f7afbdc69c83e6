/*
 * Carries the validation options for one certificate on top of the import-and-bind data it
 * inherits: raw bytes, storage flags, an optional root to chain against, an optional minimum
 * remaining validity, and switches for private key, password and chain checks.
 */
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.Common.Certificate.Validation;
namespace Dratavo.IoT.Installer.Common.Configuration;

public class CertificateValidationRequest : CertificateImportAndBindInfo, ICertificateValidationRequest
{
    public bool IsOptional { get; set; }

    public bool MustHavePrivateKey { get; set; }

    public bool SkipPasswordValidation { get; set; }

    public X509Certificate2 RootToValidateAgainst { get; set; }

    public X509KeyStorageFlags StorageFlags { get; set; }

    public byte[] CertificateBytes { get; set; }

    public bool SkipChainValidation { get; set; }

    public TimeSpan? MinAllowedRestOfExpirationTime { get; set; }
}
