using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.XsightIntegration;
using Xunit;

namespace Dratavo.Connect.Integrations.Tests;

/// <summary>
/// XsightClientAPI against a ticketing stand-in: password-grant token, then ticket calls with the bearer.
/// </summary>
public sealed class XsightClientAPITests : IAsyncLifetime
{
    private readonly List<string> _tokenForms = new();
    private readonly List<string> _calls = new();
    private JsonNode _createdTicket;
    private LocalServer _server;

    public async Task InitializeAsync() => _server = await LocalServer.StartAsync(app =>
    {
        app.MapPost("/xsight/api/account/connect/token", async context =>
        {
            var form = await context.Request.ReadFormAsync();
            // Keys are sorted so the expected string does not depend on form field order.
            _tokenForms.Add(string.Join("&", form.OrderBy(x => x.Key).Select(x => $"{x.Key}={x.Value}")));
            await context.Response.WriteAsync("{\"access_token\":\"xs-token\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
        });
        app.MapPost("/xsight/api/tickets", async context =>
        {
            _calls.Add("POST tickets|" + context.Request.Headers.Authorization);
            _createdTicket = await JsonNode.ParseAsync(context.Request.Body);
            await context.Response.WriteAsync("{\"ticketId\":\"42\",\"prefixedTicketId\":\"CU00042\",\"groupId\":3}");
        });
        app.MapGet("/xsight/api/search/devices/d/tickets", async context =>
        {
            _calls.Add("GET search|" + context.Request.QueryString.Value);
            await context.Response.WriteAsync("{\"total\":31,\"results\":[{\"ticketId\":\"42\",\"title\":\"Paper jam\",\"extra\":1}]}");
        });
        app.MapPut("/xsight/api/tickets/{id}/submit/{status}", context =>
        {
            // Every status change is answered with 404.
            context.Response.StatusCode = 404;
            return context.Response.WriteAsync("no such ticket");
        });
    });

    public async Task DisposeAsync() => await _server.DisposeAsync();

    [Fact]
    public async Task CreateTicketSignsInAndPostsTheTicket()
    {
        var reporter = Guid.NewGuid();

        var ticketId = await Client().CreateTicket("Paper jam", "Printer 7 is jammed", "high", "api", reporter, "new", new[] { "dev-7" });

        Assert.Equal("42", ticketId);
        // Password grant that also sends the client id and secret.
        Assert.Equal(new[] { "client_id=xs-client&client_secret=xs-secret&grant_type=password&password=pw&username=admin" }, _tokenForms);
        Assert.Equal(new[] { "POST tickets|Bearer xs-token" }, _calls);
        Assert.Equal("Paper jam", (string)_createdTicket["Title"]);
        Assert.Equal("new", (string)_createdTicket["Status"]);
        Assert.Equal(reporter.ToString(), (string)_createdTicket["ReporterPublicId"]);
        // GroupId 3 is the last argument given to SetConfig.
        Assert.Equal(3, (int)_createdTicket["GroupId"]);
        Assert.Equal("dev-7", (string)_createdTicket["AssociatedDeviceIds"][0]);
    }

    [Fact]
    public async Task SearchBuildsItsQueryAndTheTokenIsReused()
    {
        var client = Client();

        var ascending = await client.SearchTicketsByDevice("dev-7", "paper jam", "creationDate", true, 20, 10);
        await client.SearchTicketsByDevice("dev-7", null, "creationDate", false, 20, null);

        Assert.Equal(31, ascending.Total);
        Assert.Equal("Paper jam", Assert.Single(ascending.Results).Title);
        // Ascending sorts become "+" (%2B) and descending "-"; a null filter adds no filter, and
        // with take null neither skip nor take is sent.
        Assert.Equal(new[]
        {
            "GET search|?deviceId=dev-7&filter=Title:paper%20jam&order=%2BcreationDate&skip=20&take=10",
            "GET search|?deviceId=dev-7&order=-creationDate"
        }, _calls);
        // Both searches on one client share a single token.
        Assert.Single(_tokenForms);
    }

    [Fact]
    public async Task RefusedStatusChangeThrows()
    {
        // A 404 on the status change surfaces as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => Client().SetTicketStatus("42", "ActionCompleted"));
    }

    private XsightClientAPI Client()
    {
        var client = new XsightClientAPI();
        // The server URI already ends in '/', so "xsight/api" joins it without a separator.
        client.SetConfig("admin", "pw", "xs-client", "xs-secret", LocalServer.SelfSigned("XSight root"), _server.Uri + "xsight/api", 3);
        return client;
    }
}
