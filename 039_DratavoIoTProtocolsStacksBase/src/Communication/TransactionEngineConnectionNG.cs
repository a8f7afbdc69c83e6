/*
 * Bridges a protocol adapter to transaction engine servers through a NetworkConnectionsSet built
 * from the management server list and a root and a client certificate. Messages from the set are
 * sorted in OnMessageReceivedAsync. A permanent-disconnect marker closes everything.
 * Acknowledgements and active-connection changes become TransactionEngineConnectionEvent objects
 * for the event handler. All other messages go onto an unbounded channel that a background loop
 * drains, deserializing each into InputNG for the message handler. Outgoing InputNG objects are
 * serialized into MessageFromPAtoMS by Send, which also records timing and size statistics. The
 * expected order is AddListener, Init, then Start, and Close tears down both the set and the
 * reader loop.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base.Communication;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using CommCommon;
using Dratavo.Comm.Protocol;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

using ConnectionInfoToStringHelper = Dratavo.IoT.Protocols.Utilities.PACommon.Connections.ConnectionInfoToStringHelper;

/// <summary>
/// Store transaction engine connections
/// </summary>
public class TransactionEngineConnectionNG : IConnection<InputNG>
{
    /// <summary>
    /// Static logger shared by all instances, typed on the declaring class found through
    /// reflection.
    /// </summary>
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType!);

    /// <summary>
    /// Written into the cid field of every outgoing message and passed to each
    /// NetworkConnectionsSet this object builds.
    /// </summary>
    public readonly string componentId;
    /// <summary>
    /// Appears in the send logs and as the issuer type of the client certificate record.
    /// </summary>
    private readonly ComponentType componentConnectedTo;
    /// <summary>
    /// Recorded as the connected component type of the client certificate record.
    /// </summary>
    private readonly ComponentType componentConnectedFrom;
    public readonly string paType;

    private NetworkConnectionsSet connectionsSet;
    /// <summary>
    /// Set by AddListener together with teConnEventHandler, both from the same object, and cleared
    /// by RemoveListener. Regular messages go to this handler; acknowledgement and status events go
    /// to the other.
    /// </summary>
    private IMessageHandler<InputNG> messageHandler;
    private IMessageHandler<TransactionEngineConnectionEvent> teConnEventHandler;
    private readonly IStateObject stateObject;
    /// <summary>
    /// Volatile because Start and Close write it on caller threads while the background reader loop
    /// checks it on another thread.
    /// </summary>
    private volatile bool shouldStop;

    private X509Certificate2 RootCert { get; set; }

    private X509Certificate2 ClientCert { get; set; }

    /// <summary>
    /// The same collection instance is given to every NetworkConnectionsSet this object builds, and
    /// UpdateConnectionsCollection forwards endpoint changes to it.
    /// </summary>
    public IManagementServerInfoCollection ManagementServerInfo { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TransactionEngineConnectionNG" /> class.
    /// Constructor(by user).
    /// </summary>
    /// <param name="managementServerInfo">Management Server Info</param>
    /// <param name="paType">Type of the protocol adapter</param>
    /// <param name="certPath">Certificate path</param>
    /// <param name="cauthCertPath">Cauth certificate path</param>
    /// <param name="certPassword">Password for certificate</param>
    /// <param name="componentId">ComponentId</param>
    /// <param name="componentConnectedTo">The type of component this connection is meant to connect to. Used for statistics.</param>
    /// <param name="componentConnectedFrom">The type of component this connection is initiated from. Used for statistics.</param>
    /// <param name="stateObject">State object for recording certificates</param>
    public TransactionEngineConnectionNG(IManagementServerInfoCollection managementServerInfo, string paType, string certPath, string cauthCertPath, string certPassword, string componentId, ComponentType componentConnectedTo, ComponentType componentConnectedFrom, IStateObject stateObject) : this(managementServerInfo: managementServerInfo,
            paType: paType,
            rootCert: new X509Certificate2(cauthCertPath),
            clientCert: new X509Certificate2(certPath, certPassword),
            componentId: componentId,
            componentConnectedTo: componentConnectedTo,
            componentConnectedFrom: componentConnectedFrom,
            stateObject: stateObject)
    {
    }

    /// <summary>
    /// Builds the connection set but does not subscribe to it or start it. Init wires the events
    /// and Start launches the reader loop. Both certificates are dereferenced for the state object
    /// and the log, so neither may be null.
    /// </summary>
    public TransactionEngineConnectionNG(IManagementServerInfoCollection managementServerInfo, string paType, X509Certificate2 rootCert, X509Certificate2 clientCert, string componentId, ComponentType componentConnectedTo, ComponentType componentConnectedFrom, IStateObject stateObject)
    {
        this.connectionsSet = new NetworkConnectionsSet(
            componentId: componentId,
            paType: paType,
            managementServerInfo: managementServerInfo,
            rootCert: rootCert,
            clientCert: clientCert,
            stateObject: stateObject);

        this.ManagementServerInfo = managementServerInfo;
        this.paType = paType;
        RootCert = rootCert;
        ClientCert = clientCert;
        this.stateObject = stateObject;
        this.componentId = componentId;
        this.componentConnectedTo = componentConnectedTo;
        this.componentConnectedFrom = componentConnectedFrom;

        // Records both certificates' thumbprints and expiry dates in the shared state object.
        // Reinitialization records the new pair the same way.
        AddCertificateDataToStateObject(clientCert, rootCert);

        Log.Debug($"Transaction engine connection created with root certificate: {rootCert.Thumbprint}, client certificate: {clientCert.Thumbprint}, PA type: {paType}, connected to: {componentConnectedTo}, connecting from: {componentConnectedFrom}, component ID: {componentId}");
    }

    /// <summary>
    /// Reinitialize the connection with new certificates.
    /// </summary>
    /// <param name="rootCert">New root certificate</param>
    /// <param name="clientCert">New client certificate</param>
    public void ReinitializeWithNewCertificates(X509Certificate2 rootCert, X509Certificate2 clientCert)
    {
        // Close runs first so the old set is unsubscribed and disposed before it is replaced. It
        // also cancels the reader loop, so queue draining resumes only after a later Start.
        Close();

        RootCert = rootCert;
        ClientCert = clientCert;
        // Rebuilt with the same component id, adapter type, server collection and state object;
        // only the certificates change.
        this.connectionsSet = new NetworkConnectionsSet(
            componentId: componentId,
            paType: paType,
            managementServerInfo: ManagementServerInfo,
            rootCert: rootCert,
            clientCert: clientCert,
            stateObject: stateObject);

        AddCertificateDataToStateObject(clientCert, rootCert);

        Log.Debug($"Changing transaction engine connection certificates to root certificate: {rootCert.Thumbprint}, client certificate: {clientCert.Thumbprint}");

        // Subscribes this object's handlers to the new set and initializes it.
        Init();
    }

    /// <inheritdoc/>
    public void Close()
    {
        // Handlers are removed before Dispose so that events from the old set no longer reach this
        // object once ReinitializeWithNewCertificates has replaced it.
        this.connectionsSet.MessageReceived -= OnMessageReceivedAsync;
        this.connectionsSet.OnActiveConnectionStatusChanged -= OnActiveConnectionStatusChanged;
        this.connectionsSet.Dispose();
        // The flag ends the reader loop at its next check, and cancelling the token breaks a
        // ReadAsync that is still waiting for an item.
        this.shouldStop = true;
        this.cts.Cancel();
    }

    /// <summary>
    /// Unbounded, so writers never wait. It lives as long as this object, so items left after Close
    /// are read once Start restarts the loop.
    /// </summary>
    private Channel<QueueItem> InChannel { get; } = Channel.CreateUnbounded<QueueItem>();
    
    // Cancellation token source for background tasks like ProcessInQueueAsync.
    private CancellationTokenSource cts = new();

    /// <inheritdoc/>
    public void Start()
    {
        // Resets the stop flag and replaces the token source, because a cancelled source cannot be
        // reused. The reader loop then runs detached on the thread pool.
        this.shouldStop = false;
        this.cts?.Dispose();
        this.cts = new CancellationTokenSource();
        Task.Run(async () => await this.ProcessInQueueAsync(this.cts.Token)
            .ConfigureAwait(false));
    }

    /// <inheritdoc/>
    public void Send(InputNG msg, IMessageHandler sender)
    {
        try
        {
            // A null message is only logged. Send never throws to its caller, because every
            // failure below is caught and logged.
            if (msg == null)
            {
                Log.Error($"Failed to send message: Response message is missing");
                return;
            }

            MessageFromPAtoMS message = new CommCommon.MessageFromPAtoMS();
            // Messages that carry no connection of their own are sent through
            // ConnectionInfo.Default.
            IConnectionInfo connectionInfo = msg.Connection ?? ConnectionInfo.Default;

            // Needs to have an "inputNgJson" field and not "aMessage" due to MS
            // which doesn't have CommCommon as nuget package.
            // MS should switch to "aMessage" in her customer stacks, as this field
            // is loosly typed about its actual contents, thus allowing this switch.
            // The type of transaction should be marked by the type of pa->ms request in "cappId",
            // but, some still rely on the response object having a "transaction" field.
            // This field is still a string to avoid breaking customers,
            // it is the name of the transaction currently being completed.
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            // Serialization is timed so its duration can be reported as serialize time in
            // ProcessResponseStatistics.
            var inputNgJson = msg.Serialize();
            stopWatch.Stop();
            message.inputNgJson = inputNgJson;
            message.cid = this.componentId;
            message.mid = msg.MessageId;
            message.trids = msg.TransactionIdList;
            message.pid = msg.ApiId;
            message.rid = msg.ApiInstanceId;
            message.did = msg.DeviceId;
            message.dpid = msg.DeviceType;

            // opid should never be used by any customer stacks as it is not needed, it
            // never gets the name of the success transaction (like "GetWifiPicSettingsCompletedSuccessfully")
            message.opid = msg.OperationId;
            message.opr = msg.OperationResult;
            message.ackid = msg.AckId;
            message.eid = msg.ErrorMessage;
            // The JSON, cut by TruncateTo with a count of 2000, is logged only when debug logging
            // is on and the message id is not on the no-logging list. Otherwise only the message
            // summary is logged.
            if (!ProtocolAdapterMessageConstants.ShouldPreventLoggingForActionOrMessage(msg.MessageId) && Log.IsDebugEnabled)
            {
                var debugLogCutOffDefaultCount = 2000;
                Log.Debug($"Sending message to {this.componentConnectedTo} ({connectionInfo.ToStringSafe()}): {msg} - {message.inputNgJson.TruncateTo(debugLogCutOffDefaultCount)}");
            }
            else
            {
                Log.Debug($"Sending message to {this.componentConnectedTo} ({connectionInfo.ToStringSafe()}): {msg}");
            }

            // The byte count is the UTF-8 size of the serialized JSON. For example, 1500 ASCII
            // characters give 1500 bytes, and each two-byte character adds one more.
            ProcessResponseStatistics(msg.PAtoMSMessageMetrics, msg.TransactionId, stopWatch.TotalMilliseconds(), System.Text.Encoding.UTF8.GetByteCount(inputNgJson.AsSpan()));

            // Statistics are signalled before the actual send, so they are recorded even if
            // SendMessageToServer then throws.
            this.connectionsSet.SendMessageToServer(connectionInfo, message);
        }
        catch (System.Exception ex)
        {
            Log.Error("Exception when sending message to Transaction Engine", ex);
        }
    }

    /// <inheritdoc/>
    public void Init()
    {
        this.connectionsSet.MessageReceived += OnMessageReceivedAsync;
        this.connectionsSet.OnActiveConnectionStatusChanged += OnActiveConnectionStatusChanged;
        this.connectionsSet.Init();
    }

    /// <summary>
    /// Add, Update or Remove endpoints
    /// </summary>
    /// <param name="endpoints">Enumerable of endpoints</param>
    /// <returns>Result of collection update, true for success, false for failure</returns>
    public bool UpdateConnectionsCollection(IEnumerable<ManagementServerInfo> endpoints)
    {
        // Passes the endpoints to the shared server collection and returns its result unchanged.
        return this.ManagementServerInfo.UpdateCollection(endpoints);
    }

    private static void ProcessResponseStatistics(PAtoMSMessageMetrics pAtoMSMessageMetrics, uint requestId, double serializeTimeMs, long serializedBytes)
    {
        // Without metrics nothing is recorded, not even the completion signal for the request id.
        if (pAtoMSMessageMetrics == null)
        {
            return;
        }

        // Completion is signalled on the metrics object first. Then the send start, serialize time
        // and byte count are reported under its message type.
        pAtoMSMessageMetrics.SignalResponseOrAlertMessageProcessingCompleted(requestId);

        StatisticsService.Instance.SignalResponseOrAlertSendStart(pAtoMSMessageMetrics.PAToMSMessageType);
        StatisticsService.Instance.SignalResponseOrAlertSerializeTime(serializeTimeMs, pAtoMSMessageMetrics.PAToMSMessageType);
        StatisticsService.Instance.SignalResponseOrAlertDataSent(serializedBytes, pAtoMSMessageMetrics.PAToMSMessageType);
    }

    /// <inheritdoc/>
    public IConnectionInfo GetActiveConnectionInfo()
    {
        // Asks the current set, which is replaced by ReinitializeWithNewCertificates.
        return this.connectionsSet.GetActiveConnectionInfo();
    }

    private async Task ProcessInQueueAsync(CancellationToken ct)
    {
        // The loop ends on cancellation or disposal. A NotSupportedException is logged and reading
        // continues.
        while (!this.shouldStop)
        {
            try
            {
                QueueItem item = await this.InChannel.Reader.ReadAsync(ct).ConfigureAwait(false);
                // Each item is handed to its own task without awaiting it, so messages are handled
                // concurrently and may finish out of order. The token only prevents tasks that
                // have not yet started.
                _ = Task.Run(async () => await this.SendToMessageHandlerAsync(item.message, item.Connection).ConfigureAwait(false), ct);
            }
            catch (System.OperationCanceledException)
            {
                break;
            }
            catch (System.ObjectDisposedException)
            {
                break;
            }
            catch (System.NotSupportedException e)
            {
                Log.Error($"Failed to process a message; no more threads {e}, queue size {this.InChannel.Reader.Count}");
            }
        }
        Log.Info($"Stopping to read from a queue of incoming messages. queue size {this.InChannel.Reader.Count}");
    }

    private async Task SendToMessageHandlerAsync(MessageFromMStoPA message, IConnectionInfo connection)
    {
        try
        {
            var stopWatch = System.Diagnostics.Stopwatch.StartNew();
            // The connection is passed in so the InputNG keeps where it came from, and Send later
            // routes the reply through msg.Connection.
            InputNG input = InputNG.Deserialize(message.aMessage, connection);
            stopWatch.Stop();

            StatisticsService.Instance.SignalRequestDeserializeTime(stopWatch.TotalMilliseconds());
            // The request size is the UTF-8 byte count of the raw aMessage string.
            StatisticsService.Instance.SignalRequestData(System.Text.Encoding.UTF8.GetByteCount(message.aMessage));

            // The handler gets this object as sender so it can reply through Send or use the
            // listener methods.
            await this.messageHandler.HandleMessageAsync(input, this)
            .ConfigureAwait(false);

        }
        catch (System.Exception ex)
        {
            // Nothing awaits this task, so catching here stops one failing message from surfacing
            // as an unobserved task error.
            Log.Error("Exception when sending message to message handler", ex);
        }
    }

    /// <summary>
    /// Runs on whatever thread the set raises MessageReceived on, so it only classifies and hands
    /// off. Exceptions are logged rather than passed back to the set.
    /// </summary>
    private void OnMessageReceivedAsync(IConnectionInfo connection, MessageFromMStoPA message)
    {
        try
        {
            // Checked before the ack id, so a disconnectForever message closes this connection
            // even if it also carries an ack id.
            if (message.aMessage == "disconnectForever")
            {
                Log.Debug($"Received permanent disconnection message (from {connection.ToStringSafe()}), closing session");
                Close();
                return;
            }

            // Any positive ackid marks an acknowledgement. For example, ackid 7 produces an Ack
            // event with AckId 7 and is not queued, while ackid 0 falls through to the queue.
            if (message.ackid > 0)
            {
                HandleAcknowledgementMessageReceived(message);
                return;
            }

            HandleProtocolAdapterMessage(connection, message);
        }
        catch (Exception ex)
        {
            Log.Error($"Processing of received (from {connection.ToStringSafe()}) message failed: {ex}");
        }
    }

    private void OnActiveConnectionStatusChanged(IConnectionInfo connection)
    {
        // Dispatched on the thread pool so the set's event is not held up by the handler.
        Task.Run(async () =>
        {
            // The event carries only its type; the connection argument is not passed on.
            var e = new TransactionEngineConnectionEvent { EventType = TransactionEngineConnectionEventType.ActiveTeConnectionStatusChanged };
            await this.teConnEventHandler.HandleMessageAsync(e, this).ConfigureAwait(false);
        });
    }

    private void HandleAcknowledgementMessageReceived(MessageFromMStoPA message)
    {
        Task.Run(async () =>
        {
            var e = new TransactionEngineConnectionEvent { EventType = TransactionEngineConnectionEventType.Ack, AckId = message.ackid };
            await this.teConnEventHandler.HandleMessageAsync(e, this).ConfigureAwait(false);
        });
    }

    private void HandleProtocolAdapterMessage(IConnectionInfo connection, MessageFromMStoPA message)
    {
        // Writing to the unbounded channel does not block, which keeps the receive callback short.
        // The reader loop picks the item up later.
        this.InChannel.Writer.TryWrite(new QueueItem() { message = message, Connection = connection });
        Log.Debug($"Received (from {connection.ToStringSafe()}) protocol adapter message");
    }

    private void AddCertificateDataToStateObject(X509Certificate2 certificate, X509Certificate2 rootCertificate)
    {
        // Client certificate record: the issuer is the component connected to, the protocol is
        // Ott, and the expiry is converted to UTC.
        stateObject.AddCertificateData(new CertificateData(
            Thumbprint: certificate.Thumbprint,
            IssuerComponentType: componentConnectedTo,
            ExpirationDateTime: certificate.NotAfter.ToUniversalTime(),
            CertificateType: CertificateType.Certificate,
            Protocol: Common.Certificate.Protocol.Ott,
            ConnectedComponentType: componentConnectedFrom,
            SystemProcessId: -1));

        // Root certificate record with Unknown component types and no protocol. Both records use
        // -1 as the process id.
        stateObject.AddCertificateData(new CertificateData(
            Thumbprint: rootCertificate.Thumbprint,
            IssuerComponentType: ComponentType.Unknown,
            ExpirationDateTime: rootCertificate.NotAfter.ToUniversalTime(),
            CertificateType: CertificateType.RootCertificate,
            Protocol: Common.Certificate.Protocol.None,
            ConnectedComponentType: ComponentType.Unknown,
            SystemProcessId: -1));
    }

    /// <summary>
    /// Pairs each queued message with the connection it arrived on.
    /// </summary>
    private struct QueueItem
    {
        public MessageFromMStoPA message;
        public IConnectionInfo Connection;
    }

    /// <inheritdoc/>
    public void AddListener(IMessageHandler listener, string eventName = null, Func<IListenerManager, EventArgs, Task> callback = null, int listenerPriorityForEvent = 0)
    {
        // Both casts are applied to the same object, so a listener must implement
        // IMessageHandler<InputNG> and IMessageHandler<TransactionEngineConnectionEvent>, or an
        // InvalidCastException is thrown. The eventName, callback and priority are ignored, and a
        // second call replaces the first listener.
        messageHandler = (IMessageHandler<InputNG>)listener;
        teConnEventHandler = (IMessageHandler<TransactionEngineConnectionEvent>)listener;
    }

    /// <inheritdoc/>
    public void RemoveListener(IMessageHandler listener, string eventName = null)
    {
        // Clears both handlers, whichever listener is passed.
        messageHandler = null;
        teConnEventHandler = null;
    }
}
