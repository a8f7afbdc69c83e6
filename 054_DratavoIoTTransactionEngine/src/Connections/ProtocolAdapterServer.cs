/*
 * Runs the TLS listener that protocol adapters connect to and bridges their traffic into the
 * engine. The constructor wires a ConnectServer with certificate validation and registers two
 * message types with global factories, so handshake messages reach OnInitMessageReceived and
 * regular ones reach OnMessageReceived. A PA becomes known only after its paInfo message passes
 * ProcessInitialConnection, which stores it in clientInfoMap keyed by client ID, tells PAManager
 * and registers the connection with the comm server. Regular messages are acknowledged when asked,
 * turned into BasePAMessage and queued through PAManager; the disconnect event removes the map
 * entry and reports the PA as disconnected.
 */
using CommCommon;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.MultiTaskBufferization;
using Dratavo.IoT.Telemetry;
using Dratavo.IoT.TransactionEngine.Messages;
using Dratavo.IoT.TransactionEngine.MessageHandlers;
using Dratavo.IoT.TransactionEngine.Statistics;
using Dratavo.IoT.TransactionEngine.Transactions;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Serilog;
using ILogger = Serilog.ILogger;


namespace Dratavo.IoT.TransactionEngine.Connections
{
    /// <summary>
    /// Represents a client Protocol Adapter Server
    /// </summary>
    internal class ProtocolAdapterServer : IProtocolAdapterServer, IDisposable
    {
        /// <summary>
        /// Only an init message with exactly this message ID is accepted as a PA handshake.
        /// </summary>
        private const string PaInfoMsgId = "paInfo";
        /// <summary>
        /// Regular messages carrying this older handshake ID are logged as coming from an
        /// unsupported adapter version and dropped.
        /// </summary>
        private const string DeprecatedPaInfoMsgId = "apiInstanceInfo";

        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>
        /// Shared singleton from TSConnection.GetInstance, used here to report PA disconnections to
        /// the management server.
        /// </summary>
        private TSConnection tsConnection;
        private ConnectServer commServer;
        /// <summary>
        /// Keyed by client ID, the same string passed to commServer.Send and DisconnectClient; each
        /// value also records the remote endpoint seen at handshake.
        /// </summary>
        private ConcurrentDictionary<string, ClientInfo> clientInfoMap;

        /// <summary>
        /// Initializes new instance of the <see cref="ProtocolAdapterServer"/> class.
        /// </summary>
        /// <param name="port">The port to listen on</param>
        /// <param name="certificate">TLS server certificate</param>
        /// <param name="tasksPerCore">Amount of tasks per core, used to determine number of tasks to process
        /// incoming PA messages</param>
        internal ProtocolAdapterServer(int port, X509Certificate2 certificate, int tasksPerCore, X509Certificate2 rootCertificate = null)
        {
            tsConnection = TSConnection.GetInstance();
            clientInfoMap = new ConcurrentDictionary<string, ClientInfo>();

            Log.Debug("Creating ProtocolAdapterServer...");

            var telemetryHub = MetricsStaticService.Instance.GetTelemetryHub<ProtocolAdapterServerBufferTelemetry>(ProtocolAdapterServerBufferTelemetry.BufferId);
            var config = new MultiTaskBufferConfig(ProtocolAdapterServerBufferTelemetry.BufferId)
            {
                TasksPerCore = tasksPerCore,
                TelemetryHub = telemetryHub
            };

            // The handler is named after the listening port, and a CA certificate is added to it
            // only when one was supplied.
            var certificateHandler = new CertificateHandler($"Server@{port}");
            if (rootCertificate != null)
            {
                certificateHandler.AddCACertificate(rootCertificate);
            }

            // The handler's ValidateCertificateIgnoreRemoteAddress method is passed as the
            // certificate validation callback for incoming clients.
            commServer = new ConnectServer(port, certificate, certificateHandler.ValidateCertificateIgnoreRemoteAddress);
            commServer.OnClientDisconnected += CommServer_OnClientDisconnected;

            // Registered in the global MessageFactory and MessageProcessorFactory; both handlers
            // below return true on every path.
            MessageFactory.Register(typeof(MessageFromPAtoMS), addAlias: false);
            MessageFactory.Register(typeof(ProtocolAdapterInfoMessage), addAlias: false);

            MessageProcessorFactory.GlobalInstance.Register(new Func<MessageFromPAtoMS, bool>(OnMessageReceived), true);
            MessageProcessorFactory.GlobalInstance.Register(new Func<ProtocolAdapterInfoMessage, bool>(OnInitMessageReceived), true);

            Log.Debug("Waiting for PA connections...");
        }

