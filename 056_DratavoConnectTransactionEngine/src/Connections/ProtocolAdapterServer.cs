/*
 * Accepts connections from protocol adapters on one port and carries messages both ways: a
 * ConnectServer checks each client certificate through a CertificateHandler, and message types are
 * registered so that init messages reach OnInitMessageReceived and other adapter messages reach
 * OnMessageReceived. A valid init message adds the client to clientInfoMap, announces it to
 * PAManager and registers its connection with commServer; only after that can SendMessage and
 * DisconnectClient reach it by client ID. Adapter messages are acknowledged when asked, turned
 * into BasePAMessage objects and queued on PAManager. On the server's disconnect event the entry
 * is removed, PAManager is told, and the management server is notified through TSConnection. The
 * expected call order is constructor, Start, then Close or Dispose.
 */
using CommCommon;
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.MultiTaskBufferization;
using Dratavo.Connect.TransactionEngine.Connections;
using Dratavo.Connect.TransactionEngine.MessageHandlers;
using Dratavo.Connect.TransactionEngine.Messages;
using Dratavo.Connect.TransactionEngine.Statistics;
using Dratavo.Connect.TransactionEngine.Transactions;
using Dratavo.Connect.Telemetry;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Priorities = Dratavo.Connect.Common.ProcessingPriorities.Priorities;

namespace Dratavo.Connect.TransactionEngine.Connections
{
    internal class ProtocolAdapterServer : IProtocolAdapterServer, IDisposable
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
        /// <summary>
        /// The init handler accepts only this message ID; any other ID on an init message is logged
        /// and ignored, and the session stays open.
        /// </summary>
        private const string PaInfoMsgId = "paInfo";
        /// <summary>
        /// A regular message with this ID is rejected in OnMessageReceived as coming from an
        /// adapter of version 2.2 or earlier.
        /// </summary>
        private const string DeprecatedPaInfoMsgId = "apiInstanceInfo";

        /// <summary>
        /// This is the process-wide singleton, and Dispose disposes it, which clears every handler
        /// registered on it, including handlers this server never added.
        /// </summary>
        private TSConnection tsConnection;

        private ConnectServer commServer;
        /// <summary>
        /// Keyed by client ID, with each value's ClientId equal to its key. An entry is added only
        /// by a valid init message and removed only in CommServer_OnClientDisconnected. SendMessage
        /// and DisconnectClient refuse IDs missing from it.
        /// </summary>
        private ConcurrentDictionary<string, ClientInfo> clientInfoMap;

        /// <summary>
        /// Builds the server without listening; connections are accepted only after Start.
        /// rootCertificate is optional and is added as a trusted CA only when given.
        /// </summary>
        internal ProtocolAdapterServer(
            int port,
            X509Certificate2 certificate,
            int tasksPerCore,
            X509Certificate2 rootCertificate = null
            )
        {
            tsConnection = TSConnection.GetInstance();
            clientInfoMap = new ConcurrentDictionary<string, ClientInfo>();

            Log.Debug("Creating ProtocolAdapterServer...");

            var buffer = MetricsStaticService.Instance.GetTelemetryHub<ProtocolAdapterServerBufferTelemetry>(ProtocolAdapterServerBufferTelemetry.BufferId);
            var bufferConfig = new MultiTaskBufferConfig(ProtocolAdapterServerBufferTelemetry.BufferId)
            {
                TasksPerCore = tasksPerCore,
                TelemetryHub = buffer
            };

            // The handler's name carries the port, for example "Server@8443" for port 8443. Its
            // validator ignores the client's remote address.
            var certificateHandler = new CertificateHandler($"Server@{port}");
            if (rootCertificate != null)
            {
                certificateHandler.AddCACertificate(rootCertificate);
            }

            commServer = new ConnectServer(port, certificate, certificateHandler.ValidateCertificateIgnoreRemoteAddress, false, null);
            commServer.OnClientDisconnected += CommServer_OnClientDisconnected;

            // The message types are registered before their processors, so incoming data of both
            // kinds can be turned into typed messages before dispatch.
            MessageFactory.Register(typeof(MessageFromPAtoMS), false);
            MessageFactory.Register(typeof(ProtocolAdapterInfoMessage), false);

            MessageProcessorFactory.GlobalInstance.Register<MessageFromPAtoMS>(OnMessageReceived, true);
            MessageProcessorFactory.GlobalInstance.Register<ProtocolAdapterInfoMessage>(OnInitMessageReceived, true);

            Log.Debug("Waiting for PA connections...");
        }

