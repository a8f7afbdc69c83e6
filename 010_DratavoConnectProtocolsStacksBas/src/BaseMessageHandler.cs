/*
 * Receives batches of adapter messages, splits them into one message per request id, and runs each
 * through a fixed chain: adapter-level actions, then protocol actions that need loaded API
 * definitions, then the chained handler of the base class. Replies are sent back over the
 * transaction engine or print server connection, after a check that the request has not expired
 * meanwhile. Besides routing, the class keeps multi-step workflows whose state lives in the shared
 * state object: certificate deployment and timed activation, cluster role switches under a
 * semaphore, and a self-update that downloads, verifies, extracts and launches an installer before
 * exiting the process. Init must run before any message is handled, because it creates the expiry
 * tracker that every request uses.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Compression;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.Definitions.DataTypes;
using Dratavo.Connect.Common.Definitions.FileStoreModels;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using Dratavo.Connect.Protocols.Stacks.Base.ParserObjects;
using Dratavo.Connect.Protocols.Stacks.Base.Statistics;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;
using Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;
using PayloadParser = Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser;

namespace Dratavo.Connect.Protocols.Stacks.Base
{
    public abstract partial class BaseMessageHandler<TApiDefinitions, TMessageDefinition> : BaseLinkedHandler, IMessageHandler<InputNG>, IMessageHandler, IMessageHandler<ServerConnectionEvent> where TApiDefinitions : BaseApiDefinitions<TMessageDefinition>
    {
        protected const int ServiceMessageDegreeOfParallelism = 2;

        /// <summary>
        /// Static fields of a generic class exist once per constructed type, so each closed
        /// BaseMessageHandler&lt;TApiDefinitions, TMessageDefinition&gt; gets its own logger, named
        /// after the type whose static initializer runs this line.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodInfo.GetCurrentMethod().DeclaringType);

        protected static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

        /// <summary>
        /// Count of one, so only one ClearOneTimeInitSettingsAsync call at a time can test the
        /// one-time settings and delete the persisted config value.
        /// </summary>
        private SemaphoreSlim ClearOneTimeInitSettingsSync { get; } = new SemaphoreSlim(1, 1);

        /// <summary>
        /// UpdatePAFromInstallerPackageAsync treats a true result from SetValue(true) as an update
        /// already running and refuses a second one; the toggle is reset only when processing
        /// fails, because a successful run ends the process.
        /// </summary>
        private InterlockedToggle UpdateFromInstallerPackageInProgress { get; } = new();

        /// <summary>
        /// Caps how many per-request ProcessLightMessageAsync calls HandleMessageAsync runs at once
        /// for a batch with several request ids; a batch of ten ids is processed at most four at a
        /// time.
        /// </summary>
        protected ParallelOptions ParallelOptions { get; } = new()
        {
            MaxDegreeOfParallelism = 4
        };

        /// <summary>
        /// The backoff set up here is what a version-mismatched initialization message triggers
        /// through its OnResponseSentCallback, so a rejected handshake leads to a delayed reconnect
        /// rather than a tight loop.
        /// </summary>
        protected BaseMessageHandler(BaseStateObject stateObject)
        {
            this.StateObject = stateObject;
            // Before each attempt the transaction engine connection is closed, and on each
            // scheduled retry it is initialized and started again; the null-conditional calls make
            // a retry a no-op while no connection has been added through AddConnection.
            this.StateObject.DelayedReconnectToTransactionEngine = new ExponentialBackoff(new ExponentialBackoffConfig
            {
                OnRetryScheduled = () =>
                {
                    this.TEConnection?.Init();
                    this.TEConnection?.Start();
                },
                OnBeforeAttempt = () => this.TEConnection?.Close()
            });
        }

        /// <summary>
        /// Shared state (definitions, settings, certificate queue, cluster settings, file store
        /// module) read and written by every workflow in this class.
        /// </summary>
        private BaseStateObject StateObject { get; }

        /// <summary>
        /// Assigned by AddConnection and cleared by RemoveConnection; sends go through a
        /// null-conditional call, so a reply routed here while it is null is dropped without an
        /// error.
        /// </summary>
        protected IConnection<InputNG> TEConnection { get; set; }

        protected IConnection<InputNG> PSConnection { get; set; }

        /// <summary>
        /// Created only in Init; ProcessConnectMessageAsync registers each request's expiry here
        /// and the reply paths dispose the entry, so both halves depend on Init having run first.
        /// </summary>
        protected MessageExpirationHandler MessageExpirationHandler { get; private set; }

        /// <summary>
        /// Cancellation token source that cancels when the protocol adapter is shutting down.
        /// </summary>
        protected CancellationTokenSource MainHandlerCts { get; private set; }

        protected abstract Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(ConcurrentDictionary<string, HealthCheckState> state);

        protected abstract BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg);

        /// <summary>
        /// Called after the shared ClusterRole has already been set to the new role; returning
        /// false or throwing makes ProcessClusterRoleChangeAsync put the previous role back.
        /// </summary>
        protected abstract Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole);

        /// <summary>
        /// Its result is returned unchanged as the reply to a ChangeAssignedDevices message.
        /// </summary>
        protected abstract Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo);

        /// <summary>
        /// Number of queued activation entries that share one root thumbprint needed before the
        /// activation timer starts; the root certificate itself counts, so the default of two is
        /// met by one leaf plus its root.
        /// </summary>
        protected virtual int ExpectedNumberOfCertificates => 2;

        protected abstract object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg);

        protected abstract BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg);

        /// <summary>
        /// A successful result leads to the definition-specific checks in
        /// ProcessProtocolDefinitionsDuringInitialization, and its UnreachableApiInstanceAddresses
        /// are copied to the final reply; an unsuccessful result becomes the reply as it is.
        /// </summary>
        protected abstract Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, TApiDefinitions apiDefinitions, object registrationSettings);

        /// <summary>
        /// Runs both on a repeated initialization for definitions already loaded and after a first
        /// successful load, so it has to tolerate being called many times for the same API.
        /// </summary>
        protected abstract Task FinalizeInitializingProtocolAsync(InputNG msg, TApiDefinitions apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings);

        protected abstract SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<bool> ValidateRegistrationAsync(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings);

        /// <summary>
        /// Receives a reply already holding ApiId, the instance id taken from ApiIpAddress and the
        /// request's TransactionId, and returns the message that is actually sent back.
        /// </summary>
        protected abstract InputNG FinalizeCreatingRegistrationResponse(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings, InputNG rmsg);

        protected abstract Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, TApiDefinitions apiDefinitions);

        protected abstract Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, TApiDefinitions apiDefinitions);

        /// <summary>
        /// Reached from HandleAsync only after both the API definitions and the message definition
        /// for msg.MessageId were found.
        /// </summary>
        protected abstract Task<InputNG> ProcessDeviceActionAsync(InputNG msg, TApiDefinitions apiDefinitions, TMessageDefinition messageDefinition);

        /// <summary>
        /// Returns false only when the batch cannot be dispatched at all (mismatched id lists or an
        /// exception escaping dispatch); otherwise each request is processed and answered on its
        /// own.
        /// </summary>
        public async Task<bool> HandleMessageAsync(InputNG batchMsg, IListenerManager sender)
        {
            try
            {
                batchMsg = this.ModifyBatchInputMessageBeforeHandling(batchMsg);
                // Device ids come from the list if present, else from the single DeviceId, else
                // null; a batch with DeviceId "d1" and no list yields ["d1"], and one with neither
                // yields null, meaning requests without a device.
                var deviceIds = batchMsg.DeviceIdList ?? (batchMsg.DeviceId != null ? [batchMsg.DeviceId] : null);
                // With no TransactionIdList the single TransactionId forms a one-element list, so
                // at least one request is always processed per batch.
                var requestIds = batchMsg.TransactionIdList ?? [batchMsg.TransactionId];

                // Each request id is paired with the device id at the same index, so the lists
                // must match in length; three device ids against two request ids rejects the whole
                // batch.
                if (deviceIds != null && deviceIds.Length != requestIds.Count)
                {
                    Log.Error($"Cannot execute command: The count of device ids ({deviceIds.Length}) and request ids ({requestIds.Count}) are not same for the message: {batchMsg}");
                    return false;
                }

                if (Log.IsDebugEnabled)
                {
                    Log.Debug($"Processing message batch {batchMsg}, operation ID: {batchMsg.OperationId ?? "-"}, request IDs: {string.Join(',', requestIds)}, device IDs: {batchMsg.DeviceIdListString}");
                }
                else
                {
                    Log.Info($"Processing message batch {batchMsg}");
                }

                // Bulk handling is off unless a derived class overrides
                // CanMessageBeProcessedInBulk; then the entire batch goes to
                // ProcessBulkMessageAsync and no per-request split happens here.
                if (this.CanMessageBeProcessedInBulk(batchMsg))
                {
                    await this.ProcessBulkMessageAsync(batchMsg, requestIds, deviceIds).ConfigureAwait(false);
                }
                else if (requestIds.Count == 1)
                {
                    // The single-request case skips Parallel.ForEachAsync and its scheduling
                    // overhead.
                    await this.ProcessLightMessageAsync(batchMsg, requestIds[0], deviceIds?[0]).ConfigureAwait(false);
                }
                else
                {
                    // Each tuple pairs a request id with the device id at the same index, or null
                    // when there are no device ids; every iteration builds its own message copy in
                    // ProcessLightMessageAsync, so parallel requests do not share a mutable
                    // message.
                    await Parallel.ForEachAsync(
                        requestIds.Select((rid, idx) => (rid, did: deviceIds?[idx])),
                        this.ParallelOptions,
                        async (tuple, _) => await this.ProcessLightMessageAsync(batchMsg, tuple.rid, tuple.did).ConfigureAwait(false)).ConfigureAwait(false);
                }

                // Exceptions from ProcessConnectMessageAsync are turned into error replies inside
                // ProcessLightMessageAsync, so true here means the batch was dispatched, not that
                // every request succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // Catches anything escaping dispatch, including an exception rethrown out of the
                // parallel loop, and reports the batch as failed.
                Log.Error($"Command failed with exception", ex);
                return false;
            }
        }

        /// <summary>
        /// Hook applied before the id lists are read, so an override can change TransactionIdList
        /// or DeviceIdList and thereby how the batch is split.
        /// </summary>
        protected virtual InputNG ModifyBatchInputMessageBeforeHandling(InputNG batchMsg)
        {
            return batchMsg;
        }

        protected virtual bool CanMessageBeProcessedInBulk(InputNG batchMsg)
        {
            return false;
        }

        // ReSharper disable once UnusedParameter.Global
        protected virtual async Task ProcessBulkMessageAsync(InputNG batchMsg, IList<uint> requestIds, IList<string> deviceIds)
        {
        }

        /// <summary>
        /// Processes one request: copies the batch message for that request and device, runs the
        /// handler chain, records statistics, and sends any reply unless the request has expired
        /// meanwhile.
        /// </summary>
        private async Task ProcessLightMessageAsync(InputNG batchMsg, uint requestId, string deviceId)
        {
            // BuildForNewMessage produces a separate message so that setting TransactionId and
            // DeviceId here does not touch the batch or the copies used by parallel iterations.
            var msg = InputNG.BuildForNewMessage(batchMsg);
            msg.TransactionId = requestId;
            msg.DeviceId = deviceId;

            // Start and complete are signalled in pairs around the processing, and completion is
            // signalled even when processing threw, since the catch below does not leave the
            // method.
            StatisticsService.Instance.SignalRequestProcessingStart();

            var requestProcessingTimeSw = Stopwatch.StartNew();

            InputNG rmsg;
            try
            {
                Log.Info($"Processing message {msg.MessageId} for trid:{requestId}, did:{deviceId}");
                rmsg = await this.ProcessConnectMessageAsync(msg).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Command failed with exception", ex);
                // A failed request still gets an error reply carrying the exception text, sent
                // through the same expiry check and routing as a normal reply.
                rmsg = Error(ex.Message);
            }

            requestProcessingTimeSw.Stop();

            StatisticsService.Instance.SignalRequestProcessingComplete();
            StatisticsService.Instance.SignalRequestProcessingTime(requestProcessingTimeSw.TotalMilliseconds());

            // A null reply, or one without MessageId, means the chain produced nothing to send
            // inline, as when a handler replied by itself or no handler matched.
            if (rmsg?.MessageId != null)
            {
                rmsg.AssignMissingPropertiesFromIncomingMessage(msg);
                rmsg.PAtoMSMessageMetrics?.SignalResponseOrAlertMessageProcessingCompleted(requestId);

                // Disposes the expiry entry added in ProcessConnectMessageAsync; when the request
                // has already passed its expiry time the reply is dropped and counted as a timeout
                // instead of being sent.
                if (this.MessageExpirationHandler.DisposeInfoAndCheckIfExpired(requestId, out _))
                {
                    Log.Error($"Dropping transaction {requestId} with message ID: {batchMsg.MessageId} from device: {deviceId} since the response was received after expiration time");
                    StatisticsService.Instance.SignalTransactionTimeout();

                    return;
                }

                // The callback runs only after the send, so work it triggers, such as the delayed
                // reconnect scheduled for an outdated initialization message, starts after the
                // error reply has gone out.
                this.SendResponseToServerConnectionHandler(rmsg, msg, this);
                rmsg.OnResponseSentCallback?.Invoke();
            }
            else
            {
                Log.Debug($"No inline response for message {batchMsg.MessageId} with trid:{requestId}");
            }
        }

        /// <summary>
        /// With no incoming message the print server override in
        /// SendResponseToServerConnectionHandler never applies, so routing depends only on
        /// connectionType or the reply's own connection info.
        /// </summary>
        protected void SendToServerConnectionHandler(InputNG rmsg, IMessageHandler sender, ConnectionType? connectionType = null)
        {
            this.SendResponseToServerConnectionHandler(rmsg, null, sender, connectionType);
        }

        protected void SendResponseToServerConnectionHandler(InputNG rmsg, InputNG iMsg, IMessageHandler sender, ConnectionType? connectionType = null)
        {
            // Routing priority is an explicit connectionType, then the origin recorded on the
            // reply, then the default origin type.
            connectionType ??= rmsg.Connection?.OriginConnectionType ?? ConnectionInfo.Default.OriginConnectionType;

            // A request that arrived over a print server connection is always answered there, even
            // over an explicit connectionType; the reply takes the request's TransactionId and
            // connection so it reaches the same print server session.
            if (iMsg?.Connection?.OriginConnectionType is ConnectionType.PrintServer)
            {
                connectionType = ConnectionType.PrintServer;
                rmsg.TransactionId = iMsg.TransactionId;
                rmsg.Connection = iMsg.Connection;
            }

            // Any connection type other than the two held by this handler is logged and the reply
            // is dropped.
            switch (connectionType)
            {
                case ConnectionType.TransactionEngine:
                    this.TEConnection?.Send(rmsg, sender);
                    break;
                case ConnectionType.PrintServer:
                    this.PSConnection?.Send(rmsg, sender);
                    break;
                default:
                    Log.Warn($"Cannot send message to connection type {connectionType} because it is unexpected by this handler");
                    break;
            }
        }

        /// <summary>
        /// Reply path for device actions answered outside the inline flow; it applies the same
        /// expiry check and routing as ProcessLightMessageAsync, and a null reply is ignored.
        /// </summary>
        protected async Task SendDeviceActionResponseAsync(InputNG rmsg, InputNG msg)
        {
            try
            {
                if (rmsg != null)
                {
                    rmsg.AssignMissingPropertiesFromIncomingMessage(msg);
                    if (this.MessageExpirationHandler.DisposeInfoAndCheckIfExpired(rmsg.TransactionId, out _))
                    {
                        Log.Error($"Dropping transaction {rmsg.TransactionId} with message ID: {rmsg.MessageId} from device: {rmsg.DeviceId} since the response was received after expiration time");
                        StatisticsService.Instance.SignalTransactionTimeout();

                        return;
                    }

                    this.SendResponseToServerConnectionHandler(rmsg, msg, this);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Exception when sending device action response {rmsg?.MessageId}", ex);
            }
        }

        private async Task<InputNG> ProcessConnectMessageAsync(InputNG msg)
        {
            // Every request gets an expiry entry except one with TransactionId 0 on a DirectPrint
            // adapter; a TransactionId of 0 on any other purpose is still registered.
            if (msg.TransactionId != 0 || this.StateObject.PaPurpose != ProtocolAdapterPurpose.DirectPrint) 
            {
                this.MessageExpirationHandler.Add(msg.TransactionId, new MessageExpirationInfo(msg.UnixTransactionExpiryTime, msg.Connection));
            }

            // Each stage returns null for a message it does not handle, so the first non-null
            // reply wins: adapter-level actions, then protocol actions, then the chained handler.
            var pm1 = await this.ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false);
            if (pm1 != null)
            {
                return pm1;
            }

            var pm2 = await this.ProcessProtocolActionAsync(msg).ConfigureAwait(false);
            if (pm2 != null)
            {
                return pm2;
            }

            return await this.HandleChainedRequestAsync(msg);
        }

        /// <summary>
        /// Dispatches on MessageId to the adapter-level actions; any other id yields null so
        /// ProcessConnectMessageAsync continues with protocol actions.
        /// </summary>
        protected virtual async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
        {
            return msg.MessageId switch
            {
                "SyncManagementServersList" => this.ProcessMsListMessage(msg),
                "FileStoreInfo" => await this.ProcessUpdateFileStoreInfoAsync(msg).ConfigureAwait(false),
                "GetHealthState" => await this.ProcessHealthCheckAsync(msg).ConfigureAwait(false),
                "DeployCertificate" => await this.DeployCertificateAsync(msg).ConfigureAwait(false),
                "ActivateCertificate" => this.ActivateCertificate(msg),
                "CancelCertificateActivation" => this.CancelActivateCertificate(msg),
                "ChangeClusterSettings" => await this.ChangeClusterSettingsAsync(msg).ConfigureAwait(false),
                "ChangeAssignedDevices" => await this.ChangeAssignedDevicesAsync(msg).ConfigureAwait(false),
                "UpdatePAFromPortableInstaller" => await this.UpdatePAFromInstallerPackageAsync(msg).ConfigureAwait(false),
                "SyncPrintServersList" => await this.ProcessPrintServerListMessageAsync(msg).ConfigureAwait(false),
                _ => null
            };
        }

        private InputNG ProcessMsListMessage(InputNG msg)
        {
            // The transaction engine connection must be a TransactionEngineConnectionNG; any other
            // type makes the cast throw, and the exception becomes an error reply in
            // ProcessLightMessageAsync.
            var teConnection = (TransactionEngineConnectionNG)this.TEConnection;
            // The connection's update method is passed as a callback, so the helper parses the
            // server list and applies it to the connection; its boolean result decides between a
            // success and an error reply.
            var success = SyncServerListMessageProcessingHelper.ProcessMsListMessage(msg.Resource, msg.TransactionId, teConnection.UpdateConnectionsCollection);
            var message = success ? "Success" : "Error";
            var type = success ? PAToMSMessageType.SuccessResponse : PAToMSMessageType.ErrorResponse;
            return new InputNG(message, type)
            {
                TransactionId = msg.TransactionId
            };
        }

        private async Task<InputNG> ProcessPrintServerListMessageAsync(InputNG msg)
        {
            // Returning null here does not end processing: ProcessConnectMessageAsync continues
            // with protocol actions and then the chained handler.
            if (this.StateObject.PaPurpose != ProtocolAdapterPurpose.DirectPrint)
            {
                Log.Warn($"Received {msg.MessageId} but this PA is purpose is {this.StateObject.PaPurpose}");
                return null;
            }

            if (this.PSConnection is not PrintServerConnection psConnection)
            {
                Log.Warn($"Received {msg.MessageId} but connection to PrintServer is not initialized");
                return null;
            }

            // Same flow as the management server list, but the print server connection receives
            // the update and the reply keeps the request's connection info.
            var success = SyncServerListMessageProcessingHelper.ProcessPsListMessage(msg.Resource, msg.TransactionId, psConnection.UpdateConnectionsCollection);
            var message = success ? "Success" : "Error";
            var type = success ? PAToMSMessageType.SuccessResponse : PAToMSMessageType.ErrorResponse;
            return new InputNG(message, msg.Connection, type)
            {
                TransactionId = msg.TransactionId
            };
        }

        private async Task<InputNG> ProcessHealthCheckAsync(InputNG msg)
        {
            // The whole state dictionary, keyed by component id, becomes the JSON resource of a
            // HealthState reply.
            var jsonState = JsonSerializer.SerializeToNode(await this.BuildHealthCheckStateAsync().ConfigureAwait(false), JsonSerializerOptions);

            return new InputNG("HealthState")
            {
                TransactionId = msg.TransactionId,
                Resource = jsonState
            };
        }

        private async Task<ConcurrentDictionary<string, HealthCheckState>> BuildHealthCheckStateAsync()
        {
            // Starts from the adapter's own entry, which reports failure until at least one API
            // definition is loaded, then lets the derived class add or change entries.
            var state = new ConcurrentDictionary<string, HealthCheckState>();

            var certs = this.StateObject.GetCertificateList();
            var paState = new HealthCheckState
            {
                Status = false,
                ComponentType = this.StateObject.PaComponentType,
                ComponentId = this.StateObject.ComponentId,
                Name = null,
                ErrorMessage = "No definitions found",
                Address = this.StateObject.IpAddress,
                CertificateList = certs
            };

            // Count is a nullable int; when the dictionary is null the comparison with zero is
            // false, so the entry keeps Status false and "No definitions found".
            var count = this.StateObject.ApiDefinitionsDictionary?.Count;
            if (count > 0)
            {
                paState.Status = true;
                paState.ErrorMessage = null;
                paState.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
            }

            state[this.StateObject.ComponentId] = paState;

            return await this.FinalizeBuildingHealthCheckStateAsync(state).ConfigureAwait(false);
        }

        private async Task<InputNG> DeployCertificateAsync(InputNG msg)
        {
            try
            {
                // Any parse failure, a null resource, a missing certificate or invalid data ends
                // in an error reply through the catch below rather than an exception.
                var certInfo = JsonSerializer.Deserialize<CertificateInfo>(msg.Resource, JsonSerializerOptions);
                if (!CertificateUtilities.IsValidCertificateData(certInfo.Certificate.ContentFromBase64ToBytes(), certInfo.Password, certInfo.Thumbprint))
                {
                    return Error($"Invalid certificate {certInfo.Thumbprint}, ignored");
                }

                return await this.SaveCertificateForComponentAsync(certInfo).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return Error($"Certificate deployment failed: {e.Message}");
            }
        }

        /// <summary>
        /// Overridable so an adapter can accept certificates meant for other components; the base
        /// accepts only its own component type.
        /// </summary>
        protected virtual bool IsValidCertificateDestinationComponent(ComponentType certComponent)
        {
            return certComponent == this.StateObject.PaComponentType;
        }

        private async Task<InputNG> SaveCertificateForComponentAsync(CertificateInfo certInfo)
        {
            if (!this.IsValidCertificateDestinationComponent(certInfo.Component))
            {
                return Error($"Invalid destination component {certInfo.Component}, ignored");
            }

            // Certificates are stored per thumbprint and protected with the config data protector;
            // ActivateCertificate later loads them back by the same thumbprint.
            var store = new CertificateStore(certInfo.Thumbprint, ConfigEncryptionUtility.Instance.ConfigDataProtector);
            store.Save(certInfo);

            var rmsgText = $"Certificate {certInfo.Thumbprint} deployed";
            Log.Info(rmsgText);

            return Success(rmsgText);
        }

        /// <summary>
        /// Queues a deployed leaf certificate and its root for activation, and once enough
        /// certificates share that root, starts a one-shot timer that calls ActivateCertificates;
        /// every accepted request gets a success reply whether or not the timer started.
        /// </summary>
        private InputNG ActivateCertificate(InputNG msg)
        {
            try
            {
                var certInfo = JsonSerializer.Deserialize<CertificateActivationCancellationInfo>(msg.Resource, JsonSerializerOptions);
                // The timeout becomes the timer interval, so zero or negative values are rejected
                // before anything is queued.
                if (certInfo.TimeoutInMs <= 0)
                {
                    return Error($"Invalid wait time for certificate {certInfo.Thumbprint}, ignored");
                }

                if (!this.IsValidCertificateDestinationComponent(certInfo.Component))
                {
                    return Error($"Invalid destination component {certInfo.Component}, ignored");
                }

                var dataProtector = ConfigEncryptionUtility.Instance.ConfigDataProtector;
                var certificateLoader = new CertificateStore(certInfo.Thumbprint, dataProtector);
                var rootCertificateLoader = new CertificateStore(certInfo.RootCertificateThumbprint, dataProtector);

                var certificateInfo = certificateLoader.Load();
                var rootCertificateInfo = rootCertificateLoader.Load();

                // Loaded exportable so that WriteCertificateDataToFile can later export it,
                // private key included, to a pfx file.
                var cert = new X509Certificate2(certificateInfo.Certificate.ContentFromBase64ToBytes(), certificateInfo.Password, X509KeyStorageFlags.Exportable);
                if (cert.Thumbprint != certInfo.Thumbprint)
                {
                    return Error($"Certificate {certInfo.Thumbprint} is not found");
                }

                var rootCert = new X509Certificate2(rootCertificateInfo.Certificate.ContentFromBase64ToBytes(), rootCertificateInfo.Password, X509KeyStorageFlags.Exportable);
                if (rootCertificateInfo.Thumbprint != certInfo.RootCertificateThumbprint)
                {
                    return Error($"Root certificate {certInfo.Thumbprint} is not found");
                }

                // The queue is keyed by thumbprint and TryAdd keeps the first entry, so repeating
                // the same request does not raise the count used below.
                this.StateObject.ActivateCertificateQueue.TryAdd(cert.Thumbprint, new CertificateActivationDto
                    {
                        Certificate = cert,
                        Password = certificateInfo.Password,
                        RootThumbprint = certInfo.RootCertificateThumbprint,
                        ComponentConnectedTo = certInfo.ComponentConnectedTo,
                        ComponentConnectedFrom = certInfo.Component
                    });

                // The root entry carries no ComponentConnectedTo, so ActivateCertificates cannot
                // mistake it for the management server certificate.
                this.StateObject.ActivateCertificateQueue.TryAdd(rootCert.Thumbprint, new CertificateActivationDto
                    {
                        Certificate = rootCert,
                        Password = rootCertificateInfo.Password,
                        RootThumbprint = certInfo.RootCertificateThumbprint
                    });

                // Counts every queued entry with this root thumbprint, the root included; with the
                // default of two, one leaf plus its root starts activation, while an adapter
                // expecting three waits for a second leaf request under the same root.
                var certsOfCurrentRootCount = this.StateObject.ActivateCertificateQueue.Values.Count(x => x.RootThumbprint == certInfo.RootCertificateThumbprint);
                var countInfo = $"Expected count = {this.ExpectedNumberOfCertificates}; Actual count = {certsOfCurrentRootCount}";
                if (certsOfCurrentRootCount < this.ExpectedNumberOfCertificates)
                {
                    Log.Debug($"Waiting for more certificates. {countInfo}");
                }
                else
                {
                    // Only the first request that reaches the expected count starts the timer;
                    // later ones while the flag is set just log.
                    if (this.StateObject.IsCertificateActivationInProgress)
                    {
                        Log.Debug("Activation has already been started by a different request.");
                    }
                    else
                    {
                        this.StateObject.IsCertificateActivationInProgress.SetValue(true);

                        Log.Debug($"Certificate activation started. {countInfo}");

                        // AutoReset false makes the timer fire a single time, so activation runs
                        // once per started timer.
                        this.StateObject.MsCertificateActivationTimer = new System.Timers.Timer { AutoReset = false };

                        // A small offset is added to the time in case a channel gets there prior.
                        // It's not a full proof solution. The ultimate solution is to send message to all the subscribed Connectors (Channels, TP & API Service) when cert activation finishes.
                        var delay = certInfo.TimeoutInMs + 5;
                        this.StateObject.MsCertificateActivationTimer.Interval = delay;
                        Log.Debug($"Delay in ms = {delay}");

                        // Elapsed runs on a thread pool thread separate from the message that
                        // started it, so ActivateCertificates reports its outcome only through
                        // logs and the shared flag.
                        this.StateObject.MsCertificateActivationTimer.Elapsed += (_, _) => ActivateCertificates(certInfo.RootCertificateThumbprint);
                        this.StateObject.MsCertificateActivationTimer.Start();
                    }
                }

                var rmsgText = $"Certificate {certInfo.Thumbprint} ready to activate in {certInfo.TimeoutInMs} ms";
                Log.Info(rmsgText);

                return Success(rmsgText);
            }
            catch (Exception e)
            {
                return Error($"Certificate activation failed: {e.Message}");
            }
        }

        /// <summary>
        /// Runs from the activation timer: picks the root, the management server certificate and an
        /// optional third certificate from the queue, reconnects with the new certificates, writes
        /// them to disk and updates the config; the queue is cleared only when all of this
        /// succeeds.
        /// </summary>
        private void ActivateCertificates(string rootThumbprint)
        {
            try
            {
                Log.Debug("Finished waiting, proceeding to activation");

                var certs = this.StateObject.ActivateCertificateQueue.Values.Where(x => x.RootThumbprint == rootThumbprint).ToList();

                // Missing the root or the management server certificate aborts without touching
                // connections or config, and the finally block still releases the activation flag.
                var root = certs.FirstOrDefault(x => x.IsRoot);
                if (root == null)
                {
                    Log.Debug("Root certificate is not available. Aborting the activation");
                    return;
                }

                var websocket = certs.FirstOrDefault(x => x.ComponentConnectedTo == ComponentType.ManagementServer);
                if (websocket == null)
                {
                    Log.Debug("Websocket certificate is not available. Aborting the activation");
                    return;
                }

                // Any queued certificate under this root that is neither the root nor the
                // management server one; it is null when only those two were queued.
                var receiptURLCert = certs.FirstOrDefault(x => x.Certificate.Thumbprint != root.Certificate.Thumbprint && x.Certificate.Thumbprint != websocket.Certificate.Thumbprint);

                // Connections are reinitialized before anything is written to disk, so they
                // already use the new certificates when the file writes or config update later
                // fail.
                this.ActivateNewCertificateAndReloadTEConnection(websocket.Certificate, root.Certificate);
                this.ActivateNewCertificateAndReloadPSConnection(websocket.Certificate, root.Certificate);

                Log.Info($"New connection established");

                // The file paths are filled with null when a write fails; the activation then
                // fails before the config update and the queue is kept.
                WritePublicCertificateDataToFile(root.Certificate, out var rootCertDestination);
                WriteCertificateDataToFile(websocket.Certificate, websocket.Password, out var certDestination);
                if (rootCertDestination == null || certDestination == null)
                {
                    throw new IOException("Failed to write certificate files");
                }
                // In the base implementation only a certificate connected to the management server
                // changes the config, so the optional third certificate below leaves it unchanged
                // unless a derived class overrides this method.
                this.FinalizeCertificateActivationAndUpdateAppSettings(
                    websocket.Certificate,
                    certDestination,
                    websocket.Password,
                    root.Certificate,
                    rootCertDestination,
                    websocket.ComponentConnectedTo,
                    websocket.ComponentConnectedFrom);

                // The third certificate's file path is passed on without a null check, unlike the
                // first two.
                if (receiptURLCert != null)
                {
                    WriteCertificateDataToFile(receiptURLCert.Certificate, receiptURLCert.Password, out var receiptUrlCertDestination);
                    this.FinalizeCertificateActivationAndUpdateAppSettings(
                        receiptURLCert.Certificate,
                        receiptUrlCertDestination,
                        receiptURLCert.Password,
                        root.Certificate,
                        rootCertDestination,
                        receiptURLCert.ComponentConnectedTo,
                        receiptURLCert.ComponentConnectedFrom);
                }

                // Clearing after success lets the next activation start from an empty queue; on an
                // exception the catch skips this line and the queued entries stay.
                this.StateObject.ActivateCertificateQueue.Clear();
            }
            catch (Exception e)
            {
                Log.Error($"Certificate activation failed", e);
            }
            finally
            {
                Log.Debug("Releasing activation flag");
                // Runs on success, failure and abort alike, so a new activation can be started
                // afterwards.
                this.StateObject.IsCertificateActivationInProgress.SetValue(false);
            }
        }

        /// <summary>
        /// The cast requires a TransactionEngineConnectionNG; the log client is also given the new
        /// root so its connection trusts the same chain.
        /// </summary>
        private void ActivateNewCertificateAndReloadTEConnection(X509Certificate2 cert, X509Certificate2 rootCert)
        {
            var teConnection = (TransactionEngineConnectionNG)this.TEConnection;

            Log.Info($"Trying to open new connection(s) to MS(s): {teConnection.ServerInfo}");

            teConnection.ReinitializeWithNewCertificates(rootCert, cert);
            teConnection.Start();

            GlobalLogManager.SetLsClientRootCertificate(rootCert);
        }

        /// <summary>
        /// Skipped when no print server connection of the expected type is held.
        /// </summary>
        private void ActivateNewCertificateAndReloadPSConnection(X509Certificate2 cert, X509Certificate2 rootCert)
        {
            if (this.PSConnection is PrintServerConnection psConnection)
            {
                Log.Info($"Trying to open new connection(s) to PS(s): {psConnection.ServerInfo}");

                psConnection.ReinitializeWithNewCertificates(rootCert, cert);
                psConnection.Start();
            }
        }

        /// <summary>
        /// certDestination starts as null and is set just before the write; exceptions from any
        /// step are logged and not rethrown, so callers check the out value.
        /// </summary>
        protected static void WriteCertificateDataToFile(X509Certificate2 cert, string certPassword, out string certDestination)
        {
            certDestination = null;
            try
            {
                Log.Debug($"Storing certificate {cert.Thumbprint} to file");

                var directoryPath = Paths.GetCertificateDirectoryPath();

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                certDestination = Paths.GetCertificateFilePath(fileName: $"{cert.Thumbprint}.pfx");
                // The pfx file, named after the thumbprint, is protected with the certificate's
                // password and replaces any file already at that path.
                File.WriteAllBytes(certDestination, cert.Export(X509ContentType.Pfx, certPassword));

                Log.Debug($"Successfully stored certificate {cert.Thumbprint} to file");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to write certificate {cert?.Thumbprint} to file", ex);
            }
        }

        /// <summary>
        /// Same flow as WriteCertificateDataToFile, but exports only the public certificate to a
        /// .cer file, so no password is needed.
        /// </summary>
        protected static void WritePublicCertificateDataToFile(X509Certificate2 cert, out string certDestination)
        {
            certDestination = null;
            try
            {
                Log.Debug($"Storing certificate {cert.Thumbprint} to file");

                var directoryPath = Paths.GetCertificateDirectoryPath();

                if (!Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                certDestination = Paths.GetCertificateFilePath(fileName: $"{cert.Thumbprint}.cer");
                File.WriteAllBytes(certDestination, cert.Export(X509ContentType.Cert));

                Log.Debug($"Successfully stored certificate {cert.Thumbprint} to file");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to write certificate {cert?.Thumbprint} to file", ex);
            }
        }

        /// <summary>
        /// Rethrows after logging, which makes ActivateCertificates stop before clearing its queue.
        /// </summary>
        protected virtual void FinalizeCertificateActivationAndUpdateAppSettings(X509Certificate2 cert, string certDestination, string certPassword, X509Certificate2 rootCert, string rootCertDestination, ComponentType componentConnectedTo, ComponentType componentConnectedFrom)
        {
            try
            {
                if (componentConnectedTo == ComponentType.ManagementServer)
                {
                    Log.Debug($"Updating app settings configuration with new MS certificates");
                    // The config stores both file paths and the certificate password encrypted
                    // with the config encryption utility, never the plain password.
                    var newConfigValues = new Dictionary<string, string>
                        {
                            {
                                "cert", certDestination
                            },
                            {
                                "cacert", rootCertDestination
                            },
                            { "certPasswordSecured", ConfigEncryptionUtility.Instance.EncryptConfigValue(certPassword) }
                        };

                    GlobalConfigHelper.Instance.SetConfigValues(newConfigValues);
                    
                    Log.Debug($"Successfully updated app settings configuration with new MS certificates");
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Updating app settings configuration for certificates {cert?.Thumbprint} and {rootCert?.Thumbprint} failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Cancels a pending activation: requires the leaf or root thumbprint to be queued, then
        /// stops the timer, releases the flag and empties the whole queue.
        /// </summary>
        private InputNG CancelActivateCertificate(InputNG msg)
        {
            try
            {
                var certInfo = JsonSerializer.Deserialize<CertificateActivationCancellationInfo>(msg.Resource, JsonSerializerOptions);
                // Compares directly with the adapter's own component type instead of going through
                // IsValidCertificateDestinationComponent.
                if (certInfo.Component != this.StateObject.PaComponentType)
                {
                    return Error($"Invalid destination component {certInfo.Component}, ignored");
                }
                
                if (this.StateObject.ActivateCertificateQueue.Where(x => x.Key == certInfo.Thumbprint || x.Key == certInfo.RootCertificateThumbprint).ToList().Count == 0)
                {
                    return Error($"Certificate activation cancellation failed, no switchover detected");
                }

                this.StateObject.MsCertificateActivationTimer.Stop();
                this.StateObject.IsCertificateActivationInProgress.SetValue(false);

                this.StateObject.ActivateCertificateQueue.Clear();

                var rmsgText = $"Certificate {certInfo.Thumbprint} activation cancelled successfully";
                Log.Info(rmsgText);

                return Success(rmsgText);
            }
            catch (Exception e)
            {
                return Error($"Certificate activation cancellation failed: {e.Message}");
            }
        }

        private async Task<InputNG> ChangeClusterSettingsAsync(InputNG msg)
        {
            // A null ClusterSettings marks a standalone adapter, which rejects role changes.
            if (this.StateObject.ClusterSettings == null)
            {
                return Error("A protocol adapter that's not part of a cluster cannot change its cluster role");
            }

            var newClusterSettings = this.GetClusterSettingsFromClusterRoleChangeMessage(msg);
            if (newClusterSettings == null)
            {
                return Error("Unable to parse new cluster settings");
            }

            return await this.ProcessClusterRoleChangeAsync(newClusterSettings).ConfigureAwait(false);
        }

        /// <summary>
        /// Applies a role change only when the role differs and the new settings are strictly
        /// newer; the role is rolled back on failure and the timestamp is stored only on success.
        /// </summary>
        private async Task<InputNG> ProcessClusterRoleChangeAsync(BaseClusterSettingsNG newClusterSettings)
        {
            // Use semaphore to ensure that inline switches by the web app don't conflict with messages from the cluster
            await this.StateObject.ClusterRoleChangeSemaphore.WaitAsync().ConfigureAwait(false);

            // Reads the settings after the semaphore is taken, so two concurrent changes compare
            // against each other's result instead of a stale value.
            var currentClusterSettings = this.StateObject.ClusterSettings;
            var clusterRoleBeforeChange = currentClusterSettings.ClusterRole;

            try
            {
                if (clusterRoleBeforeChange == newClusterSettings.ClusterRole)
                {
                    return Success($"New cluster protocol adapter role {newClusterSettings.ClusterRole} is the same as the current cluster role; skipping");
                }

                // Equal timestamps also count as out of date; settings stamped 10:00 are skipped
                // when the current ones are stamped 10:00 or later.
                if (currentClusterSettings.LastUpdateTimeUtc >= newClusterSettings.LastUpdateTimeUtc)
                {
                    return Success($"New cluster protocol adapter role created at {newClusterSettings.LastUpdateTimeUtc} is out of date compared to the current cluster role, which was last updated with a role created at {currentClusterSettings.LastUpdateTimeUtc}; skipping");
                }

                Log.Info($"Updating cluster protocol adapter role from {clusterRoleBeforeChange} to {newClusterSettings.ClusterRole}");

                // Set before TryChangeClusterRoleAsync so the derived implementation already sees
                // the new role in the shared settings.
                currentClusterSettings.ClusterRole = newClusterSettings.ClusterRole;

                if (!await this.TryChangeClusterRoleAsync(newClusterSettings, clusterRoleBeforeChange).ConfigureAwait(false))
                {
                    currentClusterSettings.ClusterRole = clusterRoleBeforeChange;
                    return Error($"Unable to update cluster protocol adapter role from {clusterRoleBeforeChange} to {newClusterSettings.ClusterRole}");
                }

                // The timestamp advances only after a successful switch, so a failed change does
                // not block a retry with the same settings.
                currentClusterSettings.LastUpdateTimeUtc = newClusterSettings.LastUpdateTimeUtc;

                var responseText = $"Successfully updated cluster protocol adapter role to {newClusterSettings.ClusterRole}";
                Log.Debug(responseText);
                return Success(responseText);
            }
            catch (Exception ex)
            {
                currentClusterSettings.ClusterRole = clusterRoleBeforeChange;
                return Error("Exception encountered when changing cluster role", ex);
            }
            finally
            {
                // Released in finally so a failed or skipped change never leaves later changes
                // waiting.
                this.StateObject.ClusterRoleChangeSemaphore.Release();
            }
        }

        private async Task<InputNG> ChangeAssignedDevicesAsync(InputNG msg)
        {
            // The assigned devices arrive as a prefixed JSON string inside the AssignedDevicesJson
            // property; a null resource passes null on, and a null parse result gives an error
            // reply.
            var assignedDeviceInfo = JsonParserUtils.DeserializePrefixedJsonObjectString<ClusterAssignedDeviceInfoMessage>(msg.Resource?.GetValueOrDefault<string>("AssignedDevicesJson", JsonSerializerOptions));
            if (assignedDeviceInfo == null)
            {
                return Error("Unable to parse new assigned device info");
            }

            return await this.ProcessAssignedDeviceChangeAsync(assignedDeviceInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Self-update: validates certificates, downloads and decrypts the installer package,
        /// extracts and checks it, writes the root certificate beside it, starts the installer,
        /// replies, and exits the process. Each failure returns an error reply and frees the
        /// toggle.
        /// </summary>
        private async Task<InputNG> UpdatePAFromInstallerPackageAsync(InputNG msg)
        {
            // The executable name differs by platform because only Windows uses an .exe extension.
            var portableInstallerExecutableName = OperatingSystem.IsWindows() ? "Dratavo.Connect.SilentInstaller.exe" : "Dratavo.Connect.SilentInstaller";

            Log.Info("Starting to process portable installer update message");
            
            // A second update request while one is running is refused at once, before any file or
            // network work.
            if (this.UpdateFromInstallerPackageInProgress.SetValue(true))
            {
                return Error("An action to run a portable installer is already in progress");
            }

            // Read in the finally block: only a fully started update leaves the in-progress toggle
            // set.
            var messageProcessingSuccess = false;

            try
            {
                /*
                 *
                 * GET INFO FROM MESSAGE
                 *
                 */

                var updateInfo = JsonSerializer.Deserialize<UpdatePAFromInstallerMessage>(msg.Resource, JsonSerializerOptions);
                FileStoreType portableInstallerPackageInfo = updateInfo.InstallerPackage;
                var encryptionKey = updateInfo.EncryptionKey;
                FileType newConnectRootCertificate = updateInfo.ConnectRootCertificate;
                var newConnectRootCertificatePassword = updateInfo.ConnectRootCertificatePassword;
                FileType fileStoreRootCertificate = updateInfo.FileStoreRootCertificate;
                
                // The active management server address and port and the log client host and port
                // are passed to the installer, so the updated component can reconnect to the same
                // servers.
                var activeMsConnectionInfo = ((TransactionEngineConnectionNG)this.TEConnection).GetActiveConnectionInfo();
                var lsUri = new Uri(GlobalLogManager.GetLsClient().Address);

                /*
                 *
                 * VALIDATION
                 *
                 */

                if (newConnectRootCertificate == null || string.IsNullOrWhiteSpace(newConnectRootCertificate.Content))
                {
                    // The second argument asks the error reply to be logged.
                    return Error("Unable to run portable installer: Failed to read Connect root certificate", true);
                }

                if (fileStoreRootCertificate == null || string.IsNullOrWhiteSpace(fileStoreRootCertificate.Content))
                {
                    return Error("Unable to run portable installer: Failed to read File Store root certificate", true);
                }

                Log.Info("Validating Connect root certificate for installer update");
                var newConnectRootCertificateBytes = newConnectRootCertificate.ContentFromBase64ToBytes();

                try
                {
                    // Building the certificate only checks that the bytes and password can be
                    // loaded; the object is discarded. Only a CryptographicException is handled
                    // here, and anything else goes to the outer catch.
                    _ = new X509Certificate2(newConnectRootCertificateBytes, newConnectRootCertificatePassword);
                }
                catch (CryptographicException e)
                {
                    return Error("Unable to run portable installer: Failed to validate Connect root certificate:", e);
                }
                
                // The file store root certificate is set before the download so the file store
                // module can use it for the request that follows.
                this.StateObject.FileStoreModule.SetFileStoreRootCertificateData(fileStoreRootCertificate);
                var verificationTask = await this.GetAndVerifyPortableInstallerPackageFromFileStoreAsync(portableInstallerPackageInfo, encryptionKey).ConfigureAwait(false);
                if (!verificationTask.success)
                {
                    return Error(verificationTask.error, true);
                }

                /*
                 *
                 * HANDLE DISK OPERATIONS
                 *
                 */

                var portableInstallerExtractPath = Paths.GetPathForPortableInstaller();

                // Leftovers from an earlier run, logs included, are removed before extraction; a
                // non-log file that cannot be deleted stops the update.
                if (BaseMessageHandler<TApiDefinitions, TMessageDefinition>.RemovePortableInstallerFilesFromDisk(false) == false) /* Remove previous installer if it still exists */
                {
                    return Error("Unable to run portable installer: Failed to remove previous installer files from disk", true);
                }
                
                if (!Directory.Exists(portableInstallerExtractPath))
                {
                    try
                    {
                        Directory.CreateDirectory(portableInstallerExtractPath);
                    }
                    catch (Exception e)
                    {
                        return Error($"Unable to run portable installer: Failed to create installer directory at {portableInstallerExtractPath}: {e.Message}", true);
                    }
                }

                // Free space must reach three times the decrypted package length to cover the
                // package plus its extracted files; a 100 MB package needs at least 300 MB free on
                // that drive.
                var checkDiskSpaceResult = BaseMessageHandler<TApiDefinitions, TMessageDefinition>.CheckDiskSpaceForPortableInstaller(portableInstallerExtractPath, 3, verificationTask.stream.Length); // Makes sure there's enough disk space for installer package & extraction
                if (!checkDiskSpaceResult.result)
                {
                    return Error(checkDiskSpaceResult.error, true);
                }

                Log.Info($"Extracting portable installer contents to {portableInstallerExtractPath}");
                try
                {
                    // Extraction overwrites existing files, so files left in the directory are
                    // replaced by the package's versions.
                    ZipFile.ExtractToDirectory(verificationTask.stream, portableInstallerExtractPath, Encoding.UTF8, overwriteFiles: true);
                }
                catch (Exception e)
                {
                    return Error($"Unable to run portable installer: Failed to extract installer contents to disk at {portableInstallerExtractPath}: {e.Message}", true);
                }

                /* Verify installer files */
                Log.Info($"Validate files of the portable installer at {portableInstallerExtractPath}");
                try
                {
                    // The extracted binaries are checked by the embedded resource manager before
                    // anything from the package is run.
                    if (!new EmbeddedResourceManager().ValidatePaPortableInstallerFiles(portableInstallerExtractPath))
                    {
                        return Error("Portable installer does not have valid binaries of Protocol Adapters", true);
                    }
                }
                catch (Exception e)
                {
                    return Error($"Unable to validate files of a portable installer: {e.Message}", true);
                }

                // The installer is pointed to this file by path, so the root certificate is
                // written inside the extraction directory under a fixed name.
                var connectRootCertPath = Path.Combine(portableInstallerExtractPath, "system_root.pfx");
                Log.Debug($"Writing Connect root certificate to {connectRootCertPath}");
                try
                {
                    await File.WriteAllBytesAsync(connectRootCertPath, newConnectRootCertificateBytes).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    return Error($"Unable to run portable installer: Failed to write Connect root certificate to file at {connectRootCertPath}: {e.Message}", true);
                }

                /*
                 *
                 * RUN INSTALLER PROCESS
                 *
                 */

                var portableInstallerExePath = Path.Combine(portableInstallerExtractPath, portableInstallerExecutableName);
                // A package that extracted without the expected silent installer executable is
                // rejected before any process is started.
                if (!File.Exists(portableInstallerExePath))
                {
                    return Error("Unable to run portable installer: Failed to find silent installer executable", true);
                }

                // The installer gets a ten-second startup delay, which gives this process time to
                // send its reply and exit first.
                if (!await this.RunPortableInstallerProcessAsync(portableInstallerExePath, connectRootCertPath, newConnectRootCertificatePassword, activeMsConnectionInfo.ServerAddr, activeMsConnectionInfo.ServerPort, lsUri.Host, lsUri.Port, 10).ConfigureAwait(false))
                {
                    return Error("Could not start the installer process");
                }

                // Set before replying so the finally block keeps the in-progress toggle set while
                // the process shuts down.
                messageProcessingSuccess = true;
                var rmsg = Success("Started protocol adapter update from installer package");
                rmsg.AssignMissingPropertiesFromIncomingMessage(msg);
                // This reply is sent directly instead of being returned, because the process is
                // about to exit and the method will not return a reply through the normal path.
                this.SendResponseToServerConnectionHandler(rmsg, msg, this);

                // Still have to give PA time to send rmsg to TE before starting portable installer (shutting down PA),
                // and by the time the PA shuts down the update is already running in parallel anyway,
                // so the wait after this can stay quite short
                await QuitAsync(5);
                
                // Environment.Exit in QuitAsync ends the process, so this null is normally never
                // seen; if it were, ProcessConnectMessageAsync would go on to the protocol
                // actions.
                return null;
            }
            catch (Exception e)
            {
                // Any unexpected exception, such as an unparsable resource or a failed connection
                // cast, becomes an error reply carrying the exception.
                return Error("Exception when verifying portable installer info", e);
            }
            finally
            {
                // Frees the toggle for every path that did not start the installer, including
                // early error returns and exceptions.
                if (!messageProcessingSuccess)
                {
                    this.UpdateFromInstallerPackageInProgress.SetValue(false);
                }
            }
        }

        private async Task<(bool success, Stream stream, string error)> GetAndVerifyPortableInstallerPackageFromFileStoreAsync(FileStoreType installerPackageInfo, string encryptionKey)
        {
            /* Get package from File Store */
            Log.Info($"Downloading portable installer package {installerPackageInfo.Sha256Hash} (size: {Math.Round(installerPackageInfo.Size / 1024d /1024, 1, MidpointRounding.AwayFromZero)} MB) from File Store...");

            // The download gets the expected hash and a configured timeout; a null stream means it
            // failed and ends the update. The MB figure in the log above divides by 1024 twice and
            // rounds to one decimal, so 5,242,880 bytes shows as 5.0 MB.
            var installerPackageStreamEncrypted = await this.StateObject.FileStoreModule.GetFileAsync(installerPackageInfo.Url, installerPackageInfo.Sha256Hash, this.StateObject.InstallerPackageDownloadTimeoutSeconds).ConfigureAwait(false);
            if (installerPackageStreamEncrypted == null)
            {
                return (false, null, "Unable to run portable installer: Failed to download installer package from File Store");
            }
            
            Log.Info($"Finished downloading portable installer package {installerPackageInfo.Sha256Hash} from File Store");

            // The hash is computed over the encrypted bytes as downloaded, before decryption, and
            // compared as an exact string with the expected value.
            var actualSha256Hash = HashHelper.ComputeSha256Hash(installerPackageStreamEncrypted);

            if (actualSha256Hash != installerPackageInfo.Sha256Hash)
            {
                return (false, null, $"Unable to run portable installer: Installer package hash mismatch (expected: {installerPackageInfo.Sha256Hash}, actual: {actualSha256Hash})");
            }

            // Hashing read the stream to its end, so it is rewound before decryption reads it
            // again.
            installerPackageStreamEncrypted.Position = 0;

            /* Decrypt package */
            var encryptor = new NgAESDataProtector("decrypt installer package", Convert.FromBase64String(encryptionKey));
            // The key arrives base64-encoded in the message; a malformed key throws and reaches
            // the outer catch of UpdatePAFromInstallerPackageAsync.
            var installerPackageStreamDecrypted = await encryptor.DecryptFromStreamAsync(installerPackageStreamEncrypted).ConfigureAwait(false);

            // A null or empty result counts as failed decryption, so an empty package never
            // reaches extraction.
            if (installerPackageStreamDecrypted == null || installerPackageStreamDecrypted.Length == 0)
            {
                return (false, null, "Unable to run portable installer: Failed to decrypt installer package");
            }
            
            return (true, installerPackageStreamDecrypted, null);
        }

        private static (bool result, string error) CheckDiskSpaceForPortableInstaller(string portableInstallerPath, int diskSpaceRequirementMultiplier, long installerPackageLength)
        {
            Log.Info("Checking available disk space for portable installer package");
            // Free space is read from the drive holding the root of the extraction path, not from
            // the directory itself.
            var drive = new DriveInfo(Path.GetPathRoot(portableInstallerPath));
            var availableSpace = drive.AvailableFreeSpace;
            var requiredSpace = installerPackageLength * diskSpaceRequirementMultiplier;
            if (availableSpace < requiredSpace)
            {
                return (false, $"Unable to run portable installer: Insufficient disk space (required: {Math.Round(requiredSpace / 1024d /1024, 1, MidpointRounding.AwayFromZero)} MB)");
            }

            return (true, null);
        }

        /// <summary>
        /// Builds the silent installer command line as space-separated key=value switches;
        /// overridable so adapters can change or add switches. The service name tells the installer
        /// which component to update.
        /// </summary>
        protected virtual string CreatePortableInstallerArgs(string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds)
        {
            return $"-updateSingleComponent={GlobalServiceNameHelper.ServiceName} " +
                   $"-rootCertificateFilePath={connectRootCertificatePath} " +
                   $"-rootCertificatePassword={connectRootCertificatePassword} " +
                   $"-paConnectToMsIp={serverAddress} " +
                   $"-paConnectToMsPort={serverPort} " +
                   $"-logServiceIp={lsAddress} " +
                   $"-logServicePort={lsPort} " +
                   $"-startupDelaySeconds={timeDelaySeconds}";
        }

        /// <summary>
        /// Starts the installer without waiting for it: on Windows as a separate process, elsewhere
        /// as a systemd unit after granting execute permission. A null process, an empty unit name
        /// or any exception yields false.
        /// </summary>
        private async Task<bool> RunPortableInstallerProcessAsync(string installerExecutablePath, string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds)
        {
            try
            {
                Log.Info($"Starting portable installer process in {timeDelaySeconds} seconds...");

                var silentInstallerArgs = this.CreatePortableInstallerArgs(connectRootCertificatePath, connectRootCertificatePassword, serverAddress, serverPort, lsAddress, lsPort, timeDelaySeconds);

                if (OperatingSystem.IsWindows())
                {
                    var installProcess = await ShellExecute.StartNonBlockingProcessAsync(installerExecutablePath, silentInstallerArgs);
                    if (installProcess == null)
                    {
                        Log.Error("Failed to start the installer process");
                        return false;
                    }
                    Log.Error($"Successfully started portable installer process. Process ID: {installProcess.Id}, Process Name: {installProcess.ProcessName}, Start Time: {installProcess.StartTime}");
                }
                else
                {
                    // The extracted binary is given execute permission first so the systemd unit
                    // can run it.
                    FileSystem.GiveEveryoneExecutePermission(installerExecutablePath);
                    var unitName = await ShellExecute.StartProcessAsSystemdUnitAsync(installerExecutablePath, silentInstallerArgs);
                    if (string.IsNullOrEmpty(unitName))
                    {
                        Log.Error("Failed to start the installer process");
                        return false;
                    }
                    Log.Error($"Successfully started portable installer process as Systemd unit = {unitName}");
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception when starting installer process", e);
                return false;
            }
        }

        /// <summary>
        /// Waits so replies already handed to the connections can be sent, then ends the process
        /// with exit code zero; the method never returns normally.
        /// </summary>
        private static async Task QuitAsync(int delaySeconds)
        {
            Log.Info($"Stopping PA in {delaySeconds}");
            await Task.Delay(delaySeconds * 1000).ConfigureAwait(false);
            Environment.Exit(0);
        }
        
        /// <summary>
        /// Removes leftover installer files; keepLogs true is used at Init and false before a new
        /// run. Failing to delete a log file only warns, while failing on any other file makes the
        /// method return false.
        /// </summary>
        private static bool RemovePortableInstallerFilesFromDisk(bool keepLogs)
        {
            try
            {
                Log.Debug("Checking if portable installer files can be removed from disk...");
                var portableInstallerPath = Paths.GetPathForPortableInstaller();
                if (!Directory.Exists(portableInstallerPath))
                {
                    Log.Debug("No portable installer files to remove");
                    return true;
                }

                var filesInInstallerDir = Directory.EnumerateFiles(portableInstallerPath, "*", SearchOption.AllDirectories);

                if (keepLogs)
                {
                    // Log files are filtered out before deletion, so with keepLogs a run's logs
                    // survive the startup cleanup.
                    filesInInstallerDir = filesInInstallerDir.Where(f => !f.EndsWith(".log"));
                }
                
                foreach (var file in filesInInstallerDir)
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        if (file.EndsWith(".log"))
                        {
                            Log.Warn($"Unable to remove existing portable installer log file {file} from disk: {ex.Message}");
                        }
                        else
                        {
                            throw;
                        }
                    }
                }

                // Only immediate subdirectories that are now empty are deleted; the installer
                // directory itself stays, and a subdirectory holding only empty subdirectories is
                // kept because it still has entries.
                var directoriesToRemove = Directory.GetDirectories(portableInstallerPath).Where(d => Directory.GetFileSystemEntries(d).Length == 0);
                foreach (var directory in directoriesToRemove)
                {
                    Directory.Delete(directory);
                }
                
                Log.Debug($"Successfully ensured portable installer files were removed from disk ({(keepLogs ? "excluding" : "including")} logs)");
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Exception when removing portable installer files from disk", e);
                return false;
            }
        }

        private async Task<InputNG> ProcessUpdateFileStoreInfoAsync(InputNG msg)
        {
            // The certificate is read from the RootCertificateFile property; a missing property or
            // blank content gives an error reply and leaves the module unchanged.
            var fsCert = msg.Resource.GetValueOrDefault<FileType>("RootCertificateFile", JsonSerializerOptions);
            if (fsCert == null || string.IsNullOrWhiteSpace(fsCert.Content))
            {
                return Error("Failed to read File Store info");
            }

            this.StateObject.FileStoreModule.SetFileStoreRootCertificateData(fsCert);
            return Success("Successfully updated File Store info");
        }

        /// <summary>
        /// Handles messages that belong to one API: the initialization handshake first, then the
        /// messages that need loaded definitions for msg.ApiId; null for anything else lets
        /// ProcessConnectMessageAsync move on to the chained handler.
        /// </summary>
        protected virtual async Task<InputNG> ProcessProtocolActionAsync(InputNG msg)
        {
            if (msg.MessageId == "InitializeProtocol4")
            {
                return await this.ProcessInitializeProtocolAsync(msg).ConfigureAwait(false);
            }

            // Any other InitializeProtocol version is refused; for "InitializeProtocol3" the
            // slices after the prefix give expected "4" and actual "3". The reply schedules a
            // delayed reconnect once it has been sent.
            if (msg.MessageId.StartsWith("InitializeProtocol"))
            {
                var apiMessageVersion = "InitializeProtocol".Length;
                var errorMessage = $"Initialization message has a version mismatch relative to the protocol adapter " +
                                   $"(expected version: {"InitializeProtocol4"[apiMessageVersion..]}, actual: {msg.MessageId[apiMessageVersion..]}). " +
                                   $"One of the installed components is out of date";

                var responseMsg = Error(errorMessage, true);
                responseMsg.OnResponseSentCallback = this.StateObject.DelayedReconnectToTransactionEngine.Schedule;
                return responseMsg;
            }

            // Print traffic on a DirectPrint adapter without an API id skips the definition lookup
            // and goes straight to the chained handler.
            if (string.IsNullOrEmpty(msg.ApiId) && this.StateObject.PaPurpose == ProtocolAdapterPurpose.DirectPrint)
            {
                return null;
            }

            var apiDefinitions = this.StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId);
            if (apiDefinitions == null)
            {
                // A message for an API whose definitions are not loaded gets an error reply here
                // instead of reaching the chained handler.
                return Error($"API definitions for protocol id {msg.ApiId} not found");
            }

            // Message ids not listed here return null and go on to the chained handler.
            return msg.MessageId switch
            {
                "RegisterAPI" => await this.ProcessRegistrationAsync(msg, apiDefinitions).ConfigureAwait(false),
                "UnregisterAPI" => await this.ProcessUnregistrationAsync(msg, apiDefinitions).ConfigureAwait(false),
                "DiscoverDevices" => await this.ProcessDiscoverDevicesAsync(msg, apiDefinitions).ConfigureAwait(false),
                "SearchNewDevices" => await this.ProcessSearchNewDevicesAsync(msg, apiDefinitions).ConfigureAwait(false),
                "BulkImportDevices" => await this.ProcessBulkImportDevicesAsync(msg, apiDefinitions).ConfigureAwait(false),
                "CheckDevicesConnectivity" => await this.ProcessCheckDevicesConnectivityAsync(msg, apiDefinitions).ConfigureAwait(false),
                "UpdateConnectRootCertificateForProtocolInstance" => await this.UpdateConnectRootCertificateForProtocolInstanceAsync(msg, apiDefinitions),
                "UpdateFileStoreRootCertificateForProtocolInstance" => await this.UpdateFileStoreRootCertificateForProtocolInstanceAsync(msg, apiDefinitions),
                _ => null
            };
        }

        /// <summary>
        /// Parses the initialization payload, extracts the definitions file, registration and
        /// cluster settings and tenant id, and leaves the decision to ValidateInitializationAsync;
        /// any exception becomes an initialization error reporting that definitions were not
        /// processed.
        /// </summary>
        private async Task<InputNG> ProcessInitializeProtocolAsync(InputNG msg)
        {
            try
            {
                var initializeMsg = PayloadParser.JsonParserUtils.DeserializeInitializeProtocolMessage(msg.Resource);
                Log.Debug(initializeMsg.ToString());

                var file = initializeMsg.GetItemAs<FileType>("File");
                var registrationSettings = this.GetRegistrationSettingsFromInitializeMessage(initializeMsg, msg);
                var clusterSettings = this.GetClusterSettingsFromInitializeMessage(initializeMsg, msg);
                var tenantId = initializeMsg.GetItemAs<string>("TenantId");

                var rmsg = await this.ValidateInitializationAsync(initializeMsg, msg, file, registrationSettings, clusterSettings, tenantId).ConfigureAwait(false);

                return rmsg;
            }
            catch (Exception ex)
            {
                return InitializeError($"Definitions for for API {msg.ApiId} failed to load: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Three outcomes: definitions already loaded are kept and only revalidated; a message
        /// without definition content stores the settings for later and replies with success;
        /// otherwise the definitions are decompressed, stored and checked along with the instance
        /// credentials.
        /// </summary>
        private async Task<InputNG> ValidateInitializationAsync(InitializeProtocolMessage initializeMsg, InputNG msg, FileType file, object registrationSettings, BaseClusterSettingsNG clusterSettings, string tenantId)
        {
            var apiDefinitions = this.StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId);
            if (apiDefinitions != null)
            {
                // All initialization requests are sent by one protocol manager - if we have already loaded them, we just return success
                if (this.ValidateSpecificInitializationSettings(initializeMsg, msg, apiDefinitions, out var settingsValidationFailureMessage))
                {
                    // Particular source of all initialize protocol messages is starting protocol managers (PSW, API Service, connectors) that keep sending it during their lifetime
                    // We don't want to overwrite settings e.g. API instances that were registered by this protocol manager during its lifetime
                    await this.FinalizeInitializingProtocolAsync(msg, apiDefinitions, registrationSettings, clusterSettings).ConfigureAwait(false);

                    var successfulResponse = InitializeSuccess($"Loaded definitions for API {msg.ApiId}");
                    successfulResponse.PAtoMSMessageMetrics?.SignalHandlingWasCompleted();

                    return successfulResponse;
                }
                else
                {
                    var message = settingsValidationFailureMessage ?? $"Specific settings for API {msg.ApiId} are different from what was configured initially";
                    Log.Error(message);
                    return Error(message);
                }
            }

            // Matches a null file as well as a file whose Content is null; empty content is not
            // matched and goes on to decompression.
            if (file is not { Content: not null })
            {
                var noFileMsg = $"Definitions for API {msg.ApiId} are not available. Queueing database request";

                Log.Warn(noFileMsg);
                // The settings are parked as one-time init settings so they can be applied once
                // the definitions arrive in a later message.
                this.StateObject.OneTimeInitSettings = new OneTimeInitSettingsNG
                {
                    ApiId = msg.ApiId,
                    ApiInstanceId = msg.ApiInstanceId,
                    Settings = registrationSettings
                };

                var noFileMsgResult = this.InitializationDataNotAvailableResult(initializeMsg, msg, registrationSettings, tenantId);
                var noFileResponse = InitializeSuccess(noFileMsg, noFileMsgResult.UnreachableApiInstanceAddresses);
                noFileResponse.PAtoMSMessageMetrics?.SignalHandlingWasCompleted();

                // For this request we just return success, we're waiting for the database to return info about API definitions
                return noFileResponse;
            }

            // The file content is base64 of deflate-compressed UTF-8 JSON; it is decoded,
            // decompressed and deserialized in that order.
            var decompressedBytes = new DeflateFileCompressor().DecompressBytesIntoBytes(file.ContentFromBase64ToBytes());
            apiDefinitions = JsonSerializer.Deserialize<TApiDefinitions>(Encoding.UTF8.GetString(decompressedBytes), JsonSerializerOptions);
            // The definitions are stored before the credentials are checked, so they stay loaded
            // even when the check below fails and a later initialization takes the already-loaded
            // branch.
            this.StateObject.AddOrUpdateApiDefinitions(msg.ApiId, apiDefinitions);

            var result = await this.ValidateAndAddInstanceCredentialsDuringInitializationAsync(msg, apiDefinitions, registrationSettings).ConfigureAwait(false);
            AddInstanceCredentialsResult finalResult;
            if (result.Success)
            {
                // Credentials were accepted, so the definition-specific checks run and the derived
                // class finishes initialization; the unreachable instance addresses from the
                // credential check are kept on the result.
                var processingResult = this.ProcessProtocolDefinitionsDuringInitialization(initializeMsg, msg, apiDefinitions, registrationSettings, clusterSettings, tenantId, result.Message);
                // We're only expecting InitializeProtocol message to be sent by portal when a new definitions have been added via API
                await this.FinalizeInitializingProtocolAsync(msg, apiDefinitions, registrationSettings, clusterSettings).ConfigureAwait(false);
                processingResult.UnreachableApiInstanceAddresses = result.UnreachableApiInstanceAddresses;
                finalResult = processingResult;
            }
            else
            {
                finalResult = result;
            }

            // ProtocolDefinitionsProcessedSuccessfully is reported in the error reply so the
            // sender can tell a definition failure from a credential failure.
            var rmsg = finalResult.Success
                ? InitializeSuccess(finalResult.Message, finalResult.UnreachableApiInstanceAddresses)
                : InitializeError(finalResult.Message, finalResult.ProtocolDefinitionsProcessedSuccessfully);
            rmsg.PAtoMSMessageMetrics?.SignalHandlingWasCompleted();

            return rmsg;
        }

        /// <summary>
        /// Result of an initialization that came without definitions: no instance can be checked until they arrive.
        /// </summary>
        protected virtual AddInstanceCredentialsResult InitializationDataNotAvailableResult(InitializeProtocolMessage initializeMsg, InputNG msg, object registrationSettings, string tenantId)
        {
            // ValidateInitializationAsync reads only UnreachableApiInstanceAddresses from this
            // result, which this default leaves unset.
            return new AddInstanceCredentialsResult { NoInstancesToRegister = true };
        }

        /// <summary>
        /// Checks the adapter-specific settings of the freshly loaded definitions, then takes over the cluster settings
        /// and tenant of the initialization.
        /// </summary>
        protected virtual AddInstanceCredentialsResult ProcessProtocolDefinitionsDuringInitialization(InitializeProtocolMessage initializeMsg, InputNG msg, TApiDefinitions apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings, string tenantId, string credentialsMessage)
        {
            // Marked as processed before the checks, so even a rejection by
            // ValidateSpecificInitializationSettings reports the definitions themselves as
            // processed.
            var result = new AddInstanceCredentialsResult { ProtocolDefinitionsProcessedSuccessfully = true };
            if (!this.ValidateSpecificInitializationSettings(initializeMsg, msg, apiDefinitions, out var errorMessage))
            {
                result.Message = $"Definitions for API {msg.ApiId} failed to load: {errorMessage}";
                return result;
            }

            // Cluster settings and tenant are taken over only after the specific settings are
            // accepted, so a rejected initialization leaves the previous ones in place.
            this.StateObject.ClusterSettings = clusterSettings;
            this.StateObject.TenantId = tenantId;
            result.InstancesHaveValidFormat = true;
            // A message from the credential check takes priority over the generic loaded message.
            result.Message = credentialsMessage ?? $"Loaded definitions for API {msg.ApiId}";
            return result;
        }

        /// <summary>
        /// Default accepts every definition; adapters override it to compare settings that may not
        /// change after the first initialization.
        /// </summary>
        protected virtual bool ValidateSpecificInitializationSettings(InitializeProtocolMessage initializeMsg, InputNG msg, TApiDefinitions apiDefinitions, out string errorMessage)
        {
            errorMessage = null;
            return true;
        }

        private async Task<InputNG> ProcessRegistrationAsync(InputNG msg, TApiDefinitions apiDefinitions)
        {
            // The derived class extracts and validates the settings; only validated settings are
            // stored and answered with a settings reply.
            var settings = this.GetRegistrationSettingsFromRegistrationMessage(msg, apiDefinitions);
            if (!await this.ValidateRegistrationAsync(msg, apiDefinitions, settings).ConfigureAwait(false))
            {
                return Error("Registration failed");
            }

            this.AddRegistrationCredentialsToStateObject(msg, apiDefinitions, settings);
            var rmsg = this.CreateRegistrationResponse(msg, apiDefinitions, settings);
            return rmsg;
        }

        protected virtual void AddRegistrationCredentialsToStateObject(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings)
        {
            // The instance id is taken from the registration's ApiIpAddress and written back to
            // msg, so the state object, rate limiting and the reply all use that same id.
            msg.ApiInstanceId = registrationSettings.ApiIpAddress;
            this.StateObject.AddOrUpdateSettings(msg.ApiId, msg.ApiInstanceId, registrationSettings);
            this.StateObject.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, msg.ApiInstanceId, apiDefinitions.RateLimitingOptions);
        }

        private InputNG CreateRegistrationResponse(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings)
        {
            var rmsg = new InputNG("RegisterAPISettings")
            {
                ApiId = msg.ApiId,
                ApiInstanceId = registrationSettings.ApiIpAddress,
                TransactionId = msg.TransactionId
            };

            return this.FinalizeCreatingRegistrationResponse(msg, apiDefinitions, registrationSettings, rmsg);
        }

        /// <summary>
        /// Unregistration always replies with success, whether or not the instance existed, so
        /// repeating it is harmless.
        /// </summary>
        private async Task<InputNG> ProcessUnregistrationAsync(InputNG msg, TApiDefinitions apiDefinitions)
        {
            InputNG rmsg;
            if (!this.StateObject.TryRemoveApiSettings(msg.ApiId, msg.ApiInstanceId, out var removedSettings))
            {
                rmsg = Success($"API instance {msg.ApiId}:{msg.ApiInstanceId} doesn't exist");
            }
            else
            {
                rmsg = Success($"API instance {msg.ApiId}:{msg.ApiInstanceId} removed");
            }

            // Rate limiting is told about the unregistration even when no settings were removed.
            this.StateObject.RateLimitingModule.OnApiInstanceUnregister(msg.ApiId, msg.ApiInstanceId);

            // The derived cleanup runs only when settings were actually removed.
            if (removedSettings != null)
            {
                await this.FinalizeUnregistrationAsync(msg, apiDefinitions, removedSettings).ConfigureAwait(false);
            }

            rmsg.ApiInstanceId = msg.ApiInstanceId;
            return rmsg;
        }

        // ReSharper disable once UnusedParameter.Global
        protected virtual async Task FinalizeUnregistrationAsync(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG removedSettings)
        {
        }

        /// <summary>
        /// Announces a registered instance to the transaction engine with a fresh transaction id;
        /// the explicit connection type skips routing by the message's origin.
        /// </summary>
        protected void SendApiRegisteredMessageToTE(string apiId, string apiInstanceId, JsonNode settingsSerialized)
        {
            var msgToTe = new InputNG("ApiRegistered", ConnectionInfo.Default)
            {
                ApiId = apiId,
                ApiInstanceId = apiInstanceId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = settingsSerialized
            };

            this.SendResponseToServerConnectionHandler(msgToTe, null, this, ConnectionType.TransactionEngine);
            Log.Info($"Sending registration success for API instance at {apiInstanceId}, API ID {apiId}");
        }

        public virtual Task<bool> HandleMessageAsync(ServerConnectionEvent data, IListenerManager sender)
        {
            // No event handling by default
            return Task.FromResult(true);
        }

        /// <summary>
        /// Creates the expiry tracker with its cleanup interval and clears installer leftovers from
        /// an earlier update while keeping their logs; a failed cleanup is only logged.
        /// </summary>
        public virtual void Init()
        {
            Log.Info("Init called");
            this.MessageExpirationHandler = new MessageExpirationHandler(this.StateObject.MessageExpirationCleanupIntervalSeconds);

            if (BaseMessageHandler<TApiDefinitions, TMessageDefinition>.RemovePortableInstallerFilesFromDisk(true) == false)
            {
                Log.Warn("Unable to remove portable installer files from disk on startup");
            }
        }

        public virtual void Start()
        {
            Log.Info("Start called");
            // A new token source is created on every Start, so each start and close cycle has its
            // own cancellation.
            this.MainHandlerCts  = new CancellationTokenSource();
        }

        public virtual void Close()
        {
            Log.Info("Close called");
            // The null-conditional calls make Close safe to call before Start or more than once.
            this.MainHandlerCts?.Cancel();
            this.MainHandlerCts?.Dispose();
            this.MainHandlerCts = null;
        }

        /// <summary>
        /// The connection is cast to IConnection&lt;InputNG&gt;, so a connection of another message
        /// type throws here; a new connection replaces the one held for that type.
        /// </summary>
        public virtual void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    this.TEConnection = (IConnection<InputNG>)connection;
                    break;
                case ConnectionType.PrintServer:
                    this.PSConnection = (IConnection<InputNG>)connection;
                    break;
                default:
                    Log.Error($"Unable to add unrecognized connection type {type}");
                    break;
            }
        }

        public virtual IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    return this.TEConnection;
                case ConnectionType.PrintServer:
                    return this.PSConnection;
                default:
                    Log.Error($"Unable to get unrecognized connection type {type}");
                    return null;
            }
        }

        public virtual void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
        {
            switch (type)
            {
                case ConnectionType.TransactionEngine:
                    this.TEConnection = null;
                    break;
                case ConnectionType.PrintServer:
                    this.PSConnection = null;
                    break;
                default:
                    Log.Error($"Unable to remove unrecognized connection type {type}");
                    break;
            }
        }

        /// <summary>
        /// Success replies carry the text as their resource under the Success message id.
        /// </summary>
        public static InputNG Success(string msg)
        {
            return new InputNG("Success")
            {
                Resource = msg
            };
        }

        public static InputNG Success(string msg, string operationId)
        {
            return new InputNG("Success")
            {
                Resource = msg,
                OperationId = operationId
            };
        }

        public static InputNG Success(string msg, ConnectionStatusEvent connectionStatusEvent)
        {
            return new InputNG("Success", connectionStatusEvent)
            {
                Resource = msg
            };
        }

        /// <summary>
        /// Error replies are ErrorResponseNG instances; logError asks for the error to be logged,
        /// and the overloads differ only in which of operation id, message id, connection status
        /// and exception they carry.
        /// </summary>
        public static InputNG Error(string msg, bool logError = false)
        {
            return new ErrorResponseNG(msg, logError);
        }

        public static InputNG Error(string msg, string operationId, bool logError = false)
        {
            return new ErrorResponseNG(msg, logError)
            {
                OperationId = operationId
            };
        }

        public static InputNG Error(string msg, ConnectionStatusEvent connectionStatusEvent, bool logError = false)
        {
            return new ErrorResponseNG(msg, connectionStatusEvent, logError);
        }

        public static InputNG Error(string msg, string messageId)
        {
            return new ErrorResponseNG(msg, messageId);
        }

        public static InputNG Error(string msg, string messsageId, ConnectionStatusEvent connectionStatusEvent)
        {
            return new ErrorResponseNG(msg, messsageId, connectionStatusEvent);
        }

        public static InputNG Error(string msg, Exception ex)
        {
            return new ErrorResponseNG(msg, ex);
        }

        public static InputNG Error(string msg, Exception ex, string operationId)
        {
            return new ErrorResponseNG(msg, ex)
            {
                OperationId = operationId
            };
        }

        /// <summary>
        /// The initialization outcome is serialized into the resource of an ordinary Success or
        /// Error reply.
        /// </summary>
        public static InputNG InitializeSuccess(string msg, IList<string> unreachableApiInstanceAddresses = null)
        {
            return Success(new InitializeProtocolSuccessResponse(msg, unreachableApiInstanceAddresses).Serialize());
        }

        public static InputNG InitializeError(string errorInfo, bool paDefinitionProcessingSuccess)
        {
            // Initialization errors are always logged.
            return Error(new InitializeProtocolErrorResponse(errorInfo, paDefinitionProcessingSuccess).Serialize(), logError: true);
        }

        protected static InputNG BuildBulkImportDevicesFinishedMessage(string apiId, int totalCount, int successCount, IList<string> failureApiInstanceIds)
        {
            // The alert text is empty when nothing failed and lists the failed instance ids
            // otherwise; with 10 total and 7 successes the failure count stored below is 3.
            var message = new PACustomAlertMessage(failureApiInstanceIds.Count == 0 ? string.Empty : $"Failed to import the following devices: {string.Join(',', failureApiInstanceIds)}", PAInfoCode.BulkImportDevicesFinished, ConnectionStatusEvent.None);
            message.AdditionalData["BulkImportDevicesTotalCount"] = totalCount;
            message.AdditionalData["BulkImportDevicesFailureCount"] = totalCount - successCount;

            // Sent as an alert with a new transaction id and the default connection, since it
            // answers no single request.
            var msgToMs = new InputNG("PACustomAlert", ConnectionInfo.Default, PAToMSMessageType.Alert)
            {
                ApiId = apiId,
                TransactionId = TransactionHelper.GetTransactionId(),
                Resource = JsonSerializer.SerializeToNode(message)
            };

            return msgToMs;
        }

        /// <summary>
        /// Clears the one-time init settings from memory and from the persisted config under a
        /// semaphore; the null check makes later calls leave the config alone.
        /// </summary>
        private async Task ClearOneTimeInitSettingsAsync()
        {
            await this.ClearOneTimeInitSettingsSync.WaitAsync().ConfigureAwait(false);

            try
            {
                if (this.StateObject.OneTimeInitSettings != null)
                {
                    this.StateObject.OneTimeInitSettings = null;
                    GlobalConfigHelper.Instance.DeleteConfigValue("oneTimeInitSettings");
                }
            }
            finally
            {
                this.ClearOneTimeInitSettingsSync.Release();
            }
        }

        /// <summary>
        /// Priority order: an explicit device connected flag wins, then success, then a protocol
        /// error, then timeout, and None otherwise; isSuccess true with deviceConnectedFlag false
        /// still gives DevicePropertyDisconnected.
        /// </summary>
        public virtual ConnectionStatusEvent CalculateConnectionStatusEvent(bool isSuccess, bool? deviceConnectedFlag, bool isTimeout, bool isProtocolError)
        {
            if (deviceConnectedFlag != null)
            {
                return deviceConnectedFlag.Value ? ConnectionStatusEvent.DevicePropertyConnected : ConnectionStatusEvent.DevicePropertyDisconnected;
            }

            if (isSuccess)
            {
                return ConnectionStatusEvent.DeviceActionSuccess;
            }

            if (isProtocolError)
            {
                return ConnectionStatusEvent.ProtocolLevelError;
            }

            return isTimeout ? ConnectionStatusEvent.Timeout : ConnectionStatusEvent.None;
        }

        /// <summary>
        /// Resolves the API definitions and the message definition for msg.MessageId and hands both
        /// to the derived device action; either lookup failing returns an error reply instead of
        /// calling it.
        /// </summary>
        protected override async Task<InputNG> HandleAsync(InputNG msg, SettingsNG settings = null, CancellationToken ct = default)
        {
            var apiDefinitions = this.StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId);
            if (apiDefinitions == null)
            {
                return Error($"API definitions for protocol id {msg.ApiId} not found");
            }

            var messageDefinition = apiDefinitions.GetMessageDefinition<TMessageDefinition>(msg.MessageId);
            if (messageDefinition == null)
            {
                return Error($"Message definitions for protocol id {msg.ApiId} and message ID {msg.MessageId} not found");
            }

            return await this.ProcessDeviceActionAsync(msg, apiDefinitions, messageDefinition);
        }
    }
}
