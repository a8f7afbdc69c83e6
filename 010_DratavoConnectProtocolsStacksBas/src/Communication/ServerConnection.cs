/*
 * Ties one server component to a NetworkConnectionsSet: outgoing InputNG messages are serialized,
 * wrapped in a MessageFromPAtoMS envelope and sent through the set. Incoming messages reach this
 * object through the set's MessageReceived event after CommMessageHandler routes them by endpoint.
 * A "disconnectForever" payload closes the connection, acknowledgements go to the connection event
 * handler, and everything else is queued in an unbounded channel. A background loop started by
 * Start drains that channel and deserializes each item on its own task for the message handler.
 * The expected order is construction, AddListener, Init and Start; Close detaches from and
 * disposes the set and stops the loop.
 */
using CommCommon;

using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Extensions = Dratavo.Connect.Common.Extensions.Extensions;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication
{
    /// <summary>
    /// This class would  provide new connection instance for each server and that server would be the property of the connection
    /// </summary>
    public abstract class ServerConnection : IConnection<InputNG>
    {
        /// <summary>
        /// Keeps the received message together with the connection it arrived on, because
        /// deserialization needs both.
        /// </summary>
        private struct QueueItem
        {
            public MessageFromServer message;
            public IConnectionInfo Connection;
        }

        public readonly string componentId;
        private readonly ComponentType componentConnectedTo;
        private readonly ComponentType componentConnectedFrom;
        public readonly string paType;
        public readonly ConnectionType originConnectionType;
        /// <summary>
        /// Not readonly because ReinitializeWithNewCertificates swaps in a new set built with the
        /// new certificates.
        /// </summary>
        private NetworkConnectionsSet connectionsSet;

        /// <summary>
        /// Both handlers come from the single listener given to AddListener and stay null until
        /// then; messageHandler receives deserialized requests, connEventHandler receives ack and
        /// status events.
        /// </summary>
        private IMessageHandler<InputNG> messageHandler;
        protected IMessageHandler<ServerConnectionEvent> connEventHandler;
        private readonly IStateObject stateObject;
        /// <summary>
        /// Volatile because Close and Start write it on the caller's thread while the reader loop
        /// reads it on a pool thread.
        /// </summary>
        private volatile bool shouldStop;

        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        private CancellationTokenSource cts = new();
        /// <summary>
        /// Created once, so it outlives Close and Start; items still queued when the loop stops are
        /// read by the next loop.
        /// </summary>
        private Channel<QueueItem> InChannel { get; } = Channel.CreateUnbounded<QueueItem>();

        private X509Certificate2 RootCert { get; set; }
        private X509Certificate2 ClientCert { get; set; }
        public IServerInfoCollection ServerInfo { get; }

        protected abstract void OnActiveConnectionStatusChanged(IConnectionInfo connection);

        /// <summary>
        /// Certificates must be non-null since their thumbprints and expiry dates are read here.
        /// Registering the set with CommMessageHandler makes incoming traffic for its endpoints
        /// reach it, but this object only receives those messages after Init subscribes to the
        /// set's events.
        /// </summary>
        public ServerConnection(ServerConnectionOptions options)
        {
            connectionsSet = new NetworkConnectionsSet(options.ComponentId, options.PaType, options.ServerInfo, options.RootCert, options.ClientCert, options.StateObject, options.OriginConnectionType);

            ServerInfo = options.ServerInfo;
            paType = options.PaType;
            RootCert = options.RootCert;
            ClientCert = options.ClientCert;
            stateObject = options.StateObject;
            componentId = options.ComponentId;

            componentConnectedTo = options.ComponentConnectedTo;
            componentConnectedFrom = options.ComponentConnectedFrom;
            originConnectionType = options.OriginConnectionType;

            AddCertificateDataToStateObject(options.ClientCert, options.RootCert);
            CommMessageHandler.Instance.RegisterNetworkConnectionSet(connectionsSet);

            Log.Debug($"{ServerInfo.FriendlyName} connection created with root certificate: {RootCert.Thumbprint}, client certificate: {ClientCert.Thumbprint}, PA type: {paType}, connected to: {componentConnectedTo}, connecting from: {componentConnectedFrom}, component ID: {componentId}");
        }

        /// <summary>
        /// Changing certificates requires reinitialization of the connection.
        /// This method closes the connection, reinitializes the connection with the new certificates,
        /// and starts the connection again.
        /// </summary>
        /// <param name="rootCert">The new root certificate.</param>
        /// <param name="clientCert">The new client certificate.</param>
        public void ReinitializeWithNewCertificates(X509Certificate2 rootCert, X509Certificate2 clientCert)
        {
            // Closing first detaches the handlers from the old set and disposes it before the
            // field is replaced.
            Close();

            RootCert = rootCert;
            ClientCert = clientCert;

            // It keeps the same origin connection type, so registering it below replaces the old
            // set in CommMessageHandler.
            connectionsSet = new NetworkConnectionsSet(componentId, paType, ServerInfo, rootCert, clientCert, stateObject, originConnectionType);

            AddCertificateDataToStateObject(clientCert, rootCert);
            CommMessageHandler.Instance.RegisterNetworkConnectionSet(connectionsSet);

            Log.Debug($"Changing {ServerInfo.FriendlyName} connection certificates to root certificate: {rootCert.Thumbprint}, client certificate: {clientCert.Thumbprint}");
            // Subscribes to and initializes the new set; the reader loop was cancelled by Close
            // and is only restarted by Start.
            Init();
        }

        public void Close()
        {
            // Handlers are removed before disposal so events raised by the old set no longer reach
            // this connection.
            connectionsSet.MessageReceived -= OnMessageReceivedAsync;
            connectionsSet.OnActiveConnectionStatusChanged -= OnActiveConnectionStatusChanged;

            connectionsSet.Dispose();
            // Setting the flag and cancelling the token both end ProcessInQueueAsync, whether it
            // is waiting on the channel or between reads.
            shouldStop = true;
            cts.Cancel();
        }

        public void Start()
        {
            // A cancelled token source cannot be reused, so each start gets a new one and the
            // previous one is disposed.
            shouldStop = false;
            cts?.Dispose();
            cts = new CancellationTokenSource();

            _ = Task.Run(async () => await ProcessInQueueAsync(cts.Token).ConfigureAwait(false));
        }

        /// <summary>
        /// Copies the InputNG routing and result fields into the envelope's short-named fields and
        /// carries the full JSON alongside; derived classes may build a different envelope.
        /// </summary>
        protected virtual Dratavo.Comm.Protocol.Message BuildMessageFromClientToServer(InputNG msg, string serializedData)
        {
            return new MessageFromPAtoMS { cid = componentId, mid = msg.MessageId, trids = msg.TransactionIdList, pid = msg.ApiId, rid = msg.ApiInstanceId, did = msg.DeviceId, dpid = msg.DeviceType, opid = msg.OperationId, opr = msg.OperationResult, ackid = msg.AckId, eid = msg.ErrorMessage, inputNgJson = serializedData };
        }

        /// <summary>
        /// Errors are logged, never thrown to the caller. A null message is dropped. Every send
        /// overwrites the unique id and the timestamp (Unix milliseconds), and a message without a
        /// connection goes out on ConnectionInfo.Default.
        /// </summary>
        public void Send(InputNG msg, IMessageHandler sender)
        {
            try
            {
                if (msg == null)
                {
                    Log.Error($"Failed to send message to {componentConnectedTo}: Response message is missing");
                    return;
                }

                msg.MessageUniqueId = Guid.NewGuid().ToString();
                msg.Timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var connection = msg.Connection ?? ConnectionInfo.Default;

                var sw = Stopwatch.StartNew();
                var serializedData = msg.Serialize();
                sw.Stop();

                var messageFromClientToServer = BuildMessageFromClientToServer(msg, serializedData);

                // The payload, cut to 2000 characters, is logged only for message ids not excluded
                // from logging and only at debug level; otherwise just the message summary is
                // logged.
                if (!ProtocolAdapterMessageConstants.ShouldPreventLoggingForActionOrMessage(msg.MessageId) && Log.IsDebugEnabled)
                {
                    Log.Debug($"Sending message to {componentConnectedTo} ({ConnectionInfoToStringHelper.ToStringSafe(connection)}): {msg} - {serializedData.TruncateTo(2000)}");
                }
                else
                {
                    Log.Debug($"Sending message to {componentConnectedTo} ({ConnectionInfoToStringHelper.ToStringSafe(connection)}): {msg}");
                }

                // The size is the UTF-8 byte count of the JSON, so a string of 10 characters
                // including one "é" counts as 11 bytes.
                ProcessResponseStatistics(msg.PAtoMSMessageMetrics, msg.TransactionId, sw.TotalMilliseconds(), Encoding.UTF8.GetByteCount(serializedData));

                connectionsSet.SendMessageToServer(connection, messageFromClientToServer);
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when sending message to {componentConnectedTo}", ex);
            }
        }

        public void Init()
        {
            connectionsSet.MessageReceived += OnMessageReceivedAsync;
            connectionsSet.OnActiveConnectionStatusChanged += OnActiveConnectionStatusChanged;

            connectionsSet.Init();
        }

        public bool UpdateConnectionsCollection(System.Collections.Generic.IEnumerable<ServerInfo> endpoints)
        {
            return ServerInfo.UpdateCollection(endpoints);
        }

        /// <summary>
        /// Does nothing for messages without metrics; otherwise marks processing of the request as
        /// complete and records send start, serialize time and byte count under the metrics'
        /// message type.
        /// </summary>
        private static void ProcessResponseStatistics(
           PAtoMSMessageMetrics pAtoMSMessageMetrics,
           uint requestId,
           double serializeTimeMs,
           long serializedBytes)
        {
            if (pAtoMSMessageMetrics == null)
            {
                return;
            }

            pAtoMSMessageMetrics.SignalResponseOrAlertMessageProcessingCompleted(requestId);

            StatisticsService.Instance.SignalResponseOrAlertSendStart(
                pAtoMSMessageMetrics.PAToMSMessageType);

            StatisticsService.Instance.SignalResponseOrAlertSerializeTime(
                serializeTimeMs,
                pAtoMSMessageMetrics.PAToMSMessageType);

            StatisticsService.Instance.SignalResponseOrAlertDataSent(
                serializedBytes,
                pAtoMSMessageMetrics.PAToMSMessageType);
        }

        public IConnectionInfo GetActiveConnectionInfo()
        {
            return connectionsSet.GetActiveConnectionInfo();
        }

        /// <summary>
        /// Each item gets its own task so a slow handler does not hold up reading, which means
        /// items may finish out of order. Cancellation or disposal ends the loop; a
        /// NotSupportedException is logged and reading continues.
        /// </summary>
        private async Task ProcessInQueueAsync(CancellationToken ct)
        {
            while (!shouldStop)
            {
                try
                {
                    var item = await InChannel.Reader.ReadAsync(ct).ConfigureAwait(false);
                    // Passing the token means tasks not yet started when the connection closes are
                    // not run.
                    _ = Task.Run(async () => await SendToMessageHandlerAsync(item.message, item.Connection).ConfigureAwait(false), ct);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (NotSupportedException ex)
                {
                    // No more threads
                    Log.Error($"Failed to process a message from {componentConnectedTo}; no more threads {ex}, queue size {InChannel.Reader.Count}");
                }
            }

            Log.Info($"Stopping to read from a queue of incoming messages from {componentConnectedTo}. queue size {InChannel.Reader.Count}");
        }

        /// <summary>
        /// A message that fails to deserialize, or whose handler throws, is logged and dropped.
        /// Statistics are recorded only after a successful deserialization.
        /// </summary>
        private async Task SendToMessageHandlerAsync(MessageFromServer message, IConnectionInfo connection)
        {
            try
            {
                var swD = Stopwatch.StartNew();
                InputNG input = InputNG.Deserialize(message.aMessage, connection); //risky - can throw an exception
                swD.Stop();

                StatisticsService.Instance.SignalRequestDeserializeTime(swD.TotalMilliseconds());
                StatisticsService.Instance.SignalRequestData(Encoding.UTF8.GetByteCount(message.aMessage));

                await messageHandler.HandleMessageAsync(input, this).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Exception when sending message to message handler", ex);
            }
        }

        /// <summary>
        /// Runs synchronously on the set's event. The checks go in this order: the disconnect
        /// payload first, then any positive ackid, and only the remaining messages are queued.
        /// </summary>
        private void OnMessageReceivedAsync(IConnectionInfo connection, MessageFromServer message)
        {
            try
            {
                if (message.aMessage == "disconnectForever")
                {
                    Log.Debug($"Received permanent disconnection message (from {ConnectionInfoToStringHelper.ToStringSafe(connection)}), closing session");
                    Close();
                    return;
                }

                if (message.ackid > 0)
                {
                    HandleAcknowledgementMessageReceived(message);
                    return;
                }

                HandleProtocolAdapterMessage(connection, message);
            }
            catch (Exception ex)
            {
                Log.Error($"Processing of received (from {ConnectionInfoToStringHelper.ToStringSafe(connection)}) message failed: {ex}");
            }
        }

        /// <summary>
        /// The ack id is forwarded on a pool task so the receiving thread returns at once.
        /// </summary>
        private void HandleAcknowledgementMessageReceived(MessageFromServer message)
        {
            _ = Task.Run(async () =>
            {
                var ackEvent = new ServerConnectionEvent
                {
                    EventType = ServerConnectionEventType.Ack,
                    AckId = message.ackid
                };

                await connEventHandler.HandleMessageAsync(ackEvent, this).ConfigureAwait(false);
            });
        }

        private void HandleProtocolAdapterMessage(IConnectionInfo connection, MessageFromServer message)
        {
            var queueItem = new QueueItem { message = message, Connection = connection };
            // The unbounded channel is never completed, so the write does not fail for lack of
            // room.
            _ = InChannel.Writer.TryWrite(queueItem);
            Log.Debug($"Received (from {ConnectionInfoToStringHelper.ToStringSafe(connection)}) protocol adapter message");
        }

        /// <summary>
        /// Records two entries: the client certificate tagged with the component it connects to,
        /// and the root certificate with ComponentType.Unknown, both with expiry converted to UTC.
        /// </summary>
        private void AddCertificateDataToStateObject(X509Certificate2 certificate, X509Certificate2 rootCertificate)
        {
            stateObject.AddCertificateData(new CertificateData(certificate.Thumbprint, componentConnectedTo, certificate.NotAfter.ToUniversalTime(), Common.Certificate.CertificateType.client, Common.Certificate.Protocol.Ssl, componentConnectedFrom));
            stateObject.AddCertificateData(new CertificateData(rootCertificate.Thumbprint, ComponentType.Unknown, rootCertificate.NotAfter.ToUniversalTime(), Common.Certificate.CertificateType.root, Common.Certificate.Protocol.Ssl, componentConnectedFrom));
        }

        /// <summary>
        /// Only one listener is kept and a new one replaces the old; eventName, callback and
        /// priority are not used. The listener must implement both generic handler interfaces or
        /// the cast throws.
        /// </summary>
        public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
        {
            messageHandler = (IMessageHandler<InputNG>)listener;
            connEventHandler = (IMessageHandler<ServerConnectionEvent>)listener;
        }

        /// <summary>
        /// Clears both handlers whatever listener is passed.
        /// </summary>
        public void RemoveListener(IMessageHandler listener, string eventName = null)
        {
            messageHandler = null;
            connEventHandler = null;
        }
    }

    /// <summary>
    /// AckId is set only for Ack events.
    /// </summary>
    public class ServerConnectionEvent
    {
        public ServerConnectionEventType EventType { get; init; }

        public uint AckId { get; init; }
    }
}
