using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using CommCommon;
using Dratavo.Comm.Protocol.Common;
using Dratavo.IoT.LoggingService.Client.Constants;
using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.ParserObjects;
using Dratavo.IoT.Protocols.Stacks.Base.Statistics;
using Dratavo.IoT.Protocols.Utilities.Helpers;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;
using Dratavo.IoT.Protocols.Utilities.PACommon.PayloadParser;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Definitions;
using Dratavo.IoT.Common.Definitions.DataTypes;
using Dratavo.IoT.Common.Encryption;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Common.Helpers;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Utilities;
using Timer = System.Timers.Timer;
using FileStoreType = Dratavo.IoT.Common.Definitions.FileStoreModels.FileStoreType;

namespace Dratavo.IoT.Protocols.Stacks.Base
{
  public abstract class BaseMessageHandler<TApiDefinitions, TMessageDefinition> : IMessageHandler<InputNG>, IMessageHandler, IMessageHandler<TransactionEngineConnectionEvent>
    where TApiDefinitions : BaseApiDefinitions<TMessageDefinition>
  {
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
    protected static readonly JsonSerializerOptions JsonSerializerOptions = JsonSerializerUtilities.DefaultOptions;

    protected const int ServiceMessageDegreeOfParallelism = 2;

    private const string InitializeProtocolMessageId = "InitializeProtocol4";
    private const string InitializeProtocolMessageIdPrefix = "InitializeProtocol";

    private SemaphoreSlim ClearOneTimeInitSettingsSync { get; } = new(1, 1);

    private InterlockedToggle UpdateFromInstallerPackageInProgress { get; } = new();

    protected ParallelOptions ParallelOptions { get; } = new() { MaxDegreeOfParallelism = ServiceMessageDegreeOfParallelism * 2 };

    protected BaseMessageHandler(BaseStateObject stateObject)
    {
      StateObject = stateObject;
      // The backoff drives reconnects to the transaction engine. Each attempt first closes the
      // current connection, and the scheduled retry then re-initializes and restarts it. Both
      // steps tolerate a connection that has not been added yet.
      StateObject.DelayedReconnectToTransactionEngine = new ExponentialBackoff(new ExponentialBackoffConfig
      {
        OnRetryScheduled = () =>
        {
          TEConnection?.Init();
          TEConnection?.Start();
        },
        OnBeforeAttempt = () => TEConnection?.Close()
      });
    }


    private BaseStateObject StateObject { get; }

    /// <summary>
    /// Connection used to communicate with MS or LS
    /// </summary>
    protected IConnection<InputNG> TEConnection { get; set; }

    protected MessageExpirationHandler MessageExpirationHandler { get; private set; }

    protected CancellationTokenSource MainHandlerCts { get; private set; }

    // The number of certificates to be received via the Initialization message.
    protected virtual int ExpectedNumberOfCertificates => 2; //Client cert and root cert

    #region IMessageHandler<InputNG> Implementation

    /// <inheritdoc />
    public async Task<bool> HandleMessageAsync(InputNG batchMsg, IListenerManager sender)
    {
      // Any exception escaping the batch handling is logged and reported as false. A failure
      // inside one per-request item is caught in ProcessLightMessageAsync instead and turned into
      // an error response for that item alone.
      try
      {
        batchMsg = ModifyBatchInputMessageBeforeHandling(batchMsg);
        // Falls back to the single DeviceId. The result stays null when neither a list nor a
        // single ID is present, and later code indexes it only through ?[].
        var deviceIds = batchMsg.DeviceIdList ?? (batchMsg.DeviceId != null ? [batchMsg.DeviceId] : null);
        // Single messages carry one TransactionId instead of a list, so they are wrapped into a
        // one-element list. That lets the bulk, single and parallel paths below all share one
        // shape.
        var requestIds = batchMsg.TransactionIdList ?? [batchMsg.TransactionId];
        // A batch may carry no device IDs at all, which is accepted. When device IDs are present,
        // each one pairs by index with a request ID, so the two counts must match or the whole
        // batch is rejected before any item runs.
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

        // A derived adapter that opts into bulk handling takes the whole batch at once, and the
        // per-request paths below are then skipped entirely.
        if (CanMessageBeProcessedInBulk(batchMsg))
        {
          await ProcessBulkMessageAsync(batchMsg, requestIds, deviceIds).ConfigureAwait(false);
        }
        else if (requestIds.Count == 1)
        {
          // A single request is awaited directly rather than going through Parallel.ForEachAsync.
          await ProcessLightMessageAsync(batchMsg, requestIds[0], deviceIds?[0]).ConfigureAwait(false);
        }
        else
        {
          // Each request ID is zipped with the device ID at the same index (or null) and processed
          // independently. Parallelism is capped at ServiceMessageDegreeOfParallelism * 2, which
          // is 4.
          await Parallel.ForEachAsync(requestIds.Select((rid, idx) => (rid, did: deviceIds?[idx])),
            ParallelOptions,
            async (tuple, _) => await ProcessLightMessageAsync(batchMsg, tuple.rid, tuple.did).ConfigureAwait(false)
          ).ConfigureAwait(false);
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Error("Command failed with exception", ex);
        return false;
      }
    }

    protected virtual InputNG ModifyBatchInputMessageBeforeHandling(InputNG batchMsg) => batchMsg;

    protected virtual bool CanMessageBeProcessedInBulk(InputNG batchMsg) => false;

    protected virtual Task ProcessBulkMessageAsync(InputNG batchMsg, IList<uint> requestIds, IList<string> deviceIds) => Task.CompletedTask;

    private async Task ProcessLightMessageAsync(InputNG batchMsg, uint requestId, string deviceId)
    {
      // Each request gets its own copy of the batch message, so setting TransactionId and DeviceId
      // here does not leak between parallel items.
      var msg = InputNG.BuildForNewMessage(batchMsg);
      msg.TransactionId = requestId;
      msg.DeviceId = deviceId;

      // Start and Complete are always signalled in pairs, because the processing call's exceptions
      // are caught before Complete runs.
      StatisticsService.Instance.SignalRequestProcessingStart();
      var requestProcessingTimeSw = Stopwatch.StartNew();

      InputNG rmsg;
      try
      {
        Log.Info($"Processing message {msg.MessageId} for trid:{requestId}, did:{deviceId}");
        rmsg = await ProcessConnectMessageAsync(msg).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        Log.Error("Command failed with exception", ex);
        // An exception becomes an error response for this one request, so it is still sent back
        // rather than silently lost.
        rmsg = Error(ex.Message);
      }

      requestProcessingTimeSw.Stop();
      StatisticsService.Instance.SignalRequestProcessingComplete();
      StatisticsService.Instance.SignalRequestProcessingTime(requestProcessingTimeSw.TotalMilliseconds());

      // A null response, or one without a MessageId, means nothing is sent inline. The self-update
      // path relies on this after it has already sent its own response.
      if (rmsg?.MessageId != null)
      {
        rmsg.AssignMissingPropertiesFromIncomingMessage(msg);

        rmsg.PAtoMSMessageMetrics?.SignalResponseOrAlertMessageProcessingCompleted(requestId);

        // The expiry entry was registered when processing began. It is disposed here whatever the
        // outcome, and a response finishing after the expiry time is dropped and counted as a
        // timeout instead of being sent.
        if (MessageExpirationHandler.DisposeInfoAndCheckIfExpired(requestId, out MessageExpirationInfo _))
        {
          Log.Error($"Dropping transaction {requestId} with message ID: {batchMsg.MessageId} from device: {deviceId} since the response was received after expiration time");
          StatisticsService.Instance.SignalTransactionTimeout();
          return;
        }

        SendToTEConnectionHandler(rmsg, this);
        // The callback runs only after the send. The initialization version-mismatch response uses
        // it to schedule the delayed reconnect once the error has gone out.
        rmsg.OnResponseSentCallback?.Invoke();
      }
      else
      {
        Log.Debug($"No inline response for message {batchMsg.MessageId} with trid:{requestId}");
      }
    }

    #endregion

    #region MessageHandler Senders

    /// <summary>
    /// Sends the message through TEConnection
    /// </summary>
    /// <param name="rmsg">The response message taht we are sending</param>
    /// <param name="sender">Sender to send</param>
    protected void SendToTEConnectionHandler(InputNG rmsg, IMessageHandler sender) => TEConnection.Send(rmsg, sender);

    protected async Task SendDeviceActionResponseAsync(InputNG rmsg, InputNG msg)
    {
      try
      {
        if (rmsg != null)
        {
          rmsg.AssignMissingPropertiesFromIncomingMessage(msg);

          // Same expiry rule as the inline path, for responses produced later by device actions.
          // The entry is disposed on every call, so each transaction ID should be answered only
          // once here.
          if (MessageExpirationHandler.DisposeInfoAndCheckIfExpired(rmsg.TransactionId, out MessageExpirationInfo _))
          {
            Log.Error($"Dropping transaction {rmsg.TransactionId} with message ID: {rmsg.MessageId} from device: {rmsg.DeviceId} since the response was received after expiration time");
            StatisticsService.Instance.SignalTransactionTimeout();
            return;
          }

          SendToTEConnectionHandler(rmsg, this);
        }
      }
      catch (Exception ex)
      {
        Log.Error($"Exception when sending device action response {rmsg?.MessageId}", ex);
      }
    }

    #endregion

    #region Message Processors

    private async Task<InputNG> ProcessConnectMessageAsync(InputNG msg)
    {
      // Registered before any handler runs, so the time spent processing counts against the
      // message's expiry time.
      MessageExpirationHandler.Add(msg.TransactionId, new MessageExpirationInfo(msg.UnixTransactionExpiryTime, msg.Connection));

      // Dispatch order matters. Adapter-level commands are tried first, then protocol-level ones
      // (initialization, registration, discovery), and only then is the message treated as a
      // device action. A non-null result from an earlier stage stops the chain.
      var pamsgOverrideResult = await ProcessProtocolAdapterActionAsync(msg).ConfigureAwait(false);
      if (pamsgOverrideResult is not null)
      {
        return pamsgOverrideResult;
      }

      var pmsgResult = await ProcessProtocolActionAsync(msg).ConfigureAwait(false);
      if (pmsgResult is not null)
      {
        return pmsgResult;
      }

      // Device actions require both the API definitions and a message definition for the given
      // message ID. Either one missing yields an error response instead of a call into the derived
      // adapter.
      var apiDefinitions = StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId);
      if (apiDefinitions == null)
      {
        return Error($"API definitions for protocol id {msg.ApiId} not found");
      }

      var messageDefinition = apiDefinitions.GetMessageDefinition<TMessageDefinition>(msg.MessageId);
      if (messageDefinition == null)
      {
        return Error($"Message definitions for protocol id {msg.ApiId} and message ID {msg.MessageId} not found");
      }

      return await ProcessDeviceActionAsync(msg, apiDefinitions, messageDefinition).ConfigureAwait(false);
    }

    protected abstract Task<InputNG> ProcessDeviceActionAsync(InputNG msg, TApiDefinitions apiDefinitions, TMessageDefinition messageDefinition);

    /// <summary>
    /// Process incoming message as protocol adapter action
    /// </summary>
    /// <param name="msg">Incoming message</param>
    /// <returns>Result of callback</returns>
    protected virtual async Task<InputNG> ProcessProtocolAdapterActionAsync(InputNG msg)
    {
      switch (msg.MessageId)
      {
        case "SyncManagementServersList":
          return ProcessMsListMessage(msg);

        case "FileStoreInfo":
          return await ProcessUpdateFileStoreInfoAsync(msg).ConfigureAwait(false);

        case "GetHealthState":
          return await ProcessHealthCheckAsync(msg).ConfigureAwait(false);

        case "DeployCertificate":
          return await DeployCertificateAsync(msg).ConfigureAwait(false);

        case "ActivateCertificate":
          return ActivateCertificate(msg);

        case "CancelCertificateActivation":
          return CancelActivateCertificate(msg);

        case "ChangeClusterSettings":
          return await ChangeClusterSettingsAsync(msg).ConfigureAwait(false);

        case "ChangeAssignedDevices":
          return await ChangeAssignedDevicesAsync(msg).ConfigureAwait(false);

        case "UpdatePAFromPortableInstaller":
          return await UpdatePAFromInstallerPackageAsync(msg).ConfigureAwait(false);
      }

      return null;
    }

    private InputNG ProcessMsListMessage(InputNG msg)
    {
      // This cast requires the transaction engine connection to be a
      // TransactionEngineConnectionNG.
      var connection = (TransactionEngineConnectionNG)TEConnection;
      var transactionEngineUpdateResult = MsListMessageProcessingHelper.ProcessMsListMessage(msg.Resource, msg.TransactionId, connection.UpdateConnectionsCollection);
      // The posted result is only "Success" or "Error", with the message type matching it.
      var postedResourceResult = transactionEngineUpdateResult ? "Success" : "Error";
      var messageResultType = transactionEngineUpdateResult ? PAToMSMessageType.Response : PAToMSMessageType.ErrorResponse;
      return new InputNG(postedResourceResult, messageResultType)
      {
        TransactionId = msg.TransactionId
      };
    }

    private async Task<InputNG> ProcessHealthCheckAsync(InputNG msg)
    {
      var healthStateDict = await BuildHealthCheckStateAsync().ConfigureAwait(false);
      var result = JsonSerializer.SerializeToNode(healthStateDict, JsonSerializerOptions);
      return new InputNG("HealthState")
      {
        TransactionId = msg.TransactionId,
        Resource = result
      };
    }

    private async Task<ConcurrentDictionary<string, HealthCheckState>> BuildHealthCheckStateAsync()
    {
      var healthCheckStateDictionary = new ConcurrentDictionary<string, HealthCheckState>();
      var certList = StateObject.GetCertificateList();

      //Build base state
      var defaultState = new HealthCheckState
      {
        Status = false,
        ComponentType = StateObject.PaComponentType,
        ComponentId = StateObject.ComponentId,
        Name = null,
        ErrorMessage = "No definitions found",
        Address = StateObject.IpAddress,
        CertificateList = certList
      };

      // A null dictionary fails this check just like an empty one, leaving the state unhealthy
      // with "No definitions found".
      if (StateObject.ApiDefinitionsDictionary?.Count > 0)
      {
        defaultState.Status = true;
        defaultState.ErrorMessage = null;
        defaultState.MemoryUsageInMb = HealthCheckState.GetMemoryUsageInMb();
      }

      // The base entry is keyed by this component's ID. Derived adapters may add or replace
      // entries in FinalizeBuildingHealthCheckStateAsync.
      healthCheckStateDictionary[StateObject.ComponentId] = defaultState;

      return await FinalizeBuildingHealthCheckStateAsync(healthCheckStateDictionary).ConfigureAwait(false);
    }

    /// <summary>
    /// Called from ProcessHealthCheckAsync() for finalizing the building of a HealthCheckState dictionary corresponding to a health check response.
    /// Allows derived protocol adapters to add derived-class-specific information to the response, e.g. data pertaining to MQTT subscriptions.
    /// </summary>
    /// <param name="state">The result of the base HealthCheckResponse build.</param>
    /// <returns>A collection of HealthCheckStates.</returns>
    protected abstract Task<ConcurrentDictionary<string, HealthCheckState>> FinalizeBuildingHealthCheckStateAsync(
      ConcurrentDictionary<string, HealthCheckState> state);


    private async Task<InputNG> DeployCertificateAsync(InputNG msg)
    {
      try
      {
        var certInfo = JsonSerializer.Deserialize<CertificateInfo>(msg.Resource, JsonSerializerOptions);

        // The certificate data, password and thumbprint are checked together before anything is
        // stored.
        if (!CertificateUtilities.IsValidCertificateData(certInfo.Certificate.ContentFromBase64ToBytes(), certInfo.Password, certInfo.Thumbprint))
        {
          return Error($"Invalid certificate {certInfo.Thumbprint}, ignored");
        }

        return await SaveCertificateForComponentAsync(certInfo).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        return Error($"Certificate deployment failed: {ex.Message}");
      }
    }

    /// <summary>
    /// By default, only certificates addressed to this adapter's own component type are accepted.
    /// </summary>
    protected virtual bool IsValidCertificateDestinationComponent(ComponentType certComponent) => certComponent == StateObject.PaComponentType;

    private async Task<InputNG> SaveCertificateForComponentAsync(CertificateInfo certInfo)
    {
      if (!IsValidCertificateDestinationComponent(certInfo.Component))
      {
        return Error($"Invalid destination component {certInfo.Component}, ignored");
      }

      // The stored certificate is encrypted with the config data protector, and
      // ActivateCertificate loads it later by thumbprint.
      new CertificateStore(certInfo.Thumbprint, ConfigEncryptionUtility.Instance.ConfigDataProtector).Save(certInfo);

      var successMsg = $"Certificate {certInfo.Thumbprint} deployed";
      Log.Info(successMsg);
      return Success(successMsg);
    }

    private InputNG ActivateCertificate(InputNG msg)
    {
      try
      {
        var certInfo = JsonSerializer.Deserialize<CertificateActivationCancellationInfo>(msg.Resource, JsonSerializerOptions);

        // A zero or negative wait is rejected, because it sets the timer delay below.
        if (certInfo.TimeoutInMs <= 0)
        {
          return Error($"Invalid wait time for certificate {certInfo.Thumbprint}, ignored");
        }

        if (!IsValidCertificateDestinationComponent(certInfo.Component))
        {
          return Error($"Invalid destination component {certInfo.Component}, ignored");
        }

        var configEncryptionUtility = ConfigEncryptionUtility.Instance.ConfigDataProtector;

        // Both the client and root certificates must already have been stored by DeployCertificate
        // under their thumbprints.
        var clientCertInfo = new CertificateStore(certInfo.Thumbprint, configEncryptionUtility).Load();
        var rootCertInfo = new CertificateStore(certInfo.RootCertificateThumbprint, configEncryptionUtility).Load();

        //client
        var cert = new X509Certificate2(clientCertInfo.Certificate.ContentFromBase64ToBytes(), clientCertInfo.Password, X509KeyStorageFlags.Exportable);
        // The loaded client certificate must carry the requested thumbprint, or activation is
        // refused.
        if (cert.Thumbprint != certInfo.Thumbprint)
        {
          return Error($"Certificate {certInfo.Thumbprint} is not found");
        }
        //root
        var rootCert = new X509Certificate2(rootCertInfo.Certificate.ContentFromBase64ToBytes(), rootCertInfo.Password, X509KeyStorageFlags.Exportable);
        if (rootCertInfo.Thumbprint != certInfo.RootCertificateThumbprint)
        {
          return Error($"Root certificate {certInfo.RootCertificateThumbprint} is not found");
        }

        // The queue is keyed by thumbprint, so TryAdd leaves an existing entry unchanged when the
        // same activation is repeated. Only the client entry records the connection components.
        StateObject.ActivateCertificateQueue.TryAdd(cert.Thumbprint, new CertificateActivationDto
        {
          Certificate = cert,
          Password = clientCertInfo.Password,
          RootThumbprint = certInfo.RootCertificateThumbprint,
          ComponentConnectedTo = certInfo.ComponentConnectedTo,
          ComponentConnectedFrom = certInfo.Component
        });
        StateObject.ActivateCertificateQueue.TryAdd(rootCert.Thumbprint, new CertificateActivationDto
        {
          Certificate = rootCert,
          Password = rootCertInfo.Password,
          RootThumbprint = certInfo.RootCertificateThumbprint
        });

        var expectedCertCount = ExpectedNumberOfCertificates;
        // Entries are counted by shared root thumbprint, and the root entry itself is included.
        // With ExpectedNumberOfCertificates = 2, one client certificate plus its root is enough to
        // start.
        var actualCertCount = StateObject.ActivateCertificateQueue.Values.Count(x => x.RootThumbprint == certInfo.RootCertificateThumbprint);
        var certCountMessage = $"Expected count = {expectedCertCount}; Actual count = {actualCertCount}";

        //We don't have both - client and root cert. Wait for additional cert
        if (actualCertCount < expectedCertCount)
        {
          Log.Debug($"Waiting for more certificates. {certCountMessage}");
        }
        //both certs are there and activation already started by the different request. waiting to finish activation
        else if (StateObject.IsCertificateActivationInProgress)
        {
          Log.Debug("Activation has already been started by a different request.");
        }
        else
        {
          //At this point certs are already there and activation not started. but several threads could access this piece of code so setting First.
          //The first one to call this, sets the flag and continue further and rest wait until activation completes.
          StateObject.IsCertificateActivationInProgress.SetValue(true);
          Log.Debug($"Certificate activation started. {certCountMessage}");

          // AutoReset = false makes the timer fire once. The activation runs on a timer thread,
          // not in this request.
          StateObject.MsCertificateActivationTimer = new Timer
          {
            AutoReset = false
          };

          //at least wait till switch over occurs in the TE. this will remove onus on ms team why they try to connect with new certificate before updating this.
          var delay = certInfo.TimeoutInMs + 5;
          StateObject.MsCertificateActivationTimer.Interval = delay;

          Log.Debug($"Delay in ms = {delay}");
          StateObject.MsCertificateActivationTimer.Elapsed += (_, _) => ActivateCertificates(certInfo.RootCertificateThumbprint);
          StateObject.MsCertificateActivationTimer.Start();
        }

        // Success here means the certificate was queued, not that it was activated. The activation
        // outcome is only logged later.
        var successMessage = $"Certificate {certInfo.Thumbprint} ready to activate in {certInfo.TimeoutInMs} ms";
        Log.Info(successMessage);
        return Success(successMessage);
      }
      catch (Exception ex)
      {
        return Error($"Certificate activation failed: {ex.Message}");
      }
    }

    private void ActivateCertificates(string rootThumbprint)
    {
      try
      {
        Log.Debug("Finished waiting, proceeding to activation");

        // Get thumbprints of certificates which are found either in te or ls and in ms. Proceed with activation if and only if both active certs are received.
        var activeCertificates = StateObject.ActivateCertificateQueue.Values.Where((x) => x.RootThumbprint == rootThumbprint).ToList();

        // Activation needs a root entry and an entry for the transaction engine connection. If
        // either is missing it aborts, and the finally block still releases the flag.
        var root = activeCertificates.FirstOrDefault((x) => x.IsRoot);
        if (root == null)
        {
          Log.Debug($"Root certificate is not available. Aborting the activation");
          return;
        }

        var websocket = activeCertificates.FirstOrDefault((x) => x.ComponentConnectedTo == ComponentType.TransactionEngine);
        if (websocket == null)
        {
          Log.Debug($"Websocket certificate is not available. Aborting the activation");
          return;
        }

        // Any third certificate sharing this root is treated as a further certificate to persist.
        // It is optional.
        var transactionEngine = activeCertificates.FirstOrDefault((x) => x.Certificate.Thumbprint != root.Certificate.Thumbprint && x.Certificate.Thumbprint != websocket.Certificate.Thumbprint);

        // The connection switches to the new certificates before any file or settings are written.
        ActivateNewCertificateAndReloadTEConnection(websocket.Certificate, root.Certificate);
        Log.Info("New connection established");

        WritePublicCertificateDataToFile(root.Certificate, out var rootCertDestination);
        WriteCertificateDataToFile(websocket.Certificate, websocket.Password, out var websocketCertDestination);
        if (rootCertDestination == null || websocketCertDestination == null)
        {
          throw new IOException("Failed to write certificate files");
        }

        // Finalize the activation for websocket and update app settings for ms only
        // NOTE: We DONT update the app setting for LS at the moment because there is no use case for LS connection info to be updated in apppsettings
        FinalizeCertificateActivationAndUpdateAppSettings(websocket.Certificate, websocketCertDestination, websocket.Password, root.Certificate, rootCertDestination, websocket.ComponentConnectedTo, websocket.ComponentConnectedFrom);

        if (transactionEngine != null)
        {
          WriteCertificateDataToFile(transactionEngine.Certificate, transactionEngine.Password, out var transactionEngineCertDestination);
          FinalizeCertificateActivationAndUpdateAppSettings(transactionEngine.Certificate, transactionEngineCertDestination, transactionEngine.Password, root.Certificate, rootCertDestination, transactionEngine.ComponentConnectedTo, transactionEngine.ComponentConnectedFrom);
        }

        // reset the activation queue only on success
        StateObject.ActivateCertificateQueue.Clear();
      }
      catch (Exception ex)
      {
        Log.Error("Certificate activation failed", ex);
      }
      finally
      {
        // Release the flag to initiate future activation attempts
        Log.Debug("Releasing activation flag");
        // The flag is always released, whether activation succeeded or failed, so a later
        // ActivateCertificate can start a new timer.
        StateObject.IsCertificateActivationInProgress.SetValue(false);
      }
    }

    private void ActivateNewCertificateAndReloadTEConnection(X509Certificate2 cert, X509Certificate2 rootCert)
    {
      var connection = (TransactionEngineConnectionNG)TEConnection;

      Log.Info($"Trying to open new connection(s) to MS(s): {connection.ManagementServerInfo}");

      // Setup the new connection with new certificate
      // Start will proceed further only when all other connections are closed
      connection.ReinitializeWithNewCertificates(rootCert, cert);
      connection.Start();

      // update the new LS root certificate, which was captured between the activation message received from MS and activation process
      // active connections to the LS will still use a strong reference of the old certificate. New connections (resulting from LS restart) will use the new certificate
      GlobalLogManager.SetLsClientRootCertificate(rootCert);
    }

    protected static void WriteCertificateDataToFile(X509Certificate2 cert, string certPassword, out string certDestination)
    {
      // On failure the destination stays null and the error is only logged. Callers receive a null
      // path instead of an exception.
      certDestination = null;
      try
      {
        Log.Debug($"Storing certificate {cert.Thumbprint} to file");

        var certPath = Paths.GetCertificateDirectoryPath();

        if (!Directory.Exists(certPath))
        {
          Directory.CreateDirectory(certPath);
        }

        // The file name is the thumbprint, so re-activating the same certificate overwrites its
        // file. The private key is exported and protected with the given password.
        certDestination = Paths.GetCertificateFilePath(null, cert.Thumbprint + ".pfx");

        File.WriteAllBytes(certDestination, cert.Export(X509ContentType.Pfx, certPassword));

        Log.Debug($"Successfully stored certificate {cert.Thumbprint} to file");
      }
      catch (Exception ex)
      {
        Log.Error($"Failed to write certificate {cert?.Thumbprint} to file", ex);
      }
    }

    protected static void WritePublicCertificateDataToFile(X509Certificate2 cert, out string certDestination)
    {
      certDestination = null;
      try
      {
        Log.Debug($"Storing certificate {cert.Thumbprint} to file");

        var certPath = Paths.GetCertificateDirectoryPath();

        if (!Directory.Exists(certPath))
        {
          Directory.CreateDirectory(certPath);
        }

        // Only the public part is exported for the root certificate, so no password is involved.
        certDestination = Paths.GetCertificateFilePath(null, cert.Thumbprint + ".cer");

        File.WriteAllBytes(certDestination, cert.Export(X509ContentType.Cert));

        Log.Debug($"Successfully stored certificate {cert.Thumbprint} to file");
      }
      catch (Exception ex)
      {
        Log.Error($"Failed to write certificate {cert?.Thumbprint} to file", ex);
      }
    }

    /// <summary>
    /// Stores client certificate file path, encrypted password and root certificate data replaced in appsettings.json
    /// </summary>
    /// <param name="certDestination">Client certificate file path</param>
    /// <param name="certPassword">Password required to access the client certificate</param>
    /// <param name="rootCertDestination">Root certificate file path</param>
    protected virtual void FinalizeCertificateActivationAndUpdateAppSettings(X509Certificate2 cert, string certDestination, string certPassword, X509Certificate2 rootCert, string rootCertDestination, ComponentType componentConnectedTo, ComponentType componentConnectedFrom)
    {
      try
      {
        // update app settings only if PA is connected to MSs
        if (componentConnectedTo == ComponentType.TransactionEngine)
        {
          /* Note: BELOW ARE APPSETTINGS THAT WE NEED TO UPDATE
           * "Connection": {
               "cert": "", // Client certificate file path
               "certPasswordSecured": "", // Encrypted Client certificate password
               "cacert": "" // // Root certificate file path (Enables certificate chain validation)
              },
              "Listener": {
               "TcpTls": {                  // For MQTT TLS connection
                 "cert": "", // Client certificate file path
                 "certPasswordSecured": "", // Encrypted Client certificate password
                 "cacert": "" // // Root certificate file path (Enables certificate chain validation)
               }
              }
          */
          Log.Debug("Updating app settings configuration with new MS certificates");
          var configValues = new Dictionary<string, string>
          {
            {"cert", certDestination},
            {"cacert", rootCertDestination},
            {"certPasswordSecured", ConfigEncryptionUtility.Instance.EncryptConfigValue(certPassword)}
          };
          GlobalConfigHelper.Instance.SetConfigValues(configValues);
          Log.Debug("Successfully updated app settings configuration with new MS certificates");
        }
      }
      catch (Exception ex)
      {
        Log.Error($"Updating app settings configuration for certificates {cert?.Thumbprint} and {rootCert?.Thumbprint} failed", ex);
        // The exception is rethrown so ActivateCertificates skips clearing the queue.
        throw;
      }
    }

    private InputNG CancelActivateCertificate(InputNG msg)
    {
      try
      {
        var certInfo = JsonSerializer.Deserialize<CertificateActivationCancellationInfo>(msg.Resource, JsonSerializerOptions);

        if (certInfo.Component != StateObject.PaComponentType)
        {
          return Error($"Invalid destination component {certInfo.Component}, ignored");
        }

        // Cancellation applies only when the client or root thumbprint is still queued. After a
        // successful activation the queue is empty, so cancellation then reports an error.
        var pendingActivationCerts = StateObject.ActivateCertificateQueue.Where((x) => x.Key == certInfo.Thumbprint || x.Key == certInfo.RootCertificateThumbprint).ToList();

        if (pendingActivationCerts.Count == 0)
        {
          return Error($"Certificate activation cancellation failed, no switchover detected");
        }

        // First close the Timer object if certificate activation process has not started and no certificate has been activated.
        StateObject.MsCertificateActivationTimer?.Stop();
        // release the flag so that member can proceed with initiating certificate activation again
        StateObject.IsCertificateActivationInProgress.SetValue(false);
        StateObject.ActivateCertificateQueue.Clear();

        var successMsg = $"Certificate {certInfo.Thumbprint} activation cancelled successfully";
        Log.Info(successMsg);
        return Success(successMsg);
      }
      catch (Exception ex)
      {
        return Error($"Certificate activation cancellation failed: {ex.Message}");
      }
    }

    /// <summary>
    /// Only an adapter that received cluster settings during initialization can change its role.
    /// </summary>
    private async Task<InputNG> ChangeClusterSettingsAsync(InputNG msg)
    {
      if (StateObject.ClusterSettings == null)
      {
        return Error("A protocol adapter that's not part of a cluster cannot change its cluster role");
      }

      var newClusterSettings = GetClusterSettingsFromClusterRoleChangeMessage(msg);
      if (newClusterSettings == null)
      {
        return Error("Unable to parse new cluster settings");
      }

      return await ProcessClusterRoleChangeAsync(newClusterSettings).ConfigureAwait(false);
    }

    private async Task<InputNG> ProcessClusterRoleChangeAsync(BaseClusterSettingsNG newClusterSettings)
    {
      // Role changes are serialized, so the comparison, the switch and the rollback below never
      // interleave.
      await StateObject.ClusterRoleChangeSemaphore.WaitAsync().ConfigureAwait(false);
      var currentClusterSettings = StateObject.ClusterSettings;
      var clusterRoleBeforeChange = currentClusterSettings.ClusterRole;
      try
      {
        // A request for the current role is treated as success without a switch.
        if (clusterRoleBeforeChange == newClusterSettings.ClusterRole)
        {
          return Success($"New cluster protocol adapter role {newClusterSettings.ClusterRole} is the same as the current cluster role; skipping");
        }

        // Requests whose timestamp is equal to or older than the last applied change are ignored.
        // This keeps out-of-order messages from reverting the role.
        if (currentClusterSettings.LastUpdateTimeUtc >= newClusterSettings.LastUpdateTimeUtc)
        {
          return Success($"New cluster protocol adapter role created at {newClusterSettings.LastUpdateTimeUtc} is out of date compared to the current cluster role, which was last updated with a role created at {currentClusterSettings.LastUpdateTimeUtc}; skipping");
        }

        Log.Info($"Updating cluster protocol adapter role from {clusterRoleBeforeChange} to {newClusterSettings.ClusterRole}");

        // The role is set before TryChangeClusterRoleAsync runs, so derived code already sees the
        // new role. It is restored on failure or exception.
        currentClusterSettings.ClusterRole = newClusterSettings.ClusterRole;

        if (!await TryChangeClusterRoleAsync(newClusterSettings, clusterRoleBeforeChange).ConfigureAwait(false))
        {
          currentClusterSettings.ClusterRole = clusterRoleBeforeChange;
          return Error($"Unable to update cluster protocol adapter role from {clusterRoleBeforeChange} to {newClusterSettings.ClusterRole}");
        }

        // The timestamp advances only after a successful switch, so a failed change can be retried
        // with the same timestamp.
        currentClusterSettings.LastUpdateTimeUtc = newClusterSettings.LastUpdateTimeUtc;

        var successMessage = $"Successfully updated cluster protocol adapter role to {newClusterSettings.ClusterRole}";
        Log.Debug(successMessage);
        return Success(successMessage);
      }
      catch (Exception e)
      {
        currentClusterSettings.ClusterRole = clusterRoleBeforeChange;
        return Error($"Exception encountered when changing cluster role", e);
      }
      finally
      {
        StateObject.ClusterRoleChangeSemaphore.Release();
      }
    }

    protected abstract BaseClusterSettingsNG GetClusterSettingsFromClusterRoleChangeMessage(InputNG msg);

    /// <summary>
    /// Called from ProcessChangeClusterSettingsAsync for trying to change a protocol stack's cluster role
    /// </summary>
    /// <param name="newClusterSettings">Includes information about the new assigned cluster role</param>
    /// <param name="previousRole">The protocol stack's currently assigned cluster role</param>
    /// <returns>A boolean indicating whether the cluster role was successfully changed</returns>
    protected abstract Task<bool> TryChangeClusterRoleAsync(BaseClusterSettingsNG newClusterSettings, ClusterPaRole previousRole);

    private async Task<InputNG> ChangeAssignedDevicesAsync(InputNG msg)
    {
      // A missing Resource or AssignedDevicesJson ends up as a null result, which is reported as a
      // parse error.
      var newAssignedDeviceInfo = JsonParserUtils.DeserializePrefixedJsonObjectString<ClusterAssignedDeviceInfoMessage>(msg.Resource?.GetValueOrDefault<string>("AssignedDevicesJson", JsonSerializerOptions));
      if (newAssignedDeviceInfo == null)
      {
        return Error("Unable to parse new assigned device info");
      }

      return await ProcessAssignedDeviceChangeAsync(newAssignedDeviceInfo).ConfigureAwait(false);
    }

    /// <summary>
    /// Called from ProcessChangeAssignedDevicesAsync for processing a change in device assignment, updating the stack internally if needed.
    /// Typically used for establishing and tearing down subscriptions when needed.
    /// </summary>
    /// <param name="assignedDeviceInfo">Includes the new device assignment</param>
    /// <returns>A response message</returns>
    protected abstract Task<InputNG> ProcessAssignedDeviceChangeAsync(ClusterAssignedDeviceInfoMessage assignedDeviceInfo);

    private async Task<InputNG> UpdatePAFromInstallerPackageAsync(InputNG msg)
    {
      Log.Info("Starting to process portable installer update message");

      // A true result from SetValue means an update is already running, and this request is
      // refused. The flag is released in finally only when this run did not succeed.
      if (UpdateFromInstallerPackageInProgress.SetValue(true))
      {
        return Error($"An action to run a portable installer is already in progress");
      }

      var messageProcessingSuccess = false;
      try
      {
        var updateMsg = JsonSerializer.Deserialize<UpdatePAFromInstallerMessage>(msg.Resource, JsonSerializerOptions);

        var installerPackageInfo = updateMsg.InstallerPackage;
        var encryptionKey = updateMsg.EncryptionKey;
        var connectRootCertificateInfo = updateMsg.ConnectRootCertificate;
        var connectRootCertificatePassword = updateMsg.ConnectRootCertificatePassword;
        var fileStoreRootCertificateInfo = updateMsg.FileStoreRootCertificate;

        var connectionInfo = ((TransactionEngineConnectionNG)TEConnection).GetActiveConnectionInfo();
        var lsUri = new Uri(GlobalLogManager.GetLsClient().Address);

        // Both root certificates are checked before anything is downloaded or written to disk.
        if (connectRootCertificateInfo is null || string.IsNullOrWhiteSpace(connectRootCertificateInfo.Content))
        {
          return Error($"Unable to run portable installer: Failed to read Connect root certificate", true);
        }

        if (fileStoreRootCertificateInfo is null || string.IsNullOrWhiteSpace(fileStoreRootCertificateInfo.Content))
        {
          return Error($"Unable to run portable installer: Failed to read File Store root certificate", true);
        }

        Log.Info("Validating Connect root certificate for installer update");
        var connectRootCertificateBytes = connectRootCertificateInfo.ContentFromBase64ToBytes();
        try
        {
          // Just trying to catch a bad root certificate here; the silent installer will perform further validation
          _ = new X509Certificate2(connectRootCertificateBytes, connectRootCertificatePassword);
        }
        catch (CryptographicException ex)
        {
          return Error($"Unable to run portable installer: Failed to validate Connect root certificate:", ex);
        }

        // The File Store root certificate is set before the download, since the download below
        // goes through the File Store module.
        StateObject.FileStoreModule.SetFileStoreRootCertificateData(fileStoreRootCertificateInfo);

        (var installerDownloadSuccess, var installerExtractStream, var downloadError) = await GetAndVerifyPortableInstallerPackageFromFileStoreAsync(installerPackageInfo, encryptionKey).ConfigureAwait(false);
        if (!installerDownloadSuccess)
        {
          return Error(downloadError, true);
        }

        var portableInstallerPath = Paths.GetPathForPortableInstaller();

        // Logs are removed too (keepLogs false), giving a fresh directory. Only a log file that
        // cannot be deleted is tolerated.
        if (!RemovePortableInstallerFilesFromDisk(false))
        {
          return Error($"Unable to run portable installer: Failed to remove previous installer files from disk", true);
        }

        if (!Directory.Exists(portableInstallerPath))
        {
          try
          {
            Directory.CreateDirectory(portableInstallerPath);
          }
          catch (Exception ex)
          {
            return Error($"Unable to run portable installer: Failed to create installer directory at {portableInstallerPath}: {ex.Message}", true);
          }
        }

        (var diskSpaceOk, var diskSpaceError) = CheckDiskSpaceForPortableInstaller(portableInstallerPath, 3, installerExtractStream.Length);
        if (!diskSpaceOk)
        {
          return Error(diskSpaceError, true);
        }

        Log.Info($"Extracting portable installer contents to {portableInstallerPath}");
        try
        {
          ZipFile.ExtractToDirectory(installerExtractStream, portableInstallerPath, Encoding.UTF8, overwriteFiles: true);
        }
        catch (Exception ex)
        {
          return Error($"Unable to run portable installer: Failed to extract installer contents to disk at {portableInstallerPath}: {ex.Message}", true);
        }

        // The Connect root certificate is written into the extracted folder, and its path is
        // passed to the installer.
        var connectRootCertificatePath = Path.Combine(portableInstallerPath, "system_root.pfx");
        Log.Debug($"Writing Connect root certificate to {connectRootCertificatePath}");
        try
        {
          await File.WriteAllBytesAsync(connectRootCertificatePath, connectRootCertificateBytes).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
          return Error($"Unable to run portable installer: Failed to write Connect root certificate to file at {connectRootCertificatePath}: {ex.Message}", true);
        }

        var installerExecutablePath = Path.Combine(portableInstallerPath, "Dratavo.IoT.SilentInstaller.exe");
        if (!File.Exists(installerExecutablePath))
        {
          return Error($"Unable to run portable installer: Failed to find silent installer executable", true);
        }

        var processStartSuccess = await RunPortableInstallerProcessAsync(
          installerExecutablePath,
          connectRootCertificatePath,
          connectRootCertificatePassword,
          connectionInfo.ServerAddr,
          connectionInfo.ServerPort,
          lsUri.Host,
          lsUri.Port,
          10).ConfigureAwait(false);

        if (!processStartSuccess)
        {
          return Error("Could not start the installer process");
        }

        // Skip the 'finally' block on success
        messageProcessingSuccess = true;

        // Not guaranteed the message will be sent before PA exit, if send is queued for some reason
        var successResponse = Success("Started protocol adapter update from installer package");
        successResponse.AssignMissingPropertiesFromIncomingMessage(msg);
        // The success response is sent directly because the process exits before the normal send
        // path would run.
        SendToTEConnectionHandler(successResponse, this);

        // The delay gives the queued response a chance to be sent before Environment.Exit ends the
        // process.
        await QuitAsync(5);

        // Null means no inline response, so the success response is not sent twice.
        return null;
      }
      catch (Exception ex)
      {
        // Any unexpected exception releases the flag through finally, so a later update can be
        // attempted.
        return Error("Exception when verifying portable installer info", ex);
      }
      finally
      {
        if (!messageProcessingSuccess)
        {
          UpdateFromInstallerPackageInProgress.SetValue(false);
        }
      }
    }

    private async Task<(bool, Stream, string)> GetAndVerifyPortableInstallerPackageFromFileStoreAsync(FileStoreType installerPackageInfo, string encryptionKey)
    {
      // The size is shown in MB to one decimal place. For example, 5,242,880 bytes is logged as
      // 5.0 MB.
      Log.Info($"Downloading portable installer package {installerPackageInfo.Sha256Hash} (size: {Math.Round(installerPackageInfo.Size / 1024d / 1024d, 1, MidpointRounding.AwayFromZero)} MB) from File Store...");
      var installerDownloadStream = await StateObject.FileStoreModule.GetFileAsync(installerPackageInfo.Url, installerPackageInfo.Sha256Hash, StateObject.InstallerPackageDownloadTimeoutSeconds).ConfigureAwait(false);
      if (installerDownloadStream == null)
      {
        return (false, null, "Unable to run portable installer: Failed to download installer package from File Store");
      }
      Log.Info($"Finished downloading portable installer package {installerPackageInfo.Sha256Hash} from File Store");

      // The hash is computed again over the downloaded bytes and compared with the expected value
      // before decrypting.
      var downloadedInstallerPackageHash = HashHelper.ComputeSha256Hash(installerDownloadStream);
      if (downloadedInstallerPackageHash != installerPackageInfo.Sha256Hash)
      {
        return (false, null, $"Unable to run portable installer: Installer package hash mismatch (expected: {installerPackageInfo.Sha256Hash}, actual: {downloadedInstallerPackageHash})");
      }

      // Hashing read the stream to its end, so the position must be reset before decryption reads
      // it.
      installerDownloadStream.Position = 0;
      // The encryption key arrives Base64-encoded. Invalid Base64 throws here, and the exception
      // is caught by the caller.
      var decryptionDataProtector = new NgAESDataProtector("decrypt installer package", Convert.FromBase64String(encryptionKey));
      var installerExtractStream = await decryptionDataProtector.DecryptFromStreamAsync(installerDownloadStream).ConfigureAwait(false);
      // A null or empty decrypted stream is treated as a decryption failure.
      if (installerExtractStream == null || installerExtractStream.Length == 0)
      {
        return (false, null, $"Unable to run portable installer: Failed to decrypt installer package");
      }

      return (true, installerExtractStream, null);
    }

    private static (bool OkToContinue, string ErrorMessage) CheckDiskSpaceForPortableInstaller(string portableInstallerPath, int diskSpaceRequirementMultiplier, long installerPackageLength)
    {
      Log.Info("Checking available disk space for portable installer package");
      var driveInfo = new DriveInfo(Path.GetPathRoot(portableInstallerPath));
      var availableSpaceBytes = driveInfo.AvailableFreeSpace;
      var requiredSpaceBytes = installerPackageLength * diskSpaceRequirementMultiplier;
      if (availableSpaceBytes < requiredSpaceBytes)
      {
        // The error reports the required size in MB, rounded to one decimal place.
        return (false, $"Unable to run portable installer: Insufficient disk space (required: {Math.Round(requiredSpaceBytes / 1024d / 1024d, 1, MidpointRounding.AwayFromZero)} MB)");
      }

      return (true, null);
    }

    protected virtual string CreatePortableInstallerArgs(string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds) =>
      $"-updateSingleComponent={GlobalServiceNameHelper.ServiceName} -rootCertificateFilePath={connectRootCertificatePath} -rootCertificatePassword={connectRootCertificatePassword} -paConnectToMsIp={serverAddress} -paConnectToMsPort={serverPort} -logServiceIp={lsAddress} -logServicePort={lsPort} -startupDelaySeconds={timeDelaySeconds}";

    private async Task<bool> RunPortableInstallerProcessAsync(string installerExecutablePath, string connectRootCertificatePath, string connectRootCertificatePassword, string serverAddress, int serverPort, string lsAddress, int lsPort, int timeDelaySeconds)
    {
      try
      {
        Log.Info($"Starting portable installer process in {timeDelaySeconds} seconds...");
        var args = CreatePortableInstallerArgs(connectRootCertificatePath, connectRootCertificatePassword, serverAddress, serverPort, lsAddress, lsPort, timeDelaySeconds);
        // The installer runs as a separate process with its own startup delay, so it can stop and
        // replace this adapter after it exits.
        var startedProcess = System.Diagnostics.Process.Start(installerExecutablePath, args);
        if ((startedProcess == null) || startedProcess.HasExited)
        {
          Log.Error($"Failed to start the installer process, Exit Code: {startedProcess?.ExitCode}, Exit Time: {startedProcess?.ExitTime}");
          return false;
        }

        var processInformation = $"Process ID: {startedProcess.Id}, Process Name: {startedProcess.ProcessName}, Start Time: {startedProcess.StartTime}";
        // An installer that exits within one second is treated as failed to start.
        await Task.Delay(1000).ConfigureAwait(false); // Wait an arbitrary second before confirming that process is still alive
        if (startedProcess.HasExited)
        {
          Log.Error($"Failed to start the installer process. {processInformation}, Exit Code: {startedProcess.ExitCode}, Exit Time: {startedProcess.ExitTime}");
          return false;
        }

        // Logged at Error level so the message remains visible even if the adapter is shut down
        // soon after.
        Log.Error($"Successfully started portable installer process. {processInformation}"); // Use 'Error' level here so log is visible when process exits rapidly
        return true; // Installer will now begin delay, shutdown PA, then update it
      }
      catch (Exception ex)
      {
        Log.Error("Exception when starting installer process", ex);
        return false;
      }
    }

    private static async Task QuitAsync(int delaySeconds)
    {
      Log.Info($"Stopping PA in {delaySeconds}");
      await Task.Delay(delaySeconds * 1_000).ConfigureAwait(false);
      Environment.Exit(0);
    }

    private static bool RemovePortableInstallerFilesFromDisk(bool keepLogs)
    {
      try
      {
        Log.Debug("Checking if portable installer files can be removed from disk...");

        var portableInstallerPath = Paths.GetPathForPortableInstaller();
        if (!Directory.Exists(portableInstallerPath))
        {
          Log.Debug("No portable installer files to remove");
          return true; // Nothing to do here
        }

        // All files in all subdirectories are enumerated. With keepLogs, files ending in ".log"
        // are skipped.
        var filesToDelete = Directory.EnumerateFiles(portableInstallerPath, "*", SearchOption.AllDirectories);
        if (keepLogs)
        {
          filesToDelete = filesToDelete.Where(f => !f.EndsWith(".log"));
        }

        foreach (var file in filesToDelete)
        {
          try
          {
            File.Delete(file);
          }
          catch (Exception ex)
          {
            // Only a log file that cannot be deleted is tolerated. Any other failed delete aborts
            // with false.
            if (!file.EndsWith(".log"))
            {
              throw;
            }

            Log.Warn($"Unable to remove existing portable installer log file {file} from disk: {ex.Message}");
          }
        }

        // Only empty directories directly under the installer path are removed. Nested empty
        // directories are left in place.
        foreach (var directory in Directory.GetDirectories(portableInstallerPath).Where(d => Directory.GetFileSystemEntries(d).Length == 0))
        {
          Directory.Delete(directory);
        }

        Log.Debug($"Successfully ensured portable installer files were removed from disk ({(keepLogs ? "excluding" : "including")} logs)");
        return true;
      }
      catch (Exception ex)
      {
        Log.Error("Exception when removing portable installer files from disk", ex);
        return false;
      }
    }

    private async Task<InputNG> ProcessUpdateFileStoreInfoAsync(InputNG msg)
    {
      // Resource is used without a null check here.
      var connectRootCertificateInfo = msg.Resource.GetValueOrDefault<FileType>("RootCertificateFile", JsonSerializerOptions);
      if (connectRootCertificateInfo is null || string.IsNullOrWhiteSpace(connectRootCertificateInfo.Content))
      {
        return Error("Failed to read File Store info");
      }

      StateObject.FileStoreModule.SetFileStoreRootCertificateData(connectRootCertificateInfo);

      return Success("Successfully updated File Store info");
    }

    /// <summary>
    /// Called from <see cref="ProcessConnectMessageAsync"/> to process protocol-level actions such as initialization.
    /// </summary>
    /// <param name="msg">Incoming message</param>
    /// <returns>Task with result of callback</returns>
    protected virtual async Task<InputNG> ProcessProtocolActionAsync(InputNG msg)
    {
      // Only this exact versioned ID is processed. For example, "InitializeProtocol4" initializes.
      if (msg.MessageId == InitializeProtocolMessageId)
      {
        return await ProcessInitializeProtocolAsync(msg).ConfigureAwait(false);
      }

      // Any other ID with the same prefix is a version mismatch. For example,
      // "InitializeProtocol3" reports expected "4" and actual "3", taken from the text after the
      // prefix.
      if (msg.MessageId.StartsWith(InitializeProtocolMessageIdPrefix))
      {
        var versionIndex = InitializeProtocolMessageIdPrefix.Length;
        var errorMessage =
          $"Initialization message has a version mismatch relative to the protocol adapter " +
          $"(expected version: {InitializeProtocolMessageId[versionIndex..]}, " +
          $"actual: {msg.MessageId[versionIndex..]}). " +
          "One of the installed components is out of date";

        var mismatchResponse = Error(errorMessage, true);
        // The reconnect is scheduled only after this error response has been sent, through
        // OnResponseSentCallback. This gives the other stacks time to be updated before this
        // adapter tries again.
        mismatchResponse.OnResponseSentCallback = StateObject.DelayedReconnectToTransactionEngine.Schedule; // gives PA deployment process time to update each other stack first
        return mismatchResponse;
      }

      // Every protocol action other than initialization needs definitions for the API, so an
      // adapter that is not initialized answers these with an error.
      var apiDefinitions = StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId);
      if (apiDefinitions == null)
      {
        return Error($"API definitions for protocol id {msg.ApiId} not found");
      }

      switch (msg.MessageId)
      {
        case "RegisterAPI":
          return await ProcessRegistrationAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "UnregisterAPI":
          return await ProcessUnregistrationAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "DiscoverDevices":
          return await ProcessDiscoverDevicesAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "SearchNewDevices":
          return await ProcessSearchNewDevicesAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "BulkImportDevices":
          return await ProcessBulkImportDevicesAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "CheckDevicesConnectivity":
          return await ProcessCheckDevicesConnectivityAsync(msg, apiDefinitions).ConfigureAwait(false);

        case "UpdateConnectRootCertificateForProtocolInstance":
          return await UpdateConnectRootCertificateForProtocolInstanceAsync(msg, apiDefinitions);
        case "UpdateFileStoreRootCertificateForProtocolInstance":
          return await UpdateFileStoreRootCertificateForProtocolInstanceAsync(msg, apiDefinitions);
      }

      // Apparently not an initialization
      return null;
    }

