using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Xunit;
using Dratavo.Connect.FileStoreService.ErrorHandling;

namespace Dratavo.Connect.FileStoreService.Tests;

[Collection(nameof(FileStoreHost))]
public class EndpointTests(FileStoreHost host)
{
    [Theory]
    [InlineData("GET")]
    [InlineData("HEAD")]
    public async Task RootDownload_ServesTheHttpRootCertificate_OverPlainHttp(string method)
    {
        var response = await host.Http.SendAsync(new HttpRequestMessage(new HttpMethod(method), "root-download"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("cacert.pem", response.Content.Headers.ContentDisposition.FileName);
        var expected = host.Root.ExportCertificatePem();
        Assert.Equal(method == "GET" ? expected : "", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task PlainHttp_IsRefused_ForEverythingButRootDownload()
    {
        var response = await host.Http.GetAsync("health-check-instance");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task ProtectedRoute_WithoutAValidToken_Gets401()
    {
        var noToken = await host.Https.GetAsync("files/file-count");
        var request = new HttpRequestMessage(HttpMethod.Get, "files/file-count");
        request.Headers.Authorization = FileStoreHost.Bearer(FileStoreHost.SelfSigned("CN=someone else"));
        var foreignToken = await host.Https.SendAsync(request);

        Assert.Equal(HttpStatusCode.Unauthorized, noToken.StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, foreignToken.StatusCode);
    }

    [Fact]
    public async Task HealthCheckInstance_PassesAuthentication_AndStopsAtTheDatabase()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "health-check-instance");
        request.Headers.Authorization = FileStoreHost.Bearer(host.TokenCertificate);

        var response = await host.Https.SendAsync(request);

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal(ErrorCode.InternalServerError, (await response.Content.ReadFromJsonAsync<ErrorView>()).ErrorCode);
    }
}
