using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.LoggingService.Client.Network;
using Dratavo.Connect.LoggingService.SelfHost;

namespace Dratavo.Connect.LoggingService.Api.Tests;

/// <summary>
/// The logging service web application as the program builds it (Program.BuildAppAsync), from
/// settings like the installer writes (encryption certificate, secured key and database password),
/// listening on a free port, with TestLogDatabase in place of SQL Server.
/// </summary>
internal sealed class LoggingServiceHost : IAsyncDisposable
{
    private LoggingServiceHost(WebApplication app, TestLogDatabase database, string baseUrl)
    {
        App = app;
        Database = database;
        BaseUrl = baseUrl;
        Client = new HttpLoggingServiceApiClient(baseUrl);
        Client.SetRootCertificate(TestCertificates.Root);
        Http = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, _, _, _) => true }) { BaseAddress = new Uri(baseUrl) };
    }

    public WebApplication App { get; }
    public TestLogDatabase Database { get; }
    public string BaseUrl { get; }
    /// <summary>The Connect components' own client of the logging service.</summary>
    public HttpLoggingServiceApiClient Client { get; }
    public HttpClient Http { get; }

    public static async Task<LoggingServiceHost> StartAsync(TestLogDatabase database = null)
    {
        database ??= new TestLogDatabase();
        // The HTTPS certificate comes from the database, as the program reads it at start.
        database.ActiveCertificate ??= TestCertificates.IssueServer();

        var certificateFile = Path.Combine(Path.GetTempPath(), $"ls-encryption-{Guid.NewGuid():N}.pfx");
        WebApplication app;
        try
        {
            app = await Program.BuildAppAsync(Settings(certificateFile), [], database);
        }
        finally
        {
            File.Delete(certificateFile);
        }
        await app.StartAsync();

        var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        return new LoggingServiceHost(app, database, $"https://127.0.0.1:{new Uri(address.Replace("+", "localhost")).Port}/");
    }

    /// <summary>
    /// AppSettings as the installer writes them: the AES key wrapped with the component encryption
    /// certificate (an absolute file name here), the database password encrypted with that key.
    /// </summary>
    private static IConfigurationRoot Settings(string certificateFile)
    {
        var aesKey = RandomNumberGenerator.GetBytes(32);
        using var rsa = RSA.Create(2048);
        using var encryptionCertificate = new CertificateRequest("CN=Test Component Encryption", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        var encryptionKeySecured = Convert.ToBase64String(rsa.Encrypt(aesKey, ComponentCertificateDataProtector.EncryptionPadding));
        File.WriteAllBytes(certificateFile, encryptionCertificate.Export(X509ContentType.Pfx, HashHelper.ComputeSha512Hash(encryptionKeySecured)));

        return new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["AppSettings:componentId"] = "ls-test",
            ["AppSettings:hostaddress"] = "127.0.0.1",
            ["AppSettings:ls_listen_port"] = "0",
            ["AppSettings:EncryptionCertificateFileName"] = certificateFile,
            ["AppSettings:encryptionKeySecured"] = encryptionKeySecured,
            ["AppSettings:dbServerName"] = "127.0.0.1,1",
            ["AppSettings:dbName"] = "DratavoConnectLoggingService",
            ["AppSettings:dbUserId"] = "sa",
            ["AppSettings:dbApplicationName"] = "Dratavo Connect Logging Service",
            ["AppSettings:dbPasswordSecured"] = new NgAESDataProtector("decrypt configs", aesKey).Encrypt("pw"),
            ["AppSettings:sqlConnectionTimeoutInSec"] = "1",
            ["AppSettings:ApiRateLimit:LimitersChains:Common:Limiters:0:TypeId"] = "NoRestrictions",
        }).Build();
    }

    public async ValueTask DisposeAsync()
    {
        Http.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