    protected abstract Task<InputNG> ProcessDiscoverDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<InputNG> ProcessSearchNewDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<InputNG> ProcessBulkImportDevicesAsync(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<InputNG> ProcessCheckDevicesConnectivityAsync(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<InputNG> UpdateConnectRootCertificateForProtocolInstanceAsync(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<InputNG> UpdateFileStoreRootCertificateForProtocolInstanceAsync(InputNG msg, TApiDefinitions apiDefinitions);

    private async Task<InputNG> ProcessInitializeProtocolAsync(InputNG msg)
    {
      try
      {
        InitializeProtocolMessage initializeMsg = JsonParserUtils.DeserializeInitializeProtocolMessage(msg.Resource);

        Log.Debug(initializeMsg.ToString());

        FileType fileData = initializeMsg.GetItemAs<FileType>("File");

        var registrationSettings = GetRegistrationSettingsFromInitializeMessage(initializeMsg, msg);
        var clusterSettings = GetClusterSettingsFromInitializeMessage(initializeMsg, msg);

        var tenantId = initializeMsg.GetItemAs<string>("TenantId");

        return await ValidateInitializationAsync(initializeMsg, msg, fileData, registrationSettings, clusterSettings, tenantId).ConfigureAwait(false);
      }
      catch (Exception ex)
      {
        // Any parsing or processing exception is reported as an initialization error with
        // definition processing marked as failed.
        return InitializeError($"Definitions for for API {msg.ApiId} failed to load: {ex.Message}", false);
      }
    }

    protected abstract object GetRegistrationSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg);

    protected abstract BaseClusterSettingsNG GetClusterSettingsFromInitializeMessage(InitializeProtocolMessage initializeMsg, InputNG msg);

    private async Task<InputNG> ValidateInitializationAsync(InitializeProtocolMessage initializeMsg, InputNG msg, FileType file, object registrationSettings, BaseClusterSettingsNG clusterSettings, string tenantId)
    {
      // Credentials are validated and added first. The second argument of InitializeError reports
      // whether a File item was present in the init payload.
      var addCredentialsResult = await ValidateAndAddInstanceCredentialsDuringInitializationAsync(msg, StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId), registrationSettings).ConfigureAwait(false);
      if (!addCredentialsResult.Success)
      {
        return InitializeError($"Validation of API {msg.ApiId} failed: {addCredentialsResult.ErrorMessage}", file != null);
      }

      if (!ValidateSpecificInitializationSettings(initializeMsg, msg, StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId), out var errorMessage))
      {
        return InitializeError($"Definitions for API {msg.ApiId} failed to load: {errorMessage}", file != null);
      }

      // Handle cluster settings
      StateObject.ClusterSettings = clusterSettings;

      //Handle TenantId
      StateObject.TenantId = tenantId;

      await FinalizeInitializingProtocolAsync(msg, StateObject.GetApiDefinitions<TApiDefinitions>(msg.ApiId), registrationSettings, clusterSettings).ConfigureAwait(false);

      // Last thing we do: apply one-time init settings so that prerequisites (like definitions) are all ready
      await ClearOneTimeInitSettingsAsync().ConfigureAwait(false);

      return InitializeSuccess(@"Definitions loaded successfully", addCredentialsResult.UnreachableApiInstanceAddresses);
    }

