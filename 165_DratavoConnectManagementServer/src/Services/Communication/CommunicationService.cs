/*
 * Carries messages between the management server and the transaction engine in both directions.
 * Outgoing messages are wrapped as action requests and queued on the action scheduler; its
 * registered handler links the request ids to their result callback and hands the message to the
 * shared TSConnection. Incoming messages arrive through a callback registered on that connection,
 * are pushed into a priority queue, and are drained by one long-running worker that opens a
 * database context per message and passes it to the subscriber event matching the message's
 * populated field. RunAsync must run first: it registers both handlers, starts the engine, sends
 * protocol definitions and starts the worker, which Close or Dispose stops through a shared
 * cancellation token.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using Serilog;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.ProcessingPriorities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Scopes.ScopedServiceProviders.ActionScheduling;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.ProtocolDefinitions;
using Dratavo.Connect.ManagementServer.Services.ResourceManagement;
using Dratavo.Connect.ManagementServer.Services.SemanticEngine;
using Dratavo.Connect.Telemetry;
using Dratavo.Connect.TransactionEngine;
using Dratavo.Connect.TransactionEngine.Communication;
using Dratavo.Connect.TransactionEngine.Configurations;
using Dratavo.Connect.TransactionEngine.Connections;
using ProtocolDefinition = Dratavo.Connect.TransactionEngine.Communication.ProtocolDefinition;

namespace Dratavo.Connect.ManagementServer.Services.Communication;

public class CommunicationService : ICommunicationService, IDisposable
{
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Written by ProcessTransactionEngineMessage on the engine's callback and read by
    /// ProcessInQueueAsync. The type name indicates a single reader, and RunAsync starts exactly
    /// one consumer, so raising numThreads there would add readers to this queue.
    /// </summary>
    private readonly SingleReaderBlockingPriorityQueue<IncomingManagementServerMessage> trEngineIncomingMsgQueue = new();
    /// <summary>
    /// Shared by Close and the worker loop: the loop checks it before each dequeue and also passes
    /// its token to Dequeue.
    /// </summary>
    private readonly CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Stays null when no telemetry service is supplied, so every use goes through a
    /// null-conditional call.
    /// </summary>
    private readonly CommunicationServiceTeleHub teleHub;

    public CommunicationService(
        IMsDbContextFactory factory,
        IProtocolDefinitionService protocolDefinitionService,
        ITransactionEngine transactionEngine,
        IMsCertificateAccessorService certificateAccessorService,
        IActionScheduler actionScheduler,
        IActionResultTracker actionResultTracker,
        IResourceMonitor resourceMonitor,
        ISemanticEngineService semanticEngineService,
        ITelemetryService telemetryService)
    {
        Factory = factory;
        TransactionEngine = transactionEngine;
        ProtocolDefinitionService = protocolDefinitionService;
        // Comes from a static accessor rather than the constructor arguments, so handler
        // registrations land on a shared instance; Dispose removes this service's registration
        // again.
        TSConnection = TSConnection.GetInstance();
        CertificateAccessorService = certificateAccessorService;
        ActionScheduler = actionScheduler;
        ActionResultTracker = actionResultTracker;
        ResourceMonitor = resourceMonitor;
        cancellationTokenSource = new CancellationTokenSource();
        SemanticEngineService = semanticEngineService;
        teleHub = telemetryService?.GetTelemetryHub<CommunicationServiceTeleHub>(CommunicationServiceTeleHub.HubId);
    }

    #region Events

    /// <summary>
    /// These events are private and change only through the Register and UnRegister methods below;
    /// the worker reads them when it dispatches each message.
    /// </summary>
    private event ProtocolAdapterStateAsyncHandler_PaMsg? ProtocolAdapterStateAsyncHandler_PaMsg;
    private event NewDevicesHandler? NewDevicesHandler;
    private event ActionResponseAsyncHandler? ActionResponseAsyncHandler;
    /// <summary>
    /// Kept apart from ActionResponseAsyncHandler; the worker chooses between the two with
    /// ActionResponse.IsForDevice().
    /// </summary>
    private event ActionResponseAsyncHandler? DeviceActionResponseAsyncHandler;
    private event ApiRegisteredAsyncHandler? ApiRegisteredAsyncHandler;
    private event PACustomAlertAsyncHandler? PACustomAlertAsyncHandler;
    private event ProtocolAdapterHealthCheckStateHandler? ProtocolAdapterHealthCheckStateHandler;
    private event DataFileHandler? DataFileHandler;
    private event ProtocolAdapterRemoteControlHandler? ProtocolAdapterRemoteControlHandler;

    #endregion

    #region Properties

    private IMsDbContextFactory Factory { get; }
    private IProtocolDefinitionService ProtocolDefinitionService { get; }
    private TSConnection TSConnection { get; }
    private ITransactionEngine TransactionEngine { get; }
    private IMsCertificateAccessorService CertificateAccessorService { get; }
    private IActionScheduler ActionScheduler { get; }
    private IActionResultTracker ActionResultTracker { get; }
    private IResourceMonitor ResourceMonitor { get; }
    private ISemanticEngineService SemanticEngineService { get; }
    #endregion

    public async Task RunAsync()
    {
        // One handler serves all three request types, and it casts every request to
        // CommunicationActionFiringActionRequest, so any request enqueued under these ids must be
        // of that type or the cast throws.
        ActionScheduler.RegisterHandler(ActionSchedulerHandlerAsync,
            RequestTypeIds.CommunicationServiceAction,
            RequestTypeIds.CommunicationServiceActionFsRelated,
            RequestTypeIds.CommunicationServiceActionLimitedConnectivity);

        // Register the handler for the incoming messages.
        this.TSConnection.RegisterMsgToMSHandler(ProcessTransactionEngineMessage);

        // This context is used only to read protocol definitions during startup and is disposed
        // when the block ends.
        await using (var context = Factory.CreateNewApplicationDbContext())
        {
            var caCertificate = await CertificateAccessorService.FetchCaCertificate().ConfigureAwait(false);

            // The websocket certificate is looked up by the CA certificate's thumbprint, so the CA
            // fetch has to complete first.
            var wsCert = await CertificateAccessorService.FetchWebsocketCertificate(
                caCertificate.Thumbprint,
                MSParameterInfo.ComponentId,
                X509KeyStorageFlags.DefaultKeySet).ConfigureAwait(false);

            var teConfiguration = new Dratavo.Connect.TransactionEngine.Configurations.Configuration(
                caCertificate,
                wsCert,
                MSParameterInfo.ProtocolAdapterPort,
                MSParameterInfo.InactivityTimeoutDuration,
                MSParameterInfo.PongTimeoutDuration,
                MSParameterInfo.EnablePrintingOfPaStatistics,
                MSParameterInfo.PaStatisticsPrintingInterval,
                MSParameterInfo.TePaIncomingProcessingTasksPerCore);

            // The engine is started before the protocol definitions are queued for it.
            this.TransactionEngine.Run(teConfiguration);

            // This only enqueues the definitions on the action scheduler, so awaiting it does not
            // wait for delivery to the engine.
            await SendProtocolDefinitionsToTEAsync(context);
        }

        // Start MS incoming message queue processing threads
        const int numThreads = 1;
        Log.Information("Starting {NumThreads} MS queue processing threads", numThreads);
        for (var threadIdx = 1; threadIdx <= numThreads; threadIdx++)
        {
            // The returned task is not kept, so RunAsync completes as soon as the worker has
            // started; exceptions raised while handling a message are caught inside the loop.
            Task.Factory.StartNew(ProcessInQueueAsync, cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }

    /// <summary>
    /// Nothing is sent here: the message is queued as an action request, and the scheduler later
    /// calls ActionSchedulerHandlerAsync, which links resultCallback to the message's request ids.
    /// </summary>
    public async Task SendMsgToTransactionEngineAsync(IncomingTransactionEngineMessage msg, ActionResultCallback? resultCallback = null)
    {
        await ActionScheduler.EnqueueAsync(new CommunicationActionFiringActionRequest(msg, resultCallback, SemanticEngineService));
    }

    private async Task ActionSchedulerHandlerAsync(IActionRequest container)
    {
        var actionRequest = (CommunicationActionFiringActionRequest)container;
        // The callback is linked to the request ids before the message goes to TSConnection, so
        // the tracker already holds it by the time a response can come back.
        ActionResultTracker.LinkRequestIdsToResultCallback(actionRequest.Callback, actionRequest.Message.RequestIds);

        TSConnection.OnReceiveMSMessageStr(actionRequest.Message);
    }

    #region Connection Methods

    /// <summary>
    /// Delegates combine with +=, so registering the same handler twice makes it run twice, and
    /// each unregister removes one occurrence. When several async handlers are registered, Invoke
    /// runs all of them but returns only the last one's task, so the worker awaits just that one.
    /// </summary>
    public void RegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler)
    {
        this.ProtocolAdapterStateAsyncHandler_PaMsg += handler;
    }

    public void UnRegisterProtocolAdapterStateEventAsyncListener(ProtocolAdapterStateAsyncHandler_PaMsg handler)
    {
        this.ProtocolAdapterStateAsyncHandler_PaMsg -= handler;
    }

    public void RegisterNewDevicesEventListener(NewDevicesHandler handler)
    {
        this.NewDevicesHandler += handler;
    }

    public void UnRegisterNewDevicesEventListener(NewDevicesHandler handler)
    {
        this.NewDevicesHandler -= handler;
    }

    public void RegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler)
    {
        this.ActionResponseAsyncHandler += handler;
    }

    public void UnRegisterActionResponseEventAsyncListener(ActionResponseAsyncHandler handler)
    {
        this.ActionResponseAsyncHandler -= handler;
    }

    public void RegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler)
    {
        DeviceActionResponseAsyncHandler += handler;
    }

    public void UnRegisterDeviceActionResponseEventAsyncListener(ActionResponseAsyncHandler handler)
    {
        DeviceActionResponseAsyncHandler -= handler;
    }

    public void RegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler)
    {
        this.ApiRegisteredAsyncHandler += handler;
    }

    public void UnRegisterApiRegisteredEventAsyncListener(ApiRegisteredAsyncHandler handler)
    {
        this.ApiRegisteredAsyncHandler -= handler;
    }

    public void RegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler)
    {
        this.PACustomAlertAsyncHandler += handler;
    }

    public void UnRegisterPACustomAlertEventAsyncListener(PACustomAlertAsyncHandler handler)
    {
        this.PACustomAlertAsyncHandler -= handler;
    }

    public void RegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler)
    {
        this.ProtocolAdapterHealthCheckStateHandler += handler;
    }

    /// <inheritdoc />
    public void RegisterProtocolAdapterRemoteControlEventListener(ProtocolAdapterRemoteControlHandler handler)
    {
        this.ProtocolAdapterRemoteControlHandler += handler;
    }

    public void UnRegisterProtocolAdapterHealthCheckStateEventListener(ProtocolAdapterHealthCheckStateHandler handler)
    {
        this.ProtocolAdapterHealthCheckStateHandler -= handler;
    }

    public void RegisterDataFileEventListener(DataFileHandler handler)
    {
        this.DataFileHandler += handler;
    }

    public void UnRegisterDataFileEventListener(DataFileHandler handler)
    {
        this.DataFileHandler -= handler;
    }

    /// <summary>
    /// Stops the worker loop; handler registrations stay in place until Dispose.
    /// </summary>
    public void Close()
    {
        this.cancellationTokenSource.Cancel();
    }

    #endregion

    #region Certificates

    public List<Common.HealthCheck.CertificateData> GetCertificateList()
    {
        return this.TransactionEngine.GetCertificateList();
    }

    /// <summary>
    /// Builds the same engine configuration as RunAsync except for the supplied certificates, so
    /// parameter changes there should be mirrored here. The incoming-message handler is registered
    /// again after the restart.
    /// </summary>
    public void RestartPAConnection(X509Certificate2 caCert, X509Certificate2 cert)
    {
        Log.Debug("Restarting the PA Connection from Transaction engine");
        var configuration = new Dratavo.Connect.TransactionEngine.Configurations.Configuration(caCert, cert,
            MSParameterInfo.ProtocolAdapterPort,
            MSParameterInfo.InactivityTimeoutDuration,
            MSParameterInfo.PongTimeoutDuration,
            MSParameterInfo.EnablePrintingOfPaStatistics,
            MSParameterInfo.PaStatisticsPrintingInterval,
            MSParameterInfo.TePaIncomingProcessingTasksPerCore);
        this.TransactionEngine.RestartPAConnectionManager(configuration);
        // Register the handler for the incoming messages.
        this.TSConnection.RegisterMsgToMSHandler(ProcessTransactionEngineMessage);
    }

    #endregion

    /// <summary>
    /// Runs on the engine's callback and only enqueues, so database work and handlers run on the
    /// worker instead. Resources claimed here are released by the worker through ConsumedResources
    /// when the message is dequeued. A message with no priority gets PriorityDefault.Value, and the
    /// telemetry gauge is raised before the enqueue.
    /// </summary>
    private void ProcessTransactionEngineMessage(IncomingManagementServerMessage incomingMessage)
    {
        ResourceMonitor.ConsumeResourcesForMsIncomingQueueMessageIfRequired(incomingMessage);

        teleHub?.EnqueueMessage();
        this.trEngineIncomingMsgQueue.Enqueue(incomingMessage, incomingMessage.Priority ?? PriorityDefault.Value);
    }

    /// <summary>
    /// Builds one message holding every database protocol definition that ProtocolDefinitionService
    /// also resolves; rows it cannot resolve are skipped without a log entry. For example, three
    /// rows with two resolvable yield a message with two definitions, and with no rows a message
    /// with an empty list is still sent.
    /// </summary>
    private async Task SendProtocolDefinitionsToTEAsync(ApplicationDbContext context)
    {
        var protocolsDefMessage = new IncomingTransactionEngineMessage
            {
                Protocols = new Dratavo.Connect.TransactionEngine.Communication.ProtocolDefinitions(),
            };
        foreach (var protocolDefinitionFromDb in context.ProtocolDefinitions)
        {
            if (ProtocolDefinitionService.TryGetProtocolDefinition(protocolDefinitionFromDb.InternalId,
                    out var protocolDefinition))
            {
                // Id and Name come from the database row, while Domain and the profiles come from
                // the service's definition; ToList puts the device profiles into a new list for
                // the message.
                var transactionEngineProtocolDefinition = new ProtocolDefinition()
                {
                    Id = protocolDefinitionFromDb.InternalId,
                    Name = protocolDefinitionFromDb.Name,
                    Domain = protocolDefinition.Domain,
                    ProtocolProfile = protocolDefinition.ProtocolProfile,
                    DeviceProfiles = protocolDefinition.DeviceProfiles.ToList()
                };

                protocolsDefMessage.Protocols.Definitions.Add(transactionEngineProtocolDefinition);
            }
        }
        Log.Debug("Sending protocol defs to TE");
        await SendMsgToTransactionEngineAsync(protocolsDefMessage);
    }
    private async Task ProcessInQueueAsync()
    {
        while (!this.cancellationTokenSource.Token.IsCancellationRequested)
        {
            // Declared outside the try block so the finally block can dispose it; each iteration
            // starts with null.
            ApplicationDbContext? context = null;
            try
            {
                // Blocks until an item is available and also returns how many items remain, which
                // is logged as the queue size.
                var dequeueResult = this.trEngineIncomingMsgQueue.Dequeue(this.cancellationTokenSource.Token);
                // The gauge is decremented before the null check, so null items count as removed
                // too, matching their increment on enqueue.
                teleHub?.DequeueMessage();
                var incomingMessage = dequeueResult.item.Item;
                var queuesItemsCount = dequeueResult.remainingItemsCount;
                // A null item is skipped; continue still passes through the finally block, where
                // the context is still null.
                if (incomingMessage == null)
                {
                    continue;
                }

                // The resources claimed on enqueue are released as soon as the message leaves the
                // queue, before it is handled, so they cover only the time it waits in the queue.
                incomingMessage.ConsumedResources?.Dispose();

                var sw = new Stopwatch();
                sw.Start();

                // A fresh context per message is handed to whichever handler runs and is disposed
                // in finally even if the handler throws.
                context = Factory.CreateNewApplicationDbContext();

                if (incomingMessage.ActionResponse != null)
                {
                    Log.Information("Processing trid:{ActionResponseRequestId} did:{ActionResponseDeviceInternalId} mid:{ActionResponseActionId} queue size:{QueuesItemsCount}",
                        incomingMessage.ActionResponse?.RequestId,
                        incomingMessage.ActionResponse?.DeviceInternalId,
                        incomingMessage.ActionResponse.ActionId,
                        queuesItemsCount);

                    Log.WithContextParams(transactionId: (int)incomingMessage.ActionResponse?.RequestId, deviceId: incomingMessage.ActionResponse?.DeviceInternalId).Debug("Processing {IncomingManagementServerMessage} queue size: {QueuesItemsCount}", incomingMessage, queuesItemsCount);

                    // Work around for PA bug to set connected state pa action response correctly.
                    if (incomingMessage.ActionResponse.ErrorCode == (uint)ErrorCodes.RestartRequired &&
                        incomingMessage.ActionResponse.ConnectionStatusEvent == ConnectionStatusEvent.None)
                    {
                        // The response is changed before dispatch, so every action response
                        // handler receives the ConnectedMessage status for this case.
                        incomingMessage.ActionResponse.ConnectionStatusEvent = ConnectionStatusEvent.ConnectedMessage;
                    }
                }
                else if (incomingMessage.NewDevices != null)
                {
                    Log.Information("Processing {IncomingManagementServerMessage} queue size: {QueuesItemsCount}", incomingMessage, queuesItemsCount);
                }
                else
                {
                    Log.Debug("Processing {IncomingManagementServerMessage} queue size: {QueuesItemsCount}", incomingMessage, queuesItemsCount);
                }

                // Only the first populated field in this order is dispatched. A message carrying
                // both DataFileMessage and ActionResponse goes to the data file handler, which
                // receives the response as an argument; one carrying NewDevices and an
                // ActionResponse reaches only the new devices handler.
                if (incomingMessage.NewDevices != null)
                {
                    // The event is copied to a local before the null check so a concurrent
                    // unregister between check and call cannot leave a null delegate.
                    var newDevicesHandler = this.NewDevicesHandler;
                    if (newDevicesHandler != null)
                        await newDevicesHandler.Invoke(incomingMessage.NewDevices).ConfigureAwait(false);
                }
                else if (incomingMessage.ProtocolAdapterState != null)
                {
                    var protocolAdapterStateEventHandler = this.ProtocolAdapterStateAsyncHandler_PaMsg;
                    if (protocolAdapterStateEventHandler != null)
                        await protocolAdapterStateEventHandler.Invoke(context, incomingMessage.ProtocolAdapterState).ConfigureAwait(false);
                }
                else if (incomingMessage.DataFileMessage != null)
                {
                    var dataFileEventHandler = this.DataFileHandler;
                    if (dataFileEventHandler != null)
                        await dataFileEventHandler.Invoke(context, incomingMessage.DataFileMessage, incomingMessage.ActionResponse).ConfigureAwait(false);
                }
                else if (incomingMessage.ActionResponse != null)
                {
                    if (incomingMessage.ActionResponse.IsForDevice())
                    {
                        if(this.DeviceActionResponseAsyncHandler != null)
                            await this.DeviceActionResponseAsyncHandler.Invoke(context, incomingMessage.ActionResponse);
                    }
                    else
                    {
                        if(this.ActionResponseAsyncHandler != null)
                            await this.ActionResponseAsyncHandler.Invoke(context, incomingMessage.ActionResponse);
                    }
                }
                else if (incomingMessage.ApiRegistered != null)
                {
                    var apiRegisteredEventHandler = this.ApiRegisteredAsyncHandler;
                    if (apiRegisteredEventHandler != null)
                        await apiRegisteredEventHandler.Invoke(context, incomingMessage.ApiRegistered).ConfigureAwait(false);
                }
                else if (incomingMessage.PACustomAlert != null)
                {
                    var customAlertEventHandler = this.PACustomAlertAsyncHandler;
                    if (customAlertEventHandler != null)
                        await customAlertEventHandler.Invoke(context, incomingMessage.PACustomAlert).ConfigureAwait(false);
                }
                else if (incomingMessage.ProtocolAdapterHealthCheckState != null)
                {
                    var protocolAdapterHealthCheckStateHandler = this.ProtocolAdapterHealthCheckStateHandler;
                    // Invoked without await, so the loop moves to the next message as soon as
                    // Invoke returns.
                    protocolAdapterHealthCheckStateHandler?.Invoke(context, incomingMessage.ProtocolAdapterHealthCheckState);
                }
                else if (incomingMessage.ProtocolAdapterRemoteControlResponse != null)
                {
                    this.ProtocolAdapterRemoteControlHandler?.Invoke(context, incomingMessage.ProtocolAdapterRemoteControlResponse);
                }

                // The measured time runs from after the resource release through dispatch,
                // excluding the wait in Dequeue.
                sw.Stop();

                if (incomingMessage.ActionResponse != null)
                {
                    Log.WithContextParams(
                                   transactionId: (int)incomingMessage.ActionResponse?.RequestId,
                                   deviceId: incomingMessage.ActionResponse?.DeviceInternalId,
                                   priority: (byte?)incomingMessage.ActionResponse?.Priority)
                               .Information("Processing RequestId:{ActionResponseRequestId} took {SwElapsedMilliseconds} ms", incomingMessage.ActionResponse.RequestId, sw.ElapsedMilliseconds);
                }
                else
                {
                    Log.Information("Processing took {SwElapsedMilliseconds} ms", sw.ElapsedMilliseconds);
                }
                incomingMessage = null;
                sw = null;
            }
            catch (Exception ex)
            {
                // Any exception from dequeuing or a handler is logged and the loop carries on with
                // the next message; the finally block still disposes the context.
                Log.Error(ex, "Exception - {ExMessage}", ex.Message);
            }
            finally
            {
                if (context != null)
                    await context.DisposeAsync();
            }
        }
    }

    public void DisconnectProtocolAdapter(string protocolAdapterInternalId)
    {
        this.TransactionEngine.DisconnectProtocolAdapter(protocolAdapterInternalId);
    }

    /// <summary>
    /// Cancels the worker first, then removes the connection callback so no new messages reach the
    /// queue; messages still queued are left unprocessed once the worker stops. Setting the events
    /// to null drops every subscriber of the events listed.
    /// </summary>
    public void Dispose()
    {
        Close();
        this.TSConnection.UnRegisterMsgToMSHandler(ProcessTransactionEngineMessage);
        this.ProtocolAdapterStateAsyncHandler_PaMsg = null;
        this.NewDevicesHandler = null;
        this.ActionResponseAsyncHandler = null;
        this.ApiRegisteredAsyncHandler = null;
        this.PACustomAlertAsyncHandler = null;
        this.ProtocolAdapterHealthCheckStateHandler = null;
    }

}

/// <summary>
/// Publishes the incoming queue length as a telemetry gauge under HubId, updated by the service on
/// each enqueue and dequeue.
/// </summary>
public class CommunicationServiceTeleHub : TelemetryHub
{
    public const string HubId = "CommunicationService";
    /// <summary>
    /// Assigned in OnActivate; EnqueueMessage and DequeueMessage call it directly, so they rely on
    /// activation having happened first.
    /// </summary>
    private ICounterMetricTracker? queueSize;
    public override string Id => HubId;

    protected override void OnActivate()
    {
        // A gauge can go up and down, so it shows the current queue length: three enqueues
        // followed by one dequeue leave it at 2.
        this.queueSize = this.BuildSimpleCounterMetric("IncomingMessageQueue", MetricsTypes.Gauge);
    }

    public void EnqueueMessage()
    {
        this.queueSize.Increment();
    }
    
    public void DequeueMessage()
    {
        this.queueSize.Decrement();
    }
}
