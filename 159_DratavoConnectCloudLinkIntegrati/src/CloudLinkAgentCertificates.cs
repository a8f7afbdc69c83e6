using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.CloudLinkIntegration;

/// <summary>
/// Represents a set of certificates that are used by the Cloud Link Agent.
/// </summary>
public class CloudLinkAgentCertificates
{
    /// <summary>
    /// Gets or sets the signing certificate.
    /// </summary>
    public X509Certificate2 SigningCertificate { get; set; }

    /// <summary>
    /// Gets or sets the encryption certificate.
    /// </summary>
    public X509Certificate2 EncryptionCertificate { get; set; }

    /// <summary>
    /// Gets or sets the signature validation certificate.
    /// </summary>
    public X509Certificate2 SignatureValidationCertificate { get; set; }

    /// <summary>
    /// Gets or sets the decryption certificate.
    /// </summary>
    public X509Certificate2 DecryptionCertificate { get; set; }

    /// <inheritdoc />
    public override string ToString()
        => $"SigningCert={SigningCertificate.Thumbprint} EncryptionCert={EncryptionCertificate.Thumbprint} SignatureValidationCert={SignatureValidationCertificate.Thumbprint} DecryptionCert={DecryptionCertificate.Thumbprint}";
}