    protected abstract Task<AddInstanceCredentialsResult> ValidateAndAddInstanceCredentialsDuringInitializationAsync(InputNG msg, TApiDefinitions apiDefinitions, object registrationSettings);

    protected abstract Task FinalizeInitializingProtocolAsync(InputNG msg, TApiDefinitions apiDefinitions, object registrationSettings, BaseClusterSettingsNG clusterSettings);

    /// <summary>
    /// Called from ProcessInitializeProtocolAsync for optionally validating additional settings in the init message's definition.
    /// </summary>
    /// <returns></returns>
    protected virtual bool ValidateSpecificInitializationSettings(InitializeProtocolMessage initializeMsg, InputNG msg, TApiDefinitions apiDefinitions, out string errorMessage)
    {
      errorMessage = null;
      return true;
    }

    /// <summary>
    /// Apply one-time init settings to the appsettings.json file only during the initialization process.
    /// There usually are no init settings, but this feature supports internal use cases, e.g. for setting a reinstall-preserved value like the device cache path.
    /// Note about skipping unsupported settings: If multiple instances are running and one has an unsupported setting,
    /// that will be skipped on all of their first inits; unfortunate, but maintaining a "applied for instance_y_z" mapping
    /// is considered unnecessary, because the scenario is very unlikely (we apparently haven't apply any one-time settings yet)
    /// and should be verified over the lifetime of the app setting regardless.
    /// </summary>
    /// <returns>A task indicating whether initialization was successful.</returns>
    private async Task ClearOneTimeInitSettingsAsync()
    {
      await ClearOneTimeInitSettingsSync.WaitAsync().ConfigureAwait(false);
      try
      {
        // The semaphore plus the null check ensure the config value is deleted at most once, even
        // when several API initializations finish concurrently.
        if (StateObject.OneTimeInitSettings != null)
        {
          StateObject.OneTimeInitSettings = null;
          GlobalConfigHelper.Instance.DeleteConfigValue("oneTimeInitSettings");
        }
      }
      finally
      {
        ClearOneTimeInitSettingsSync.Release();
      }
    }

