using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.DirectoryServices;
using Dratavo.CloudLink.Abstractions.Logger;
using Dratavo.CloudLink.Abstractions.Directory;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Requests;
using Dratavo.CloudLink.Abstractions.LegacyContracts.DirectoryServices.Responses;
using Dratavo.CloudLink.Client.DirectoryServices;
using Dratavo.CloudLink.Client.Transport;
using Dratavo.CloudLink.NetStandard;
using Dratavo.NetStandard.Abstractions;
using Dratavo.NetStandard.Json;
using Google.Protobuf;
using Grpc.Core;
using Xunit;

namespace Dratavo.CloudLink.Client.Tests
{
    /// <summary>
    /// The CloudLink client as 159 wires it: GrpcTransportServiceFactory over the messenger client of
    /// CloudLinkTransportFactory (TLS trusting the CA found in a certificate store, bearer token per
    /// call), the JSON serializer, and the 152 service proxies.
    /// </summary>
    public sealed class GrpcTransportServiceTests : IAsyncLifetime
    {
        /// <summary>
        /// Both sides use this one serializer, so the fake server reads what the client writes.
        /// </summary>
        private static readonly IBinarySerializer Serializer = new JsonBinarySerializer();
        private MessengerServer _server;

        public async Task InitializeAsync()
        {
            _server = await MessengerServer.StartAsync();
            using var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The server's CA goes into the store that CreateFactory searches for trusted roots.
            // DisposeAsync removes it again.
            store.Add(_server.Ca);
        }

        public async Task DisposeAsync()
        {
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                // Removed before the server is disposed, so the user's store is not left holding
                // it.
                store.Remove(_server.Ca);
            }
            await _server.DisposeAsync();
        }

        [Fact]
        public void RequestGoesToTheMessengerServerAndTheAnswerComesBack()
        {
            ProtoMessage received = null;
            string authorization = null;
            _server.Handler = (message, context) =>
            {
                received = message;
                authorization = context.RequestHeaders.GetValue("authorization");
                var request = Read<NameRequest>(message);
                return Answer(new TransportResponse<UserPrincipalResponse>
                {
                    Response = new UserPrincipalResponse { UserPrincipal = new UserPrincipal { AccountName = request.Request.Name, Sid = "S-1-5-21-7" } }
                });
            };
            var callback = new RecordingCallback();

            var contextId = Guid.NewGuid();
            var response = new RemoteContextService(CreateFactory(_server.Uri, callback).Create("agent-7"))
                .GetUser(new NameRequest { Id = contextId, Name = "jdoe" });

            Assert.Equal("jdoe", response.UserPrincipal.AccountName);
            Assert.Equal("S-1-5-21-7", response.UserPrincipal.Sid);
            // The token comes from the factory's token callback and is sent as a Bearer header.
            Assert.Equal("Bearer token-1", authorization);
            Assert.Equal("agent-7", received.Attributes[AttributeKeys.To]);
            Assert.Equal(nameof(RequestDeliveryType.AnyNode), received.Attributes[AttributeKeys.DeliveryType]);
            Assert.Equal(32, received.Attributes[AttributeKeys.MessageId].Length);
            var sent = Read<NameRequest>(received);
            Assert.Equal(typeof(IRemoteContextService).FullName + ".GetUser", sent.Action);
            Assert.Equal(contextId, sent.Request.Id);
            // The callback gets the answer's attributes, including the NodeId that Answer adds.
            Assert.Equal("node-2", callback.Attributes[AttributeKeys.NodeId]);
        }

        [Fact]
        public void UnreachableServerFailsWithUnavailable()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port was free a moment ago and nothing listens on it now, so the call fails with
            // Unavailable.
            listener.Stop();

            var service = new RemoteContextService(CreateFactory(new Uri($"https://127.0.0.1:{port}"), new RecordingCallback()).Create("agent-7"));

