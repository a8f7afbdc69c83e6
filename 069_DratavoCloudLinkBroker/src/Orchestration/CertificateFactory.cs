using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.CloudLink.Broker.Orchestration;

/// <summary>
/// Provides functions for generating new certificates.
/// </summary>
public static class CertificateFactory
{
    /// <summary>
    /// Builds certificate base 64.
    /// </summary>
    public static string BuildCertificateBase64(string friendlyName, string password)
    {
        X509Certificate2 cert = BuildDefaultSelfSignedCertificate(friendlyName);
        // The PFX export contains the private key protected by the given password and is returned
        // as Base64.
        return Convert.ToBase64String(cert.Export(X509ContentType.Pfx, password));
    }

    /// <summary>
    /// Builds a self-signed certificate with the given friendly name.
    /// </summary>
    /// <param name="friendlyName">The friendly name for the certificate.</param>
    /// <returns>Default self signed certificate</returns>
    public static X509Certificate2 BuildDefaultSelfSignedCertificate(string friendlyName)
    {
        // Backdating by 25 hours lets clients whose clocks run up to a day behind accept the
        // certificate at once.
        return BuildSelfSignedCertificate(friendlyName, DateTime.UtcNow - TimeSpan.FromHours(25), DateTime.Now.AddYears(2));
    }

    /// <summary>
    /// Builds a self-signed certificate with the given friendly name, not before and not after dates.
    /// </summary>
    /// <param name="friendlyName">The friendly name for the certificate.</param>
    /// <param name="notBefore">The date before which the certificate is not valid.</param>
    /// <param name="notAfter">The date after which the certificate is not valid.</param>
    /// <returns>An X509Certificate2 instance representing the generated certificate.</returns>
    public static X509Certificate2 BuildSelfSignedCertificate(string friendlyName, DateTime notBefore, DateTime notAfter)
    {
        X500DistinguishedName x500DistinguishedName = new($"CN={friendlyName}");
        using RSA rsa = RSA.Create(2048);
        CertificateRequest request = new(x500DistinguishedName, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        // The key usage extension is marked non-critical, so verifiers that ignore it still accept
        // the certificate.
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DataEncipherment | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature,
            false));

        X509Certificate2 cert = request.CreateSelfSigned(new DateTimeOffset(notBefore), new DateTimeOffset(notAfter));
        // FriendlyName is a local store property and is not part of the signed certificate.
        cert.FriendlyName = friendlyName;
        return cert;
    }
}