        /// <summary>
        /// Returns false for IDs that have not completed the paInfo handshake and when the comm
        /// server throws; the sent-message statistic is counted only after Send returns normally.
        /// </summary>
        public bool SendMessage(string clientId, string data)
        {
            Log.Information("Sending message of size {DataLength} to {ClientId}", data.Length, clientId);
            if (!clientInfoMap.TryGetValue(clientId, out var value))
            {
                Log.Warning("Trying to send a message to client ID {ClientId} that doesn't exist", clientId);
                return false;
            }

            try
            {
                var msg = new MessageFromMStoPA
                {
                    cid = clientId,
                    aMessage = data,
                };

                commServer.Send(clientId, msg);
                PAStatisticsService.AddSentMessageToPa(clientId);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred when sending message to client {ClientId}", clientId);
            }

            return false;
        }

        /// <summary>
        /// Only asks the comm server to drop the connection and logs any error; removal from
        /// clientInfoMap happens only in CommServer_OnClientDisconnected.
        /// </summary>
        public void DisconnectClient(string clientId)
        {
            if (!clientInfoMap.TryGetValue(clientId, out _))
            {
                Log.Warning("Trying to disconnect a client with ID {ClientId} that doesn't exist", clientId);
                return;
            }

            try
            {
                Log.Information("Disconnecting client {ClientId}", clientId);
                commServer.DisconnectClient(clientId);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception when disconnecting client {ClientId}", clientId);
            }
        }

        /// <summary>
        /// Stops TCP connection
        /// </summary>
        internal void Close()
        {
            Log.Debug("Stopping protocol adapter server ... ");
            // Failures are logged and swallowed, so Dispose goes on after a failed stop.
            try
            {
                commServer.Stop();
                Log.Debug("Protocol adapter server is stopped");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while stopping PA comm server");
            }
        }

        /// <summary>
        /// Exceptions from commServer.Start reach the caller; otherwise it returns true.
        /// </summary>
        internal bool Start()
        {
            commServer.Start();
            Log.Information("Protocol adapter server successfully started");
            return true;
        }

        /// <summary>
        /// Closes any open connections
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Disposing protocol adapter server ... ");
            // Close runs first so the listener stops before the client map is cleared.
            Close();
            clientInfoMap.Clear();
            // TSConnection is the shared singleton, and its Dispose drops every handler registered
            // with RegisterMsgToMSHandler, not only ones added by this server.
            tsConnection.Dispose();

            if (commServer != null)
            {
                // Unhooked so that a later disconnect event no longer calls into this disposed
                // instance.
                commServer.OnClientDisconnected -= CommServer_OnClientDisconnected;
            }

            commServer.Dispose();
            commServer = null;

            clientInfoMap = null;
            tsConnection = null;
            Log.Debug("Protocol adapter server is disposed");
        }

        private bool OnInitMessageReceived(ProtocolAdapterInfoMessage message)
        {
            // The remote endpoint comes from the connection that carried the message and is used
            // for logging and the stored ClientInfo.
            var clientIpPort = message.Connection.DataLink.RemoteEndPointAsString;

            ProcessInitialConnection(message.Cid, clientIpPort, message);
            return true;
        }

