using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Jwt;
using Dratavo.Connect.FileStoreService.Options;

namespace Dratavo.Connect.FileStoreService.Tests;

/// <summary>
/// The file store as Program.BuildApp makes it, on 127.0.0.1 with free ports. SQL Server is not
/// here: the connection points at a closed port, so a job fails where it reaches the database.
/// What the program would read from the database (settings, certificates, the API token key) is
/// handed over directly.
/// </summary>
public sealed class FileStoreHost : IAsyncLifetime
{
    public WebApplication App { get; private set; }
    public string StorageFolder { get; } = Path.Combine(Path.GetTempPath(), "fs-tests-" + Guid.NewGuid().ToString("N"));
    public IDataProtector DataProtector { get; } = new NgAESDataProtector("secure FileStore data", RandomNumberGenerator.GetBytes(32));
    public X509Certificate2 Root { get; private set; }
    public X509Certificate2 TokenCertificate { get; } = SelfSigned("CN=FS API token encryption");
    public HttpClient Https { get; private set; }
    public HttpClient Http { get; private set; }

    public async Task InitializeAsync()
    {
        var settings = new Dictionary<string, object>
        {
            ["HostName"] = "127.0.0.1",
            ["PortHttps"] = 0,
            ["PortHttp"] = 0,
            ["RootFolderName"] = StorageFolder,
            ["apiRateLimit"] = System.Text.Json.JsonDocument.Parse(FileStoreOptionsDefault.Configs["apiRateLimit"]).RootElement
        };
        var settingsJson = System.Text.Json.JsonSerializer.Serialize(new { AppSettings = settings });
        var configurationFromDb = new ConfigurationBuilder().AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(settingsJson))).Build();
        var configurationFromFile = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["AppSettings:ComponentId"] = "FileStoreService-test" })
            .Build();

        App = Program.BuildApp([], configurationFromFile, configurationFromDb,
            options => options.UseSqlServer("Server=127.0.0.1,1;Database=FileStore;User Id=sa;Password=none;Connect Timeout=2;Encrypt=false"),
            DataProtector);

        Root = SelfSigned("CN=FS test root", isCa: true);
        var server = Issue(Root, "CN=127.0.0.1");
        var storage = App.Services.GetRequiredService<CertificateInMemoryStorage>();
        storage.UpdateHttpRootCertificate(Root);
        storage.UpdateHttpServerCertificate(server);
        App.Services.GetRequiredService<IFsJwtService>().InitializeTokenConsumer(TokenCertificate);
        await Program.InitializeJobsAsync(App.Services);
        await App.StartAsync();

        var serverThumbprint = server.Thumbprint;
        Https = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert.Thumbprint == serverThumbprint })
        {
            BaseAddress = new Uri(App.Urls.First(x => x.StartsWith("https")) + "/cm/api/")
        };
        Http = new HttpClient { BaseAddress = new Uri(App.Urls.First(x => x.StartsWith("http:")) + "/cm/api/") };
    }

    /// <summary>
    /// A token as the management server makes it: signed with the API token certificate.
    /// </summary>
    public static AuthenticationHeaderValue Bearer(X509Certificate2 signingCertificate)
    {
        var producer = new FsJwtService();
        producer.InitializeTokenProducer(signingCertificate);
        return new AuthenticationHeaderValue("Bearer", producer.GenerateJwtToken());
    }

    public static X509Certificate2 SelfSigned(string subject, bool isCa = false)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(isCa, false, 0, true));
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
    }

    private static X509Certificate2 Issue(X509Certificate2 issuer, string subject)
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(System.Net.IPAddress.Loopback);
        request.CertificateExtensions.Add(san.Build());
        using var cert = request.Create(issuer, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(20), RandomNumberGenerator.GetBytes(8));
        using var withKey = cert.CopyWithPrivateKey(key);
        return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null, X509KeyStorageFlags.Exportable);
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        if (Directory.Exists(StorageFolder))
        {
            Directory.Delete(StorageFolder, true);
        }
    }
}

[CollectionDefinition(nameof(FileStoreHost))]
public class FileStoreHostCollection : ICollectionFixture<FileStoreHost>
{
}