        /// <summary>
        /// Sends a message from TE to the PA specified using it's ID.
        /// </summary>
        /// <param name="clientId">PA's client ID.</param>
        /// <param name="data">Message to be sent.</param>
        /// <returns>Returns true if successfull, false if it fails.</returns>
        public bool SendMessage(string clientId, string data)
        {
            // This runs before any check or try block, so a null data throws to the caller here
            // instead of returning false.
            Log.Information("Sending message of size {DataLength} to {ClientId}", data.Length, clientId);

            if (!clientInfoMap.ContainsKey(clientId))
            {
                Log.Warning("Trying to send a message to client ID {ClientId} that doesn't exist", clientId);
                return false;
            }

            var clientInfo = clientInfoMap[clientId];

            try
            {
                // commServer.Send locates the connection by client ID, so this works only after
                // ProcessInitialConnection has called RegisterClient for that ID.
                MessageFromServer message = new MessageFromServer();
                message.cid = clientId;
                message.aMessage = data;
                commServer.Send(clientId, message);

                // Counted only when Send returns without throwing; failed sends are logged below
                // and give false.
                PAStatisticsService.AddSentMessageToPa(clientId);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error occurred when sending message to client {ClientId}", clientId);
            }
            return false;
        }

        public void DisconnectClient(string clientId)
        {
            // The map entry is not removed here. Removal happens only when the server raises its
            // disconnect event and CommServer_OnClientDisconnected runs.
            if (!clientInfoMap.TryGetValue(clientId, out var clientInfo))
            {
                Log.Warning("Trying to disconnect a client with ID {ClientId} that doesn't exist", clientId);
                return;
            }

            try
            {
                Log.Information("Disconnecting client {ClientId}", clientId);
                commServer.DisconnectClient(clientId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception when disconnecting client {ClientId}", clientId);
            }
        }

        /// <summary>
        /// Failures while stopping are logged and swallowed so that Dispose can go on with its
        /// remaining steps.
        /// </summary>
        internal void Close()
        {
            Log.Debug("Stopping protocol adapter server ... ");
            try
            {
                commServer.Stop();
                Log.Debug("Protocol adapter server is stopped");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while stopping PA comm server");
            }
        }

        /// <summary>
        /// Always returns true when it returns; any exception from commServer.Start reaches the
        /// caller.
        /// </summary>
        internal bool Start()
        {
            commServer.Start();
            Log.Information("Protocol adapter server successfully started");
            return true;
        }

        /// <summary>
        /// Stops the server before clearing state, then unsubscribes from the disconnect event
        /// before disposing commServer. After this, every field is null, so no other member of this
        /// instance can be called.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Disposing protocol adapter server ... ");
            Close();
            clientInfoMap.Clear();
            tsConnection.Dispose();
            if (commServer != null)
            {
                commServer.OnClientDisconnected -= CommServer_OnClientDisconnected;
            }
            commServer.Dispose();
            commServer = null;
            clientInfoMap = null;
            tsConnection = null;
            Log.Debug("Protocol adapter server is disposed");
        }

        /// <summary>
        /// Always returns true. The remote endpoint string becomes the client's recorded address.
        /// </summary>
        private bool OnInitMessageReceived(ProtocolAdapterInfoMessage message)
        {
            var clientIpPort = message.Connection.DataLink.RemoteEndPointAsString;
            ProcessInitialConnection(message.Cid, clientIpPort, message);
            return true;
        }