        private bool OnMessageReceived(MessageFromPAtoMS message)
        {
            try
            {
                var clientIpPort = message.Connection.DataLink.RemoteEndPointAsString;
                var clientId = message.cid;

                // A message without cid is logged and dropped.
                if (clientId == null)
                {
                    Log.Error("Received a message without a clientId");
                    return true;
                }

                // Unknown client IDs only trigger a warning; the message is still counted,
                // acknowledged and queued.
                if (!clientInfoMap.TryGetValue(clientId, out _))
                {
                    Log.Warning("Received message from a clientId {ClientId} (clientAddress: {ClientIpPort}) we don't know about", clientId, clientIpPort ?? "?");
                }
                else
                {
                    Log.Debug("Received message from PA {ClientId} (clientAddress: {ClientIpPort})", clientId, clientIpPort ?? "?");
                }

                PAStatisticsService.AddReceivedMessageFromPa(clientId);

                // The acknowledgement is scheduled before the payload is parsed, so it is sent
                // even if processing below fails; only ackid values above 0 get a reply.
                if (message.ackid > 0)
                {
                    SendAcknowledgementReply(clientId, message);
                }

                // Declared outside the inner try so the error log in its catch can name the
                // message ID.
                string messageId = string.Empty;

                try
                {
                    Log.Debug("Start processing of a message from PA {ClientId}", clientId);
                    messageId = message.mid;

                    if (string.IsNullOrEmpty(messageId))
                    {
                        Log.Error("Session({DataLinkRemoteEndPointAsString}): message id not supplied ... ignoring message", message.Connection.DataLink.RemoteEndPointAsString);
                        return true;
                    }

                    // Checked before any payload field is read.
                    if (messageId.Equals(DeprecatedPaInfoMsgId))
                    {
                        Log.Error("Session({DataLinkRemoteEndPointAsString}): invalid protocol adapter version: 2.2 or prior ... ignoring message", message.Connection.DataLink.RemoteEndPointAsString);
                        return true;
                    }

                    var inputNgJson = message.inputNgJson;
                    var deviceId = message.did;
                    var deviceProfileApiId = message.dpid;
                    var requestId = message.trids[0];
                    var protocolId = message.pid;
                    var protocolInstanceId = message.rid;
                    var errorCode = message.eid;
                    var operationId = message.opid;
                    var operationResult = message.opr;

                    // Example: did set, dpid empty and a message ID not in
                    // MessageIdsForDeviceAlertBypassing trigger a lookup in
                    // NewDeviceInternalInfoMapping; a hit replaces dpid with the mapping's Item1,
                    // a miss leaves dpid empty.
                    if (!string.IsNullOrWhiteSpace(deviceId) &&
                        string.IsNullOrWhiteSpace(deviceProfileApiId) &&
                        !MessageHandler.MessageIdsForDeviceAlertBypassing.Contains(messageId))
                    {
                        Log.Debug("Attempting to resolve missing device type ID for message {MessageId} from device {Did}",
                            messageId, deviceId);
                        if (TransactionHandler.Instance.NewDeviceInternalInfoMapping.TryGetValue(deviceId, out var newMapping))
                        {
                            deviceProfileApiId = newMapping.Item1;
                            Log.Debug("Successfully resolved device type ID for message {MessageId} and device {Did} to {Dpid}",
                                messageId, deviceId, deviceProfileApiId);
                        }
                        else
                        {
                            Log.Debug("Did not resolve missing device type ID for message {MessageId} from device {Did}, will attempt to look up the first valid message definition matching the message ID within protocol {Pid}",
                                messageId, deviceId, protocolId);
                        }
                    }

                    // Use "{}" when inputNgJson is not supplied
                    if (inputNgJson == "")
                    {
                        // Only an empty string is replaced: "" becomes "{}", which parses to an
                        // object with no body member, so Data ends up null.
                        inputNgJson = "{}";
                    }

                    // Only the body member is kept as Data; other top-level members of the JSON
                    // are dropped.
                    var body = JsonNode.Parse(inputNgJson)!["body"];

                    var messageObj = new BasePAMessage
                    {
                        MessageId = messageId,
                        DeviceId = deviceId,
                        DeviceProfileApiId = deviceProfileApiId,
                        RequestId = requestId,
                        ProtocolId = protocolId,
                        ProtocolInstanceId = protocolInstanceId,
                        ErrorId = errorCode,
                        OperationId = operationId,
                        OperationResult = operationResult,
                        ProtocolAdapterId = clientId,
                        Data = body
                    };

                    // Adds the message's IDs as context properties on this one log entry.
                    SerilogHelper.WithContextParams(
                        Log,
                        messageObj.MessageId,
                        messageObj.DeviceId,
                        messageObj.DeviceProfileApiId,
                        messageObj.ProtocolId,
                        messageObj.ProtocolInstanceId,
                        (int?)messageObj.RequestId,
                        null,
                        messageObj.OperationId)
                    .Information("Session({ClientId}): message received: {BasePaMessage}", clientId, messageObj);

                    //enqueue message into "incoming PA message queue"
                    PAManager.EnqueueMessage(clientId, messageObj);
                }
                catch (Exception ex)
                {
                    // Failures while parsing, building or queueing land here; the message is
                    // dropped and the connection stays open.
                    Log.Error(ex, "Session({ClientId}): Error when processing PA message {MessageId}", clientId, messageId);
                }
            }
            catch (Exception ex)
            {
                // Catches failures before the inner try, such as reading the connection, updating
                // statistics or scheduling the acknowledgement.
                Log.Error(ex, "Failed to add a mesage to the buffer");
            }
            // Both paths return true even when the message was dropped.
            return true;
        }

