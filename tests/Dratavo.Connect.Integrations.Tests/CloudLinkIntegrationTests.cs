using System.Security.Cryptography.X509Certificates;
using Google.Protobuf;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.Connect.CloudLinkIntegration;
using Dratavo.Connect.CloudLinkIntegration.Serializer;
using Xunit;

namespace Dratavo.Connect.Integrations.Tests;

/// <summary>
/// The management server's CloudLink calls: CloudLinkConnectionFactory → 152's GrpcTransportService →
/// a messenger server on 127.0.0.1 (TLS from the test CA) that plays broker and agent. Payloads are
/// signed and encrypted both ways with the agent's and the management server's certificates.
/// </summary>
public sealed class CloudLinkIntegrationTests : IAsyncLifetime
{
    /// <summary>
    /// Only the broker certificate is used for TLS; the other two sign and encrypt the payloads.
    /// </summary>
    private static readonly X509Certificate2 ServerCertificate = TestCa.Issue("CloudLink Broker", forTls: true);
    private static readonly X509Certificate2 ManagementServer = TestCa.Issue("Management Server");
    private static readonly X509Certificate2 Agent = TestCa.Issue("CloudLink Agent");

    /// <summary>
    /// Registered as a singleton, so the messenger the gRPC host creates reaches whatever Handle
    /// the current test has set.
    /// </summary>
    private readonly MessengerHandler _handler = new();
    private LocalServer _server;

    public async Task InitializeAsync() => _server = await LocalServer.StartAsync(
        app => app.MapGrpcService<TestMessenger>(), HttpProtocols.Http2, ServerCertificate,
        services => services.AddGrpc().Services.AddSingleton(_handler));

    public async Task DisposeAsync() => await _server.DisposeAsync();

    [Fact]
    public void RemoteContextCallReachesTheAgentSignedAndEncryptedAndItsAnswerComesBack()
    {
        TransportRequest<NameRequest> sent = null;
        ProtoMessage received = null;
        string authorization = null;
        // Records what reached the broker, then answers as the agent with the requested name.
        _handler.Handle = (message, context) =>
        {
            received = message;
            authorization = context.RequestHeaders.GetValue("authorization");
            // The agent's serializer can read the payload only because the management server
            // encrypted it for the agent and signed it with its own certificate.
            sent = (TransportRequest<NameRequest>)AgentSerializer().Deserialize(typeof(TransportRequest<NameRequest>), message.Payload.ToByteArray());
            return AgentAnswer(new TransportResponse<UserPrincipalResponse>
            {
                Response = new UserPrincipalResponse { UserPrincipal = new UserPrincipal { AccountName = sent.Request.Name, Sid = "S-1-5-21-7" } }
            });
        };
        var factory = new CloudLinkConnectionFactory(new Configuration(_server.Uri));
        factory.Initialize();

        var response = factory.CreateRemoteContextService("agent-7").GetUser(new NameRequest { Name = "jdoe" });

        Assert.Equal(("jdoe", "S-1-5-21-7"), (response.UserPrincipal.AccountName, response.UserPrincipal.Sid));
        // The bearer is the token from GetAuthorizationTokenAsync.
        Assert.Equal("Bearer cla-token", authorization);
        // The "To" attribute carries the claId passed to CreateRemoteContextService.
        Assert.Equal("agent-7", received.Attributes["To"]);
        Assert.EndsWith("IRemoteContextService.GetUser", sent.Action);
        Assert.Equal("jdoe", sent.Request.Name);
    }

    [Fact]
    public void AnAgentErrorIsRebuiltFromItsClassNameAndThrown()
    {
        // An anonymous object with the same shape as a transport response; the client must rebuild
        // the exception from ClassName and keep its Message.
        _handler.Handle = (message, context) => AgentAnswer(new
        {
            Response = (object)null,
            Exception = new { ClassName = "System.UnauthorizedAccessException", Message = "bind refused" }
        });
        var factory = new CloudLinkConnectionFactory(new Configuration(_server.Uri));
        factory.Initialize();

        var error = Assert.Throws<UnauthorizedAccessException>(() => factory.CreateRemoteContextService("agent-7").GetUser(new NameRequest { Name = "jdoe" }));

        Assert.Equal("bind refused", error.Message);
    }

