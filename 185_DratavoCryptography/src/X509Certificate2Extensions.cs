using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Cryptography;

/// <summary>
/// X509 Certificate 2 extensions.
/// </summary>
public static class X509Certificate2Extensions
{
    /// <summary>
    /// Copies the x509 certificate2 with an exported private key.
    /// </summary>
    /// <param name="cert">The certificate.</param>
    /// <param name="privateKey">The private key.</param>
    /// <returns>x509 with exported private key.</returns>
    /// <exception cref="System.ArgumentException">Unsupported algorithm.</exception>
    public static X509Certificate2 CopyWithExportedPrivateKey(this X509Certificate2 cert,
                                                              AsymmetricAlgorithm privateKey)
    {
        // Null checks run before dispatch so a null key reports ArgumentNullException, not the
        // unsupported-algorithm error.
        AssertCertAndKey(cert, privateKey);

        // ECDiffieHellman is tested before ECDsa so each key reaches the overload of its own type;
        // any other algorithm is rejected.
        return privateKey switch
        {
            DSA dsaPrivateKey => cert.CopyWithExportedPrivateKey(dsaPrivateKey),
            ECDiffieHellman ellipticCurveKey => cert.CopyWithExportedPrivateKey(ellipticCurveKey),
            ECDsa ellipticCurveKey => cert.CopyWithExportedPrivateKey(ellipticCurveKey),
            RSA rsaPrivateKey => cert.CopyWithExportedPrivateKey(rsaPrivateKey),
            _ => throw new ArgumentException("Unsupported algorithm")
        };
    }

    /// <summary>
    /// Copies the x509 certificate2 with an exported RSA private key.
    /// </summary>
    /// <param name="cert">The certificate.</param>
    /// <param name="privateKey">The private key.</param>
    /// <returns>x509 with exported private key.</returns>
    public static X509Certificate2 CopyWithExportedPrivateKey(this X509Certificate2 cert, RSA privateKey)
    {
        AssertCertAndKey(cert, privateKey);

        // Exporting with private parameters and re-importing gives a fresh key object whose
        // material can be exported; this throws if the source key forbids export.
        var rsaPrivateKey = RSA.Create(privateKey.ExportParameters(true));

        // The certificate's public key must match this key, or CopyWithPrivateKey throws.
        return cert.CopyWithPrivateKey(rsaPrivateKey);
    }

    /// <summary>
    /// Copies the x509 certificate with desired storage flags.
    /// </summary>
    /// <param name="cert">The base certificate to copy.</param>
    /// <param name="flags">The flags to apply.</param>
    /// <returns>A new certificate.</returns>
    public static X509Certificate2 CopyWithStorageFlags(this X509Certificate2 cert, X509KeyStorageFlags flags)
    {
        ArgumentNullException.ThrowIfNull(cert, nameof(cert));

        // A round trip through PFX with an empty password is the only way here to reapply storage
        // flags; the private key must be exportable, and the caller owns the new certificate.
        return new X509Certificate2(rawData: cert.Export(X509ContentType.Pfx, string.Empty), password: string.Empty, keyStorageFlags: flags);
    }

    /// <summary>
    /// Copies the x509 certificate2 with an exported DSA private key.
    /// </summary>
    /// <param name="cert">The certificate.</param>
    /// <param name="privateKey">The DSA private key.</param>
    /// <returns>x509 with exported private key.</returns>
    public static X509Certificate2 CopyWithExportedPrivateKey(this X509Certificate2 cert, DSA privateKey)
    {
        AssertCertAndKey(cert, privateKey);

        // Same export and reimport as the RSA path, producing a standalone DSA key.
        var dsaPrivateKey = DSA.Create(privateKey.ExportParameters(true));

        return cert.CopyWithPrivateKey(dsaPrivateKey);
    }

    /// <summary>
    /// Copies the x509 certificate2 with an exported ECDsa private key.
    /// </summary>
    /// <param name="cert">The certificate.</param>
    /// <param name="privateKey">The private key.</param>
    /// <returns>x509 with exported private key.</returns>
    public static X509Certificate2 CopyWithExportedPrivateKey(this X509Certificate2 cert, ECDsa privateKey)
    {
        AssertCertAndKey(cert, privateKey);

        // Curve and private scalar are copied into a new ECDsa instance.
        var ecdsaPrivateKey = ECDsa.Create(privateKey.ExportParameters(true));

        return cert.CopyWithPrivateKey(ecdsaPrivateKey);
    }

    /// <summary>
    /// Copies the x509 certificate2 with an exported ECDiffieHellman private key.
    /// </summary>
    /// <param name="cert">The certificate.</param>
    /// <param name="privateKey">The private key.</param>
    /// <returns>x509 with exported private key.</returns>
    public static X509Certificate2 CopyWithExportedPrivateKey(this X509Certificate2 cert, ECDiffieHellman privateKey)
    {
        AssertCertAndKey(cert, privateKey);

        // Curve and private scalar are copied into a new ECDiffieHellman instance.
        var ecdhPrivateKey = ECDiffieHellman.Create(privateKey.ExportParameters(true));

        return cert.CopyWithPrivateKey(ecdhPrivateKey);
    }

    /// <summary>
    /// The key is checked before the certificate, so when both are null the key is reported.
    /// </summary>
    private static void AssertCertAndKey(X509Certificate2 cert, AsymmetricAlgorithm privateKey)
    {
        if (privateKey == null)
        {
            throw new ArgumentNullException(nameof(privateKey));
        }

        if (cert == null)
        {
            throw new ArgumentNullException(nameof(cert));
        }
    }
}