    #endregion

    #region Register Handling
    private async Task<InputNG> ProcessRegistrationAsync(InputNG msg, TApiDefinitions apiDefinitions)
    {
      // Settings are parsed by the derived adapter. Only validated settings are stored and
      // rate-limited.
      var registrationSettings = GetRegistrationSettingsFromRegistrationMessage(msg, apiDefinitions);
      if (!await ValidateRegistrationAsync(msg, apiDefinitions, registrationSettings).ConfigureAwait(false))
      {
        return Error("Registration failed");
      }

      AddRegistrationCredentialsToStateObject(msg, apiDefinitions, registrationSettings);

      return CreateRegistrationResponse(msg, apiDefinitions, registrationSettings);
    }

    protected abstract SettingsNG GetRegistrationSettingsFromRegistrationMessage(InputNG msg, TApiDefinitions apiDefinitions);

    protected abstract Task<bool> ValidateRegistrationAsync(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings);

    protected virtual void AddRegistrationCredentialsToStateObject(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings)
    {
      // The instance ID is taken from the registered API IP address, and it is also used as the
      // key for settings and rate limiting.
      msg.ApiInstanceId = registrationSettings.ApiIpAddress; //this.IPAddress is of client /tenant level...
      StateObject.AddOrUpdateSettings(msg.ApiId, msg.ApiInstanceId, registrationSettings);

      StateObject.RateLimitingModule.OnApiInstanceRegister(msg.ApiId, msg.ApiInstanceId, apiDefinitions.RateLimitingOptions);
    }

