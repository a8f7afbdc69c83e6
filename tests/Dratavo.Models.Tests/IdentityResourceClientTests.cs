using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dratavo.Identity.Resources.Enums;
using Dratavo.Identity.Resources.Exceptions;
using Dratavo.Identity.Resources.Implementation;
using Dratavo.Identity.Resources.Model;
using Xunit;
using V2 = Dratavo.Identity.Resources.Contracts.V2;

public class IdentityResourceClientTests
{
    private static string Token(string accessToken) =>
        "{\"access_token\":\"" + accessToken + "\",\"token_type\":\"Bearer\",\"scope\":\"Roles.GET Applications.INSERT\"}";

    private const string ClaimsAnswer =
        "{\"version\":\"2.0\",\"statusCode\":200,\"message\":\"ok\",\"result\":{\"ApplicationReferenceId\":\"app-1\"}}";

    private static V2.IAuthorizationServerResourceManager Connect(FakeIdentityServer server) =>
        new AuthorizationServerResourceManagerBuilder<V2.IAuthorizationServerResourceManager>()
            .GetAuthorizationServerReourceManagerWithClientCredentialsFlow(
                server.BaseAddress.TrimEnd('/'), string.Empty, "api", "client", "secret", "Roles.GET Applications.INSERT");

    private static List<ApplicationClaimsMappingRequest> Claims() =>
        new List<ApplicationClaimsMappingRequest> { new ApplicationClaimsMappingRequest("Email", SystemAttributesEnum.EMAIL) };

    [Fact]
    public async Task ClientCredentialsClientRegistersClaimMappings()
    {
        using var server = new FakeIdentityServer(r => r.Path == "/connect/token" ? (200, Token("t1")) : (200, ClaimsAnswer));

        var manager = Connect(server);
        var result = await manager.CreateApplicationClaimsAsync(Claims());

        Assert.Equal(("app-1", 200, "ok"), (result.Result.ApplicationReferenceId, result.StatusCode, result.Message));
        Assert.Equal(new[] { "Roles.GET", "Applications.INSERT" }, manager.ConsentedScopes);
        var token = server.Requests[0];
        Assert.Equal("Basic Y2xpZW50OnNlY3JldA==", token.Authorization);
        Assert.Contains("grant_type=client_credentials", token.Body);
        var call = server.Requests[1];
        Assert.Equal(("POST", "/api/applications/claims", "Bearer t1", "2.0"), (call.Method, call.Path, call.Authorization, call.ApiVersion));
        Assert.Contains("\"ClaimName\":\"Email\"", call.Body);
    }

    [Fact]
    public async Task ExpiredTokenIsRenewedAndTheCallRepeatedOnce()
    {
        int tokens = 0;
        using var server = new FakeIdentityServer(r =>
            r.Path == "/connect/token" ? (200, Token("t" + ++tokens))
            : r.Authorization == "Bearer t1" ? (401, "{}")
            : (200, ClaimsAnswer));

        var result = await Connect(server).CreateApplicationClaimsAsync(Claims());

        Assert.Equal("app-1", result.Result.ApplicationReferenceId);
        Assert.Equal(new[] { "Bearer t1", "Bearer t2" }, server.Requests.Where(r => r.Path != "/connect/token").Select(r => r.Authorization));
    }

    [Fact]
    public async Task RejectedRequestDataRaisesInvalidApiRequestData()
    {
        using var server = new FakeIdentityServer(r => r.Path == "/connect/token"
            ? (200, Token("t1"))
            : (400, "{\"statusCode\":400,\"message\":\"Claim name is invalid\"}"));

        var error = await Assert.ThrowsAsync<InvalidApiRequestDataException>(() => Connect(server).CreateApplicationClaimsAsync(Claims()));

        Assert.Equal("Claim name is invalid", error.Message);
    }

    [Fact]
    public void RefusedClientCredentialsRaiseTokenRequestValidation()
    {
        using var server = new FakeIdentityServer(r => (400, "{\"error\":\"invalid_client\"}"));

        var error = Assert.Throws<TokenRequestValidationException>(() => Connect(server));

        Assert.Equal(400, error.StatusCode);
    }

    [Fact]
    public async Task AccessTokenClientSendsTheGivenTokenToTheV2Api()
    {
        using var server = new FakeIdentityServer(r => (200, ClaimsAnswer));

        var manager = new AuthorizationServerResourceManagerBuilder<V2.IAuthorizationServerResourceManager>()
            .GetAuthorizationServerReourceManagerWithAccessToken("user-token", server.BaseAddress, () => "next-token");
        var result = await manager.CreateApplicationClaimsAsync(Claims());

        Assert.Equal("app-1", result.Result.ApplicationReferenceId);
        var call = Assert.Single(server.Requests);
        Assert.Equal(("POST", "/api/applications/claims", "Bearer user-token", "2.0"), (call.Method, call.Path, call.Authorization, call.ApiVersion));
    }
}
