using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Protocols.Tests;

/// <summary>
/// A private CA with a server certificate for 127.0.0.1 (the transaction engine) and a client certificate (the
/// adapter), made per test run.
/// </summary>
internal sealed class TestCertificates
{
    public TestCertificates()
    {
        using var caKey = RSA.Create(2048);
        var caRequest = new CertificateRequest("CN=Test Connect Root", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks a certificate authority with no path length limit, as a critical extension.
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        // Reloaded from its DER bytes, so Root carries no private key.
        Root = X509CertificateLoader.LoadCertificate(ca.Export(X509ContentType.Cert));

        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        san.AddDnsName("localhost");
        // Server authentication usage for the transaction engine, client authentication for the
        // adapter.
        Server = Issue(ca, "CN=Test Transaction Engine", "1.3.6.1.5.5.7.3.1", san.Build());
        Client = Issue(ca, "CN=Test MQTT Adapter", "1.3.6.1.5.5.7.3.2", null);
    }

    public X509Certificate2 Root { get; }
    public X509Certificate2 Server { get; }
    public X509Certificate2 Client { get; }

    private static X509Certificate2 Issue(X509Certificate2 ca, string subject, string usage, X509Extension san)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid(usage) }, false));
        if (san != null)
        {
            request.CertificateExtensions.Add(san);
        }
        // A random 8-byte serial keeps issued certificates distinct within a run.
        var serial = new byte[8];
        RandomNumberGenerator.Fill(serial);
        // Validity starts a day back so the certificate is valid at once.
        using var issued = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial);
        using var withKey = issued.CopyWithPrivateKey(key);
        // Round-tripped through PKCS#12 so the returned certificate owns its private key after the
        // temporary ones are disposed.
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
    }
}