    private InputNG CreateRegistrationResponse(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings)
    {
      var rmsg = new InputNG("RegisterAPISettings")
      {
        ApiId = msg.ApiId,
        ApiInstanceId = registrationSettings.ApiIpAddress,
        TransactionId = msg.TransactionId
      };

      return FinalizeCreatingRegistrationResponse(msg, apiDefinitions, registrationSettings, rmsg);
    }

    protected abstract InputNG FinalizeCreatingRegistrationResponse(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG registrationSettings, InputNG rmsg);

    private async Task<InputNG> ProcessUnregistrationAsync(InputNG msg, TApiDefinitions apiDefinitions)
    {
      InputNG rmsg;

      // Unregistering an unknown instance still succeeds, so repeated requests are harmless.
      if (!StateObject.TryRemoveApiSettings(msg.ApiId, msg.ApiInstanceId, out SettingsNG removedSettings))
      {
        rmsg = Success($"API instance {msg.ApiId}:{msg.ApiInstanceId} doesn't exist");
      }
      else
      {
        rmsg = Success($"API instance {msg.ApiId}:{msg.ApiInstanceId} removed");
      }

      // The rate-limiting state is released whether or not settings existed.
      StateObject.RateLimitingModule.OnApiInstanceUnregister(msg.ApiId, msg.ApiInstanceId);

      // Derived cleanup runs only when settings were actually removed.
      if (removedSettings != null)
      {
        await FinalizeUnregistrationAsync(msg, apiDefinitions, removedSettings).ConfigureAwait(false);
      }

      rmsg.ApiInstanceId = msg.ApiInstanceId;

      return rmsg;
    }

