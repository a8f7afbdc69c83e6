using System;
using System.Linq;
using System.Security.Cryptography;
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
        CertificateKeyAlgorithm.Rsa => CertificateUtilities.KeyStrengthRsa4K,
        CertificateKeyAlgorithm.Ecdsa => CertificateUtilities.KeyStrengthEcdsa256,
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

    /// <summary>
    /// For a certificate already stored in the DB: the key length the request carries for it.
    /// </summary>
    public static CertificateValidationWarning CheckForWarnings(ICertificateValidationRequest request)
    {
        var expected = ToExpectedKeyLength(request.KeyAlgorithm);
        return request.CertificateKeyLengthForExistingCertificate < expected
            ? CertificateValidationWarning.KeyStrengthInsufficient
            : CertificateValidationWarning.None;
    }

    /// <summary>
    /// Loads a certificate; a wrong password or broken file gives a CryptographicException failure.
    /// </summary>
    public static CertificateValidationResult CreateCertificateObject(Func<X509Certificate2> create)
    {
        try
        {
            return CertificateValidationResult.Success(create());
        }
        catch (CryptographicException)
        {
            return CertificateValidationResult.Failure(CertificateValidationError.CryptographicException);
        }
        catch (Exception)
        {
            return CertificateValidationResult.Failure(CertificateValidationError.UnknownException);
        }
    }

    /// <summary>
    /// Checks validity dates, the remaining lifetime, the private key, the CA constraint of a custom
    /// root and the chain to RootToValidateAgainst; on success reports the key-strength warning.
    /// </summary>
    public static CertificateValidationResult ValidateX509CertificateObject(X509Certificate2 certificate, ICertificateValidationRequest request)
    {
        var now = DateTime.Now;
        if (certificate.NotBefore > now)
            return CertificateValidationResult.Failure(CertificateValidationError.NotYetValid);
        if (certificate.NotAfter < now)
            return CertificateValidationResult.Failure(CertificateValidationError.Expired);
        if (request.MinAllowedRestOfExpirationTime.HasValue && certificate.NotAfter - now < request.MinAllowedRestOfExpirationTime.Value)
            return CertificateValidationResult.Failure(CertificateValidationError.ExpiresLessThanAllowedAge);
        if (request.MustHavePrivateKey && !certificate.HasPrivateKey)
            return CertificateValidationResult.Failure(CertificateValidationError.PrivateKeyMissing);
        if (request.MustHavePrivateKey && !request.SkipPasswordValidation && string.IsNullOrEmpty(request.Password))
            return CertificateValidationResult.Failure(CertificateValidationError.PrivateKeyNotPasswordProtected);

        if (request.IsCustomRoot &&
            !certificate.Extensions.OfType<X509BasicConstraintsExtension>().Any(x => x.CertificateAuthority))
            return CertificateValidationResult.Failure(CertificateValidationError.LacksBasicConstraintForCertificateSigning);

        if (!request.SkipChainValidation && request.RootToValidateAgainst != null)
        {
            using var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            chain.ChainPolicy.CustomTrustStore.Add(request.RootToValidateAgainst);
            if (!chain.Build(certificate))
                return CertificateValidationResult.Failure(CertificateValidationError.CantVerifyX509CertificateChain);
        }

        var warning = CheckForWarnings(certificate, out var keyLength, out var expectedKeyLength);
        return CertificateValidationResult.Success(certificate, warning, keyLength, expectedKeyLength);
    }
}
