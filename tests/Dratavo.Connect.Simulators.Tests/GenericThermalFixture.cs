using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.Simulators.Tests;

/// <summary>
/// Starts the generic thermal simulator (180) once for its tests: the shipped appsettings.json on a
/// free port, with a fresh HTTPS certificate, encryption certificate and Basic-auth password.
/// </summary>
public sealed class GenericThermalFixture : IDisposable
{
    public const string User = "admin";
    public const string Password = "s3cret";

    private readonly SimulatorProcess simulator;
    /// <summary>
    /// A unique temp name keeps parallel runs from overwriting each other's certificate.
    /// </summary>
    private readonly string tlsFile = Path.Combine(Path.GetTempPath(), $"generic-thermal-{Guid.NewGuid():N}.pfx");

    public HttpClient Client { get; }

    public GenericThermalFixture()
    {
        var port = SimulatorProcess.FreePort();
        File.WriteAllBytes(tlsFile, SelfSigned("CN=127.0.0.1", true).Export(X509ContentType.Pkcs12, ""));

        // Component encryption: a 32-byte key wrapped with the certificate's RSA key; the .pfx
        // password is the SHA-512 hex of the wrapped key, and secured values are AES with that key.
        var encryption = SelfSigned("CN=GenericThermalEncryption", false);
        // The raw key is kept only to encrypt PasswordSecured below.
        var key = RandomNumberGenerator.GetBytes(32);
        var keySecured = Convert.ToBase64String(encryption.GetRSAPublicKey()!.Encrypt(key, RSAEncryptionPadding.OaepSHA512));
        var pfxPassword = Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(keySecured)));

        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(SimulatorProcess.RepositoryRoot(), "180_DratavoConnectSimulatorsGenericT", "appsettings.json")))!;
        var app = settings["AppSettings"]!;
        app["Port"] = port;
        app["UserName"] = User;
        app["Cert"] = tlsFile;
        app["EncryptionKeySecured"] = keySecured;
        // PasswordSecured is encrypted with the same 32-byte key that EncryptionKeySecured wraps,
        // so the simulator needs the encryption certificate to read it.
        app["PasswordSecured"] = new NgAESDataProtector("decrypt app settings", key).Encrypt(Password);

        // Only the settings and the encryption certificate go under the data folder. The TLS pfx
        // is reached through Cert's temp path.
        var folder = Path.Combine(SimulatorProcess.ConnectDataFolder, "Simulators.GenericThermal");
        simulator = new SimulatorProcess("180_DratavoConnectSimulatorsGenericT", "Dratavo.Connect.Simulators.GenericThermal", new Dictionary<string, byte[]>
        {
            [Path.Combine(folder, "Config", "appsettings.json")] = Encoding.UTF8.GetBytes(settings.ToJsonString()),
            [Path.Combine(folder, "Certificates", "encryption-certificate.pfx")] = encryption.Export(X509ContentType.Pkcs12, pfxPassword),
        });
        simulator.WaitStartedAsync().GetAwaiter().GetResult();

        Client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator })
        {
            BaseAddress = new Uri($"https://127.0.0.1:{port}/"),
        };
        // Requests carry the right credentials by default. A test replaces them per request when
        // it needs to.
        Client.DefaultRequestHeaders.Authorization = Basic(User, Password);
    }

    public string Output => simulator.Output;

    public static AuthenticationHeaderValue Basic(string user, string password) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));

    private static X509Certificate2 SelfSigned(string subject, bool serverAuth)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        if (serverAuth)
        {
            var san = new SubjectAlternativeNameBuilder();
            san.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(san.Build());
        }
        // Validity starts a day back to allow for clock differences.
        return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
    }

    public void Dispose()
    {
        Client.Dispose();
        simulator.Dispose();
        // The certificate file is deleted only after the process using it has been disposed.
        File.Delete(tlsFile);
    }
}