    /// <summary>
    /// Derived adapters override this to release per-instance resources after settings are removed.
    /// </summary>
    protected virtual async Task FinalizeUnregistrationAsync(InputNG msg, TApiDefinitions apiDefinitions, SettingsNG removedSettings)
    {
      await Task.CompletedTask.ConfigureAwait(false);
    }

    /// <summary>
    /// Send the ApiRegistered message to the transaction engine so all instances running on the same protocol neutral core will be aware of the new instance
    /// </summary>
    /// <param name="apiId">API registered</param>
    /// <param name="apiInstanceId">API instance that is registering</param>
    /// <param name="settingsSerialized">Settings for the API before encryption</param>
    protected void SendApiRegisteredMessageToTE(string apiId, string apiInstanceId, JsonNode settingsSerialized)
    {
      var msg = new InputNG("ApiRegistered", ConnectionInfo.Default)
      {
        ApiId = apiId,
        ApiInstanceId = apiInstanceId,
        TransactionId = TransactionHelper.GetTransactionId(),
        Resource = settingsSerialized
      };

      SendToTEConnectionHandler(msg, this);

      Log.Info($"Sending registration success for API instance at {apiInstanceId}, API ID {apiId}");
    }

    #endregion

    /// <inheritdoc />
    public virtual Task<bool> HandleMessageAsync(TransactionEngineConnectionEvent data, IListenerManager sender) => Task.FromResult(true);

