using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Integrations.Tests;

/// <summary>
/// A CA for this test run, made trusted for the process: CloudLinkConnectionFactory looks for the
/// broker's roots in the LocalMachine Root store, which .NET on Linux reads from SSL_CERT_FILE (set
/// natively, before anything in the process opens that store).
/// </summary>
internal static class TestCa
{
    public static X509Certificate2 Ca { get; private set; }

    private static RSA _caKey;

    [ModuleInitializer]
    internal static void Trust()
    {
        _caKey = RSA.Create(2048);
        var request = new CertificateRequest("CN=Dratavo Integrations Test CA", _caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
        Ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        var bundle = Path.Combine(Path.GetTempPath(), $"dratavo-integrations-ca-{Environment.ProcessId}.pem");
        File.WriteAllText(bundle, Ca.ExportCertificatePem());
        setenv("SSL_CERT_FILE", bundle, 1);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(bundle);
    }

    /// <summary>A certificate with its key, issued by the CA; serverAuth with 127.0.0.1 when forTls.</summary>
    public static X509Certificate2 Issue(string subject, bool forTls = false)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=" + subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        if (forTls)
        {
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
        }
        using var issued = request.Create(Ca.SubjectName, X509SignatureGenerator.CreateForRSA(_caKey, RSASignaturePadding.Pkcs1),
            DateTimeOffset.UtcNow.AddHours(-1), DateTimeOffset.UtcNow.AddHours(12), RandomNumberGenerator.GetBytes(8));
        using var withKey = issued.CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
    }

    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);
}
