using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Google.Protobuf;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.CloudLink.Abstractions;
using Dratavo.CloudLink.Abstractions.Data;
using Dratavo.CloudLink.Abstractions.Heartbeat;
using Dratavo.CloudLink.Abstractions.Transport;
using Dratavo.CloudLink.GrpcServer;
using Dratavo.CloudLink.GrpcServer.Services.HeartBeatService;
using Dratavo.CloudLink.Server;
using Dratavo.CloudLink.Server.HeartbeatService;
using Dratavo.NetCore.X509;
using Dratavo.NetCore.X509.Abstractions;
using Dratavo.NetStandard.Json;
using Xunit;

namespace Dratavo.CloudLink.Agent.Tests
{
    /// <summary>
    /// Runs the heartbeat Ping action as the agent registers it. Requests are really signed and
    /// encrypted, and answers are really decrypted, with separate agent and broker certificate
    /// sets.
    /// </summary>
    public class PingTests
    {
        private static readonly JsonBinarySerializer Json = new JsonBinarySerializer();
        private static readonly X509Certificate2 AgentSigning = Create("agent-signing");
        private static readonly X509Certificate2 AgentEncryption = Create("agent-encryption");
        private static readonly X509Certificate2 ClientSigning = Create("client-signing");
        private static readonly X509Certificate2 ClientEncryption = Create("client-encryption");

        // The agent signs with its key and decrypts with its key; the broker side the other way round.
        private static readonly CryptographyCertificates AgentView = new CryptographyCertificates(AgentSigning, ClientEncryption, ClientSigning, AgentEncryption);
        /// <summary>
        /// Each argument here is the counterpart of the same argument in AgentView. A payload built
        /// with SignEncrypt on one view can only be opened by DecryptCheckSignature on the other.
        /// </summary>
        private static readonly CryptographyCertificates BrokerView = new CryptographyCertificates(ClientSigning, AgentEncryption, AgentSigning, ClientEncryption);

        private static X509Certificate2 Create(string name) => X509Factory.CreateDefaultBuilder(name).BuildSelfSignedRsa();

        /// <summary>
        /// Every call builds fresh actions, services and serializer, so tests share no state. The
        /// serializer knows only one configuration, "config-1", holding the agent's view.
        /// </summary>
        private static (BrokerServerActions, IServiceProvider, ICloudLinkAgentBinarySerializer) Agent() =>
            (new BrokerServerActions().AddHeartbeatRemoteActions(),
             new ServiceCollection().AddSingleton<IHeartbeatService, HeartbeatService>().BuildServiceProvider(),
             new CloudLinkAgentBinarySerializer(Json, () => new Dictionary<string, CryptographyCertificates> { ["config-1"] = AgentView }));

        /// <summary>
        /// Only the JSON TransportRequest is signed and encrypted. The attributes of the
        /// ProtoMessage travel in clear and drive delivery and correlation.
        /// </summary>
        private static ProtoMessage PingRequest(CryptographyCertificates certificates)
        {
            var request = new ProtoMessage { Payload = ByteString.CopyFrom(certificates.SignEncrypt(Json.Serialize(new TransportRequest<VoidRequest>
            {
                Action = RemoteAction.GetName<IHeartbeatService, VoidRequest, VoidResponse>(x => x.Ping),
                Request = new VoidRequest()
            }))) };
            // The answer must echo this value in InResponseTo, which the first test checks.
            request.Attributes.Add("MessageId ", "m-42");
            request.Attributes.Add("DeliveryType", RequestDeliveryType.AnyNode.ToString());
            return request;
        }

        [Fact]
        public async Task PingFromTheBrokerIsAnsweredAsDelivered()
        {
            var (actions, services, serializer) = Agent();
            var name = RemoteAction.GetName<IHeartbeatService, VoidRequest, VoidResponse>(x => x.Ping);

            Assert.True(actions.TryGetAction(name, out var ping));
            // The request is built with the broker's view, the only one whose signature the
            // agent's view accepts.
            var answer = await ping(serializer, services, PingRequest(BrokerView));

            Assert.Equal(DeliveryResult.Delivered.ToString(), answer.Attributes["DeliveryResult"]);
            Assert.Equal("m-42", answer.Attributes["InResponseTo"]);
            Assert.Equal(MessageType.Response.ToString(), answer.Attributes["MessageType"]);
            // The answer is opened with the broker's view, which proves the agent signed and
            // encrypted it for the broker.
            var response = (TransportResponse<VoidResponse>)Json.Deserialize(typeof(TransportResponse<VoidResponse>), BrokerView.DecryptCheckSignature(answer.Payload.ToByteArray()));
            Assert.Null(response.Exception);
            Assert.NotNull(response.Response);
        }

        [Fact]
        public async Task RequestSignedWithAnUnknownKeyIsRefused()
        {
            var (actions, services, serializer) = Agent();
            actions.TryGetAction(RemoteAction.GetName<IHeartbeatService, VoidRequest, VoidResponse>(x => x.Ping), out var ping);
            // A new self-signed certificate that neither view knows.
            var stranger = Create("stranger");

            // The request is signed with the stranger's key, so the signature check fails and the
            // action faults with an AggregateException.
            await Assert.ThrowsAsync<AggregateException>(() => ping(serializer, services,
                PingRequest(new CryptographyCertificates(stranger, AgentEncryption, AgentSigning, ClientEncryption))));
        }

        [Fact]
        public void UnknownActionIsNotFound()
        {
            var (actions, _, _) = Agent();
            // An unregistered name returns false rather than throwing.
            Assert.False(actions.TryGetAction("IHeartbeatService.Missing", out _));
        }
    }
}
