using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.Connect.Common.OAuthAuthorize;
using Xunit;

namespace Dratavo.Connect.Common.Tests;

public class OAuthAuthorizerTests
{
    /// <summary>
    /// Answers every request with the same token response, so no network is used.
    /// </summary>
    private sealed class TokenEndpoint : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent("""{"access_token":"abc","token_type":"bearer","expires_in":3600}""")
            });
    }

    [Fact]
    public async Task Sign_in_stores_the_access_token()
    {
        await OAuthAuthorizer.SignInAsync(new HttpClient(new TokenEndpoint()), "http://ms.test/", "user", "secret", "client");

        // AccessToken is static, so the token is read from shared state rather than from the
        // call's result.
        Assert.Equal("abc", OAuthAuthorizer.AccessToken);
    }
}