        /// <summary>
        /// Always returns true, including when the message is dropped or processing throws. A
        /// message from a client ID missing from clientInfoMap is still processed; that case is
        /// only logged as a warning.
        /// </summary>
        private bool OnMessageReceived(MessageFromPAtoMS message)
        {
            try
            {
                var remoteEndpoint = message.Connection.DataLink.RemoteEndPointAsString;
                var clientId = message.cid;
                if (clientId == null)
                {
                    Log.Error("Received a message without a clientId");
                    return true;
                }

                if (!clientInfoMap.TryGetValue(clientId, out var _))
                {
                    Log.Warning("Received message from a clientId {ClientId} (clientAddress: {ClientIpPort}) we don't know about", clientId, remoteEndpoint ?? "?");
                }
                else
                {
                    Log.Debug("Received message from PA {ClientId} (clientAddress: {ClientIpPort})", clientId, remoteEndpoint ?? "?");
                }

                PAStatisticsService.AddReceivedMessageFromPa(clientId);

                // The acknowledgement goes out before the message is validated, so a message later
                // dropped for a missing or deprecated message ID has still been acknowledged.
                if (message.ackid > 0)
                {
                    SendAcknowledgementReply(clientId, message);
                }

                var messageId = string.Empty;
                try
                {
                    Log.Debug("Start processing of a message from PA {ClientId}", clientId);

                    messageId = message.mid;

                    if (string.IsNullOrEmpty(messageId))
                    {
                        Log.Error("Session({DataLinkRemoteEndPointAsString}): message id not supplied ... ignoring message", message.Connection.DataLink.RemoteEndPointAsString);
                        return true;
                    }

                    if (messageId.Equals(DeprecatedPaInfoMsgId))
                    {
                        Log.Error("Session({DataLinkRemoteEndPointAsString}): invalid protocol adapter version: 2.2 or prior ... ignoring message", message.Connection.DataLink.RemoteEndPointAsString);
                        return true;
                    }

                    var inputNgJson = message.inputNgJson;
                    var decodedDeviceId = message.did;
                    var decodedDeviceProfileApiId = message.dpid;
                    // Only the first request ID is used. An empty or null trids throws here, and
                    // the inner catch logs it and drops the message.
                    var decodedRequestId = message.trids[0];
                    var decodedProtocolId = message.pid;
                    var decodedProtocolInstanceId = message.rid;
                    var decodedErrorId = message.eid;
                    var decodedOperationId = message.opid;
                    var decodedOperationResult = message.opr;

                    // If device ID is present, but device profile API ID is not,
                    // try to resolve the missing DPID based on an internal mapping
                    //
                    if (!string.IsNullOrWhiteSpace(decodedDeviceId) &&
                        string.IsNullOrWhiteSpace(decodedDeviceProfileApiId) &&
                        !MessageHandler.MessageIdsForDeviceAlertBypassing.Contains(messageId))
                    {
                        Log.Debug("Attempting to resolve missing device type ID for message {MessageId} from device {Did}", messageId, decodedDeviceId);
                        // The mapping's first tuple item is used as the device profile API ID. For
                        // example, with device "d1" mapped to ("p7", …), the DPID becomes "p7".
                        // When no mapping exists the DPID stays empty, and later handling is left
                        // to match on message ID within the protocol.
                        if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryGetValue(decodedDeviceId, out var resolvedDpidTuple))
                        {
                            decodedDeviceProfileApiId = resolvedDpidTuple.Item1;
                            Log.Debug("Successfully resolved device type ID for message {MessageId} and device {Did} to {Dpid}", messageId, decodedDeviceId, decodedDeviceProfileApiId);
                        }
                        else
                        {
                            Log.Debug("Did not resolve missing device type ID for message {MessageId} from device {Did}, will attempt to look up the first valid message definition matching the message ID within protocol {Pid}",
                                messageId, decodedDeviceId, decodedProtocolId);
                        }
                    }

                    // An empty payload becomes "{}", which parses to an object without "body", so
                    // Data ends up null instead of the parse throwing.
                    if (inputNgJson == "")
                    {
                        inputNgJson = "{}";
                    }

                    var bodyJson = System.Text.Json.Nodes.JsonNode.Parse(inputNgJson)!["body"];

                    var basePaMessage = new BasePAMessage
                    {
                        MessageId = messageId,
                        DeviceId = decodedDeviceId,
                        DeviceProfileApiId = decodedDeviceProfileApiId,
                        RequestId = decodedRequestId,
                        ProtocolId = decodedProtocolId,
                        ProtocolInstanceId = decodedProtocolInstanceId,
                        ErrorId = decodedErrorId,
                        OperationId = decodedOperationId,
                        OperationResult = decodedOperationResult,
                        ProtocolAdapterId = clientId,
                        Data = bodyJson
                    };

                    Log.WithContextParams(basePaMessage.MessageId, basePaMessage.DeviceId, basePaMessage.DeviceProfileApiId, basePaMessage.ProtocolId, basePaMessage.ProtocolInstanceId, (int?)basePaMessage.RequestId, null, basePaMessage.OperationId).Information("Session({ClientId}): message received: {BasePaMessage}", clientId, basePaMessage);
                    // Processing continues asynchronously in PAManager under this client ID; this
                    // handler does not wait for it.
                    PAManager.EnqueueMessage(clientId, basePaMessage);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Session({ClientId}): Error when processing PA message {MessageId}", clientId, messageId);
                }
            }
            catch (Exception exception)
            {
                // Catches failures before the inner try, such as a missing Connection while
                // reading the remote endpoint or a failure in the statistics call.
                Log.Error(exception, "Failed to add a mesage to the buffer");
            }

