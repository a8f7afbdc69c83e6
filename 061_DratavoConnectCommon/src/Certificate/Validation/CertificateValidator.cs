using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate.Validation;

/// <summary>
/// Key strength checks of certificates against the lengths Connect generates its own with.
/// </summary>
public static class CertificateValidator
{
    /// <summary>
    /// Connect generates RSA keys of 4096 bits; ECDSA keys are expected on P-256 or stronger.
    /// </summary>
    public static int ToExpectedKeyLength(CertificateKeyAlgorithm keyAlgorithm) => keyAlgorithm switch
    {
        CertificateKeyAlgorithm.Rsa => 4096,
        CertificateKeyAlgorithm.Ecdsa => 256,
        _ => 0
    };

    /// <summary>
    /// The public key size in bits and its algorithm; 0 and Unknown for other key kinds.
    /// </summary>
    public static int GetKeyLength(X509Certificate2 certificate, out CertificateKeyAlgorithm keyAlgorithm)
    {
        using (var rsa = certificate.GetRSAPublicKey())
        {
            if (rsa != null)
            {
                keyAlgorithm = CertificateKeyAlgorithm.Rsa;
                return rsa.KeySize;
            }
        }
        using (var ecdsa = certificate.GetECDsaPublicKey())
        {
            if (ecdsa != null)
            {
                keyAlgorithm = CertificateKeyAlgorithm.Ecdsa;
                return ecdsa.KeySize;
            }
        }
        keyAlgorithm = CertificateKeyAlgorithm.Unknown;
        return 0;
    }

    /// <summary>
    /// KeyStrengthInsufficient when the key is shorter than expected for its algorithm. The actual
    /// length is null for a key of unknown kind, which gives no warning.
    /// </summary>
    public static CertificateValidationWarning CheckForWarnings(X509Certificate2 certificate, out int? actualPrivateKeyLength, out int expectedPrivateKeyLength)
    {
        var keyLength = GetKeyLength(certificate, out var keyAlgorithm);
        actualPrivateKeyLength = keyAlgorithm == CertificateKeyAlgorithm.Unknown ? null : keyLength;
        expectedPrivateKeyLength = ToExpectedKeyLength(keyAlgorithm);
        return actualPrivateKeyLength < expectedPrivateKeyLength
            ? CertificateValidationWarning.KeyStrengthInsufficient
            : CertificateValidationWarning.None;
    }
}