            var error = Assert.Throws<RpcException>(() => service.GetUser(new NameRequest { Name = "jdoe" }));
            Assert.Equal(StatusCode.Unavailable, error.StatusCode);
        }

        [Fact]
        public void NoTrustedRootFoundRefusesToBuildTheChannel()
        {
            var factory = new CloudLinkTransportFactory(() => new[]
            {
                new CertificateStoreSearchConfiguration(StoreLocation.CurrentUser, StoreName.My, X509FindType.FindByThumbprint, "00")
            });

            var error = Assert.Throws<ArgumentException>(() => factory.CreateMessengerClient(_server.Uri, () => Task.FromResult(new AuthorizationTokenResponse())));
            Assert.Contains("No root certificates", error.Message);
        }

        [Fact]
        public void AgentErrorsAreRethrownAndConfigurationRequiredIsAnsweredByRebroadcastingTheDirectory()
        {
            var actions = new List<string>();
            var calls = 0;
            _server.Handler = (message, context) =>
            {
                var action = Read<object>(message).Action;
                actions.Add(action + "|" + message.Attributes[AttributeKeys.DeliveryType]);
                if (action.EndsWith(".AddDirectory"))
                {
                    return Answer(new TransportResponse<DirectoryResponse> { Response = new DirectoryResponse() });
                }

                // The first call fails with "no directory" flagged ConfigurationRequired. The
                // second fails with "LDAP server down" unflagged.
                var failure = new InvalidOperationException(calls++ == 0 ? "no directory" : "LDAP server down");
                if (calls == 1)
                {
                    failure.Data.Add("ConfigurationRequired", true);
                }
                return Answer(new TransportResponse<List<UserPrincipal>> { Exception = failure });
            };
            var directory = new Dratavo.CloudLink.Client.DirectoryServices.DirectoryService(CreateFactory(_server.Uri, new RecordingCallback()).Create("agent-7"));
            // This is the connection info the client broadcasts with AddDirectory when a call asks
            // for configuration.
            directory.SetLdapConnectionInfoToBroadcast(new LdapConnectionInfo { Server = "ldap.example" });

            var error = Assert.ThrowsAny<Exception>(() => directory.GetUsers(new DirectorySearchRequest()));

            Assert.Equal("LDAP server down", error.Message);
            var name = typeof(IDirectoryService).FullName;
            // AddDirectory goes out as Broadcast between two GetUsers calls, each sent to AnyNode.
            // The second failure is rethrown.
            Assert.Equal(new[] { name + ".GetUsers|AnyNode", name + ".AddDirectory|Broadcast", name + ".GetUsers|AnyNode" }, actions);
        }

        [Fact]
        public void ContextLookupAnsweredWithConfigurationRequiredEveryTimeIsRetriedOnceThenThrown()
        {
            var actions = new List<string>();
            _server.Handler = (message, context) =>
            {
                var action = Read<object>(message).Action;
                actions.Add(action.Substring(action.LastIndexOf('.') + 1));
                if (action.EndsWith(".CreateContext"))
                {
                    return Answer(new TransportResponse<Guid> { Response = Guid.NewGuid() });
                }

                // The agent has lost the context on every answer; after a few answers it reports
                // another error, so a client that retries without limit ends too.
                var failure = new InvalidOperationException(actions.Count < 10 ? "no context" : "gave up");
                // Every lookup is flagged until ten actions have been recorded. The expected
                // sequence ends at four, so the "gave up" branch is not reached.
                if (actions.Count < 10)
                {
                    failure.Data.Add("ConfigurationRequired", true);
                }
                return Answer(new TransportResponse<UserPrincipalResponse> { Exception = failure });
            };
            var service = new RemoteContextService(CreateFactory(_server.Uri, new RecordingCallback()).Create("agent-7"));
            var id = service.CreateContext(new LdapConnectionInfoRequest { LdapConnectionInfo = new LdapConnectionInfo { Server = "ldap.example" } });

            // The client recreates the context and retries GetUser once. The second flagged
            // failure is thrown.
            var error = Assert.ThrowsAny<Exception>(() => service.GetUser(new NameRequest { Id = id, Name = "jdoe" }));

            Assert.Equal("no context", error.Message);
            Assert.Equal(new[] { "CreateContext", "GetUser", "CreateContext", "GetUser" }, actions);
        }

        private static GrpcTransportServiceFactory CreateFactory(Uri broker, ITransportCallback callback)
        {
            var transportFactory = new CloudLinkTransportFactory(() => new[]
            {
                new CertificateStoreSearchConfiguration(StoreLocation.CurrentUser, StoreName.My, X509FindType.FindBySubjectName, "CloudLink Test CA")
            });
            // Every target id gets the same serializer, broker address and fixed token "token-1".
            return new GrpcTransportServiceFactory(
                id => Serializer,
                id => transportFactory.CreateMessengerClient(() => new BrokerEndpointDetails(broker), () => Task.FromResult(new AuthorizationTokenResponse { AccessToken = "token-1" })),
                callback);
        }

        private static TransportRequest<T> Read<T>(ProtoMessage message) =>
            (TransportRequest<T>)Serializer.Deserialize(typeof(TransportRequest<T>), message.Payload.ToByteArray());

        private static ProtoMessage Answer(object transportResponse)
        {
            var answer = new ProtoMessage { Payload = ByteString.CopyFrom(Serializer.Serialize(transportResponse)) };
            answer.Attributes.Add(AttributeKeys.NodeId, "node-2");
            answer.Attributes.Add(AttributeKeys.MessageType, nameof(MessageType.Response));
            return answer;
        }

        private sealed class RecordingCallback : ITransportCallback
        {
            public Dictionary<string, string> Attributes { get; private set; }

            /// <summary>
            /// Keeps only the attributes of the last response.
            /// </summary>
            public void OnTransportResponse<TResponse>(TransportResponse<TResponse> transportResponse) => Attributes = transportResponse.Attributes;
        }
    }
}