        private void SendAcknowledgementReply(string clientId, MessageFromPAtoMS message)
        {
            // Runs on the thread pool so the reply does not hold up processing; failures are
            // logged inside the task because nothing awaits it.
            Task.Run(() =>
            {
                try
                {
                    Log.Debug("Sending acknowledgement reply to client {ClientId}, acknowledgement ID {MessageAckid}",
                        clientId, message.ackid);
                    // The reply carries only the ackid and goes back over the same connection that
                    // delivered the message, not through commServer by client ID.
                    var ackidMessage = new MessageFromMStoPA { ackid = message.ackid };
                    message.Connection.Send(ackidMessage);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to send acknowledgement with ID {MessageAckid} to client {ClientId}",
                        message.ackid, clientId);
                }
            });
        }

        private void CommServer_OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
        {
            var remoteEndPointAsString = e.connection.RemoteEndPointAsString;

            Log.Information(
                "Client {EClientId} ({ClientIpPort}): session closed",
                e.clientId, remoteEndPointAsString);

            try
            {
                // we need to get protocol adapter IP based on id as client may use NATs or proxies and therefore IPs may be different
                var clientToDisconnect = clientInfoMap.Values.FirstOrDefault(info => info.ClientId == e.clientId);

                if (clientToDisconnect == null)
                {
                    Log.Error(
                        "Could not find disconnected client's address {ClientIpPort} / {EClientId} in list of {Count} connected clients",
                        remoteEndPointAsString, e.clientId, clientInfoMap.Count);
                    return;
                }
                Log.Information("Gracefully disconnecting client {ClientInfoClientId}", clientToDisconnect.ClientId);
                // we might delete protocol adapter address object in enumerator thread
                var clientId = clientToDisconnect.ClientId;
                // A failed remove is only logged; PAManager is still told about the disconnection.
                if (!clientInfoMap.TryRemove(clientId, out _))
                    Log.Warning("Error removing client Id from tracked clients");

                PAManager.Disconnection(clientId);

                // When PAManager still has a handler, the management server gets a state message
                // with IsConnected false and the handler's IP, type and version; the other fields
                // are sent as false or null.
                if (PAManager.GetHandler(clientId, out var handler))
                    tsConnection.ProtocolAdapterConnectionNotification(clientId, handler);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to process disconnect event");
            }
        }

        /// <summary>
        /// Order of checks: an uninitialized protocol manager or a missing PaType closes the
        /// session, while an empty or wrong message ID only ignores the message and leaves the
        /// connection open with no map entry.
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
                Log.Error(
                    "Session({ClientIpPort}): message has 'init' metadata flag but wrong message id: {MessageId} (expected mesage is {Painfo})",
                    clientIpPort, messageId, PaInfoMsgId);
                return;
            }

            if (string.IsNullOrEmpty(m.PaType))
            {
                Log.Error("PA Type is not supplied ...  terminating session {ClientId}", clientId);
                commServer.DisconnectClient(clientId);
                return;
            }

            Log.Debug("Session({ClientIpPort}): received protocol adapter info message with PA type {MPaType}",
                clientIpPort, m.PaType);

            try
            {
                Log.Information("PA connected with id: {ClientId}. info map null? {B}", clientId, clientInfoMap == null);

                var clientInfo = BuildClientInfo(clientId, clientIpPort);
                Log.Information("created clientInfo {ClientInfo}", clientInfo);

                // A duplicate ID is handled as a reconnect: the old session is asked to disconnect
                // and the add is tried once more. The retry succeeds only if the old entry is
                // already gone, and in this class only CommServer_OnClientDisconnected removes
                // entries; otherwise the new connection is closed.
                if (!clientInfoMap.TryAdd(clientId, clientInfo))
                {
                    // connection may be stale, disconnect the client if connecting with duplicate id
                    Log.Information("New connection from client {ClientId}, removing the stale connection", clientId);
                    DisconnectClient(clientId);
                    if (!clientInfoMap.TryAdd(clientId, clientInfo))
                    {
                        // disconnecting and adding connection again should work, if not we fail initial connection
                        Log.Error("Retry failed, Error adding client {ClientId} info to tracked clients", clientId);
                        commServer.DisconnectClient(clientId);
                        return;
                    }
                }

                Log.Information("Adding client {ClientId}", clientId);
                // PAManager learns about the PA before the comm server registers the connection
                // under its client ID.
                PAManager.NewConnection(clientId, clientIpPort, m);
                Log.Information("New client {ClientId} successfully added to client list", clientId);

                commServer.RegisterClient(clientId, m.Connection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Session({ClientId}): protocol instance information does not have proper format ... terminating session {S}", clientId,
                        clientId);
                // Any exception in the add or registration steps closes the session; an entry
                // already placed in clientInfoMap is not removed here.
                commServer.DisconnectClient(clientId);
            }
        }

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
