using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Certificate;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public class CertificateTests
{
    /// <summary>
    /// The archive is always exported with "secret", so any other password argument stands for a
    /// wrong one. The stale Thumbprint lets the first test show that the stored thumbprint comes
    /// from the certificate itself, not from the request.
    /// </summary>
    private static CertificateBase64Dto Dto(X509Certificate2 certificate, string password) => new()
    {
        ContentBase64 = Convert.ToBase64String(certificate.Export(X509ContentType.Pfx, "secret")),
        Password = password,
        Thumbprint = "stale-thumbprint",
        FileName = "ls-https.pfx",
        CertificateType = CertificateType.server,
        Protocol = Protocol.Http,
    };

    [Fact]
    public async Task DeployedCertificateIsStoredWithItsOwnThumbprintAndUtcExpiry()
    {
        await using var host = await LoggingServiceHost.StartAsync();
        var certificate = TestCertificates.IssueServer("ls-new");

        Assert.True(await host.Client.DeployCertificatesAsync(Dto(certificate, "secret"), CancellationToken.None));

        var (data, expiry, stored) = host.Database.InsertedCertificate!.Value;
        Assert.Equal(certificate.Thumbprint, stored.Thumbprint);
        // NotAfter is in local time; the stored expiry must be its UTC value.
        Assert.Equal(certificate.NotAfter.ToUniversalTime(), expiry);
        Assert.Equal(certificate.Thumbprint, X509CertificateLoader.LoadPkcs12(data, "secret").Thumbprint);
    }

    [Fact]
    public async Task DeployWithoutPasswordIsRejected()
    {
        await using var host = await LoggingServiceHost.StartAsync();

        // An empty password is refused before anything reaches the database.
        Assert.False(await host.Client.DeployCertificatesAsync(Dto(TestCertificates.IssueServer(), ""), CancellationToken.None));
        Assert.Null(host.Database.InsertedCertificate);
    }

    [Fact]
    public async Task DeployWithWrongPasswordFailsWithoutStoring()
    {
        await using var host = await LoggingServiceHost.StartAsync();

        Assert.False(await host.Client.DeployCertificatesAsync(Dto(TestCertificates.IssueServer(), "wrong"), CancellationToken.None));
        Assert.Null(host.Database.InsertedCertificate);
    }
}
