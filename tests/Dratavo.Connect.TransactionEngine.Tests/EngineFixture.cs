using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.Comm.Tests;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.ProtocolDefinitions.Loader;
using Dratavo.Connect.ProtocolDefinitions.Parser;
using Dratavo.Connect.SemanticEngine;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Configurations;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Protocol = Dratavo.Connect.ProtocolDefinitions.Loader.Protocol;
using Xunit;

namespace Dratavo.Connect.TransactionEngine.Tests;

/// <summary>
/// The transaction engine as the management server runs it (Run, protocol definitions,
/// StartAllowingConnectionsFromPA, a handler for its messages), with one protocol adapter connected
/// over TLS to its listener on 127.0.0.1. The engine keeps its state in statics, so all tests share
/// this one instance.
/// </summary>
public sealed class EngineFixture : IDisposable
{
    /// <summary>
    /// The id under which the engine looks up adapter actions and messages without a protocol id.
    /// </summary>
    public const string ProtocolId = "E8275217-F953-4635-87CB-6C941BB220AE";
    public const string AdapterId = "pa-1";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    private readonly TransactionEngine engine = new();
    private readonly ConnectClient adapter;
    /// <summary>
    /// Both lists are locked while in use. Add and Take pair up through Monitor pulses.
    /// </summary>
    private readonly List<IncomingManagementServerMessage> toServer = new();
    private readonly List<JsonObject> toAdapter = new();

    public EngineFixture()
    {
        TEAvailableMSServices.Init(new StandaloneClusterManager());
        // The handler is registered before Run, so messages the engine sends while starting are
        // captured too.
        TSConnection.GetInstance().RegisterMsgToMSHandler(message => Add(toServer, message));

        var certificates = new TestCertificates("Engine");
        int port = FreePort();
        engine.Run(new Configuration(certificates.Root, certificates.Server, port, 180000, 60000, false, 3600000, 1));
        Protocol = LoadProtocol();
        // Protocol definitions are handed over under ProtocolId before adapters may connect. The
        // engine resolves the adapter's actions through this id.
        TSConnection.GetInstance().OnReceiveMSMessageStr(new IncomingTransactionEngineMessage
        {
            Protocols = new Communication.ProtocolDefinitions
            {
                Definitions =
                {
                    new Communication.ProtocolDefinition
                    {
                        Id = ProtocolId, Name = Protocol.Name, Domain = Protocol.ProtocolDomain,
                        ProtocolProfile = Protocol.ProtocolProfile, DeviceProfiles = Protocol.DeviceProfiles.ToList()
                    }
                }
            }
        });
        engine.StartAllowingConnectionsFromPA();

        // The adapter side, as NetworkConnectionsSet connects: its certificate, the server's CA,
        // then the paInfo message.
        MessageFactory.Register(typeof(MessageFromServer));
        // Only messages that carry aMessage are kept. Every message is reported as handled.
        MessageProcessorFactory.GlobalInstance.Register<MessageFromServer>(m =>
        {
            if (m.aMessage != null)
                Add(toAdapter, JsonNode.Parse(m.aMessage).AsObject());
            return true;
        }, true);
        var verifier = new CertificateHandler("[Server 127.0.0.1] <- [Client pa-1]");
        verifier.AddCACertificate(certificates.Root);
        // The adapter checks the server certificate against the test root CA and the address
        // 127.0.0.1.
        adapter = new ConnectClient(certificates.Client, "127.0.0.1", port, AdapterId, verifier.VerifyCertificateSpecifyRemoteAddressCallback("127.0.0.1"));
        // paInfo goes out on every connect, with AdapterId as its cid.
        adapter.OnConnectedToServer += (_, connection) =>
            connection.Send(new ProtocolAdapterInfoMessage { MessageId = "paInfo", Cid = AdapterId, PaType = "REST", Version = "1.0" });
        adapter.Start();
        // The constructor blocks until the engine reports this adapter connected, or throws after
        // 20 s.
        Assert.True(ToServer(m => m.ProtocolAdapterState?.IsConnected == true).ProtocolAdapterState.ProtocolAdapterId == AdapterId);
    }

    public Protocol Protocol { get; }

    /// <summary>
    /// What the management server hands the engine.
    /// </summary>
    public void FromServer(IncomingTransactionEngineMessage message) => TSConnection.GetInstance().OnReceiveMSMessageStr(message);

    /// <summary>
    /// The first message for the management server that matches, taken out of the list.
    /// </summary>
    public IncomingManagementServerMessage ToServer(Func<IncomingManagementServerMessage, bool> match) => Take(toServer, match);

    /// <summary>
    /// Matches on RequestId, so each test must use ids no other test uses.
    /// </summary>
    public ActionResponse ActionResponse(uint requestId) => ToServer(m => m.ActionResponse?.RequestId == requestId).ActionResponse;