            return true;
        }

        /// <summary>
        /// Fire-and-forget. The reply carries only the ackid and is sent straight on the message's
        /// own connection instead of through commServer by client ID, so it does not depend on
        /// RegisterClient. Failures are logged inside the task and never reach the receive path.
        /// </summary>
        private void SendAcknowledgementReply(string clientId, MessageFromPAtoMS message)
        {
            // Offload to Task; FW sends iot-require-ack:true for PongRequest which can stall the receive pipeline on ack send
            _ = Task.Run(() =>
            {
                try
                {
                    Log.Debug("Sending acknowledgement reply to client {ClientId}, acknowledgement ID {MessageAckid}", clientId, message.ackid);
                    var acknowledgementMessage = new MessageFromServer
                    {
                        ackid = message.ackid
                    };
                    message.Connection.Send(acknowledgementMessage);
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Failed to send acknowledgement with ID {MessageAckid} to client {ClientId}", message.ackid, clientId);
                }
            });
        }

        /// <summary>
        /// Finds the tracked entry by scanning for a matching ClientId. It then removes it, tells
        /// PAManager, and, when PAManager still returns a handler, sends a disconnected-state
        /// notification built from that handler's IP, type and version.
        /// </summary>
        private void CommServer_OnClientDisconnected(object? sender, ClientDisconnectedEventArgs e)
        {
            var clientAddress = e.connection.RemoteEndPointAsString;
            Log.Information("Client {EClientId} ({ClientIpPort}): session closed", e.clientId, clientAddress);
            try
            {
                var disconnectedClientMap = clientInfoMap.Values.FirstOrDefault(info => info.ClientId == e.clientId);
                if (disconnectedClientMap == null)
                {
                    // PA may never have successfully initiated (if transactions were failing) so this may not be an error
                    Log.Error("Could not find disconnected client's address {ClientIpPort} / {EClientId} in list of {Count} connected clients", clientAddress, e.clientId, clientInfoMap.Count);
                    // An unknown client ends here, so neither PAManager nor the management server
                    // hears about the disconnect.
                    return;
                }

                Log.Information("Gracefully disconnecting client {ClientInfoClientId}", disconnectedClientMap.ClientId);

                var clientId = disconnectedClientMap.ClientId;
                if (!clientInfoMap.TryRemove(clientId, out _))
                {
                    Log.Warning("Error removing client Id from tracked clients");
                }

                PAManager.Disconnection(clientId);

                if (PAManager.GetHandler(clientId, out var handler))
                {
                    tsConnection.ProtocolAdapterConnectionNotification(clientId, handler);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to process disconnect event");
            }
        }

        /// <summary>
        /// The checks run in order. An uninitialized ProtocolManager disconnects the client. A
        /// missing or wrong message ID only ignores the message and leaves the connection open. A
        /// missing PaType disconnects. Any exception during registration also disconnects.
        /// </summary>
        private void ProcessInitialConnection(string clientId, string clientIpPort, ProtocolAdapterInfoMessage m)
        {
            Log.Information("PA connection {ClientId} from {ClientIpPort} opened", clientId, clientIpPort);

            if (!ProtocolManager.IsInitialized)
            {
                Log.Error("Protocol manager not initialized ... closing session {ClientId}", clientId);
                commServer.DisconnectClient(clientId);
                return;
            }

            var messageId = m.MessageId;

            if (string.IsNullOrEmpty(messageId))
            {
                Log.Error("Session({ClientIpPort}): message id not supplied ... ignoring message", clientIpPort);
                return;
            }
            if (!messageId.Equals(PaInfoMsgId))
            {
                Log.Error("Session({ClientIpPort}): message has 'init' metadata flag but wrong message id: {MessageId} (expected mesage is {Painfo})", clientIpPort, messageId, PaInfoMsgId);
                return;
            }

            if (string.IsNullOrEmpty(m.PaType))
            {
                Log.Error("PA Type is not supplied ...  terminating session {ClientId}", clientId);
                commServer.DisconnectClient(clientId);
                return;
            }

            Log.Debug("Session({ClientIpPort}): received protocol adapter info message with PA type {MPaType}", clientIpPort, m.PaType);
            try
            {
                Log.Information("PA connected with id: {ClientId}. info map null? {B}", clientId, clientInfoMap == null);

                var clientInfo = BuildClientInfo(clientId, clientIpPort);
                Log.Information("created clientInfo {ClientInfo}", clientInfo);

                // TryAdd fails when the client ID is already tracked. DisconnectClient only asks
                // the server to drop the old connection and does not remove the entry. The retry
                // therefore succeeds only if the disconnect event has already removed the entry;
                // otherwise the client is disconnected and the init is abandoned.
                if (!clientInfoMap.TryAdd(clientId, clientInfo))
                {
                    Log.Information("New connection from client {ClientId}, removing the stale connection", clientId);

                    //Try disconnecting again and see if we can add the new connection
                    DisconnectClient(clientId);
                    if (!clientInfoMap.TryAdd(clientId, clientInfo))
                    {
                        Log.Error("Retry failed, Error adding client {ClientId} info to tracked clients", clientId);
                        commServer.DisconnectClient(clientId);
                        return;
                    }
                }

                Log.Information("Adding client {ClientId}", clientId);

                // Runs after the map entry is added. If it throws, the catch disconnects the
                // client, and the entry stays until the disconnect event removes it.
                PAManager.NewConnection(clientId, clientIpPort, m);

                Log.Information("New client {ClientId} successfully added to client list", clientId);

                // Registration comes last. Until it runs, commServer.Send and
                // commServer.DisconnectClient cannot reach this client by its ID.
                commServer.RegisterClient(clientId, m.Connection);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Session({ClientId}): protocol instance information does not have proper format ... terminating session {S}", clientId, clientId);
                commServer.DisconnectClient(clientId);
            }
        }

        /// <summary>
        /// The key used in clientInfoMap and ClientId are the same value, and
        /// CommServer_OnClientDisconnected relies on that when it looks entries up by ClientId.
        /// </summary>
        private ClientInfo BuildClientInfo(string clientId, string clientAddress)
        {
            return new ClientInfo
            {
                ClientId = clientId,
                IpPort = clientAddress
            };
        }
    }
}
