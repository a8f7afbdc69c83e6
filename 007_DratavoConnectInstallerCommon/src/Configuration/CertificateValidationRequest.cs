using System;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Certificate.Validation;

namespace Dratavo.Connect.Installer.Common.Configuration
{
    /// <inheritdoc cref="ICertificateValidationRequest" />
    public class CertificateValidationRequest : CertificateImportAndBindInfo, ICertificateValidationRequest
    {
        /// <inheritdoc/>
        public bool IsOptional { get; set; } = default!;

        /// <inheritdoc/>
        public bool MustHavePrivateKey { get; set; }

        /// <inheritdoc/>
        public bool SkipPasswordValidation { get; set; }

        /// <inheritdoc/>
        public X509Certificate2? RootToValidateAgainst { get; set; }

        /// <inheritdoc/>
        public X509KeyStorageFlags StorageFlags { get; set; }

        /// <inheritdoc/>
        public byte[]? CertificateBytes { get; set; }

        /// <inheritdoc/>
        public bool SkipChainValidation { get; set; }

        /// <inheritdoc/>
        public TimeSpan? MinAllowedRestOfExpirationTime { get; set; }

        /// <inheritdoc/>
        public int? CertificateKeyLengthForExistingCertificate { get; set; }

        /// <inheritdoc/>
        public CertificateKeyAlgorithm KeyAlgorithm { get; set; }
    }
}