    /// <summary>
    /// The message the engine sent to the adapter for this request.
    /// </summary>
    public JsonObject ToAdapter(string messageId, uint requestId)
        => Take(toAdapter, m => (string)m["mid"] == messageId && m["trid"].AsArray().Any(t => (uint)t == requestId));

    /// <summary>
    /// The adapter's answer to a request, carrying back its ids as ServerConnection does.
    /// </summary>
    public void Answer(JsonObject request, string messageId, string body)
        => FromAdapter(messageId, (uint)request["trid"][0], body, (string)request["did"], (string)request["pid"], (string)request["rid"]);

    /// <summary>
    /// The body must be JSON text. For example, body {"a":1} goes out as inputNgJson
    /// {"body":{"a":1}}.
    /// </summary>
    public void FromAdapter(string messageId, uint requestId, string body, string deviceId = null, string protocolId = null, string instanceId = null)
        => adapter.Send(new MessageFromPAtoMS
        {
            cid = AdapterId, mid = messageId, trids = [requestId], did = deviceId, pid = protocolId, rid = instanceId,
            inputNgJson = $"{{\"body\":{body}}}"
        });

    public void Dispose()
    {
        // The adapter stops before the engine goes away.
        adapter.Stop();
        engine.Dispose();
    }

    private static Protocol LoadProtocol()
    {
        // Test data is read from the Data folder copied next to the test assembly.
        string Data(string name) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));
        var semanticEngine = SemanticEngineFactory.CreateSemanticEngine();
        Assert.True(semanticEngine.TryLoadSemanticModelsFromXmlString(Data("printer-model.xml")));
        var protocol = new Protocol();
        Assert.True(protocol.Load(semanticEngine, "te-protocol.xml", Data("te-protocol.xml")));
        Assert.True(protocol.ValidateProtocol(semanticEngine, (Domain)protocol.ProtocolDomain));
        return protocol;
    }

    private static void Add<T>(List<T> list, T item)
    {
        lock (list)
        {
            list.Add(item);
            // Wakes every Take waiting on this list so each can recheck its match.
            Monitor.PulseAll(list);
        }
    }

    /// <summary>
    /// Takes the oldest matching item and removes it, so the same message never satisfies two
    /// calls. The 20 s deadline counts from the call, not from each wakeup.
    /// </summary>
    private static T Take<T>(List<T> list, Func<T, bool> match)
    {
        var deadline = DateTime.UtcNow + Wait;
        lock (list)
        {
            while (true)
            {
                var index = list.FindIndex(x => match(x));
                if (index >= 0)
                {
                    var item = list[index];
                    list.RemoveAt(index);
                    return item;
                }

                var left = deadline - DateTime.UtcNow;
                // Monitor.Wait releases the lock while waiting and returns false on timeout. A
                // pulse for a non-matching item only loops again with less time left.
                if (left <= TimeSpan.Zero || !Monitor.Wait(list, left))
                    throw new TimeoutException("The expected message did not come.");
            }
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// The management server's cluster manager for adapters that are not clustered.
    /// </summary>
    private sealed class StandaloneClusterManager : IPAClusterManager
    {
        /// <summary>
        /// Starts at 0, so the first id handed out is 1. Interlocked keeps ids unique across
        /// threads.
        /// </summary>
        private uint requestId;
        public bool IsClusterMember(string protocolAdapterId) => false;
        public bool IsClusterPA(string protocolAdapterId) => false;
        public bool IsClusterPA(int protocolAdapterId) => false;
        public bool ProtocolAdapterUsesAssignedDevices(string protocolAdapterId) => true;
        public ProtocolAdapterClusterRole GetProtocolAdapterClusterRole(string protocolAdapterId) => ProtocolAdapterClusterRole.NotClustered;
        /// <summary>
        /// Without clustering, the only candidate is the adapter id itself.
        /// </summary>
        public IEnumerable<string> GetNextAvailableLowestWeightPhysicalProtocolAdapter(string clusterProtocolAdapterId) => [clusterProtocolAdapterId];
        public bool TryGetClusterProtocolAdapterIdFromPhysicalProtocolAdapterId(string physicalPaInternalId, out string clusterPaInternalId)
        {
            clusterPaInternalId = null;
            return false;
        }
        public long GetCurrentPAWeight(string physicalProtocolAdapterId) => 0;
        public void ModifyPAWeight(string physicalProtocolAdapterId, long value) { }
        public IEnumerable<string> GetClusterMemberInternalIds(string clusterProtocolAdapterId) => [];
        public uint GetNextRequestId() => Interlocked.Increment(ref requestId);
        public bool ActionAddressableToClusterPA(string actionId) => false;
    }
}