    #region IMessageHandlerCommon Implementation

    /// <inheritdoc />
    public virtual void Init()
    {
      Log.Info("Init called");
      // The expiration handler must exist before any message is handled, because both response
      // paths use it.
      MessageExpirationHandler = new MessageExpirationHandler(StateObject.MessageExpirationCleanupIntervalSeconds);
      // At startup, leftover installer files are removed but logs are kept.
      if (!RemovePortableInstallerFilesFromDisk(true))
      {
        Log.Warn("Unable to remove portable installer files from disk on startup");
      }
    }

    /// <inheritdoc />
    public virtual void Start()
    {
      Log.Info("Start called");
      MainHandlerCts = new CancellationTokenSource();
    }

    /// <inheritdoc />
    public virtual void Close()
    {
      Log.Info("Close called");
      // Cancel comes before Dispose. The source is set to null so Close can be called again safely
      // and Start creates a fresh one.
      MainHandlerCts?.Cancel();
      MainHandlerCts?.Dispose();
      MainHandlerCts = null;
    }

    #endregion

    /// <inheritdoc />
    public virtual void AddConnection(IConnection connection, ConnectionType type = ConnectionType.TransactionEngine)
    {
      switch (type)
      {
        case ConnectionType.TransactionEngine:
          // The connection must carry InputNG messages. Any other connection type fails this cast.
          TEConnection = (IConnection<InputNG>)connection;
          break;

        default:
          Log.Error($"Unable to add unrecognized connection type {type}");
          break;
      }
    }

