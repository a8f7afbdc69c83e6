using System.Security.Cryptography;
using System.Text.Json;
using Google.Cloud.Iam.V1;
using Google.Cloud.PubSub.V1;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.GoogleCloud;
using Xunit;

namespace Dratavo.Connect.Integrations.Tests;

/// <summary>
/// The Pub/Sub module against a local emulator stand-in (PUBSUB_EMULATOR_HOST): the Publisher and
/// IAMPolicy gRPC services over HTTP/2 without TLS, keeping the topics that exist and what was published.
/// </summary>
public sealed class GooglePubSubTests : IAsyncLifetime
{
    /// <summary>
    /// One emulator state per test, shared by both fake services through DI.
    /// </summary>
    private readonly Emulator _emulator = new();
    private LocalServer _server;

    public async Task InitializeAsync()
    {
        _server = await LocalServer.StartAsync(app =>
        {
            app.MapGrpcService<FakePublisher>();
            app.MapGrpcService<FakeIamPolicy>();
        }, HttpProtocols.Http2, services: services => services.AddGrpc().Services.AddSingleton(_emulator));
        // Set only after the server has started, since its port is known only then.
        Environment.SetEnvironmentVariable("PUBSUB_EMULATOR_HOST", _server.HostAndPort);
    }

    public async Task DisposeAsync()
    {
        // Cleared before shutdown so nothing later reaches the stopped server.
        Environment.SetEnvironmentVariable("PUBSUB_EMULATOR_HOST", null);
        await _server.DisposeAsync();
    }

    [Fact]
    public async Task AnEventIsPublishedToItsTopic()
    {
        // The topic must exist before the check runs, or the module flags it as missing.
        _emulator.Topics.Add("projects/dratavo-test/topics/device-offline");
        var module = await CreateModuleAsync();

        Assert.True(await module.TestCredentialsAndPermissionsAsync());
        Assert.True(await module.PublishAsync("DeviceOffline", "{\"deviceId\":7}"));

        var (topic, data) = Assert.Single(_emulator.Published);
        Assert.Equal("projects/dratavo-test/topics/device-offline", topic);
        Assert.Equal("{\"deviceId\":7}", data);
    }

    [Fact]
    public async Task AMissingTopicIsFlaggedAndNotPublishedToUntilTheNextCheckFindsIt()
    {
        var module = await CreateModuleAsync();

        Assert.True(await module.TestCredentialsAndPermissionsAsync());
        var refused = await module.PublishAsync("DeviceOffline", "first");
        _emulator.Topics.Add("projects/dratavo-test/topics/device-offline");
        var stillRefused = await module.PublishAsync("DeviceOffline", "second");
        Assert.True(await module.TestCredentialsAndPermissionsAsync());
        var published = await module.PublishAsync("DeviceOffline", "third");

        Assert.False(refused);
        // The result converts to false, and its Exception explains why.
        Assert.Contains("flagged as not found", stillRefused.Exception.Message);
        Assert.True(published);
        Assert.Equal("third", Assert.Single(_emulator.Published).Data);
    }

    [Fact]
    public async Task MissingPublishPermissionAndUnknownEventTypesFail()
    {
        _emulator.Topics.Add("projects/dratavo-test/topics/device-offline");
        // With the grant off, TestIamPermissions returns no permissions at all.
        _emulator.PublishGranted = false;
        var module = await CreateModuleAsync();

        var check = await module.TestCredentialsAndPermissionsAsync();
        var unknown = await module.PublishAsync("NoSuchEvent", "x");

        Assert.False(check);
        Assert.Contains("pubsub.topics.publish has not been granted", check.Exception.Message);
        // "NoSuchEvent" has no entry in the event-to-topic map.
        Assert.IsType<KeyNotFoundException>(unknown.Exception);
    }

    private static Task<IGoogleCloudPubSubModule> CreateModuleAsync()
    {
        // The key only has to parse: the token URI points at port 1, so any real token fetch would
        // fail.
        using var key = RSA.Create(2048);
        var serviceAccountKey = JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["type"] = "service_account",
            ["project_id"] = "dratavo-test",
            ["private_key_id"] = "1",
            ["private_key"] = key.ExportPkcs8PrivateKeyPem(),
            ["client_email"] = "publisher@dratavo-test.iam.gserviceaccount.com",
            ["client_id"] = "1",
            ["token_uri"] = "http://127.0.0.1:1/token"
        });
        return new GoogleCloudPubSubModule.GoogleCloudPubSubModuleFactory().CreateFromServiceAccountKeyAsync(
            serviceAccountKey, "dratavo-test", new Dictionary<string, string> { ["DeviceOffline"] = "device-offline" });
    }

    private sealed class Emulator
    {
        public HashSet<string> Topics { get; } = new();
        public List<(string Topic, string Data)> Published { get; } = new();
        public bool PublishGranted { get; set; } = true;
    }

    private sealed class FakePublisher(Emulator emulator) : Publisher.PublisherBase
    {
        /// <summary>
        /// A missing topic answers NotFound, as Pub/Sub does.
        /// </summary>
        public override Task<Topic> GetTopic(GetTopicRequest request, ServerCallContext context) =>
            emulator.Topics.Contains(request.Topic)
                ? Task.FromResult(new Topic { Name = request.Topic })
                : throw new RpcException(new Status(StatusCode.NotFound, "Topic not found"));

        public override Task<PublishResponse> Publish(PublishRequest request, ServerCallContext context)
        {
            if (!emulator.Topics.Contains(request.Topic))
            {
                throw new RpcException(new Status(StatusCode.NotFound, "Topic not found"));
            }
            var response = new PublishResponse();
            foreach (var message in request.Messages)
            {
                emulator.Published.Add((request.Topic, System.Text.Encoding.UTF8.GetString(message.Data.ToByteArray())));
                // Message ids are the running count of all published messages.
                response.MessageIds.Add(emulator.Published.Count.ToString());
            }
            return Task.FromResult(response);
        }
    }

    private sealed class FakeIamPolicy(Emulator emulator) : IAMPolicy.IAMPolicyBase
    {
        public override Task<TestIamPermissionsResponse> TestIamPermissions(TestIamPermissionsRequest request, ServerCallContext context)
        {
            var response = new TestIamPermissionsResponse();
            if (emulator.PublishGranted)
            {
                // When granted, every requested permission is echoed back.
                response.Permissions.Add(request.Permissions);
            }
            return Task.FromResult(response);
        }
    }
}