    [Fact]
    public void PayloadsFromAnotherSignerOrEmptyAreRefused()
    {
        var stranger = TestCa.Issue("Stranger");
        // Encrypted for the management server, so it decrypts, but signed by a certificate the
        // management server does not validate against.
        var forged = new BinarySerializerWithCertificatesCryptography(new JsonBinarySerializer(), new CloudLinkAgentCertificates
        {
            SigningCertificate = stranger, EncryptionCertificate = ManagementServer, SignatureValidationCertificate = ManagementServer, DecryptionCertificate = stranger
        }).Serialize(new TransportResponse<string> { Response = "hello" });
        var managementServerSide = new BinarySerializerWithCertificatesCryptography(new JsonBinarySerializer(), Configuration.ManagementServerCertificates());

        // A bad signature yields null rather than an exception.
        Assert.Null(managementServerSide.Deserialize(typeof(TransportResponse<string>), forged));
        // An empty payload throws instead.
        Assert.Throws<InvalidOperationException>(() => managementServerSide.Deserialize(typeof(TransportResponse<string>), Array.Empty<byte>()));
    }

    [Fact]
    public void ServicesNeedAnInitializedFactoryAndAClaId()
    {
        var factory = new CloudLinkConnectionFactory(new Configuration(_server.Uri));

        // Before Initialize, creating a service is refused; after it, a blank claId is still
        // refused.
        Assert.Throws<InvalidOperationException>(() => factory.CreateHeartbeatService("agent-7"));
        factory.Initialize();
        Assert.Throws<ArgumentException>(() => factory.CreateHeartbeatService(" "));
    }

    /// <summary>The agent's side: signs with its own certificate, encrypts for the management server.</summary>
    private static BinarySerializerWithCertificatesCryptography AgentSerializer() =>
        new(new JsonBinarySerializer(), new CloudLinkAgentCertificates
        {
            SigningCertificate = Agent, EncryptionCertificate = ManagementServer, SignatureValidationCertificate = ManagementServer, DecryptionCertificate = Agent
        });

    /// <summary>
    /// Signs and encrypts the response as the agent and marks it delivered by node-2.
    /// </summary>
    private static ProtoMessage AgentAnswer(object transportResponse)
    {
        var answer = new ProtoMessage { Payload = ByteString.CopyFrom(AgentSerializer().Serialize(transportResponse)) };
        answer.Attributes.Add("NodeId", "node-2");
        answer.Attributes.Add("DeliveryResult", "Delivered");
        return answer;
    }

    private sealed class Configuration(Uri broker) : ICloudLinkConfigurationProvider
    {
        /// <summary>
        /// The mirror of AgentSerializer: each side signs and decrypts with its own certificate and
        /// encrypts and validates with the other's.
        /// </summary>
        public static CloudLinkAgentCertificates ManagementServerCertificates() => new()
        {
            SigningCertificate = ManagementServer, EncryptionCertificate = Agent, SignatureValidationCertificate = Agent, DecryptionCertificate = ManagementServer
        };

        /// <summary>
        /// Every claId gets the same certificate set.
        /// </summary>
        public CloudLinkAgentCertificates GetClaActiveCerts(string claId) => ManagementServerCertificates();

        public BrokerEndpointDetails GetBrokerDetails(string claId) => new(broker);

        public Task<AuthorizationTokenResponse> GetAuthorizationTokenAsync(string claId) =>
            Task.FromResult(new AuthorizationTokenResponse { AccessToken = "cla-token" });
    }

    private sealed class MessengerHandler
    {
        public Func<ProtoMessage, ServerCallContext, ProtoMessage> Handle { get; set; }
    }

    private sealed class TestMessenger(MessengerHandler handler) : Messenger.MessengerBase
    {
        public override Task<ProtoMessage> ExchangeMessages(ProtoMessage request, ServerCallContext context) =>
            Task.FromResult(handler.Handle(request, context));
    }
}