    /// <inheritdoc />
    public virtual IConnection GetConnection(ConnectionType type = ConnectionType.TransactionEngine)
    {
      switch (type)
      {
        case ConnectionType.TransactionEngine:
          return TEConnection;

        default:
          Log.Error($"Unable to get unrecognized connection type {type}");
          return null;
      }
    }

    /// <inheritdoc />
    public virtual void RemoveConnection(ConnectionType type = ConnectionType.TransactionEngine)
    {
      switch (type)
      {
        case ConnectionType.TransactionEngine:
          TEConnection = null;
          break;

        default:
          Log.Error($"Unable to remove unrecognized connection type {type}");
          break;
      }
    }

    /// <summary>
    /// Build a basic success message for protocol adapters. Protocol adapters can override this method and return their own custom response format
    /// Certificate errors should be set to LS.
    /// </summary>
    /// <param name="msg">Description of the incoming request</param>
    /// <returns>A response message without a connection status event</returns>
    public static InputNG Success(string msg)
    {
      return new InputNG("Success")
      {
        Resource = msg
      };
    }

    /// <summary>
    /// Build a basic success message for protocol adapters. Protocol adapters can override this method and return their own custom response format
    /// </summary>
    /// <param name="msg">Description of the incoming request</param>
    /// <param name="connectionStatusEvent">Status info about the successful message.</param>
    /// <returns>A response message with the message and a connection status event, if it's not <see cref="Definitions.ConnectionStatusEvent.NoEvent"/></returns>
    public static InputNG Success(string msg, ConnectionStatusEvent connectionStatusEvent)
    {
      return new InputNG("Success", connectionStatusEvent)
      {
        Resource = msg
      };
    }

    /// <summary>
    /// Build an error message for protocol adapters to be included inside a TE UMP or batch message.
    /// For sending alerts when no incoming message exists, use <see cref="ErrorResponseNG(string)"/> instead.
    /// </summary>
    /// <param name="msg">Error message to be returned</param>
    /// <param name="logError">True if you wan to log the error message. This will only log the error if the version is set to V0</param>
    /// <returns>An error response message without a connection status event set</returns>
    public static InputNG Error(string msg, bool logError = false)
    {
      return new ErrorResponseNG(msg, logError);
    }

    /// <summary>
    /// Build an error message for protocol adapters to be included inside a TE UMP or batch message, with an optional connection status associated with it.
    /// For sending alerts when no incoming message exists, use <see cref="ErrorResponseNG.ErrorResponseNG(string, ConnectionStatusEvent)"/> instead.
    /// </summary>
    /// <param name="msg">Error message to be returned</param>
    /// <param name="connectionStatusEvent">The associated <see cref="InputNG.ConnectionStatusEvent"/>, if any</param>
    /// <param name="logError">True if you wan to log the error message. This will only log the error if the version is set to V0</param>
    /// <returns>An error response message with the message and a connection status event</returns>
    public static InputNG Error(string msg, ConnectionStatusEvent connectionStatusEvent, bool logError = false)
    {
      return new ErrorResponseNG(msg, connectionStatusEvent, logError);
    }

    /// <summary>
    /// Build an error message for protocol adapters to be included inside a TE UMP or batch message
    /// </summary>
    /// <param name="msg">Error message to be returned for the request</param>
    /// <param name="messageId">The message ID associated to the error message</param>
    /// <returns>An error response message</returns>
    public static InputNG Error(string msg, string messageId)
    {
      return new ErrorResponseNG(msg, messageId);
    }

    /// <summary>
    /// Build an error message for protocol adapters to be included inside a TE UMP or batch message, with an optional connection status associated with it.
    /// </summary>
    /// <param name="msg">Error message to be returned</param>
    /// <param name="messsageId">The message ID associated to the error message</param>
    /// <param name="connectionStatusEvent">The associated <see cref="InputNG.ConnectionStatusEvent"/>, if any</param>
    /// <returns>An error response message with the message and a connection status event</returns>
    public static InputNG Error(string msg, string messsageId, ConnectionStatusEvent connectionStatusEvent)
    {
      return new ErrorResponseNG(msg, messsageId, connectionStatusEvent);
    }

    /// <summary>
    /// Build an error message for protocol adapters to be included inside a TE UMP or batch message from an exception.
    /// </summary>
    /// <param name="msg">Error message to be returned for the request</param>
    /// <param name="ex">Exception containing the error message</param>
    public static InputNG Error(string msg, Exception ex)
    {
      return new ErrorResponseNG(msg, ex);
    }

    /// <summary>
    /// Build the response message required for signalling success in the Initialization message
    /// [Concrete protocol] to [Core] to [Reactor/LS]
    /// </summary>
    /// <param name="msg">Message to respond with</param>
    /// <param name="unreachableApiInstanceAddresses">API instances that have been added but cannot be reached</param>
    /// <returns>Initialization success response message</returns>
    public static InputNG InitializeSuccess(string msg, IList<string> unreachableApiInstanceAddresses = null)
    {
      return Success(new InitializeProtocolSuccessResponse(msg, unreachableApiInstanceAddresses).Serialize());
    }

    /// <summary>
    /// Build the response message required for signalling error in the Initialization message
    /// [Concrete protocol] to [Core] to [Reactor/LS]
    /// </summary>
    /// <param name="errorInfo">Error message to respond with</param>
    /// <param name="paDefinitionProcessingSuccess">Whether the initialization payload definition was processed successfully</param>
    /// <returns>Initialization error response message</returns>
    public static InputNG InitializeError(string errorInfo, bool paDefinitionProcessingSuccess)
    {
      return Error(new InitializeProtocolErrorResponse(errorInfo, paDefinitionProcessingSuccess).Serialize());
    }

    protected static InputNG BuildBulkImportDevicesFinishedMessage(string apiId, int totalCount, int successCount, IList<string> failureApiInstanceIds)
    {
      var message = new PACustomAlertMessage(
        failureApiInstanceIds.Count == 0 ? string.Empty : $"Failed to import the following devices: {string.Join(',', failureApiInstanceIds)}",
        PAInfoCode.CustomInfo,
        ConnectionStatusEvent.NoEvent)
      {
        AdditionalData =
        {
          ["BulkImportDevicesTotalCount"] = totalCount,
          ["BulkImportDevicesFailureCount"] = totalCount - successCount
        }
      };
      var messageJson = JsonSerializer.SerializeToNode(message);
      return new InputNG("PACustomAlert", ConnectionInfo.Default, PAToMSMessageType.Alert)
      {
        TransactionId = TransactionHelper.GetTransactionId(),
        ApiId = apiId,
        Resource = messageJson
      };
    }

    public virtual ConnectionStatusEvent CalculateConnectionStatusEvent(bool isSuccess, bool? deviceConnectedFlag, bool isTimeout, bool isProtocolError)
    {
      // Precedence is an explicit connected flag first, then success, then protocol error, then
      // timeout. A request that is both a protocol error and a timeout reports
      // CommunicationWithDeviceFailed.
      if (deviceConnectedFlag.HasValue)
        return deviceConnectedFlag.Value ? ConnectionStatusEvent.ConnectionEstablished : ConnectionStatusEvent.ConnectionFailed;

      if (isSuccess)
        return ConnectionStatusEvent.CommunicationWithDeviceSucceeded;

      if (isProtocolError)
        return ConnectionStatusEvent.CommunicationWithDeviceFailed;

      if (isTimeout)
        return ConnectionStatusEvent.CommunicationWithDeviceTimedOut;

      return ConnectionStatusEvent.NoEvent;
    }
  }
}
