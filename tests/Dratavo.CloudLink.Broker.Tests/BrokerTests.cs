using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using Grpc.Net.Client;
using Xunit;

namespace Dratavo.CloudLink.Broker.Tests;

/// <summary>
/// One broker process with every module that needs no SQL Server (Orchestration reads its endpoints
/// from the database at start-up).
/// </summary>
public sealed class BrokerFixture : IDisposable
{
    /// <summary>
    /// The module names are passed as command-line arguments. Modules that need SQL Server are left
    /// out.
    /// </summary>
    public BrokerFixture()
    {
        Environment = new BrokerEnvironment();
        Process = Environment.StartBroker(Environment.CreateSettings(),
            "DiscoveryService", "Authorization", "AuthorizationService", "HealthCheck", "Proxy", "BlockedCloudLinkConnectionManager");
    }

    public BrokerEnvironment Environment { get; }

    public Process Process { get; }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree. The wait releases the files before Folder is
        // deleted.
        Process.Kill(true);
        Process.WaitForExit();
        Environment.Dispose();
    }
}

/// <summary>
/// All tests share one broker. The blocking tests therefore each use their own connection id.
/// </summary>
public sealed class BrokerTests : IClassFixture<BrokerFixture>
{
    private readonly BrokerEnvironment _environment;

    public BrokerTests(BrokerFixture fixture)
    {
        _environment = fixture.Environment;
    }

    [Fact]
    public async Task StartsWithItsModulesAndTheHealthCheckAnswers()
    {
        using var client = _environment.CreateHttpClient();
        var response = await client.GetAsync("/health");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"Healthy\"", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RequestWithoutValidTokenIsUnauthorized()
    {
        using var client = _environment.CreateHttpClient();
        // Checked first with no header, then with a malformed bearer token.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/connections/agent1")).StatusCode);

        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "not.a.token");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/connections/agent1")).StatusCode);
    }

    [Fact]
    public async Task TokenServerRefusesWrongSecret()
    {
        await Assert.ThrowsAsync<HttpRequestException>(() => _environment.GetToken(secret: "wrong"));
    }

    [Fact]
    public async Task TwoMessengerClientsExchangeAMessageThroughTheBroker()
    {
        var token = await _environment.GetToken();
        using var channel = CreateChannel();
        var agent = new Messenger.MessengerClient(channel);
        using var stream = agent.ExchangeMessageStreams(AgentHeaders(BrokerEnvironment.AgentIdentifier, token));
        // Plays the agent for exactly one request: it echoes the payload prefixed with "pong:" and
        // answers with InResponseTo set to the request's id.
        var answering = Task.Run(async () =>
        {
            await stream.ResponseStream.MoveNext(default);
            var request = stream.ResponseStream.Current;
            var reply = new ProtoMessage { Payload = ByteString.CopyFromUtf8("pong:" + request.Payload.ToStringUtf8()) };
            reply.Attributes.Add("InResponseTo", request.Attributes["MessageId "]);
            reply.Attributes.Add("MessageType", "Response");
            await stream.RequestStream.WriteAsync(reply);
        });

        var cloud = new Messenger.MessengerClient(channel);
        ProtoMessage answer = null;
        // answer starts as null, and null != false is true, so the first pass always runs. The
        // loop repeats while the answer carries DeliveryResult, meaning no agent reply came back.
        // It allows at most 50 tries, 100 ms apart.
        for (var i = 0; i < 50 && answer?.Attributes.ContainsKey("DeliveryResult") != false; i++)
        {
            var message = new ProtoMessage { Payload = ByteString.CopyFromUtf8("ping") };
            message.Attributes.Add("To", BrokerEnvironment.AgentIdentifier);
            message.Attributes.Add("DeliveryType", "AnyNode");
            message.Attributes.Add("MessageId ", Guid.NewGuid().ToString("N"));
            answer = await cloud.ExchangeMessagesAsync(message, new Metadata { { "authorization", "Bearer " + token } });
            if (answer.Attributes.ContainsKey("DeliveryResult")) await Task.Delay(100);
        }

        Assert.Equal("pong:ping", answer!.Payload.ToStringUtf8());
        await answering;
    }

    [Fact]
    public async Task BlockedConnectionIsRefusedListedAndUnblocked()
    {
        // A token that names another agent blocks the connection id it was presented for.
        var token = await _environment.GetToken();
        using var channel = CreateChannel();
        var agent = new Messenger.MessengerClient(channel);
        // The token was issued for agent1, but the stream presents another server_id.
        using (var stream = agent.ExchangeMessageStreams(AgentHeaders("agent-blocked", token)))
        {
            // The refusal surfaces on the first read as PermissionDenied.
            var refused = await Assert.ThrowsAsync<RpcException>(() => stream.ResponseStream.MoveNext(default));
            Assert.Equal(StatusCode.PermissionDenied, refused.StatusCode);
        }

        using var client = _environment.CreateHttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal("True", await client.GetStringAsync("/api/connections/agent-blocked"));
        // DELETE answers True when an entry was removed; the next GET shows it gone.
        Assert.Equal("True", await (await client.DeleteAsync("/api/connections/agent-blocked")).Content.ReadAsStringAsync());
        Assert.Equal("False", await client.GetStringAsync("/api/connections/agent-blocked"));
    }

    [Fact]
    public async Task EntryRemovedFromTheBlockFileIsNoLongerBlocked()
    {
        var token = await _environment.GetToken();
        using var channel = CreateChannel();
        using (var stream = new Messenger.MessengerClient(channel).ExchangeMessageStreams(AgentHeaders("agent-edited", token)))
        {
            await Assert.ThrowsAsync<RpcException>(() => stream.ResponseStream.MoveNext(default));
        }

        using var client = _environment.CreateHttpClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        Assert.Equal("True", await client.GetStringAsync("/api/connections/agent-edited"));
        // An empty list clears every entry, also for the other tests sharing this broker. The next
        // GET sees this without a restart.
        File.WriteAllText(Path.Combine(_environment.Folder, "blocked.json"), "[]");
        Assert.Equal("False", await client.GetStringAsync("/api/connections/agent-edited"));
    }

    private GrpcChannel CreateChannel() => GrpcChannel.ForAddress($"https://127.0.0.1:{_environment.Port}", new GrpcChannelOptions
    {
        HttpHandler = new HttpClientHandler { ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator },
    });

    private static Metadata AgentHeaders(string agentIdentifier, string token) => new()
    {
        { "server_id", agentIdentifier },
        { "node_id", "node1" },
        { "authorization", "Bearer " + token },
    };
}

public sealed class SingleModuleTests
{
    [Fact]
    public async Task StartsWithOnlyTheModuleNamedOnTheCommandLine()
    {
        using var environment = new BrokerEnvironment();
        // The module name is padded and in lower case, yet the health check must still be loaded.
        using var process = environment.StartBroker(environment.CreateSettings(), " healthcheck ");
        try
        {
            using var client = environment.CreateHttpClient();
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/health")).StatusCode);
            // A 404 from the token endpoint shows AuthorizationService was not loaded.
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("/connect/token", new StringContent(""))).StatusCode);
        }
        finally
        {
            // In finally, so a failed assertion never leaves the broker running.
            process.Kill(true);
            process.WaitForExit();
        }
    }
}
